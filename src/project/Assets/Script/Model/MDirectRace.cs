/*
 * Holds one user's race in a direct game: the user, a status, the car level, and the recorded race
 * as a JSON string that stays unparsed. It reads from and writes to the same four keys. The value
 * constructor lets MDirectGame.RemoveUserAccounts build a race without JSON.
 */
using System.Collections.Generic;
using System;

/// <summary>
/// <para>Example JSON(Unity Dictionary)</para>
/// <para>{ "User" : {...}, "Status" : 1, "CarLevel" : 2, "Data" : "{\"w\":10,\"l\":3,\"car\":{...},\"pos\":[...]}" }</para>
/// </summary>
public class MDirectRace : Model<MDirectRace>
{
    public MDirectRace(Dictionary<string, object> dict, AzureWebApiJsonRefMapper refm) : base(dict, refm)
    {
    }

    public MDirectRace(MUser user, int status, int carLevel, string data)
    {
        User = user;
        Status = status;
        CarLevel = carLevel;
        Data = data;
    }

    public enum STATUS
    {
        /// <summary>
        /// The only named value; MDirectGame.GetStatusByUserId treats any other Status as not yet
        /// raced.
        /// </summary>
        COMPLETED = 1
    }

    public MUser User { get; set; }
    public int Status { get; set; }
    public int CarLevel { get; set; }
    public string Data { get; set; }

    public override MDirectRace RetrieveFromDictionay(Dictionary<string, object> dict, AzureWebApiJsonRefMapper refm = null)
    {
        if(refm == null)
            refm = new AzureWebApiJsonRefMapper();
        if(dict.ContainsKey("$ref"))
            return RetrieveFromDictionay(refm.references[Convert.ToInt32(dict["$ref"])], refm);

        refm.Add(dict);
        User = new MUser((Dictionary<string, object>)dict["User"], refm);
        Status = Convert.ToInt32(dict["Status"]);
        CarLevel = Convert.ToInt32(dict["CarLevel"]);
        // The as-cast leaves Data null when the value is JSON null or not a string, where a direct
        // cast would throw.
        Data = dict["Data"] as string;

        return this;
    }

    public override Dictionary<string, object> ToDictionary()
    {
        Dictionary<string, object> dict = new Dictionary<string, object>();
        // Throws NullReferenceException when User is null.
        dict.Add("User", User.ToDictionary());
        dict.Add("Status", Status);
        dict.Add("CarLevel", CarLevel);
        dict.Add("Data", Data);
        return dict;
    }
}
