using System;
using System.Collections.Generic;

/// <summary>
/// <para>The server (Json.NET, PreserveReferencesHandling.Objects) sends an object once with "$id" : "n"</para>
/// <para>and every repeat of it as { "$ref" : "n" }</para>
/// </summary>
public class AzureWebApiJsonRefMapper
{
    public AzureWebApiJsonRefMapper()
    {
        references = new Dictionary<int, Dictionary<string, object>>();
    }

    public Dictionary<int, Dictionary<string, object>> references { get; private set; }

    //Registers the object and every object nested in it by its $id
    public void Add(Dictionary<string, object> dict)
    {
        if(dict.ContainsKey("$id"))
        {
            int id = Convert.ToInt32(dict["$id"]);
            // The first registration wins. A repeated id returns without rescanning its children,
            // which also stops cycles.
            if(references.ContainsKey(id))
                return;
            references.Add(id, dict);
        }

        // Objects without "$id" (e.g. "$ref" stubs) are still walked for nested objects.
        foreach(object value in dict.Values)
            AddValue(value);
    }

    /// <summary>
    /// Only dictionaries and lists are walked. Other values are ignored.
    /// </summary>
    void AddValue(object value)
    {
        if(value is Dictionary<string, object>)
            Add((Dictionary<string, object>)value);
        else if(value is List<object>)
        {
            foreach(object item in (List<object>)value)
                AddValue(item);
        }
    }
}
