/*
 * Turns player and battle actions into named network packets and sends them through the
 * GameNetwork passed in at construction. Each On method creates a packet with a fixed type string
 * and adds its arguments as named fields, most of them with the action time under "optime". All of
 * them send with no reply handler, except OnMissionComplete, which passes on the caller's handler.
 * Renaming the village takes its own path: the name is cleaned, sent as a SetTitle packet through
 * the GameNetwork singleton, and handlerSaveResult then either reports the server's error code or
 * stores and announces the new title.
 */
using System;
using UnityEngine;
using LitJson;
using Assets.Scripts.Utils.GameEvents;

public class GameController {

	private GameNetwork _network;

	/// <summary>
	/// The network is held for the object's lifetime, and every send except the rename goes through
	/// it.
	/// </summary>
	public GameController( GameNetwork network )
	{
		_network = network;
	}
	
	/// <summary>
	/// With a null handler, nothing in this class sees the server's reply.
	/// </summary>
	public void OnStartMission( string missionId, int time ) {
		GameNetworkPacket packet = new GameNetworkPacket( "mission_start" );
		packet.AddField( "mid", missionId );
		packet.AddField( "optime", time );
		_network.SendPacket( packet, null );
	}

	public void OnMissionProgress( string missionId, string missionProgress, int time ) {
		GameNetworkPacket packet = new GameNetworkPacket( "mission_progress" );
		packet.AddField( "mid", missionId );
		packet.AddField( "mprogress", missionProgress );
		packet.AddField( "optime", time );
		_network.SendPacket( packet, null );
	}

	/// <summary>
	/// This is the only send here with a handler supplied by the caller; the handler gets the
	/// packet and the JSON response. It defaults to null.
	/// </summary>
	public void OnMissionComplete( string missionId, int time, Action<GameNetworkPacket, JsonData> handler = null ) {
		GameNetworkPacket packet = new GameNetworkPacket( "mission_complete" );
		packet.AddField( "mid", missionId );
		packet.AddField( "optime", time );
		_network.SendPacket( packet, handler );
	}

	public void OnBuyTerritory( int oid, int x, int y, int time ) {
		GameNetworkPacket packet = new GameNetworkPacket( "buy_extension" );
		packet.AddField( "oid", oid );
		packet.AddField( "x", x );
		packet.AddField( "y", y );
		packet.AddField( "optime", time );
		_network.SendPacket( packet, null );
	}

	/// <summary>
	/// BuildingState goes out as its integer value, so renumbering that enum changes what is sent.
	/// </summary>
	public void OnAddFieldObject( string libraryItemId, int oid, int isoX, int isoY, BuildingState state, int time ) {
		GameNetworkPacket packet = new GameNetworkPacket( "build" );
		packet.AddField( "libid", libraryItemId );
		packet.AddField( "oid", oid );
		packet.AddField( "x", isoX );
		packet.AddField( "y", isoY );
		packet.AddField( "state", (int)state );
		packet.AddField( "optime", time );
		_network.SendPacket( packet, null );
	}

	/// <summary>
	/// The discount field is added even when discountId is null.
	/// </summary>
	public void OnUpgradeFieldObject( string libItemId, int oid, BuildingState state, int time, string discountId = null ) {
		GameNetworkPacket packet = new GameNetworkPacket( "upgrade" );
		packet.AddField( "libid", libItemId );
		packet.AddField( "oid", oid );
		packet.AddField( "state", (int)state );
		packet.AddField( "optime", time );
		packet.AddField( "discount", discountId );
		_network.SendPacket( packet, null );
	}

	public void OnBuildingConstructionFinish( string libItemId, int oid, BuildingState state, int time ) {
		GameNetworkPacket packet = new GameNetworkPacket( "build_finish" );
		packet.AddField( "libid", libItemId );
		packet.AddField( "oid", oid );
		packet.AddField( "state", (int)state );
		packet.AddField( "optime", time );
		_network.SendPacket( packet, null );
	
		Debug.Log( "build_finish libid: " + libItemId + "oid: " + oid + ", state: " + state + ", optime: " + time );
	}
	
