/*
 * Loads the player's own state from the server. OnStart sends a "load" packet, OnUpdate eases the
 * progress bar toward 1 while waiting, and the response handler parses the reply and ends with
 * Done, or with Error on any exception. Parsing fills Profile, RevengeList, Objects, ArmyItems and
 * MaxObjectId, hands other sections to their managers, and bundles the results into data.
 */
#region Imports
using System;
using System.Collections;
using System.Collections.Generic;

using LitJson;

using Library;
using Network.Packets;
using Clans;
using Data;
using Utils.JSON;
using Loader.Processes;
#endregion

namespace Loader.Processes
{
public class PlayerDataLoadProcess : Process
{
	#region Variables
	private GameNetwork _network;
	private string _userId;
	private PlayerResponseData _data;
	#endregion

	#region Constructor methods
	/// <summary>
	/// Both arguments may be left null; OnStart then fills them from the shared network instance
	/// and the debug player id.
	/// </summary>
	public PlayerDataLoadProcess( GameNetwork network = null, string userId = null ) : base( 1.0f )
	{
		_network = network;
		_userId = userId;
	}
	#endregion

	#region Properties
	public ProfileData Profile{ get; private set; }
	public RevengeList RevengeList{ get; private set; }
	public int MaxObjectId{ get; private set; }
	public ObjectData[] Objects{ get; private set; }
	public ArmyItemData[] ArmyItems{ get; private set; }

	public override string Name{ get{ return "Player data loading"; } }

	public PlayerResponseData data{ get{ return _data; } }
	#endregion

	#region Process methods

	public override void OnStart()
	{
		if( _network == null )
		{
			_network = GameNetwork.Instance;
		}
		if( _userId == null )
		{
			_userId = GlobalParams.DEBUG_PLAYER_ID;
		}

		GameNetworkPacket packet = new GameNetworkPacket( "load" );
		_network.SendPacket( packet, HandlerLoadProfileResponse );
	}

	public override void OnUpdate()
	{
		// Closes a fixed fraction of the remaining gap each update, so progress approaches 1 but
		// never reaches it; with weight 1 ProgressSpeed is 50, giving 0.02, then 0.0396, and so
		// on.
		Progress += (1.0f - Progress) / ProgressSpeed;
	}

	private void HandlerLoadProfileResponse( GameNetworkPacket packet, JsonData response )
	{
		try
		{
		
			ParseResponse( packet, response );

			Done();
		}
		catch( Exception e )
		{
			// Any failure while parsing, including a server "error" key or an unparsable number,
			// lands here and turns into Error instead of leaving the network callback.
			UnityEngine.Debug.LogError( e.Message );
			UnityEngine.Debug.LogError( e.StackTrace );

			Error();
		}
	}

