/*
 * Holds the result of a ranking query: the ranking's prizes, the top users, the caller with the
 * users beside it, and the total count. Each list is rebuilt on every RetrieveFromDictionay from
 * its JSON array. One reference mapper is shared by all three lists. The model is only read, and
 * ToDictionary throws.
 */
using System.Collections.Generic;
using System;

/// <summary>
/// <para>Example JSON(Unity Dictionary)</para>
/// <para>{ "Prizes" : [...], "FirtsUsers" : [...], "CurrentUserRank" : [...], "TotalRank" : 25 }</para>
/// <para>FirtsUsers: the top of the ranking; CurrentUserRank: the user and its neighbours when out of the top</para>
/// </summary>
public class MResultRank : Model<MResultRank>
{
    public MResultRank(Dictionary<string, object> dict, AzureWebApiJsonRefMapper refm) : base(dict, refm)
    {
    }

    public List<MRanksPrize> Prizes { get; set; }
    public List<MUserRank> FirtsUsers { get; set; }
    public List<MUserRank> CurrentUserRank { get; set; }
    public int TotalRank { get; set; }

    public override MResultRank RetrieveFromDictionay(Dictionary<string, object> dict, AzureWebApiJsonRefMapper refm = null)
    {
        if(refm == null)
            refm = new AzureWebApiJsonRefMapper();
        if(dict.ContainsKey("$ref"))
            return RetrieveFromDictionay(refm.references[Convert.ToInt32(dict["$ref"])], refm);

        refm.Add(dict);
        Prizes = new List<MRanksPrize>();
        // All three arrays must be present. A JSON null makes the cast give null, and the foreach
        // then throws NullReferenceException.
        foreach(object prize in (List<object>)dict["Prizes"])
            Prizes.Add(new MRanksPrize((Dictionary<string, object>)prize, refm));

        FirtsUsers = new List<MUserRank>();
        // The key is spelt as the JSON has it, so renaming it breaks the read.
        foreach(object rank in (List<object>)dict["FirtsUsers"])
            FirtsUsers.Add(new MUserRank((Dictionary<string, object>)rank, refm));

        CurrentUserRank = new List<MUserRank>();
        foreach(object rank in (List<object>)dict["CurrentUserRank"])
            CurrentUserRank.Add(new MUserRank((Dictionary<string, object>)rank, refm));

        TotalRank = Convert.ToInt32(dict["TotalRank"]);

        return this;
    }

    public override Dictionary<string, object> ToDictionary()
    {
        throw new NotSupportedException();
    }
}
