/*
 * Read-only record of an upgrade: its library item, start time and speedup flag, all set in the
 * constructor.
 */
using UnityEngine;

public class UnitUpgradeData
{
	public UnitUpgradeData(LibraryItem libraryItem, int timeStart, bool speedup)
	{
        this.libraryItem = libraryItem;
        this.timeStart = timeStart;
		this.speedup = speedup;
	}
	
	public LibraryItem libraryItem { get; private set; }

	public int timeStart { get; private set; }
    
    public bool speedup { get; private set; }
}
