/*
 * Card that shows a library item's level, title and short description. Assigning null stores it
 * and leaves the texts unchanged.
 */
using UnityEngine;
using UnityEngine.UI;

public class FieldGUIPopupInfo: MonoBehaviour {
	
	[SerializeField] private Text       _textLevel;
	[SerializeField] private Text       _textTitle;
	[SerializeField] private Text       _textDescription;

	private LibraryItem                 _libraryItem;

	
	
	public void OnCreate() {

		_libraryItem                        = null;
	}

	
	
	public LibraryItem libraryItem {

		set {

			_libraryItem                        = value;
			
			if (_libraryItem != null) {
				
				_textLevel.text                     = _libraryItem.level.ToString();
				
				_textTitle.text                     = _libraryItem.title;
				_textDescription.text               = _libraryItem.shortDescription;
			}
		}
		
		get {
			return _libraryItem;
		}
	}
}
