/*
 * Holds one user's race in a tournament game. It is linked to its user by UserId only, and Data is
 * the recorded race as an unparsed JSON string. It reads and writes the same three keys, resolving
 * "$ref" objects through the shared mapper.
 */
using System.Collections.Generic;
using System;

/// <summary>
/// <para>Example JSON(Unity Dictionary)</para>
/// <para>{ "UserId" : 1, "Status" : 1, "Data" : "{\"w\":10,\"l\":3,\"car\":{...},\"pos\":[...]}" }</para>
/// <para>Status: 0 to race, 1 raced, -1 aborted. Data: the recorded race (CarPositionRecorder), or null</para>
/// </summary>
public class MRace : Model<MRace>
{
    public MRace(Dictionary<string, object> dict, AzureWebApiJsonRefMapper refm) : base(dict, refm)
    {
    }

    public int UserId { get; set; }
    public int Status { get; set; }
    public string Data { get; set; }

    public override MRace RetrieveFromDictionay(Dictionary<string, object> dict, AzureWebApiJsonRefMapper refm = null)
    {
        if(refm == null)
            refm = new AzureWebApiJsonRefMapper();
        if(dict.ContainsKey("$ref"))
            return RetrieveFromDictionay(refm.references[Convert.ToInt32(dict["$ref"])], refm);

        refm.Add(dict);
        UserId = Convert.ToInt32(dict["UserId"]);
        Status = Convert.ToInt32(dict["Status"]);
        // The as-cast leaves Data null when the value is JSON null or not a string.
        Data = dict["Data"] as string;

        return this;
    }

    public override Dictionary<string, object> ToDictionary()
    {
        Dictionary<string, object> dict = new Dictionary<string, object>();
        dict.Add("UserId", UserId);
        dict.Add("Status", Status);
        // Data goes out as the same string, or null, without being parsed.
        dict.Add("Data", Data);
        return dict;
    }
}
