/*
 * Holds a server response envelope (error flag, message, content and error type) and converts it
 * to and from dictionaries. While reading, entries that carry "$ref" are resolved through a
 * reference mapper that registers every dictionary it reads.
 */
using System;
using System.Collections.Generic;

public class ResponsePackage : Model<ResponsePackage>
{
	#region Consts
	/// <summary>
	/// Matches the server's integer ErrorType field; NotificationsManager stops retrying a sync on
	/// USER_NOT_AUTHORIZED.
	/// </summary>
	public enum ErrorTypes
	{
		NONE = 0,
		
		USER_LOGIN_EXIST = 1,
		USER_NO_ACCOUNTS = 2,
		
		USER_INPUT_FRIENDS_LIST_EMPTY = 3,
		USER_NO_FRIENDS = 4,

		USER_UPDATE_MISMATCH = 5,
		
		USER_NOT_AUTHORIZED = 6,

		USER_MAX_MULTIPLAYER_MATCH = 7,

		TOURNAMENT_NEW_WRONG_PARAMETERS = 8,
		TOURNAMENT_NEW_NO_USER_CHALLANGE = 9,
		GENERIC_ERROR = 10,

		BETA_USER_REWARDED = 11,

		CLIENT_NOT_UPDATED = 12
	};
	
	#endregion
	
	#region Constructors	
	public ResponsePackage(Dictionary<string, object> dict, AzureWebApiJsonRefMapper az = null) : base(dict, az) { }
	
	public ResponsePackage()
	{
		
	}
	
	#endregion

	/// <summary>
	/// Gets or sets the error.
	/// </summary>
	public bool Error { get; set; }

	/// <summary>
	/// Gets or sets the message.
	/// </summary>
	public string Message { get; set; }

	/// <summary>
	/// Gets or sets the content.
	/// </summary>
	public object Content { get; set; }
	
	/// <summary>
	/// Gets or sets the type of the error.
	/// </summary>
	public ErrorTypes ErrorType { get; set; }
	
	public AzureWebApiJsonRefMapper refMapper { get; private set; }
	
	/// <summary>
	/// A "$ref" entry is replaced by the earlier dictionary at that index in the mapper and read
	/// again; a mapper is created when none is passed.
	/// </summary>
	public override ResponsePackage RetrieveFromDictionay (Dictionary<string, object> dict, AzureWebApiJsonRefMapper refm = null)
	{
		refMapper = refm != null ? refm : new AzureWebApiJsonRefMapper();
		if(dict.ContainsKey("$ref"))
		{
			return this.RetrieveFromDictionay(
				refMapper.references[Convert.ToInt32(dict["$ref"])]
				, refMapper);
		}
		else
		{
			refMapper.Add(dict);
		}
		
		this.Error = Convert.ToBoolean(dict["Error"]);
		this.Message = Convert.ToString(dict["Message"]);
		
		this.Content = dict["Content"];
		this.ErrorType = (ErrorTypes)Convert.ToInt32(dict["ErrorType"]);
		
		return this;
	}

	public override Dictionary<string, object> ToDictionary()
	{
		Dictionary<string, object> dict = new Dictionary<string, object>();
		dict.Add("Error", Error);
		dict.Add("Message", Message);
		dict.Add("Content", Content);
		// Stored as an int so reading it back through RetrieveFromDictionay restores the same enum
		// value.
		dict.Add("ErrorType", (int)ErrorType);
		return dict;
	}
}
