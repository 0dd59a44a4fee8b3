/*
 * Describes a prize of the ranking for the positions From to To; for example, From 1 and To 1
 * covers the first place only. Type, Value, From and To come from JSON. Medal is not in the JSON
 * and changes only through setMedal. The model is only read, so ToDictionary throws.
 */
using System.Collections.Generic;
using System;

public enum RanksPrize
{
    GOLD,
    SILVER,
    BRONZE
}

public enum PrizeType
{
    /// <summary>
    /// Casting any other number gives an unnamed PrizeType value rather than an error.
    /// </summary>
    POWERUPS = 1
}

/// <summary>
/// <para>Example JSON(Unity Dictionary)</para>
/// <para>{ "Type" : 0, "Value" : 5000, "From" : 1, "To" : 1 }: the prize of the ranking positions From to To</para>
/// </summary>
public class MRanksPrize : Model<MRanksPrize>
{
    public MRanksPrize(Dictionary<string, object> dict, AzureWebApiJsonRefMapper refm) : base(dict, refm)
    {
    }

    public RanksPrize Medal { get; private set; }
    public PrizeType Type { get; set; }
    public float Value { get; set; }
    public int From { get; set; }
    public int To { get; set; }

    public void setMedal(RanksPrize medal)
    {
        Medal = medal;
    }

    public override MRanksPrize RetrieveFromDictionay(Dictionary<string, object> dict, AzureWebApiJsonRefMapper refm = null)
    {
        if(refm == null)
            refm = new AzureWebApiJsonRefMapper();
        if(dict.ContainsKey("$ref"))
            return RetrieveFromDictionay(refm.references[Convert.ToInt32(dict["$ref"])], refm);

        refm.Add(dict);
        Type = (PrizeType)Convert.ToInt32(dict["Type"]);
        // ToSingle accepts the integer or double the parser gives, so 5000 becomes 5000f.
        Value = Convert.ToSingle(dict["Value"]);
        From = Convert.ToInt32(dict["From"]);
        To = Convert.ToInt32(dict["To"]);

        return this;
    }

    public override Dictionary<string, object> ToDictionary()
    {
        throw new NotSupportedException();
    }
}
