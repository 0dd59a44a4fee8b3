/*
 * Holds one time interval during which a boolean input was held, and converts it to and from JSON
 * or a dictionary with the keys s and e.
 */
using System.Collections.Generic;
using UnityEngine;
using IP;

public class BoolInputItem
{

    float startFixedTime;
    float endFixedTime;

    public BoolInputItem(float start, float end)
    {

        this.startFixedTime = start;
        this.endFixedTime = end;
    }

    public float StartFixedTime { get { return startFixedTime; } }
    public float EndFixedTime { get { return endFixedTime; } set { endFixedTime = value; } }

    /// <summary>
    /// Both ends are inclusive: for an interval from 1.0 to 2.0, times 1.0 and 2.0 are both inside.
    /// </summary>
    public bool IsInsideTime(float time)
    {


        return time >= startFixedTime && time <= endFixedTime;
    }

    public static BoolInputItem FromJson(string json)
    {
        Dictionary<string, object> dict = Json.Deserialize(json) as Dictionary<string, object>;

        return FromDictionary(dict);
    }

    /// <summary>
    /// Throws KeyNotFoundException when s or e is missing.
    /// </summary>
    public static BoolInputItem FromDictionary(Dictionary<string, object> d)
    {
        return new BoolInputItem(
                Utils.GetFloat(d["s"]),
                Utils.GetFloat(d["e"]));
    }

    /// <summary>
    /// Invariant culture keeps a dot as the decimal separator in any locale, so a start of 1.5 and
    /// an end of 2.25 give {"s":1.5, "e":2.25}.
    /// </summary>
    public string ToJson()
    {
        return "{\"s\":" + startFixedTime.ToString(System.Globalization.CultureInfo.InvariantCulture) + ", " +
            "\"e\":" + endFixedTime.ToString(System.Globalization.CultureInfo.InvariantCulture) + "}";
    }

    public Dictionary<string, object> ToDictionary()
    {
        Dictionary<string, object> d = new Dictionary<string, object>();
        d.Add("s", startFixedTime);
        d.Add("e", endFixedTime);

        return d;
    }
}
