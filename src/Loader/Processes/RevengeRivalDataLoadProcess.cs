/*
 * Loads a revenge rival: OnStart sends a Revenge packet with the victim and the current Unix time
 * instead of the base request, and the inherited handler parses the reply.
 */
using Network.Packets;

namespace Loader.Processes
{
public class RevengeRivalDataLoadProcess : RivalDataLoadProcess
{
	#region Variables
	private readonly string _victim;
	#endregion

	public RevengeRivalDataLoadProcess( GameNetwork network, string victim ) : base( network, false )
	{
		_victim = victim;
	}

	public override void OnStart()
	{
		var packet = new Revenge(_victim, Game.time.GetUnixTimeInt32());
		_network.SendPacket( packet, HandlerLoadProfileResponse );
	}
}
}