	private void ParseResponse( GameNetworkPacket packet, JsonData response )
	{
		ICollection<string> _keys = response.Keys;

		if( _keys.Contains("error") )
		{
			throw new Exception( response["error"].ToString() );
		}

		HiringQueueProcessData[] queue = null;

		LibraryContainer library = LibraryContainer.instance;
		
		LibraryItem item = null;

		// Besides malformed hiring-queue or unit-level entries, only a missing profile or objects
		// section fails the load; the other sections fall back to empty arrays, null or defaults.
		if( !_keys.Contains("profile") || !response["profile"].IsObject )
		{
			throw new Exception( "Profile data not found" );
		}
		Profile = ParseProfileData( response["profile"] );

		if( _keys.Contains("revenge_list") && response["revenge_list"].IsArray )
		{
			RevengeList = new RevengeList( response["revenge_list"] );
		}

		// Clan, mission, tournament, message, discount and offer managers are updated as their
		// sections are read, so if a later check throws they keep what they were already given.
		ClansManager.Instance.ParseClansData( response );
		
		if( !_keys.Contains("objects") )
		{
			throw new Exception( "Objects data not found" );
		}
		// ParseObjects also sets MaxObjectId, which is passed into the final PlayerResponseData.
		Objects = ParseObjects( response["objects"] );

		if( response.Keys.Contains("units") && response["units"].IsObject )
		{
			ArmyItems = ParseUnitsData( response["units"] );
		}
		else
		{
			ArmyItems = new ArmyItemData[0];
		}

		if( _keys.Contains("locations") && response["locations"].IsObject )
		{
			ParseLocationsData( response["locations"] );
		}

		if( _keys.Contains("missions") && response["missions"].IsObject )
		{
			Game.missions.LoadProgress( response["missions"] );
		}
		else
		{
			Game.missions.LoadProgress( null );
		}
		
		if( _keys.Contains("tournaments") )
		{
			TournamentsManager.Instance.ParseTournaments( response["tournaments"], true );
		}

		// Hiring-queue keys have the form "id:field": for id 7, "7:time" holds the time, "7:order"
		// a comma list of library ids, and "7:a" the count for id a, all as strings.
		if( _keys.Contains("units_queue") && response["units_queue"].IsObject )
		{
			JsonData data = response["units_queue"];
			ICollection<string> data_keys = data.Keys;

			string[] keys = null;
			List<string> parsed_keys = new List<string>();
			foreach( string key in data_keys )
			{
				keys = key.Split( ':' );

				// Keys with no colon or more than one are skipped; parsed_keys keeps each distinct
				// queue id once, in the order first seen.
				if( keys.Length == 2 )
				{
					// Может быть несколько записей в очереди, но все они идут подряд
					// Т.е. если 3-я запись в очереди начинается, то первые 2 записи завершены
					if( !parsed_keys.Contains( keys[0] ) ) parsed_keys.Add( keys[0] );
				}
			}


			queue = new HiringQueueProcessData[parsed_keys.Count];
			int queue_index = 0;
			
			foreach( string id in parsed_keys )
			{
				int queue_time = 0;
				string[] order_ids = null;
				
				LibraryItem[] queue_items = null;
				int[] queue_items_count = null;

				string key = id + ":time";
				if( !data_keys.Contains(key) || !data[key].IsString )
				{
					throw new Exception( "Incorrect army queue time" );
				}
				queue_time = int.Parse( data[key].ToString() );

				key = id + ":order";
				if( !data_keys.Contains(key) || !data[key].IsString )
				{
					throw new Exception( "Incorrect army queue order" );
				}
				string order_ids_str = data[key].ToString();
				order_ids = order_ids_str.Split( ',' );
				// Splitting an empty order string yields one empty element, so this test treats ""
				// as a queue entry with no items while accepting any non-empty list.
				if( order_ids.Length > 1 || (order_ids.Length == 1 && order_ids[0].Length > 0) )
				{
					queue_items = new LibraryItem[order_ids.Length];
					queue_items_count = new int[order_ids.Length];

					for( int j = 0; j < order_ids.Length; j++)
					{
						item = library.GetItemById( order_ids[j] );
						key = id + ":" + order_ids[j];
						if( item == null || !data_keys.Contains(key) || !data[key].IsString )
						{
							throw new Exception( "Incorrect army queue" );
						}

						queue_items[j] = item;
						queue_items_count[j] = int.Parse( data[key].ToString() );
					}
				}
				else
				{
					queue_items = new LibraryItem[0];
					queue_items_count = new int[0];
				}

				// Example: "7:time"="120", "7:order"="a,b", "7:a"="3", "7:b"="1" gives id 7, time
				// 120, items [a, b] and counts [3, 1]; a non-numeric id makes int.Parse throw and
				// the load fail.
				queue[queue_index++] = new HiringQueueProcessData( int.Parse(id), queue_time, queue_items, queue_items_count );
			}
		}
		else
		{
			queue = new HiringQueueProcessData[0];
		}

		UnitsActualLevelsData unitsActualLevelsData = null;

		if( _keys.Contains("units_level") && response["units_level"].IsObject )
		{
			JsonData unitsLevelData = response["units_level"];
			ICollection<string> data_keys = unitsLevelData.Keys;
			var unitsRefDict = new Dictionary<string, LibraryItem>(unitsLevelData.Count);

			var unitId = String.Empty;

			// Each key maps to a unit library id; an empty id or one unknown to the library fails
			// the load, otherwise the key is recorded against its library item.
			foreach( string key in data_keys )
			{
				unitId = JSONHelper.GetStringParamAuto(unitsLevelData, key, String.Empty);
				if( string.IsNullOrEmpty(unitId) )
				{
					throw new Exception( "Incorrect unit level data" );
				}

				item = library.GetItemById( unitId );	
				if( item == null )
				{
					throw new Exception( "Incorrect unit in unit levels data" );
				}

				unitsRefDict.Add(key, item);
			}

			unitsActualLevelsData = new UnitsActualLevelsData(unitsRefDict);
		}

		MessageManager.Instance.PeriodicUpdateEnabled 	= false;

		MessageManager.Instance.Init( response );
		
		Game.Instance.Discounts.ParseDiscountsData( response );
		Game.Instance.Offers.ParseOffersData( response );

		bool canSendFreeMana = false;
		if (_keys.Contains("can_send_free_mana"))
		{
			canSendFreeMana = JSONHelper.GetBoolParam(response, "can_send_free_mana");
		}

		_data = new PlayerResponseData( Profile, RevengeList, Objects, ArmyItems, queue, MaxObjectId, unitsActualLevelsData, canSendFreeMana );
	}

