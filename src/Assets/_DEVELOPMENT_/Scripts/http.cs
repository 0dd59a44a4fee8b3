/*
 * Runs every HTTP request as a coroutine on the http singleton. GET and the string POST build a
 * WWW through GetForm, which adds a JSON content type and a Basic authorization header built from
 * the stored user ID and hash. WaitForRequest parses the reply into a ResponsePackage. It sends
 * transport errors and server-flagged errors to the error callback, and everything else to the
 * callback and then the optional extra callback. The texture and text variants hand back the raw
 * WWW without parsing.
 */
using UnityEngine;
using System;
using System.Net;
using System.Text;
using System.Collections;
using System.Collections.Generic;

using IP;

public class http : Singleton<http>
{
	// queue of request made
	private int callIdentifier = 0;
	private Dictionary<int, string> callHashes = new Dictionary<int, string>();

	// Contains a true value if a request is running asyncronously
	public static bool isRequesting = false;
	/// <summary>
	/// Number of WaitForRequest coroutines in flight; isRequesting is true while it is above zero.
	/// Texture and text requests are not counted.
	/// </summary>
	private static int requestsRunning = 0;

	/// <summary>
	/// Written only by the TestConnection coroutine, so it stays false until a test has completed.
	/// </summary>
	public static bool hasInternetConnection = false;

	// Internal cached text encoder
	UTF8Encoding encoder;

	public void GET(string url, NetworkCallback callback = null, NetworkErrorCallback errorCallback = null, NetworkCallback extraCallback = null) 
	{
		D.L(url);
		var _www = GetForm(url);
		StartCoroutine(WaitForRequest(_www, callback, errorCallback, extraCallback));
	}
	
	public void POST(string url, string content, NetworkCallback callback = null, NetworkErrorCallback errorCallback = null, NetworkCallback extraCallback = null)
	{
		WWW _www = GetForm(url, content);
		StartCoroutine(WaitForRequest(_www, callback, errorCallback, extraCallback));
	}
	
	public void POST(string url, WWWForm form, NetworkCallback callback = null, NetworkErrorCallback errorCallback = null, NetworkCallback extraCallback = null)
	{
		WWW _www = new WWW(url, form);
		StartCoroutine(WaitForRequest(_www, callback, errorCallback, extraCallback));
	}
	
	public void POST(WWW www, NetworkCallback callback = null, NetworkErrorCallback errorCallback = null, NetworkCallback extraCallback = null)
	{
		StartCoroutine(WaitForRequest(www, callback, errorCallback, extraCallback));
	}
	
	public void GetTexture(string url, NetworkWWWCallback callback = null, NetworkErrorCallback errorCallback = null)
	{
		WWW _www = new WWW(url);
		StartCoroutine(WaitForRequestTexture(_www, callback, errorCallback));
	}

	public void GetText(string url, NetworkWWWCallback callback = null, NetworkErrorCallback errorCallback = null)
	{
		WWW _www = new WWW(url);
		StartCoroutine(WaitForRequestText(_www, callback, errorCallback));
	}

	public void RESTCallWWWPOST(string url, WWWForm form, NetworkWWWCallback callback = null, NetworkErrorCallback errorCallback = null)
	{
		WWW _www = new WWW(url, form);
		StartCoroutine(WaitForRequestText(_www, callback, errorCallback));
	}

	// Waiter of request made to the REST Services
	private IEnumerator WaitForRequest(WWW www, NetworkCallback callback = null, NetworkErrorCallback errorCallback = null, NetworkCallback extraCallback = null)
	{
		// The count rises before yielding and falls after the callbacks run. With two requests
		// pending, the first to finish leaves it at 1, so isRequesting stays true.
		isRequesting = true;
		requestsRunning++;
		yield return www;

		D.L("RESP Check 1 " + www.url + " " + www.error);

		// A transport error calls errorCallback with only the WWW; a server error flagged in the
		// ResponsePackage passes the package as well.
		if (www.error != null)
		{
			if (errorCallback != null)
                errorCallback(www);
        }
		else {
			// The body must deserialize to a JSON object, because the result is cast to a
			// dictionary before ResponsePackage sees it.
			string response = www.text;
			MyDebugger.Log("RESP "+response);
			// Deserialize the response
            ResponsePackage resp   = new ResponsePackage((Dictionary<string, object>)Json.Deserialize(response));   

			if (resp.Error)
			{
				if (errorCallback != null)
					errorCallback(www, resp);
			}
			else
			{
				if (callback != null) 
					callback(resp.Content, response, resp);

				// extraCallback runs after callback and receives the same arguments.
				if (extraCallback != null) // internal method for evaluation
					extraCallback(resp.Content, response, resp);
			}
		}
		isRequesting = --requestsRunning > 0;
	}

