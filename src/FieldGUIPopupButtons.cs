/*
 * Holds the data for one action button and manages a pooled list of button views inside one popup.
 * FieldGUIPopupButtonData carries an object id, an action type, a label, an optional resource key
 * and a value, and is built through the constructors or the Collect and Upgrade factories.
 * FieldGUIPopupButtons takes button views from its own stack cache, or instantiates them, when
 * AddButton is called, and returns them all on ClearButtons. Each view is created with
 * HandlerButtonTap as its callback, so a tap pushes that button's data as a
 * ClickFieldGUIPopupButton event.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using System.Collections.Generic;
using Assets.Scripts.Utils.GameEvents;



public class FieldGUIPopupButtonData {

    public enum ACTION_TYPE {

        COLLECT,
        UPGRADE,
        UPGRADE_UNITS,
        HIRE_UNITS,
        VIEW_ARMY,
        RESEARCH_SPELLS,
        OK,
        CANCEL,
        SPEEDUP_BUILDING,
        SPEEDUP_HIRING,
        BUY_TERRITORY,

        SELECT_FENCE_ROW,
        SELECT_FENCE_SINGLE,
        SWITCH_FENCE_ROW_DIRECTION,
        ROTATE_FENCE_ROW,
    };




	/// <summary>
	/// Id of the field object the action applies to.
	/// </summary>
	public int						oid             {get;private set;}
	public string					text            {get;private set;}
	public string					resource        {get;private set;}
	public ACTION_TYPE              actionType      {get;private set;}
    public int operationTime { get; set; }
    public Price[]                  Price       { get; private set; }
    public Discounts.Discount       discount    { get; private set; }
    /// <summary>
    /// Amount shown beside the resource icon. A button view polls this field each frame, so
    /// changing it after display updates the label.
    /// </summary>
    public long value;
	
	public int                      valueX;
	public int                      valueY;

	/// <summary>
	/// Leaves resource null, so a button built this way and not given one by a factory shows no
	/// resource icon.
	/// </summary>
	public FieldGUIPopupButtonData() {}
	
	public FieldGUIPopupButtonData(int oid, ACTION_TYPE actionType, string text) {

		this.actionType                 = actionType;
		this.oid                        = oid;
		this.text                       = text;
		this.resource                   = string.Empty;
		this.value                      = 0;
	
		valueX                          		= 0;
		valueY                          		= 0;
	}
	
	public FieldGUIPopupButtonData(int oid, ACTION_TYPE actionType, string text, string resource) {

		this.actionType                 = actionType;
		this.oid                        = oid;
		this.text                       = text;
		this.resource                   = resource;
		this.value                      = 0;

		valueX                          		= 0;
		valueY                          		= 0;
	}

    /// <summary>
    /// A collect button with a resource key. The key picks an icon only when it is coins, food or
    /// real.
    /// </summary>
    public static FieldGUIPopupButtonData CollectButtonData(int objectId, string resource)
    {
        FieldGUIPopupButtonData buttonData = new FieldGUIPopupButtonData();
        buttonData.oid = objectId;
        buttonData.actionType = FieldGUIPopupButtonData.ACTION_TYPE.COLLECT;
        buttonData.text = Strings.Get("UI_BOTTOMBAR_COLLECT");
        buttonData.resource = resource;

        return buttonData;
    }

    /// <summary>
    /// resource stays null here, so the button view shows no resource section for an upgrade
    /// button, and the price travels only in Price.
    /// </summary>
    public static FieldGUIPopupButtonData UpgradeButtonData(int objectId, Price[] price, Discounts.Discount dsc = null)
    {
        FieldGUIPopupButtonData buttonData = new FieldGUIPopupButtonData();
        buttonData.oid = objectId;
        buttonData.actionType = FieldGUIPopupButtonData.ACTION_TYPE.UPGRADE;
        buttonData.text = Strings.Get("UI_BOTTOMBAR_UPGRADE");
        buttonData.Price = price;
        buttonData.discount = dsc;

        return buttonData;
    }
}




public class FieldGUIPopupButtons: MonoBehaviour {

	[SerializeField] private RectTransform	_container;

	/// <summary>
	/// Buttons currently shown. ClearButtons drains this stack into _cacheOfButtons.
	/// </summary>
	private Stack<FieldGUIPopupButtonsButton>     _buttons;
	/// <summary>
	/// Hidden, deactivated buttons kept for reuse across ShowButtonsPopup calls.
	/// </summary>
	private Stack<FieldGUIPopupButtonsButton>     _cacheOfButtons;



	/// <summary>
	/// Must run before AddButton or ClearButtons, which use both stacks.
	/// </summary>
	public void OnCreate() {

		_buttons                    = new Stack<FieldGUIPopupButtonsButton>();
		_cacheOfButtons             = new Stack<FieldGUIPopupButtonsButton>();
	}



	public void ClearButtons() {

		FieldGUIPopupButtonsButton     button  = null;

		while (_buttons.Count > 0) {
			button                      = _buttons.Pop();
			ReturnButtonToCache(button);
		}
	}

	/// <summary>
	/// The button is parented under _container and activated before its data is set.
	/// </summary>
	public void AddButton(FieldGUIPopupButtonData buttonData) {
		
		FieldGUIPopupButtonsButton     button  = GetButtonFromCache(_container);
		button.data                            = buttonData;
		_buttons.Push(button);
	}

	/// <summary>
	/// Receives taps from every button in this popup and forwards the tapped button's data.
	/// </summary>
	private void HandlerButtonTap(FieldGUIPopupButtonsButton button) {

		GUIEventAggregator.ClickFieldGUIPopupButton.Push(
			new GameEventArgs<FieldGUIPopupButtonData>(button.data)
		);
	}



	/// <summary>
	/// OnCreate runs only for new instances, so the callback is bound once. OnShow runs on every
	/// fetch, paired with OnHide in ReturnButtonToCache, so each button has one click listener
	/// while shown.
	/// </summary>
	private FieldGUIPopupButtonsButton GetButtonFromCache(Transform parent) {

		FieldGUIPopupButtonsButton button  = null;

		if (_cacheOfButtons.Count > 0) {
			button                          = _cacheOfButtons.Pop();
		}
		else {	
			GameObject              go      = (GameObject )Instantiate(Singleton<PrefabsList>.Instance.fieldObjectActionBarButton);
			button                          = go.GetComponent<FieldGUIPopupButtonsButton>();

			button.OnCreate(HandlerButtonTap);
		}

		button.gameObject.transform.SetParent(parent, false);
		button.gameObject.SetActive(true);
		
		button.OnShow ();

		return button;
	}

	/// <summary>
	/// Deactivating hides the button, but its parent stays under _container.
	/// </summary>
	private void ReturnButtonToCache(FieldGUIPopupButtonsButton button) {
		
		button.OnHide();
		button.gameObject.SetActive(false);
		
		_cacheOfButtons.Push(button);

	}
}
