/*
 * Holds a user account read from a server JSON dictionary. RetrieveFromDictionay follows "$ref"
 * entries to dictionaries already registered in the shared mapper, and ToDictionary writes back a
 * subset of the fields.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

/// <summary>
/// <para>Example JSON(Unity Dictionary)</para>
/// <para>{ "ID" : -1, "Type" : -1, "Token" : null, "Email" : null }</para>
/// </summary>
public class MUserAccount : Model<MUserAccount>
{
    public MUserAccount()
    {
    }

    public MUserAccount(Dictionary<string, object> dict, AzureWebApiJsonRefMapper az) : base(dict, az)
    {
    }

    public enum AccountType
    {
        NONE = -1,
        LIVE = 0,
        FACEBOOK = 1,
        GPLUS = 2,
        TWITTER = 3,
        IP = 4,
        GAMECENTER = 5,
        GAMECIRCLE = 6,
        WEIBO = 7
    }

    public int ID { get; set; }
    public AccountType Type { get; set; }
    public string Token { get; set; }
    public string Email { get; set; }
    public string RealName { get; set; }

    public override MUserAccount RetrieveFromDictionay(Dictionary<string, object> dict, AzureWebApiJsonRefMapper refm = null)
    {
        if(refm == null)
            refm = new AzureWebApiJsonRefMapper();
        // A "$ref" entry stands in for an object seen earlier. It is resolved by indexing the
        // mapper's references and parsing that dictionary instead.
        if(dict.ContainsKey("$ref"))
            return RetrieveFromDictionay(refm.references[Convert.ToInt32(dict["$ref"])], refm);
        
        // Registers this dictionary before reading its fields, so later "$ref" lookups through the
        // same mapper can find it.
        refm.Add(dict);
        ID = Convert.ToInt32(dict["ID"]);
        Token = Convert.ToString(dict["Token"]);
        Email = Convert.ToString(dict["Email"]);
        RealName = Convert.ToString(dict["RealName"]);
        // The integer is cast straight to the enum. A value outside the listed members still casts
        // without error.
        Type = (AccountType)Convert.ToInt32(dict["Type"]);

        return this;
    }

    /// <summary>
    /// Only ID, Token and Email are written. RealName and Type are not sent back.
    /// </summary>
    public override Dictionary<string, object> ToDictionary()
    {
        Dictionary<string, object> dict = new Dictionary<string, object>();
        dict.Add("ID", ID);
        dict.Add("Token", Token);
        dict.Add("Email", Email);
        return dict;
    }

}