	/// <summary>
	/// Logs the sent fields after sending.
	/// </summary>
	public void OnCollectProductFromBuilding( int oid, long value, int time ) {
		GameNetworkPacket packet = new GameNetworkPacket( "collect" );
		packet.AddField( "oid", oid );
		packet.AddField( "collected", value );
		packet.AddField( "optime", time );
		_network.SendPacket( packet, null );
		
		Debug.Log( "oid: " + oid + ", collected: " + value + ", optime: " + time );
	}
	
	/// <summary>
	/// Unlike most sends here, move carries no optime field.
	/// </summary>
	public void OnMoveFieldObject( int oid, int isoX, int isoY ) {
		GameNetworkPacket packet = new GameNetworkPacket( "move" );
		packet.AddField( "oid", oid );
		packet.AddField( "x", isoX );
		packet.AddField( "y", isoY );
		_network.SendPacket( packet, null );
	}
	
	/// <summary>
	/// The hire start and hire complete packets both name the barrack by its oid under "barrack".
	/// </summary>
	public void OnUnitHireStart( int barrackOid, string unitLibId, int count, int time ) {
		GameNetworkPacket packet = new GameNetworkPacket( "hire_unit" );
		packet.AddField( "barrack", barrackOid );
		packet.AddField( "libid", unitLibId );
		packet.AddField( "count", count );
		packet.AddField( "optime", time );
		_network.SendPacket( packet, null );
	}
	
	public void OnUnitHireComplete( int barrackOid, string unitLibId, int time  ) {
		GameNetworkPacket packet = new GameNetworkPacket( "hire_complete" );
		packet.AddField( "barrack", barrackOid );
		packet.AddField( "libid", unitLibId );
		packet.AddField( "optime", time );
		_network.SendPacket( packet, null );
	}
	
	public void OnUnitUpgradeStart( string nextUnitLibraryItemId, int time ) {
		var packet = new GameNetworkPacket( "upgrade_unit" );
		packet.AddField( "libid", nextUnitLibraryItemId );
		packet.AddField( "optime", time );
		_network.SendPacket( packet, null );
	}
	
	public void OnUnitUpgradeFinish( string unitLibraryItemId, int time ) {
		var packet = new GameNetworkPacket( "upgrade_unit_complete" );
		packet.AddField( "libid", unitLibraryItemId );
		packet.AddField( "optime", time );
		_network.SendPacket( packet, null );
	}
	
	/// <summary>
	/// Sent under the key "real", the same key that OnSpeedupUnitsHire and OnSpeedupBuild use for
	/// their cost.
	/// </summary>
	public void OnUnitUpgradeSpeedup( long real, int time ) {
		GameNetworkPacket packet = new GameNetworkPacket( "upgrade_unit_speedup" );
		packet.AddField( "real", real );
		packet.AddField( "optime", time );
		_network.SendPacket( packet, null );
	}
	
	public void OnBattleStart( int time ) {
		GameNetworkPacket packet = new GameNetworkPacket( "battle_start" );
		packet.AddField( "optime", time );
		_network.SendPacket( packet, null );
	}
	
	/// <summary>
	/// The optime field is added first here. The finish frame goes under "frame" and the opponent's
	/// morale under "morale_opp".
	/// </summary>
	public void OnBattleFinish( long food, long coins, long opals, long morale, int percents, int stars, long moraleOpp, int finishFrame, int time ) {
		GameNetworkPacket packet = new GameNetworkPacket( "battle_finish" );
		packet.AddField( "optime", time );
		packet.AddField( "food", food );
		packet.AddField( "coins", coins );
		packet.AddField( "opals", opals );
		packet.AddField( "morale", morale );
		packet.AddField( "percents", percents );
		packet.AddField( "stars", stars );
		packet.AddField( "morale_opp", moraleOpp );
		packet.AddField("frame", finishFrame);
		_network.SendPacket( packet, null );
	}
	
	/// <summary>
	/// Uses the same libid, frame, source, cellx and celly keys as OnCastSpell, which sends its id
	/// argument as "source".
	/// </summary>
	public void OnDispatchUnit( string libraryItemId, int frame, int source, int cellX, int cellY, int time ) {
		GameNetworkPacket packet = new GameNetworkPacket( "dispatch_unit" );
		packet.AddField( "libid", libraryItemId );
		packet.AddField( "frame", frame );
		packet.AddField( "source", source );
		packet.AddField( "cellx", cellX );
		packet.AddField( "celly", cellY );
		packet.AddField( "optime", time );
		_network.SendPacket( packet, null );
	}
	
