/*
 * Holds one leaderboard entry read from a server dictionary: user id, score, position and an
 * optional nested user. It can also be built directly from values without parsing.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

/// <summary>
/// <para>Example JSON(Unity Dictionary)</para>
/// <p>{ "UserID" : 1, "Score" : 0, "User" : {...}}</p>
/// </summary>
public class MUserRank : Model<MUserRank>
{
	/// <summary>
	/// The base constructor parses dict through RetrieveFromDictionay before this constructor's
	/// body runs.
	/// </summary>
	public MUserRank(Dictionary<string, object> dict, AzureWebApiJsonRefMapper azz) : base(dict, azz)
    {
	}

	public MUserRank (int userId, int score, int position, MUser user)
	{
		UserID = userId;
		Score = score;
		User = user;
		Position = position;
	}

    public int UserID { get; set; }
	public int Score { get; set; }
	public MUser User { get; set; }
	public int Position { get; set; }

    //This field is dynamic, it may vary depending on the server in which it is retrieved
    public Dictionary<string,object> Data { get; set; }
    
    public override MUserRank RetrieveFromDictionay(Dictionary<string, object> dict, AzureWebApiJsonRefMapper refm = null)
    {
        if(refm == null)
            refm = new AzureWebApiJsonRefMapper();
        if(dict.ContainsKey("$ref"))
            return RetrieveFromDictionay(refm.references[Convert.ToInt32(dict["$ref"])], refm);

        refm.Add(dict);
        UserID = Convert.ToInt32(dict["UserID"]);
        Score = Convert.ToInt32(dict["Score"]);
        Position = Convert.ToInt32(dict["Position"]);
        // The nested user is parsed with the same mapper, so "$ref" entries inside it resolve
        // against references registered here. A missing or null "User" key gives null.
        User = dict.ContainsKey("User") && dict["User"] != null ? new MUser((Dictionary<string, object>)dict["User"], refm) : null;

        return this;
    }

    public override Dictionary<string, object> ToDictionary()
    {
        // Always returns an empty dictionary.
        return new Dictionary<string, object>();
    }
}
