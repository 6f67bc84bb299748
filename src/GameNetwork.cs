/*
 * Batches outgoing API packets and sends them one request at a time, polling each request from a
 * coroutine. SendPacket stamps each packet with the session id and a rising sequence number, then
 * queues it. It starts a send only when no request is in flight. RequestsUpdate steps the active
 * GameNetworkRequest through its status values and retries failed sends with a growing pause. When
 * a request completes, it either sends everything queued in the meantime or raises OnQueueEmpty. A
 * server error or repeated network errors set a flag that stays set, stops new sends and shows a
 * message through GameGUI. OnInit must run before SendPacket because it creates the queue.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Utils.JSON;
using Clans;

public class GameNetwork : Singleton<GameNetwork>
{
	public const float DELAY_INITIALIZATION = 0.2f;
	/// <summary>
	/// Default wait in seconds between passes of RequestsUpdate.
	/// </summary>
	public const float DELAY_NORMAL_REQUESTS = 1.6f;
	/// <summary>
	/// Base retry pause in seconds, multiplied by the request's error count, so the third error
	/// waits 3 seconds.
	/// </summary>
	public const float DELAY_ERROR_REQUESTS = 1f;
	
	public delegate void CallbackMethod();

	#region fields
	[SerializeField]
	private float _delayBetweenUpdates = DELAY_NORMAL_REQUESTS;

	private string _apiUrl;
	private string _sessionId;
	
	/// <summary>
	/// Packets waiting for the next request: SendPacket fills it and SendQueue moves its contents
	/// into a new request.
	/// </summary>
	private List<GameNetworkPacket> _queue;
	/// <summary>
	/// Request currently in flight. Null means idle, which lets SendPacket start a send and ends
	/// the RequestsUpdate loop.
	/// </summary>
	private GameNetworkRequest _activeRequest;
	/// <summary>
	/// Last sequence number handed out. It is pre-incremented, so the first packet after OnInit
	/// carries 1.
	/// </summary>
	private Int32 _packetId;
	
	/// <summary>
	/// Reset to the normal interval on every pass and raised only for a retry pause.
	/// </summary>
	private float _coroutineDelay;
	
	/// <summary>
	/// Splits a retry into two passes: one pass waits, the next one resends.
	/// </summary>
	private bool _pauseBeforeResend;
	/// <summary>
	/// Only onCriticalError sets this and only OnInit clears it; while it is set, no new send
	/// starts.
	/// </summary>
	private bool _criticalErrorFlag;
	/// <summary>
	/// True while the please-wait overlay is shown for a network error; it is cleared when a
	/// response arrives.
	/// </summary>
	private bool _connectionLost;
	#endregion
	
	#region events
	/// <summary>
	/// Raised from RequestsUpdate when a request has completed and nothing is queued.
	/// </summary>
	public event GameNetwork.CallbackMethod OnQueueEmpty;
	#endregion
	
	#region public methods
	/// <summary>
	/// Calling this again drops queued packets and clears the critical flag, but leaves any active
	/// request alone.
	/// </summary>
	public void OnInit(string apiUrl)
	{
		_apiUrl = apiUrl;
		_queue = new List<GameNetworkPacket>();
		_packetId = 0;
		_sessionId = string.Empty;
		_pauseBeforeResend = false;
		_criticalErrorFlag = false;
		_connectionLost = false;
	}

	public void SetDelayBetweenUpdates(float delay)
	{
		_delayBetweenUpdates = delay;
	}
	
	/// <summary>
	/// Adds sid only when a session id is known, then seq. Packets sent without a handler get
	/// CriticalPacketHandler so server errors are still caught. A packet can be passed only once,
	/// because Dictionary.Add throws on the repeated sid or seq key. After a critical error,
	/// packets are still queued but never sent.
	/// </summary>
	public void SendPacket(GameNetworkPacket packet, Action<GameNetworkPacket, LitJson.JsonData> handler = null)
	{
		if (!string.IsNullOrEmpty(_sessionId))
		{
			packet.AddField(GameNetworkPacket.FIELD_SID, _sessionId);
		}
		packet.AddField(GameNetworkPacket.FIELD_SEQ, ++_packetId);
		packet.handler = handler == null ? CriticalPacketHandler : handler;
		_queue.Add(packet);
		
		if (_activeRequest == null && !_criticalErrorFlag)
		{
			SendQueue();
			StartCoroutine(RequestsUpdate());
		}
	}
	
	/// <summary>
	/// Returns at once when the critical flag is already set, so the handler is skipped too.
	/// Example: {"error":{"code":"42","message":"x"}} gives code "ENP42" and message "Error: x",
	/// followed by "\n@API:" and the packet method. After reporting, it throws, so the handler
	/// never runs and the exception leaves ParseResponse and RequestsUpdate.
	/// </summary>
	public void CriticalPacketHandlerImpl(GameNetworkPacket packet, LitJson.JsonData response, Action<GameNetworkPacket, LitJson.JsonData> handler)
	{
		if (_criticalErrorFlag) return;
		
		ICollection<string> responseFields = response.Keys;
		if (responseFields.Contains("error"))
		{
			string errorCode = "ENP";
			string errorMessage = "Error: ";
			
			if (response["error"].IsString)
			{
				errorMessage += response["error"].ToString();
			}
			else if (response["error"].IsObject)
			{
                LitJson.JsonData errorInfo = response["error"];
				
                ICollection<string> errorInfoFields = errorInfo.Keys;
				
                if (errorInfoFields.Contains("message") && errorInfo["message"].IsString)
                {
                    errorMessage += errorInfo["message"].ToString();
                }
				
                if (errorInfoFields.Contains("code") && errorInfo["code"].IsString)
                {
                    errorCode += errorInfo["code"].ToString();
                }
			}
			
			errorMessage += "\n@API:" + packet.data["method"];
			
			onCriticalError(errorCode, errorMessage);
			
			throw new Exception(errorMessage);
		}
		
		
		if (handler != null)
		{
			handler(packet, response);
		}
	}

	/// <summary>
	/// Because it is non-null, SendPacket keeps it instead of substituting CriticalPacketHandler,
	/// so an "error" key in the response goes unchecked.
	/// </summary>
	public static void NullHandler(GameNetworkPacket packet, LitJson.JsonData response)
	{
	}
	#endregion
	
	#region private methods
	/// <summary>
	/// One coroutine carries successive batches while a request is active; SendPacket starts
	/// another only when idle. Requests are built with auto-parse off, so parsing happens in the
	/// RESPONCE_RECIEVED case here.
	/// </summary>
	IEnumerator RequestsUpdate()
	{
		if (_criticalErrorFlag) yield break;
		
		while (_activeRequest != null)
		{
			_coroutineDelay = _delayBetweenUpdates;
			
			switch (_activeRequest.status)
			{
			case GameNetworkRequest.StatusEnum.SENDING:
				_activeRequest.Update();
				break;
			case GameNetworkRequest.StatusEnum.RESPONCE_RECIEVED:
				_activeRequest.ParseResponse();
                
				if (_connectionLost)
				{
					OnConnectionRecovery();
				}
				break;
			case GameNetworkRequest.StatusEnum.COMPLETED:
				_activeRequest.Kill();
				_activeRequest = null;
				break;
			case GameNetworkRequest.StatusEnum.ERROR:
				// Parse failures set canResend false and end here at once. Transport errors keep
				// retrying until errorsCount reaches 6.
				if (!_activeRequest.canResend || _activeRequest.errorsCount > 5)
				{
					onCriticalError("ENR", "Network request error");
					break;
				}
				
				if (!_connectionLost)
				{
					OnConnectionLost();
				}
				
				// First pass waits DELAY_ERROR_REQUESTS times the error count (1 s, then 2 s, up
				// to 5 s); the next pass resends the same packets.
				if (!_pauseBeforeResend)
				{
					_coroutineDelay = DELAY_ERROR_REQUESTS * _activeRequest.errorsCount;
					_pauseBeforeResend = true;
				}
				else
				{
					_activeRequest.Send();
					_pauseBeforeResend = false;
				}
				break;
			}
			
			
			// Packets queued during a request go out as the next batch, which keeps the loop
			// running.
			if (_activeRequest == null)
			{
				if (_queue.Count > 0)
				{
					SendQueue();
				}
				else if (OnQueueEmpty != null)
				{
					OnQueueEmpty();
				}
			}
			
			yield return new WaitForSeconds(_coroutineDelay);
		}
	}
	
	/// <summary>
	/// The queue is cleared after the copy, so the request owns the packets and kills them after
	/// parsing.
	/// </summary>
	private void SendQueue()
	{
		_activeRequest = new GameNetworkRequest(_apiUrl, autoParseRespose: false);
		foreach (GameNetworkPacket packet in _queue)
		{
			_activeRequest.AddPacket(packet);
		}
		_queue.Clear();
		
		_activeRequest.Send();
	}

	/// <summary>
	/// Default handler set by SendPacket: it only checks for a server error and has no follow-up
	/// handler.
	/// </summary>
	private void CriticalPacketHandler(GameNetworkPacket packet, LitJson.JsonData response)
	{
		CriticalPacketHandlerImpl(packet, response, null);
	}

	/// <summary>
	/// Acts once: sets the flag, logs, hides the please-wait overlay if it was shown, then shows
	/// the error text. Later calls return without effect.
	/// </summary>
	private void onCriticalError(string errorCode, string errorMessage)
	{
		if (_criticalErrorFlag) return;
		
		_criticalErrorFlag = true;

		string text = "NETWORK CRITICAL ERROR: " + errorCode + ", " + errorMessage;
		Debug.LogError(text);

		if (_connectionLost)
		{
			GameGUI.instance.isPleaseWaitShown = false;
		}
		GameGUI.instance.CriticalErrorMessage(text);
	}
	
	/// <summary>
	/// The flag makes repeated calls during an outage show the overlay only once.
	/// </summary>
	private void OnConnectionLost()
	{
		if (!_connectionLost)
		{
			_connectionLost = true;
			GameGUI.instance.isPleaseWaitShown = true;
		}
	}
	
	/// <summary>
	/// Called when any response arrives after an error; it hides the overlay.
	/// </summary>
	private void OnConnectionRecovery()
	{
		if (_connectionLost)
		{
			_connectionLost = false;
			GameGUI.instance.isPleaseWaitShown = false;
		}
	}
	#endregion
	
	#region properties
	/// <summary>
	/// SendPacket reads this for each new packet, so packets sent before it is set carry no sid.
	/// </summary>
	public string sessionId
	{
		get { return _sessionId; }
		set { _sessionId = value; }
	}
	#endregion
}
