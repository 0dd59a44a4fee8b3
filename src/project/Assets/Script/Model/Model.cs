/*
 * Base for server models that read themselves from a JSON dictionary; the parsing constructor
 * calls the subclass's RetrieveFromDictionay override.
 */
using System.Collections.Generic;

public abstract class Model<T>
{
    public abstract T RetrieveFromDictionay(Dictionary<string, object> dict, AzureWebApiJsonRefMapper refMapper = null);

    public Model ()
    {
    }

    public Model (Dictionary<string, object> dict, AzureWebApiJsonRefMapper refM = null)
    {
        RetrieveFromDictionay (dict, refM);
    }

    public abstract Dictionary<string, object> ToDictionary();
}
