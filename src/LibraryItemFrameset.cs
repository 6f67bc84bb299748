/*
 * Immutable record of a frameset's id, frame offset and frame count, fixed by the constructor.
 */
using UnityEngine;

public class LibraryItemFrameset {

    public LibraryItemFrameset (string id, int offset, int count)
	{
		_id = id;
		_offset = offset;
		_count = count;
	}

	private string _id;
	public string id {
		get {
			return _id;
		}
	}

	private int _offset;
	public int offset {
		get {
			return _offset;
		}
	}

	private int _count;
	public int count {
		get {
			return _count;
		}
	}
}
