/*
 * Reads a user's stored data record from a server JSON dictionary, resolving "$ref" entries
 * through the shared mapper. Writing this model back to a dictionary is not supported.
 */
using System;
using System.Collections.Generic;

/// <summary>
/// <para>Example JSON(Unity Dictionary)</para>
/// <p>{ "ID" : 1, "Data" : null, "UserID" : 1, "Version" : 0, "Date" : "2014/03/12 22:33:13 +09:00" }</p>
/// </summary>
public class MUserData : Model<MUserData>
{
    public MUserData()
    {//デフォルト値設定
        Version = 0;
        Data = null;
        Date = DateTime.UtcNow;
    }

    public int ID { get; set; }
    public string Data { get; set; }
    public int UserID { get; set; }
    public int Version { get; set; } //Server incremental versioning field
    public DateTime Date { get; set; }


    public override MUserData RetrieveFromDictionay(Dictionary<string, object> dict, AzureWebApiJsonRefMapper refm = null)
    {
        if(refm == null)
            refm = new AzureWebApiJsonRefMapper();
        if(dict.ContainsKey("$ref"))
            return RetrieveFromDictionay(refm.references[Convert.ToInt32(dict["$ref"])], refm);
        
        refm.Add(dict);
        ID = Convert.ToInt32(dict["ID"]);

        // Data is optional. When the key is absent, the null set by the constructor stays.
        if(dict.ContainsKey("Data"))
        {
            Data = Convert.ToString(dict["Data"]);
        }
        UserID = Convert.ToInt32(dict["UserID"]);
        Version = Convert.ToInt32(dict["Version"]);
        // Date is parsed from the value's string form, such as "2014/03/12 22:33:13 +09:00".
        Date = DateTime.Parse(dict["Date"].ToString());

        return this;
    }

    public override Dictionary<string, object> ToDictionary()
    {
        // Any attempt to serialize this model throws.
        throw new NotSupportedException();
    }
}
