/*
 * Read-only record of one placed object: oid, library item, x and y position, building state,
 * operation time, remaining value and territory flag, all fixed by the constructor.
 */
using UnityEngine;

public class ObjectData 
{
	public ObjectData(int oid, LibraryItem libraryItem, int x, int y, BuildingState state, int operationTime, int remain, bool territory) 
	{
		this.oid = oid;
		this.libraryItem = libraryItem;
		this.x = x;
		this.y = y;
		this.state = state;
		this.operationTime = operationTime;
		this.remain = remain;
		this.territory = territory;
	}

	public int oid { get; private set; }

	public LibraryItem libraryItem { get; private set; }

	public int x { get; private set; }

	public int y { get; private set; }

	public BuildingState state { get; private set; }

	public int operationTime { get; private set; }

	public int remain { get; private set; }

	public bool territory { get; private set; }
}