	/// <summary>
	/// No optime field is sent for spells; frame is the only timing value.
	/// </summary>
	public void OnCastSpell( string libraryItemId, int frame, int id, int x, int y, int radius, int dps ) {
		GameNetworkPacket packet = new GameNetworkPacket( "cast_spell" );
		packet.AddField( "libid", libraryItemId );
		packet.AddField( "frame", frame );
		packet.AddField( "source", id );
		packet.AddField( "cellx", x );
		packet.AddField( "celly", y );
		packet.AddField( "radius", radius );
		packet.AddField( "dps", dps );
		_network.SendPacket( packet, null );
	}
	
	public void OnSpeedupUnitsHire( int barrackOid, long costReal, int time ) {
		GameNetworkPacket packet = new GameNetworkPacket( "speedup_units" );
		packet.AddField( "barrack", barrackOid );
		packet.AddField( "real", costReal );
		packet.AddField( "optime", time );
		_network.SendPacket( packet, null );
	}
	
	public void OnBuyShield( int shieldId, int time ) {
		GameNetworkPacket packet = new GameNetworkPacket( "buy_shield" );
		packet.AddField( "shield", shieldId );
		packet.AddField( "optime", time );
		_network.SendPacket( packet, null );
	}
	
	public void OnBuyResources( string libraryItemId, long cnt, long price, int operationTime ) {
		GameNetworkPacket packet = new GameNetworkPacket( "buy_resources" );
		packet.AddField( "libid", libraryItemId );
		packet.AddField( "cnt", cnt );
		packet.AddField( "price", price );
		packet.AddField( "optime", operationTime );
		_network.SendPacket( packet, null );
	}
	
	public void onLevelUp( long newlevel, int operationTime ) {
		GameNetworkPacket packet = new GameNetworkPacket( "level_up" );		
		packet.AddField( "newlevel", newlevel );
		packet.AddField( "optime", operationTime );
		_network.SendPacket( packet, null );
	}
	
	public void OnSpeedupBuild( int oid, long price, int operationTime ) {
		GameNetworkPacket packet = new GameNetworkPacket( "speedup_build" );		
		packet.AddField( "oid", oid );
		packet.AddField( "real", price );
		packet.AddField( "optime", operationTime );		
		_network.SendPacket( packet, null );
	}
	
	/// <summary>
	/// Takes the time as a long, while the other methods here take an int.
	/// </summary>
	public void MarkMessageGroupReaded( string group, int count, long operationTime ) {
		GameNetworkPacket packet = new GameNetworkPacket( "mark_message_group_readed" );
		packet.AddField( "group", group );
		packet.AddField( "count", count );
		packet.AddField( "optime", operationTime );		
		_network.SendPacket( packet, null );
	}
	
	/// <summary>
	/// The mage house id goes out as "mage_house". The create and create-complete packets both name
	/// the spell by libid.
	/// </summary>
	public void OnCreateSpell( string libraryId, int mageHouseId, int count, int operationTime ) {
		GameNetworkPacket packet = new GameNetworkPacket( "spell_create" );
		packet.AddField( "mage_house", mageHouseId );
		packet.AddField( "libid", libraryId );
		packet.AddField( "count", count );
		packet.AddField( "optime", operationTime );
		_network.SendPacket( packet, null );
	}
	
	public void OnSpellCreateComplete( string libraryId, int mageHouseId, int operationTime ) {
		GameNetworkPacket packet = new GameNetworkPacket( "spell_create_complete" );
		packet.AddField( "mage_house", mageHouseId );
		packet.AddField( "libid", libraryId );
		packet.AddField( "optime", operationTime );
		_network.SendPacket( packet, null );
	}
	
	public void OnSpellUpgrade( string nextLibraryId, int operationTime ) {
		var packet = new GameNetworkPacket( "spell_upgrade" );
		packet.AddField( "libid", nextLibraryId );
		packet.AddField( "optime", operationTime );
		_network.SendPacket( packet, null );
	}
	
