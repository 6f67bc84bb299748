/*
 * Loads an opponent's base from the server. OnStart sends a clan-war or random rival request, and
 * the handler parses the reply into Data and calls Done, turning any exception into Error.
 */
using System;
using System.Collections.Generic;

using Network.Packets;
using Data;
using LitJson;

using Utils.JSON;

namespace Loader.Processes
{
public class RivalDataLoadProcess : Process
{
	#region Variables
	protected readonly GameNetwork _network;
	private readonly bool _clanWar;
	#endregion

	public RivalDataLoadProcess( GameNetwork network, bool clanWar ) : base( 1.0f )
	{
		_network = network;
		_clanWar = clanWar;
	}
	
	#region Properties
	public RivalResponseData Data{ get; private set; }
	#endregion

	public override void OnStart()
	{
		GameNetworkPacket packet;
		if( _clanWar )
		{
			packet = new ClanWarGetRival();
		}
		else
		{
			packet = new GetRandomRival();
		}

		_network.SendPacket( packet, HandlerLoadProfileResponse );
	}

	protected void HandlerLoadProfileResponse( GameNetworkPacket packet, JsonData response )
	{
		try
		{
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
		// A "victim_not_found" result is not an error: the process still reaches Done, but Data
		// stays null.
		if( response.Keys.Contains("result") && (string)response["result"] == "victim_not_found" )
		{
			return;
		}

		// Otherwise the reply needs result "ok", a data object with objects, and attacker and
		// defender profile objects; the base ParseObjects accepts objects as an array or a keyed
		// object.
		if( !response.Keys.Contains("result") || (string)response["result"] != "ok" 
		    || !response.Keys.Contains("data") || !response["data"].IsObject )
		{
			throw new Exception( "Incorrect rival data response" );
		}

		JsonData data = response["data"];
		ICollection<string> keys = data.Keys;

		if( !data.Keys.Contains("objects") )
		{
			throw new Exception( "Objects data not found" );
		}
		ObjectData[] objectsData = ParseObjects( data["objects"] );

		if( !keys.Contains("attacker") || !data["attacker"].IsObject )
		{
			throw new Exception( "Attacker profile data not found" );
		}
		ProfileData attackerProfile = ParseProfileData( data["attacker"] );

		if( !keys.Contains("defender") || !data["defender"].IsObject )
		{
			throw new Exception( "Defender profile data not found" );
		}
		ProfileData defenderProfile = ParseProfileData( data["defender"] );

		Data = new RivalResponseData( attackerProfile, defenderProfile, objectsData );
	}
}
}
