/*
 * Fills one row of a clan battles list. OnCreate sets both players' names and levels and hides
 * every result widget, the attack button included. SetBattleDetails later reveals the result
 * block, stars and winner highlight when statistics are enabled. The attack button appears only
 * through ShowAttackButton, and pressing it closes the current window before opening the attack
 * panel.
 */
using Clans;
using UnityEngine;
using UnityEngine.UI;

public class BattlesListEntry : MonoBehaviour
{
    [SerializeField] private Text _player1Name;
    [SerializeField] private Text _player2Name;
    [SerializeField] private Text _player1Level;
    [SerializeField] private Text _player2Level;
    [SerializeField] private Image _star1;
    [SerializeField] private Image _star2;
    [SerializeField] private Image _star3;
    [SerializeField] private Transform _resultsBlock;
    [SerializeField] private Transform _pts1block;
    [SerializeField] private Transform _pts2block;
    [SerializeField] private Text _percents;
    [SerializeField] private Text _points1;
    [SerializeField] private Text _points2;
    [SerializeField] private Image _p1winnerHilight;
    [SerializeField] private Image _p2winnerHilight;
    [SerializeField] private Button _buttonAttack;

    public void OnCreate(string p1title, string p2title, int p1level, int p2level)
    {
        _player1Name.text = p1title;
        _player2Name.text = p2title;
        _player1Level.text = p1level.ToString();
        _player2Level.text = p2level.ToString();

        _resultsBlock.gameObject.SetActive(false);
        _p1winnerHilight.gameObject.SetActive(false);
        _p2winnerHilight.gameObject.SetActive(false);
        _star1.gameObject.SetActive(false);
        _star2.gameObject.SetActive(false);
        _star3.gameObject.SetActive(false);
        _pts1block.gameObject.SetActive(false);
        _pts2block.gameObject.SetActive(false);
        _buttonAttack.gameObject.SetActive(false);
    }

    /// <summary>
    /// The top window is closed first, then the attack panel opens with a null argument.
    /// </summary>
    public void HandlerAttackButton()
    {
        Singleton<WindowManager>.Instance.CloseWindow();
        GameGUI.instance.ShowAttackPanel(null);
    }

    public void ShowAttackButton(bool show)
    {
        _buttonAttack.gameObject.SetActive(show);
    }

    /// <summary>
    /// Does nothing when statistics are disabled, so the row keeps the hidden state OnCreate gave
    /// it.
    /// </summary>
    public void SetBattleDetails(ClanBattleData battle)
    {
        if (battle.enableStatistics)
        {
            ShowAttackButton(false);
            _resultsBlock.gameObject.SetActive(true);
            _percents.text = battle.percents.ToString() + "%";
            if (battle.stars > 0)
            {
                _star1.gameObject.SetActive(true);
                _star2.gameObject.SetActive(battle.stars > 1);
                _star3.gameObject.SetActive(battle.stars == 3);

                _p1winnerHilight.gameObject.SetActive(true);
                _pts1block.gameObject.SetActive(true);
                _points1.text = battle.stars.ToString();
            }
            else
            {
                // Zero or negative stars count as a loss for player 1, so only player 2's
                // highlight turns on and neither points block is shown.
                _p2winnerHilight.gameObject.SetActive(true);
            }
        }
    }
}
