/*
 * Holds a prize of a user as the server sends it: its id, the owner's id, its data as a
 * dictionary, and whether it has been assigned. The model is only read. ToDictionary throws
 * NotSupportedException, so a prize cannot be serialised back.
 */
using System.Collections.Generic;
using System;

/// <summary>
/// <para>Example JSON(Unity Dictionary)</para>
/// <para>{ "ID" : 1, "UserId" : 1, "Data" : { "credits" : 500 }, "Assigned" : false }</para>
/// <para>Assigned: set by prize/Consume on the prizes given to the user</para>
/// </summary>
public class MPrize : Model<MPrize>
{
    public MPrize(Dictionary<string, object> dict, AzureWebApiJsonRefMapper refm) : base(dict, refm)
    {
    }

    /// <summary>
    /// Builds a prize straight from values, without any JSON.
    /// </summary>
    public MPrize(int id, int userId, Dictionary<string, object> data, bool assigned)
    {
        ID = id;
        UserId = userId;
        Data = data;
        Assigned = assigned;
    }

    public int ID { get; set; }
    public int UserId { get; set; }
    public Dictionary<string, object> Data { get; set; }
    public bool Assigned { get; set; }

    public override MPrize RetrieveFromDictionay(Dictionary<string, object> dict, AzureWebApiJsonRefMapper refm = null)
    {
        if(refm == null)
            refm = new AzureWebApiJsonRefMapper();
        if(dict.ContainsKey("$ref"))
            return RetrieveFromDictionay(refm.references[Convert.ToInt32(dict["$ref"])], refm);

        refm.Add(dict);
        ID = Convert.ToInt32(dict["ID"]);
        UserId = Convert.ToInt32(dict["UserId"]);
        // Data must be a JSON object or null. Null gives a null Data, and any other value makes
        // the cast throw InvalidCastException.
        Data = (Dictionary<string, object>)dict["Data"];
        Assigned = Convert.ToBoolean(dict["Assigned"]);

        return this;
    }

    public override Dictionary<string, object> ToDictionary()
    {
        throw new NotSupportedException();
    }
}
