/*
 * Shows a small bubble over a field object, as a resource icon when the value names one and as
 * plain text otherwise. A click plays the click sound and reports the object's id through
 * GUIEventAggregator.
 */
using UnityEngine;
using UnityEngine.UI;
using Assets.Scripts.Utils.GameEvents;


public class FieldGUIPopupBubble: MonoBehaviour {
	
	[SerializeField] private Image           _image;
	[SerializeField] private Text            _text;

	private FieldGUIPopupData   _data;


	
	public void OnCreate() {
		_data                   = null;

		_image.sprite           = null;
	}

	
	
	/// <summary>
	/// When a sprite is found for value, only the image is shown. When none is found, only the text
	/// is shown, with value as its content. Assigning null stores it and leaves the visuals
	/// unchanged.
	/// </summary>
	public FieldGUIPopupData data {

		set {

			_data               = value;
			
			if (_data != null) {

				Sprite          sprite  = Singleton<SerializedSpritesList>.Instance.GetResourceIcon(_data.value);
				
				_image.enabled          = sprite != null;
				_text.enabled           = !_image.enabled;
				
				if (_image.enabled) {
					_image.sprite           = sprite;
				}
				else {
					_text.text              = _data.value;
				}
			}
		}
		
		get {
			return _data;
		}
	}



	/// <summary>
	/// Nothing is sent while no data is assigned.
	/// </summary>
	public void HandlerButtonClick() {

		if (_data != null) {

			Singleton<AudioManager>.Instance.PlayClick();

			GUIEventAggregator.ClickFieldGUIPopupBubble.Push(
				new GameEventArgs<int>(_data.objectId)
			);
		}
	}
}
