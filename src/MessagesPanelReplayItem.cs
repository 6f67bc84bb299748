/*
 * Fills one row of the messages list from an attack or clan-war attack message, showing the rival,
 * loot figures, local time, star count and whether the defence was won or lost. OnAdd binds the
 * message and the two click callbacks. RefreshButtons, which also runs on every enable, shows the
 * replay button only when a replay callback exists, and the revenge button only for attack
 * messages that allow it. The button handlers pass this row back to whichever callback was bound.
 */
using GUI;

using UnityEngine;
using UnityEngine.UI;

#pragma warning disable 0649

public class MessagesPanelReplayItem : MonoBehaviour {

    [SerializeField] Text _textRival;
    [SerializeField] Text _textDescription;
    [SerializeField] Button _buttonReplay;
    [SerializeField] Button _buttonRevenge;

    [SerializeField] GameObject _background;
    [SerializeField] Image _star1;
    [SerializeField] Image _star2;
    [SerializeField] Image _star3;

    [SerializeField] Text _coins;
    [SerializeField] Text _food;
    [SerializeField] Text _morale;
    [SerializeField] Text _opals;
    [SerializeField] Text _percents;
    [SerializeField] Text _dateTime;
    [SerializeField] Text _battleResult;
    [SerializeField] Text _lbReplay;
    [SerializeField] Text _lbRevenge;

    Data.Messages.AbstractMessage _data;

    System.Action<MessagesPanelReplayItem> _onClickReplay;
    System.Action<MessagesPanelReplayItem> _onClickRevenge;

    void OnEnable() {
        RefreshButtons();
    }

    /// <summary>
    /// Either callback may be null, which hides its button.
    /// </summary>
    public void OnAdd(
        Data.Messages.AbstractMessage data,
        System.Action<MessagesPanelReplayItem> onClickReplay,
        System.Action<MessagesPanelReplayItem> onClickRevenge) {
        _data = data;
        _onClickReplay = onClickReplay;
        _onClickRevenge = onClickRevenge;

        _buttonReplay.gameObject.SetActive(_onClickReplay != null);

        // Message types other than these two leave the description text as it was.
        switch (_data.type) {
            case "attack":
                _textDescription.text = Strings.Get ("MESSAGE_ATTACK_ATTACKED");
                break;

            case "revenge":
                _textDescription.text = Strings.Get ("MESSAGE_ATTACK_AVENGED");
                break;
        }

        int stars = 0;
        // Messages of neither subclass leave stars at 0, so they show no stars and the won
        // background.
        if (data is Data.Messages.AttackMessage) {
            Data.Messages.AttackMessage item = (Data.Messages.AttackMessage)data;

            _buttonRevenge.gameObject.SetActive(item.canRevenge && _onClickRevenge != null);

            _percents.text = item.percents.ToString() + "%";
            _coins.text = item.coins.ToString();
            _food.text = item.food.ToString();
            _morale.text = item.morale.ToString();
            _opals.text = item.opals.ToString();

            _textRival.text = item.title;

            // item.time is seconds since the Unix epoch in UTC; it is converted to the device's
            // local time zone and shown as date above time on two lines.
            System.DateTime dt = new System.DateTime(1970, 1, 1, 0, 0, 0, 0, System.DateTimeKind.Utc);
            dt = dt.AddSeconds(item.time);
            dt = dt.ToLocalTime();

            _dateTime.text = dt.ToShortDateString() + "\n" + dt.ToShortTimeString();

            _onClickReplay = onClickReplay;

            stars = item.stars;
        } else if (data is Data.Messages.ClanWarAttackMessage) {
            // Clan-war rows never offer revenge, and only the percent and morale figures are
            // written; the coin, food and opal texts are not touched.
            _buttonRevenge.gameObject.SetActive(false);

            Data.Messages.ClanWarAttackMessage item = (Data.Messages.ClanWarAttackMessage)data;

            _percents.text = item.percents.ToString() + "%";
            _morale.text = item.morale.ToString();

            _textRival.text = "WAR: " + item.title;

            System.DateTime dt = new System.DateTime(1970, 1, 1, 0, 0, 0, 0, System.DateTimeKind.Utc);
            dt = dt.AddSeconds(item.time);
            dt = dt.ToLocalTime();

            _dateTime.text = dt.ToShortDateString() + "\n" + dt.ToShortTimeString();

            _onClickReplay = onClickReplay;

            stars = item.stars;
        }

        // Stars light cumulatively: star1 needs at least 1, star2 at least 2, and star3 exactly 3.
        // For example, 2 stars lights the first two and leaves the third off.
        _star1.sprite = stars != 0 ? Singleton<SerializedSpritesList>.Instance.StarOnSprite : Singleton<SerializedSpritesList>.Instance.StarOffSprite;
        _star2.sprite = stars < 2 ? Singleton<SerializedSpritesList>.Instance.StarOffSprite : Singleton<SerializedSpritesList>.Instance.StarOnSprite;
        _star3.sprite = stars != 3 ? Singleton<SerializedSpritesList>.Instance.StarOffSprite : Singleton<SerializedSpritesList>.Instance.StarOnSprite;

        // Any star earned by the attacker means this defence counts as lost.
        if (stars > 0) {
            // lose
            _background.GetComponent<Image>().sprite = Singleton<SerializedSpritesList>.Instance.mail_bg_lose;
            _battleResult.text = Strings.Get("DEFENCE_LOST");
            _battleResult.color = new Color(1f, 1f, 0f);
        } else {
            // win
            _background.GetComponent<Image>().sprite = Singleton<SerializedSpritesList>.Instance.mail_bg_win;
            _battleResult.text = Strings.Get("DEFENCE_WON");
            _battleResult.color = new Color(0f, 1f, 0f);
        }
    }

    /// <summary>
    /// Also re-reads both button captions from Strings each time it runs.
    /// </summary>
    public void RefreshButtons() {
        if (_data is Data.Messages.AttackMessage) {
            _buttonRevenge.gameObject.SetActive((_data as Data.Messages.AttackMessage).canRevenge && _onClickRevenge != null);
        }
        else if (_data is Data.Messages.ClanWarAttackMessage) {
            _buttonRevenge.gameObject.SetActive(false);
        }

        _buttonReplay.gameObject.SetActive(_onClickReplay != null);

        _lbReplay.text = Strings.Get("UI_MESSAGES_REPLAY");
        _lbRevenge.text = Strings.Get("UI_MESSAGES_REVENGE");
    }

    public void HandlerClickReplayButton() {
        if (_onClickReplay != null)
            _onClickReplay(this);
    }

    public void HandlerClickRevenge() {
        if (_onClickRevenge != null)
            _onClickRevenge(this);
    }

    public Data.Messages.AbstractMessage Data { get { return _data; } }
}
