/*
 * Represents one API call as a flat string map that starts with its "method" name, plus the
 * callback to run on its response. Numeric values are stored through ToString. GameNetworkRequest
 * serialises the map, then calls onResponse and Kill in that order.
 */
using System;
using System.Collections.Generic;
using LitJson;

public class GameNetworkPacket
{
	public const String FIELD_METHOD = "method";
	public const String FIELD_SID = "sid";
	public const String FIELD_SEQ = "seq";
	
	#region fields
	private Dictionary<string, string> _data;
	
	private Action<GameNetworkPacket, JsonData> _handler;
	#endregion
	
	#region public methods
	public GameNetworkPacket(string method)
	{
		_data = new Dictionary<string, string>();
		_data.Add(FIELD_METHOD, method);
	}
	
	/// <summary>
	/// Uses Dictionary.Add, so adding the same field name twice, including "method", throws
	/// ArgumentException.
	/// </summary>
	public void AddField(string field, string value)
	{
		_data.Add(field, value);
	}
	
	public void AddField(string field, Int32 value)
	{
		_data.Add(field, value.ToString());
	}

    public void AddField(string field, UInt32 value)
    {
        _data.Add(field, value.ToString());
    }
	
	public void AddField(string field, Int64 value)
	{
		_data.Add(field, value.ToString());
	}
	
	/// <summary>
	/// Subclasses override this to read the response, then call the base so the handler still runs.
	/// </summary>
	public virtual void onResponse(JsonData response)
	{
		if (handler != null)
		{
			handler(this, response);
		}
	}
	
	/// <summary>
	/// After this, data returns null and the handler is gone, so the packet cannot be sent again.
	/// </summary>
	public void Kill()
	{
		if (_data != null)
		{
			_data.Clear();
		}
		_data = null;
		_handler = null;
	}
	#endregion
	
	#region properties
	public Dictionary<string, string> data
	{
		get { return _data; }
	}

	public Action<GameNetworkPacket, JsonData> handler
	{
		get { return _handler; }
		set { _handler = value; }
	}
	#endregion
}
