/*
 * Holds a user as the server sends it: id, name, rank points, tournament counts and linked
 * accounts. It is read from JSON like the other models, but ToDictionary writes only ID, username
 * and Accounts. WithoutAccounts makes the trimmed copies that the game models send.
 * AsyncGetUserProfileImage fetches a picture through the http singleton and answers through a
 * callback.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

/// <summary>
/// <para>Example JSON(Unity Dictionary)</para>
/// <para>{ "ID" : 1, "username" : "UserName", "RankPoints" : 0, "TournamentsWon" : 0, "TournamentsPlayed" : 0, "Accounts" : [...] }</para>
/// </summary>
public class MUser : Model<MUser>
{
    /// <summary>
    /// Starts with an empty account list; WithoutAccounts then sets it to null.
    /// </summary>
    public MUser()
    {
        Accounts = new List<MUserAccount>();
    }

    public MUser(Dictionary<string, object> dict, AzureWebApiJsonRefMapper refm) : base(dict, refm)
    {
    }

    public int ID { get; set; }
    public string username { get; set; }
    public List<MUserAccount> Accounts { get; set; }
    public int RankPoints { get; set; }
    public int TournamentsWon { get; set; }
    public int TournamentsPlayed { get; set; }

    //Games won in the tournament being shown, set by MTournament.RefreshStatusAndPoints
    public int AuxPnt { get; set; }

    /// <summary>
    /// Returns the first account of the type, or null. Throws when Accounts is null, as it is in a
    /// WithoutAccounts copy.
    /// </summary>
    public MUserAccount GetAccountByType(MUserAccount.AccountType type)
    {
        foreach(MUserAccount account in Accounts)
        {
            if(account.Type == type)
                return account;
        }
        return null;
    }

    //The Facebook picture of the user, null when there is none
    public void AsyncGetUserProfileImage(Action<Texture2D> callback)
    {
        // With no Facebook account the callback gets null at once. It also gets null when the
        // request fails, and the downloaded texture otherwise.
        MUserAccount fb = GetAccountByType(MUserAccount.AccountType.FACEBOOK);
        if(fb == null)
        {
            callback(null);
            return;
        }

        // The account's Token is used as the Graph id in the picture address.
        Singleton<http>.Instance.GetTexture("https://graph.facebook.com/" + fb.Token + "/picture",
            delegate(WWW www) { callback(www.texture); },
            delegate(WWW www, ResponsePackage p) { callback(null); });
    }

    //A copy of the user with ID and name only, to be sent without its accounts
    public static MUser WithoutAccounts(MUser user)
    {
        if(user == null)
            return null;

        MUser copy = new MUser();
        copy.ID = user.ID;
        copy.username = user.username;
        // Null rather than empty, so ToDictionary leaves the Accounts key out altogether.
        copy.Accounts = null;
        return copy;
    }

    public override MUser RetrieveFromDictionay(Dictionary<string, object> dict, AzureWebApiJsonRefMapper refm = null)
    {
        if(refm == null)
            refm = new AzureWebApiJsonRefMapper();
        if(dict.ContainsKey("$ref"))
            return RetrieveFromDictionay(refm.references[Convert.ToInt32(dict["$ref"])], refm);

        refm.Add(dict);
        ID = Convert.ToInt32(dict["ID"]);
        // Convert.ToString turns a JSON null name into an empty string, not null.
        username = Convert.ToString(dict["username"]);
        RankPoints = Convert.ToInt32(dict["RankPoints"]);
        TournamentsWon = Convert.ToInt32(dict["TournamentsWon"]);
        TournamentsPlayed = Convert.ToInt32(dict["TournamentsPlayed"]);

        Accounts = new List<MUserAccount>();
        // Accounts is optional: a missing key or JSON null gives an empty list.
        if(dict.ContainsKey("Accounts") && dict["Accounts"] != null)
        {
            foreach(object account in (List<object>)dict["Accounts"])
                Accounts.Add(new MUserAccount((Dictionary<string, object>)account, refm));
        }

        return this;
    }

    /// <summary>
    /// RankPoints and the tournament counts are not written, so a round trip through ToDictionary
    /// loses them.
    /// </summary>
    public override Dictionary<string, object> ToDictionary()
    {
        Dictionary<string, object> dict = new Dictionary<string, object>();
        dict.Add("ID", ID);
        dict.Add("username", username);
        if(Accounts != null)
        {
            List<object> accounts = new List<object>();
            foreach(MUserAccount account in Accounts)
                accounts.Add(account.ToDictionary());
            dict.Add("Accounts", accounts);
        }
        return dict;
    }
}