	// Waiter for request made to a weblink or url
	private IEnumerator WaitForRequestTexture(WWW www, NetworkWWWCallback callback = null, NetworkErrorCallback errorCallback = null)
	{
		// Unlike WaitForRequest, these waiters neither parse JSON nor change the running-request
		// count.
		yield return www;

		if (www.error != null) {
			if (errorCallback != null)
				errorCallback(www);
		}
		else if (callback != null)
			callback(www);
	}

	private IEnumerator WaitForRequestText(WWW www, NetworkWWWCallback callback = null, NetworkErrorCallback errorCallback = null)
	{
		yield return www;

		if (www.error != null) {
			if (errorCallback != null)
				errorCallback(www);
		}
		else if (callback != null)
			callback(www);
	}




	// Get a formatted WWW object based on the REST Services specification
	private WWW GetForm(string url, string content = "") 
	{
		if (encoder == null)
			encoder = new UTF8Encoding ();

		// Empty content becomes a single zero byte, so every WWW built here is created with a data
		// array and the authorization and content-type headers.
		var bytes = content != String.Empty ? encoder.GetBytes(content) : new byte[1];
        var _header = new Hashtable();
        _header.Add("Authorization", this.getAuthString());
        _header.Add("Content-Type", "application/json");
		return new WWW(url, bytes, _header);
	}

	// Calculate an hash to be assigned to a request
	private string calculateCallHash(string url, WWWForm form = null) 
	{
		return (form == null ? Utils.md5(url) : Utils.md5(url + Convert.ToBase64String(form.data, 0, form.data.Length)));
	}

	// Returns a static-web callback identifier to be assigned to an external request
	private int getCallHashId(string url, WWWForm form = null) 
	{
		var _hash = this.calculateCallHash(url, form);
		if (!this.callHashes.ContainsValue(_hash)) {
			this.callHashes.Add(++callIdentifier, _hash);
			return callIdentifier;
		}
		return -1;
	}

	// Returns the current authentication string for REST requests after an authentication process
	private string getAuthString()
	{
		// Credentials take the form userId:hash; they are UTF-8 encoded, then Base64 encoded, and
		// prefixed with Basic.
		var _creds = User.getUserId() + ":" + User.GetUserHash();
		var _tmpPwd = String.Concat("Basic ", Convert.ToBase64String(Encoding.UTF8.GetBytes(_creds)));
		return _tmpPwd;
	}

	// Gets an eventually error json received from server
	private Dictionary<string, object> GetErrorMsg(object json)
	{
		try 
        { 
			var errorJson = (Dictionary<string, object>)json;

			if (errorJson.ContainsKey("error"))
				return errorJson;
		}
        catch (Exception e) 
        {
            Debug.Log("http "+e.ToString());
			return null;
		}
        return null;
	}

	// Test connection
	public static void TestConnection(Action<bool> callback = null) {
		Singleton<http>.Instance.StartCoroutine (testConnection (callback));
	}
	/// <summary>
	/// Requests the bare server URI and treats any reply without an error as connectivity. It sets
	/// hasInternetConnection before invoking the callback.
	/// </summary>
	private static IEnumerator testConnection(Action<bool> callback = null) {
		WWW www = new WWW(Server.serverUri);
		
		// Yielding the WWW waits for it to finish, so the loop body normally runs once.
		while (!www.isDone) {
			yield return www;
		}
		
		if (string.IsNullOrEmpty (www.error)) hasInternetConnection = true;
		else hasInternetConnection = false;
		
		if (callback != null)
			callback (hasInternetConnection);
	}
}
