/*
 * A popup offering to buy missing coins, food and opals at a quick price. Initialize shows a row
 * for each recognised resource in the offers, sums their prices onto the buy button and starts the
 * show animation. Buy or Close records the choice in _okClicked and starts hiding.
 * OnMessageBoxHide then closes the window through WindowManager and pushes either a confirm event
 * carrying the offers or a cancel event.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class NeedResourcesPopup : AbstractWindow
{
	[SerializeField]
	private Text _txtBig;

	[SerializeField]
	private Button _btnBuy;

	[SerializeField]
	private Button _btnClose;

	[SerializeField]
	private Text _totalPriceOnButton;

	[SerializeField]
	private GameObject _resourceGold;

	[SerializeField]
	private GameObject _resourceFood;

	[SerializeField]
	private GameObject _resourceOpals;

	[SerializeField]
	private Text _goldAmount;

	[SerializeField]
	private Text _foodAmount;

	[SerializeField]
	private Text _opalsAmount;

	private List<ExtraResourcesQuickOffer> _offers;

	private Animator _animator;

	private bool _okClicked;

	public void Awake()
	{
		_animator = GetComponent<Animator>();
	}

	public void Initialize(List<ExtraResourcesQuickOffer> offers)
	{
		_offers = offers;
		long num = 0L;
		// All rows start hidden so rows from an earlier call do not stay visible.
		_resourceFood.SetActive(false);
		_resourceGold.SetActive(false);
		_resourceOpals.SetActive(false);
		// For example, coins at quick price 30 and food at 20 show those two rows and put 50 on
		// the button. An offer with any other resource name adds no row and no price.
		foreach (ExtraResourcesQuickOffer offer in offers)
		{
			if (offer.resource == "coins")
			{
				_resourceGold.gameObject.SetActive(true);
				_goldAmount.text = offer.amount.ToString();
				num += offer.quickPrice;
			}
			else if (offer.resource == "food")
			{
				_resourceFood.gameObject.SetActive(true);
				_foodAmount.text = offer.amount.ToString();
				num += offer.quickPrice;
			}
			else if (offer.resource == "opals")
			{
				_resourceOpals.gameObject.SetActive(true);
				_opalsAmount.text = offer.amount.ToString();
				num += offer.quickPrice;
			}
		}
		_totalPriceOnButton.text = num.ToString();
		_animator.SetBool("Visible", true);
	}

	public void HandlerBuyClick()
	{
		_okClicked = true;
		_animator.SetBool("Visible", false);
	}

	public void HandlerCloseClick()
	{
		_okClicked = false;
		_animator.SetBool("Visible", false);
	}

	public void OnMessageBoxHide()
	{
		Singleton<WindowManager>.Instance.CloseWindow();
		if (_okClicked)
		{
			GUIEventAggregator.ClickConfirmBuyExtraResources.Push(new Assets.Scripts.Utils.GameEvents.GameEventArgs<List<ExtraResourcesQuickOffer>>(_offers));
		}
		else
		{
			GUIEventAggregator.ClickCancelExtraResources.Push(new Assets.Scripts.Utils.GameEvents.GameEventArgs());
		}
	}

	public void OnMessageBoxShow()
	{
	}
}
