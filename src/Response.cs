/*
 * Holds a parsed server reply: a type of FAIL or SUCCESS, a message code, a billing flag and a
 * data dictionary. getEntity reads one data entry as a typed object.
 */
using System;
using System.Collections.Generic;

/////////////////////////////////////////////////////////////////////

public class Response
{
	public const string FAIL = "fail";
	public const string SUCCESS = "success";

	public const string MESSAGE_HANDSHAKE_TIMEOUT = "handshakeTimeout";
	public const string MESSAGE_LOGIN_REQUIRED = "loginRequired"; //type is FAIL
	public const string MESSAGE_INVALID_USERNAME_OR_PASSWORD = "invalidLogin"; //type is FAIL
	public const string MESSAGE_VERIFICATION_REQUIRED = "verificationRequired"; //type is FAIL

	/// <summary>
	/// A new Response starts as past due and failed, so any field the JSON leaves out keeps that
	/// pessimistic value.
	/// </summary>
	private bool _billingIsPastDue = true;
	public bool billingIsPastDue
	{
		get { return _billingIsPastDue; }
		set { _billingIsPastDue = value; }
	}

	private string _responseType = Response.FAIL;
	public string responseType
	{
		get { return _responseType; }
		set { _responseType = value; }
	}

	private string _message;
	public string message 
	{ 
		get { return _message; } 
		set { _message = value; } 
	}
	
	private Dictionary<string,object> _data;
	public Dictionary<string,object> data
	{
		get { return _data; }
		set { _data = value; }
	}
	
	public T getEntity<T>(string key)
	{
		try
		{
			// A missing key or null data throws and is caught below, giving default(T) after a
			// warning. A value that is found is converted by a JSON round trip.
			var content = data[key];
			return JsonFx.Json.JsonReader.Deserialize<T>(JsonFx.Json.JsonWriter.Serialize(content));
		}
		catch(Exception ex)
		{
			UnityEngine.Debug.LogWarning( ex.Message + " (Possibly a null array that was filtered from the web service send [check the JSON sent!]) => " + key );
		}

		return default(T);
	}
}
