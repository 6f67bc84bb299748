/*
 * Fetches the objects of one world map location. OnStart sends a GetMapLocation request with the
 * item id and the current Unix time, and the handler parses the reply's objects into Result.
 */
using System;

using Library;
using Network.Packets;
using LitJson;
using Utils.JSON;

namespace Loader.Processes
{
public class WorldMapLocationLoadProcess : Process
{
	private readonly GameNetwork _network;

	private readonly WorldMapItem _mapItem;
	
	public ObjectData[] Result;
	
	public WorldMapLocationLoadProcess( GameNetwork network, WorldMapItem mapItem ) : base( 1.0f )
	{
		this._network = network;
		this._mapItem = mapItem;
	}

	public override void OnStart()
	{
		GetMapLocation packet = new GetMapLocation( _mapItem.id, Game.time.GetUnixTimeInt32());
		_network.SendPacket( packet, HandlerComplete );
	}

	private void HandlerComplete( GameNetworkPacket packet, JsonData response )
	{
		try
		{
			// The reply goes to the network's critical-packet handler before parsing; any
			// exception from it or from parsing turns into Error and leaves Result unset.
			Game.network.CriticalPacketHandlerImpl(packet, response, null);

			ParseResponse( response );
			
			Done();
		}
		catch( Exception )
		{
			Error();
		}
	}

	private void ParseResponse( JsonData response )
	{
		if( !response.Keys.Contains("result") || (string)response["result"] != "ok" 
		    || !response.Keys.Contains("data") || !response["data"].IsObject )
		{
			throw new Exception( "Incorrect mission data response" );
		}

		JsonData data = response["data"];

		if( !data.Keys.Contains("objects") )
		{
			throw new Exception( "Objects data not found" );
		}

		Result = ParseObjects( data["objects"] );
	}
}
}
