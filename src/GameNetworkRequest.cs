using System.Collections.Generic;
using System;
using UnityEngine;
using LitJson;
using Assets.Scripts.Utils;

public class GameNetworkRequest
{
    #region fields

    public const String FIELD_REQUEST_DATA = "data";
    public const String FIELD_REQUEST_SIG = "sig";

    /// <summary>
    /// Moves from CREATING to SENDING, then to RESPONCE_RECIEVED and COMPLETED, or to ERROR; a
    /// resend returns it to SENDING.
    /// </summary>
    public enum StatusEnum { CREATING, SENDING, RESPONCE_RECIEVED, COMPLETED, ERROR }
    #endregion

    #region fields

    private String _url;
    private List<GameNetworkPacket> _packets;
	
	private StatusEnum _status;
	private WWW _www;
	/// <summary>
	/// Only a transport error sets this true; parse failures set it false, and the caller treats
	/// that as fatal.
	/// </summary>
	private bool _canResend;
    /// <summary>
    /// Counts both transport and parse failures; Send never resets it.
    /// </summary>
    private int _errorsCount;
    private bool _autoParseResponse;
	
	private string _dataJSON;
    #endregion

    #region public methods
    /// <summary>
    /// When autoParseRespose is true, Update calls ParseResponse as soon as a download succeeds.
    /// </summary>
    public GameNetworkRequest(String url, bool autoParseRespose = false)
	{
		_url = url;
		_packets = new List<GameNetworkPacket>();
		_status = StatusEnum.CREATING;
		_canResend = false;
        _autoParseResponse = autoParseRespose;
	}
	
	public void AddPacket(GameNetworkPacket packet)
	{
		_packets.Add(packet);
	}
	
	/// <summary>
	/// Rebuilds the JSON from the current packets on each call, so a resend posts the same batch.
	/// </summary>
	public void Send()
	{
		_status = StatusEnum.SENDING;
		
		List<Dictionary<string, string>> jsonList = new List<Dictionary<string, string>>();
		foreach (GameNetworkPacket packet in _packets)
		{
			jsonList.Add(packet.data);
		}
		_dataJSON = JsonMapper.ToJson(jsonList);
		
		WWWForm form = new WWWForm();
		form.AddField(FIELD_REQUEST_DATA, _dataJSON);
		// The signature is the MD5 hash of "data=" followed by the JSON.
		form.AddField(FIELD_REQUEST_SIG, MD5Util.ComputeHash("data=" + _dataJSON));
		
		_www = new WWW(url, form);
	}
	
	/// <summary>
	/// Does nothing until the WWW finishes; a null or empty error string counts as success.
	/// </summary>
	public void Update()
	{
		if (_status == StatusEnum.SENDING && _www != null && _www.isDone)
		{
            if (String.IsNullOrEmpty(_www.error))
			{
                HandlerLoaded();
			}
			else
			{
                HandlerError();
			}
		}
	}
	
    private void HandlerLoaded()
    {
        _status = StatusEnum.RESPONCE_RECIEVED;

        if (_autoParseResponse)
        {
            ParseResponse();
        }
    }

    private void HandlerError()
    {
        Debug.LogError("WWW error: " + _www.error);
        _status = StatusEnum.ERROR;
        _canResend = true;
        
        _errorsCount++;
    }

	
	/// <summary>
	/// Logs at most the first 1024 characters. Malformed JSON or a missing "response" key leaves
	/// responseJson null, which leads to the "Wrong response" branch. Exceptions from packet
	/// handlers are not caught here. Example: 3 packets and a 2-entry response array give ERROR
	/// with canResend false.
	/// </summary>
	public void ParseResponse()
	{
		float t = Time.realtimeSinceStartup;
		Debug.Log("<color=White>" + _www.text.Substring(0, Mathf.Min(1024, _www.text.Length)) + "</color>");
        
        JsonData responseJson = null;
        try
		{
			JsonData jsonData = JsonMapper.ToObject(_www.text);
			responseJson = jsonData["response"];
		}
		catch (JsonException e)
		{
			Debug.LogError(e.Message);
			Debug.LogError(_www.text);
		}
		catch (KeyNotFoundException e)
		{
			Debug.LogError(e.Message);
			Debug.LogError(_www.text);
		}
		
		if (responseJson != null && responseJson.IsArray)
		{
			// Responses are matched by position, so the server must answer in send order.
			if (responseJson.Count == _packets.Count)
			{
				for (int i = 0; i < _packets.Count; i++)
				{
					GameNetworkPacket packet = _packets[i];
					JsonData packetResponse = responseJson[i];
					
					packet.onResponse(packetResponse);
					packet.Kill();
				}
				
				_status = StatusEnum.COMPLETED;
			}
			else
			{
				Debug.LogError("Wrong response packets amount: " + _www.text);
				_status = StatusEnum.ERROR;

				_errorsCount++;
				_canResend = false;
			}
		}
		else
		{
			Debug.LogError("Wrong response: " + _www.text);
			_status = StatusEnum.ERROR;
			
			_errorsCount++;
			_canResend = false;
		}

		Debug.Log("<color=green>Time for parse response: " + (Time.realtimeSinceStartup - t) + "</color>");
	}
	
	/// <summary>
	/// The packet list becomes null, so the request cannot be sent again.
	/// </summary>
	public void Kill()
	{
		foreach (GameNetworkPacket packet in _packets)
		{
			packet.Kill();
		}
		_packets.Clear();
		_packets = null;
		
		if (_www != null)
		{
			_www.Dispose();
			_www = null;
		}
	}
	#endregion
	
	#region properties
	public String url
	{
		get { return _url; }
	}
	
	public StatusEnum status
	{
		get { return _status; }
	}
	
	public bool canResend
	{
		get { return _canResend; }
	}
	
    public int errorsCount
    {
        get { return _errorsCount; }
    }
    #endregion

    /// <summary>
    /// Typed shape of a response: a response array whose entries hold error, session, version and
    /// server_time.
    /// </summary>
    public class TestResponse
    {
        public TestINResponse[] response { get; set;}
    }

    public class TestINResponse
    {
        public String error { get; set; }
        public String session { get; set; }
        public String version { get; set; }
        public int server_time { get; set; }
    }
}
