/*
 * Shows the village title, the level and a finish button on the visit screen. Show adds the
 * button's click listener and Hide removes it, and both are guarded by isShowed so the listener is
 * never added twice. A click plays a sound and pushes ClickGoHomeButton.
 */
using Assets.Scripts.Utils.GameEvents;
using UnityEngine;
using UnityEngine.UI;

public class GameplayGUIVisit : MonoBehaviour
{
    [Header("Player Info")]
    [SerializeField]
    private Text _textVillageTitle;
    [SerializeField]
    private Text _textVillageLevel;

    [Header("Button Home")]
    [SerializeField]
    private Button _buttonGoHome;
    [SerializeField]
    private Text _buttonLabel;

    public bool isShowed { get; private set; }

    public void OnCreate()
    {
        isShowed = false;

        // The label text is set once here, not on each Show.
        _buttonLabel.text = Strings.Get("FINISH");
    }
    
    public void Show()
    {
        if (!isShowed)
        {
            isShowed = true;
            gameObject.SetActive(true);

            _buttonGoHome.onClick.AddListener(HandlerOnClickButtonGoHome);

        }
    }

    public void Hide()
    {
        if (isShowed)
        {
            _buttonGoHome.onClick.RemoveListener(HandlerOnClickButtonGoHome);
            
            isShowed = false;
            gameObject.SetActive(false);
        }
    }

    private void HandlerOnClickButtonGoHome()
    {
        Singleton<AudioManager>.Instance.PlayClick();

        GUIEventAggregator.ClickGoHomeButton.Push(GameEventArgs.Empty);
    }

    public string villageTitle
    {
        get { return _textVillageTitle.text; }
        set { _textVillageTitle.text = value; }
    }

    public string villageLevel
    {
        get { return _textVillageLevel.text; }
        set { _textVillageLevel.text = value; }
    }

}
