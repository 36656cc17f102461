using System;
using System.Text;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Net;

using System.Text.RegularExpressions;

using UnityEngine;

////////////////////////////////////////////////////////////////////////////////////////////////////

public class Request
{

	// Static
	
	public static bool ShowDebug = true;
	
	/// <summary>
	/// Ids and the registry are changed only under the registry lock.
	/// </summary>
	private static int _currentRequestId = 0;
	private static Dictionary<int,Request> requests = new Dictionary<int,Request>();

	private static string _sessionId;

	/// <summary>
	/// Setting the response ends the request, so it leaves the registry of requests in flight.
	/// </summary>
	private Response _response;
	public Response response { get { return _response; } set { _response = value; lock(requests) { requests.Remove(requestId); } } }
	public int requestId;
	
	public WWW www;
	
	public string url;
	public byte[] formData;
	public Hashtable hashtable;
	
	public Request()
	{
		lock(requests)
		{
			// Post-increment gives the first request id 0, then 1, 2 and so on.
			requestId = _currentRequestId++;
			requests.Add(requestId, this);
		}
	}
	
	public static Request initialize(string route, WWWForm form = null)
	{
		// With no form, a one-byte body is sent and no form headers are copied.
		byte[] formData = (form != null)? form.data: new byte[1];
		string route_for_debug;

		// Add Eclipse debug session
		route_for_debug = LocalRoutes.BASE_URL + route + "1?XDEBUG_SESSION_START=ECLIPSE_DBGP&KEY=UNITY_APPLICATION";
		
		// Pass on the form headers
		Hashtable headers = new Hashtable();
		if(form != null)
		{
			foreach(DictionaryEntry header in form.headers)
			{
				headers.Add(header.Key, header.Value);
			}
		}
		// The full URL is BASE_URL, then the route, then a fixed debug query string.
		return initialize(route_for_debug, formData, headers);
	}
	
	public static Request initialize(string url, byte[] formData, Hashtable hashtable)
	{
		Request request = new Request()
		{
			url = url,
			formData = formData,
			hashtable = hashtable
		};
		// The request is also entered in Router.outgoingRequests with a value of 0.
		Router.outgoingRequests.Add(request, 0f);
		
		// Save cookie from web service
		if (Request.GetSessionId() != null)
		{
			// Any Cookie header already present is replaced with the session value. hashtable must
			// not be null when a session exists.
			hashtable.Remove("Cookie");
			hashtable.Add("Cookie", Request.GetSessionId());
		}
		
		if(ShowDebug == true)
		{
			Debug.Log("Request: "+request.requestId+" => "+url);
		}
		// Creating the WWW starts the transfer.
		request.www = new WWW(url, formData, hashtable);
		
		return request;
	}

	public static void SaveSession(Request request) 
	{
		try
		{
			// Only the part before the first semicolon is kept, e.g. "SID=abc; path=/" gives
			// "SID=abc". A missing header throws, and the empty catch leaves the session as it
			// was.
			string[] responseHeader = Regex.Split( request.www.responseHeaders["SET-COOKIE"], ";" );
		
			string sessionId = responseHeader[0];
			
			// Cookies containing XDEBUG are ignored, so they never replace the held session.
			if( sessionId.Contains("XDEBUG") == true )
			{
				return;
			}
			
			_sessionId = sessionId;
			
			if(ShowDebug == true)
			{
				Debug.Log("Request: "+request.requestId+" => PHP session set");
			}
		}
		catch{}
	}

	public static string GetSessionId()
	{
		string _id = string.IsNullOrEmpty(_sessionId)? null : _sessionId;
		// An empty in-memory session counts as none, so the PlayerPrefs token is used instead.
		return (_id == null) ? GetPlayerPrefsSessionId() : _id;
	}

	private static string GetPlayerPrefsSessionId()
	{
		string cookie = PlayerPrefs.GetString("session_token", null);
		
		return ( string.IsNullOrEmpty(cookie) == true )? null : cookie;
	}

	public Response getResponse(out Response response)
	{
		return response = getResponse(requestId);
	}
	
	public static Response getResponse(int requestId)
	{
		// Throws if the id is no longer registered, which is the case once a response has been
		// set.
		Request request = requests[requestId];
		
		// Assert that a valid response was passed
		try 
		{
			// A transport error or an empty body ends the request with a Response whose message is
			// the error text, which is null for an empty body.
			if(request.www.error != null || string.IsNullOrEmpty(request.www.text)) {
				Response errorResponse = new Response() 
				{
					message = request.www.error
				};
				
				request.response = errorResponse;
				
				Debug.LogError("Response: "+
					request.requestId +
					" => " +
					(request.www.error ?? request.www.text ?? 
					"Unexplained blank response from server..."));
				return errorResponse;
			}
		} 
		catch(NullReferenceException e) 
		{
			// A NullReferenceException whose message mentions dispose is reported as a handshake
			// timeout, matching Response.MESSAGE_HANDSHAKE_TIMEOUT. Other null references fall
			// through to parsing.
			if(e.Message.ToLower().Contains("dispose")) {
				Response errorResponse = new Response() 
				{
					message = "handshakeTimeout"
				};
				
				request.response = errorResponse;
				Debug.LogWarning("Response: "+request.requestId+" => Handshake timeout.");
				return errorResponse;
			}
		}
		
		// We got a valid response, check if it's something unexpected
		Request.SaveSession(request);
		Debug.Log("Response: "+request.requestId+" => "+request.www.text);
		
		// An empty data array is cut out so it never binds to the dictionary-typed data, e.g.
		// {"responseType":"success","data":[]} becomes {"responseType":"success"}.
		string jsonBlob = request.www.text.Replace(",\"data\":[]", string.Empty);
		
		// Parse response; a body that is not JSON reads as a failure, as a blank one does
		try
		{
			return request.response ?? (request.response = JsonFx.Json.JsonReader.Deserialize<Response>(jsonBlob));
		}
		catch(Exception e)
		{
			Debug.LogError(e);
			// An empty Response keeps its defaults, so it reads as FAIL.
			return request.response = new Response();
		}
	}
}
