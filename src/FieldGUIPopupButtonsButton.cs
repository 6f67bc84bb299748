/*
 * One action button view. Its click is forwarded to the callback given at creation, and a resource
 * icon and amount are shown when the data's resource key is coins, food or real. While that
 * resource section is shown, Update polls the data's value each frame and rewrites the amount when
 * it changes.
 */
using UnityEngine;
using UnityEngine.UI;
using System;


public class FieldGUIPopupButtonsButton: MonoBehaviour {

	[SerializeField] 
	private Button          _button;
	[SerializeField] 
	private Text            _text;
	[SerializeField] 
	private Text            _textResource;
	[SerializeField] 
	private Image           _imageResource;
	[SerializeField] 
	private GameObject      _objectResource;
	
	
	private FieldGUIPopupButtonData     _data;
	private Action<FieldGUIPopupButtonsButton>    _callback;
	private bool                        _isExtended;
	private long                        _value;
	
	
	private void Update() {
		
		// Only buttons with a resource section track value, because other buttons have no amount
		// label.
		if (_isExtended == true) {
			if (_value != _data.value) {
				_value                  = _data.value;
				_textResource.text      = _value.ToString();
			}
		}
	}
	
	/// <summary>
	/// Called once, when the button is instantiated.
	/// </summary>
	public void OnCreate(Action<FieldGUIPopupButtonsButton>    callack) {
		_callback                       = callack;
		
		_value                          = 0;
		_isExtended                     = true;
	}

	/// <summary>
	/// OnShow and OnHide must be paired. Calling OnShow twice without OnHide would add a second
	/// listener, and one click would then call the callback twice.
	/// </summary>
	public void OnShow() {
		_button.onClick.AddListener(HandlerButtonClick);
	}

	public void OnHide() {
		_button.onClick.RemoveListener(HandlerButtonClick);
	}
	
	private void HandlerButtonClick() {
		if (_callback != null) {
			_callback(this);
		}
	}

	public FieldGUIPopupButtonData data {

		set {

			// The resource key picks the icon. Any other key, including null, hides the resource
			// section and stops Update from polling value.
			_data                           = value;
			
			if (_data != null) {

				_text.text                      = _data.text;
				
				Sprite                          sprite  = null;
				if (_data.resource == "coins") {
					sprite                          = Singleton<SerializedSpritesList>.Instance.coinsIcon;
				}
				else if (_data.resource == "food") {
					sprite                          = Singleton<SerializedSpritesList>.Instance.foodIcon;
				}
				else if (_data.resource == "real") {
					sprite                          = Singleton<SerializedSpritesList>.Instance.realIcon;
				}
				
				_isExtended                     = sprite != null;
				// SetActive is called only when the state actually changes.
				if (_isExtended != _objectResource.activeSelf) {
					_objectResource.SetActive(_isExtended);
				}
				
				if (_isExtended == true) {
					
					_value                          = _data.value;

					_textResource.text              = _value.ToString();
					_imageResource.sprite           = sprite;
				}
			}
			else {
				
				// Null data blanks the label and hides the resource section.
				_text.text                      = string.Empty;
				
				_isExtended                     = false;
				_objectResource.SetActive(_isExtended);
			}
		}
		
		get {
			return _data;
		}
	}
}