	/// <summary>
	/// Accepts only a JSON object keyed by object id, and raises MaxObjectId from MAX_SYSTEM_OID to
	/// the largest oid seen.
	/// </summary>
	protected override ObjectData[] ParseObjects( JsonData objectsData )
	{
		ObjectData[] objects;
		LibraryContainer library = LibraryContainer.instance;
		
		MaxObjectId = GlobalParams.MAX_SYSTEM_OID;
		
		if( objectsData.IsObject )
		{
			ICollection<string> keys = objectsData.Keys;
			objects = new ObjectData[keys.Count];

			int index = 0;
			int backOrderIndex = objects.Length - 1;
			
			foreach( string key in keys )
			{
				ObjectData objectData = CreateObjectData( int.Parse(key), objectsData[key], library );
				if( MaxObjectId < objectData.oid )
				{
					MaxObjectId = objectData.oid;
				}
				// Objects being built or upgraded fill the array from the end, the rest from the
				// start: keys A idle, B building, C idle, D upgrading give [A, C, D, B].
				if( objectData.state == BuildingState.Building || objectData.state == BuildingState.Upgrading )
				{
					objects[backOrderIndex--] = objectData;
				}
				else
				{
					objects[index++] = objectData;
				}
			}
		}
		else
		{
			throw new Exception( "Uknown objects data type" );
		}
		
		return objects;
	}

	/// <summary>
	/// Each key is a library id and each value a count read through ToString and int.Parse; an
	/// unknown id fails the whole load.
	/// </summary>
	protected ArmyItemData[] ParseUnitsData( JsonData unitsData )
	{
		LibraryContainer library = LibraryContainer.instance;

		ICollection<string> keys = unitsData.Keys;
		int index = 0;
		ArmyItemData[] units = new ArmyItemData[keys.Count];
		
		foreach( string key in keys )
		{
			LibraryItem item = library.GetItemById( key );
			if( item == null )
			{
				throw new Exception( "Library item for army not found " + key );
			}
			units[index++] = new ArmyItemData( item, int.Parse(unitsData[key].ToString()) );
		}

		return units;
	}

	protected void ParseLocationsData( JsonData locationsData )
	{
		WorldMap worldMap = WorldMap.instance;
		
		ICollection<string> keys = locationsData.Keys;
		
		// Инициализация состояния добавленных карт
		foreach( string key in keys )
		{
			// Each value is a "|"-separated string: field 0 is the star count, and fields 3 and 4,
			// when present, are the next star regeneration and max times, defaulting to 0; fields
			// 1 and 2 are not read here.
			string[] data = locationsData[key].ToString().Split('|');
			int stars = int.Parse( data[0] );
			WorldMapItem.State state = WorldMapItem.State.Opened;
			
			// No stars leaves the location Opened, exactly 3 gives CompletedFinal, and any other
			// positive count gives Completed; "2|0|0|900" becomes Completed with regeneration time
			// 900 and max time 0.
			if( stars > 0 )
			{
				if( stars == 3 )
				{
					state = WorldMapItem.State.CompletedFinal;
				}
				else
				{
					state = WorldMapItem.State.Completed;
				}
			}

			long nextStarsRegenerationTime = data.Length < 4 ? 0 : long.Parse( data[3] );
			long nextStarsMaxTime = data.Length < 5 ? 0 : long.Parse( data[4] );

			worldMap.ChangeLocationState( key, state, stars, nextStarsRegenerationTime, nextStarsMaxTime );
		}
	}

	#endregion
}
}