	public void OnSpellUpgradeComplete( string libraryId, int operationTime ) {
		var packet = new GameNetworkPacket( "spell_upgrade_complete" );
		packet.AddField( "libid", libraryId );
		packet.AddField( "optime", operationTime );
		_network.SendPacket( packet, null );
	}
	
	public void OnSpellUpgradeSpeedup( long real, int operationTime ) {
		GameNetworkPacket packet = new GameNetworkPacket( "spell_upgrade_speedup" );
		packet.AddField( "real", real );
		packet.AddField( "optime", operationTime );
		_network.SendPacket( packet, null );
	}
	
	/// <summary>
	/// The comparison uses the cleaned title, so a name that differs from the current one only by
	/// extra spaces sends nothing and shows no wait indicator. Otherwise the wait indicator stays
	/// up until handlerSaveResult runs.
	/// </summary>
	public void OnVillageRename( string newName ) {
		var title = getCleanedTitle( newName );
		
		if ( !title.Equals( Player.instance.villageTitle ) ) {
			Singleton<GameNetwork>.Instance.SendPacket( new SetTitle( title ), handlerSaveResult );
			GameGUI.instance.isPleaseWaitShown = true;
		}
	}

	/// <summary>
	/// The wait indicator is cleared first so that it goes away on both failure and success.
	/// </summary>
	private void handlerSaveResult( GameNetworkPacket packet, JsonData response ) {
		GameGUI.instance.isPleaseWaitShown = false;
		// Any present, non-null error_code ends here without changing the title. Codes 1 to 6 each
		// show their own localized message and reopen the rename box once the message is
		// dismissed; any other code returns with no message.
		if ( response.Keys.Contains( "error_code" ) && response[ "error_code" ] != null ) {
			switch ( response[ "error_code" ].ToString() ) {
			case "1":
				GameGUI.instance.MessageBox( Strings.instance.Get( "VILLAGE_TITLE_ERROR_1" ), handlerRenameFailedMessageShown );
				break;
			case "2":
				GameGUI.instance.MessageBox( Strings.instance.Get( "VILLAGE_TITLE_ERROR_2" ), handlerRenameFailedMessageShown );
				break;
			case "3":
				GameGUI.instance.MessageBox( Strings.instance.Get( "VILLAGE_TITLE_ERROR_3" ), handlerRenameFailedMessageShown );
				break;
			case "4":
				GameGUI.instance.MessageBox( Strings.instance.Get( "VILLAGE_TITLE_ERROR_4" ), handlerRenameFailedMessageShown );
				break;
			case "5":
				GameGUI.instance.MessageBox( Strings.instance.Get( "VILLAGE_TITLE_ERROR_5" ), handlerRenameFailedMessageShown );
				break;
			case "6":
				GameGUI.instance.MessageBox( Strings.instance.Get( "VILLAGE_TITLE_ERROR_6" ), handlerRenameFailedMessageShown );
				break;
			}

			return;
		}

		// The stored title is read from the SetTitle packet that was sent, not from the response.
		// The GUI and then the OnVillageRenamed event are told, in that order.
		Player.instance.villageTitle = ( packet as SetTitle ).title;
        GameGUI.instance.OnVillageRenamed();
        GameEventAggregator.OnVillageRenamed.Push(new GameEventArgs<string>(Player.instance.villageTitle));
	}

	/// <summary>
	/// Passed as the message box callback, so the player returns to the rename dialog after reading
	/// the error.
	/// </summary>
	private void handlerRenameFailedMessageShown() {
		GameGUI.instance.VillageRenameBox();
	}

	/// <summary>
	/// Input must not be null. Only the space character is handled, not tabs or other whitespace.
	/// </summary>
	private string getCleanedTitle( string input ) {
		string slice = input;

		while ( slice.Length > 0 && slice.Substring( 0, 1 ) == " ") {
			slice = slice.Substring( 1 );
		}

		while ( slice.Length > 0 && slice.Substring( slice.Length - 1, 1 ) == " " ) {
			slice = slice.Substring( 0, slice.Length - 1 );
		}

		// Replace works on pairs that don't overlap, so runs longer than two need several passes.
		// For example, "  My   Town " trims to "My   Town", the first pass gives "My  Town" and
		// the second gives "My Town".
		while ( slice.IndexOf( "  " ) >= 0 ) {
			slice = slice.Replace( "  ", " " );
		}

		return slice;
	}
}
