/*
 * Shows the end-of-war summary for two clans. Initialize plays the fade-in; draws both clans'
 * signs, names, levels and score; and picks the win or lose ribbon and sound from the current
 * clan's point of view. It also tallies each clan's successful attacks and summed damage from the
 * war's raw battle records. The OK button, wired in OnCreate, closes the window. Clan A always
 * fills the "1" widgets and clan B the "2" widgets, whichever side the current clan is on.
 */
using Clans;
using Data;
using Data.Messages;
using UnityEngine;
using UnityEngine.UI;

public class ClanWarResultPanel : AbstractWindow
{
    [SerializeField] private ClanSign _clanSign1;
    [SerializeField] private ClanSign _clanSign2;
    [SerializeField] private Text _clanName1;
    [SerializeField] private Text _clanName2;
    [SerializeField] private Text _count;
    [SerializeField] private Text _clanLevel1;
    [SerializeField] private Text _clanLevel2;
    [SerializeField] private GameObject _ribbonWin;
    [SerializeField] private GameObject _ribbonLose;
    [SerializeField] private Image _cup1;
    [SerializeField] private Image _cup2;

    [SerializeField] private Text _attacksTotal1;
    [SerializeField] private Text _attacksTotal2;
    [SerializeField] private Text _attacksSuccessful1;
    [SerializeField] private Text _attacksSuccessful2;
    [SerializeField] private Text _averageDamage1;
    [SerializeField] private Text _averageDamage2;
    [SerializeField] private Text _ratingChange1;
    [SerializeField] private Text _ratingChange2;

    [SerializeField] private Button _btnOk;
    [SerializeField] private Animator _animator;

    public override void OnCreate()
    {
        _btnOk.onClick.AddListener(() =>
        {
            Singleton<WindowManager>.Instance.CloseWindow();
        });
    }


    public void Initialize(ClanWarFinishedMessage msg, ClanWarData finishedWar)
    {
        _animator.Play("ClanwarResultFadeIn");

        // Both clans are looked up by id through the clans manager, and the lookups must succeed
        // since the following lines read their fields.
        var clanA = Singleton<ClansManager>.Instance.GetClanById(finishedWar.getClanAId());
        var clanB = Singleton<ClansManager>.Instance.GetClanById(finishedWar.getClanBId());

        // True when the current clan is clan B, the second side of the war.
        bool isCurrentClanAtWarWithPlayer = (clanB.id == Singleton<ClansManager>.Instance.CurrentClan.id);
        _clanSign1.DrawSign(clanA.icon);
        _clanSign2.DrawSign(clanB.icon);
        _clanName1.text = clanA.name;
        _clanName2.text = clanB.name;
        _count.text = finishedWar.getClanAPoints() + ":" + finishedWar.getClanBPoints();
        _clanLevel1.text = clanA.level.ToString();
        _clanLevel2.text = clanB.level.ToString();
        // A tie gives false. When the current clan is B the flag is flipped, so afterwards it
        // means the current clan won: points 2:3 with current clan B give false, flipped to true,
        // and a tie shows as a win for B.
        bool isClanAWinner = finishedWar.getClanAPoints() > finishedWar.getClanBPoints();
        if (isCurrentClanAtWarWithPlayer)
        {
            isClanAWinner = !isClanAWinner;
        }
      
        _ribbonWin.gameObject.SetActive(isClanAWinner);
        _ribbonLose.gameObject.SetActive(!isClanAWinner);

        if (isClanAWinner)
        {
            Singleton<AudioManager>.Instance.PlayClanwarWin();
        }
        else
        {
            Singleton<AudioManager>.Instance.PlayClanwarLose();
        }

        // Shows only when clan A strictly out-scored clan B: current clan A won, or current clan B
        // lost.
        _cup1.gameObject.SetActive((isClanAWinner && !isCurrentClanAtWarWithPlayer) || (!isClanAWinner && isCurrentClanAtWarWithPlayer));
        // Shows whenever clan A did not strictly win, so on a tie only clan B's cup is visible.
        _cup2.gameObject.SetActive(isClanAWinner == isCurrentClanAtWarWithPlayer || (!isClanAWinner && !isCurrentClanAtWarWithPlayer));

        _attacksTotal1.text = finishedWar.getClanAProgress().ToString();
        _attacksTotal2.text = finishedWar.getClanBProgress().ToString();

        // Battle records may come as a JSON array or as an object; both paths apply the same
        // per-record tally.
        LitJson.JsonData records = finishedWar.getBattlesRaw();

        int clan1successfulAttacks = 0;
        int clan2successfulAttacks = 0;
        int clan1TotalDamage = 0;
        int clan2TotalDamage = 0;
        if (records.IsArray)
        {
            for (int i = 0; i < records.Count; i++)
            {
                // Each element is serialized and parsed again before stars, percents and clan_id
                // are read.
                LitJson.JsonData rec = LitJson.JsonMapper.ToObject(records[i].ToString());
                ClanBattleData cb = new ClanBattleData();
                cb.enableStatistics = true;
                cb.stars = Utils.JSON.JSONHelper.GetIntParam(rec, "stars");
                cb.percents = Utils.JSON.JSONHelper.GetIntParam(rec, "percents");
                string cId = Utils.JSON.JSONHelper.GetStringParam(rec, "clan_id");

                // Any record whose clan_id differs from clan A's id is credited to clan B.
                if (cId == finishedWar.getClanAId())
                {
                    // A battle counts as successful with at least one star; its percents add to
                    // that clan's damage either way.
                    if (cb.stars > 0)
                    {
                        clan1successfulAttacks++;
                    }

                    clan1TotalDamage += cb.percents;
                }
                else
                {
                    if (cb.stars > 0)
                    {
                        clan2successfulAttacks++;
                    }
                    clan2TotalDamage += cb.percents;
                }
            }
        }
        else if (records.IsObject)
        {
            // In object form only the entry under key "1" is read.
            LitJson.JsonData rec = LitJson.JsonMapper.ToObject(records["1"].ToString());
            ClanBattleData cb = new ClanBattleData();
            cb.enableStatistics = true;
            cb.stars = Utils.JSON.JSONHelper.GetIntParam(rec, "stars");
            cb.percents = Utils.JSON.JSONHelper.GetIntParam(rec, "percents");
            string cId = Utils.JSON.JSONHelper.GetStringParam(rec, "clan_id");

            if (cId == finishedWar.getClanAId())
            {
                if (cb.stars > 0)
                {
                    clan1successfulAttacks++;
                }

                clan1TotalDamage += cb.percents;
            }
            else
            {
                if (cb.stars > 0)
                {
                    clan2successfulAttacks++;
                }
                clan2TotalDamage += cb.percents;
            }
        }

        _attacksSuccessful1.text = clan1successfulAttacks.ToString();
        _attacksSuccessful2.text = clan2successfulAttacks.ToString();
        // These labels show the summed percents of each clan's battles, e.g. 80 and 60 give 140%.
        _averageDamage1.text = clan1TotalDamage.ToString() + "%";
        _averageDamage2.text = clan2TotalDamage.ToString() + "%";
        // A plus sign is prefixed only to positive changes: 5 shows +5, 0 shows 0 and -3 keeps its
        // own minus.
        _ratingChange1.text = (finishedWar.getClanAMoraleChange() <= 0 ? string.Empty : "+") + finishedWar.getClanAMoraleChange();
        _ratingChange2.text = (finishedWar.getClanBMoraleChange() <= 0 ? string.Empty : "+") + finishedWar.getClanBMoraleChange();

        
    }
}
