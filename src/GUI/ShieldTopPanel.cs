/*
 * Shows the player's current shield in the top bar: an icon picked by shield id and a countdown to
 * its end. Setting ShieldData updates the icon and starts a once-a-second coroutine when none is
 * running and the finish time is still ahead. The coroutine reads ShieldData on each tick, so a
 * new value replaces the countdown without a restart. Clicks are forwarded as a GUI event for
 * other code to handle.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using Assets.Scripts.Utils.GameEvents;

namespace GUI
{
	public class ShieldTopPanel : MonoBehaviour
	{
		#region GameObject components...
		[SerializeField] private Sprite _shieldWooden;
		[SerializeField] private Sprite _shieldMetal;
		[SerializeField] private Sprite _shieldStone;
		[SerializeField] private Image _image;
		[SerializeField] private Text _text;
        #endregion

        #region Pseudo-properties...
        public ShieldData ShieldData
        {
            get { return _shieldData; }
            set
            {
                _shieldData = value;

                // Id 0 counts as no shield.
                bool active = _shieldData != null && _shieldData.shield != null && _shieldData.shield.id != 0;
                if (active)
                {
                    // Choose proper image
                    switch (_shieldData.shield.id)
                    {
                        case 1:
                            _image.sprite = _shieldWooden;
                            break;
                        case 2:
                            _image.sprite = _shieldMetal;
                            break;
                        case 3:
                            _image.sprite = _shieldStone;
                            break;
                        default:
                            // Unknown ids hide the icon as if no shield were set.
                            _image.sprite = null;
                            active = false;
                            break;
                    }
                }
                if (_image.enabled != active)
                    _image.enabled = active;

                // Begin timer or clear it...
                if (_shieldData != null && _shieldData.shield != null)
                {
                    // Because of >=, a shield ending this very second still starts the timer.
                    if (_coroutine == null && _shieldData.finishTime >= Game.time.GetUnixTimeInt32())
                        _coroutine = StartCoroutine(OnTimerTick());
                }
                else
                {
                    // Without a shield, the text shows zero seconds left.
                    _text.text = TimeUtil.SecondsLeftToHuman4(0);
                }
            }
        }
        #endregion

        private ShieldData _shieldData = null;

        private Coroutine _coroutine;

        public void OnCreate()
        {
            _shieldData = null;
            _coroutine = null;
            
            if (_image.enabled)
                _image.enabled = false;
        }

        #region Events handlers...
        public void HandlerClickButton()
        {
            Singleton<AudioManager>.Instance.PlayClick();

            GUIEventAggregator.ClickShieldTopPanelButton.Push(GameEventArgs.Empty);
        }
        #endregion

        private IEnumerator OnTimerTick()
        {
            TimeManager time = Game.time;

            WaitForSeconds wait = new WaitForSeconds(1);
            // Ends once the finish time passes or the data is cleared; e.g. a finishTime 90 s
            // ahead shows 90, then 89, and so on down to 0.
            while (_shieldData != null && _shieldData.finishTime >= time.GetUnixTimeInt32())
            {
                _text.text = TimeUtil.SecondsLeftToHuman4(_shieldData.finishTime - time.GetUnixTimeInt32());

                yield return wait;
            }
            // Cleared so the next ShieldData set can start a fresh timer.
            _coroutine = null;
        }
    }
}
