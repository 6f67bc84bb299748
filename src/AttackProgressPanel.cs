/*
 * In-battle progress readout. Setting progress updates the percentage text. Setting stars clamps
 * the value to 0..3, activates that many star objects and plays the matching animator states. For
 * any non-zero count it also starts a coroutine that plays the star sound after a short delay.
 * OnCreate caches the background image's material, and Update writes _colorTintMult into its _Mult
 * value each frame.
 */
using System.Collections;
using System.Collections.Generic;
using Assets.Scripts.Utils.GameEvents;
using UnityEngine;
using UnityEngine.UI;

public class AttackProgressPanel : MonoBehaviour
{
    [SerializeField]
    private Text _text;
    [SerializeField]
    private GameObject _star1;
    [SerializeField]
    private GameObject _star2;
    [SerializeField]
    private GameObject _star3;
    [SerializeField]
    private Animator _animator;
    [SerializeField]
    private float _colorTintMult;
    [SerializeField]
    private GameObject _bg;

    // private
    private Material _m;
    private float _progress;
    private int _stars;

    /// public interface
    public float progress
    {
        get { return _progress; }
        set
        {
            _progress = value;
            // Shown as a whole percentage with no sign; for example 0.734 gives "73".
            _text.text = (Mathf.RoundToInt(_progress * 100)).ToString();
        }
    }

    public int stars
    {
        get
        {
            return _stars;
        }
        set
        {
            // Clamps the value, so -1 becomes 0 and 5 becomes 3.
            _stars = value <= 3 ? (value >= 0 ? value : 0) : 3;

            // Every set with a non-zero value starts a new coroutine, even when the count did not
            // change.
            if (_stars > 0)
            {
                StartCoroutine("PlayAddStarSound");
            }

            _star1.SetActive(_stars >= 1);
            _star2.SetActive(_stars >= 2);
            _star3.SetActive(_stars >= 3);

            // Zero plays nothing. Each non-zero case calls Play for its star state, then for the
            // shake and flash states.
            switch (_stars)
            {
                case 1:
                    _animator.Play("BattleStar1");
                    _animator.Play("BattleStarBackShake");
                    _animator.Play("BattleStarsBGFlash");
                    break;
                case 2:
                    _animator.Play("BattleStar2");
                    _animator.Play("BattleStarBackShake");
                    _animator.Play("BattleStarsBGFlash");
                    break;
                case 3:
                    _animator.Play("BattleStar3");
                    _animator.Play("BattleStarBackShake");
                    _animator.Play("BattleStarsBGFlash");
                    break;
            }
        }
    }

    public void OnCreate()
    {
        _m = _bg.GetComponent<Image>().material;
        _text.text = "0";
        _progress = 0;
        _stars = 0;

        // Goes through the setter so all three star objects are deactivated; with zero, no sound
        // or animation starts.
        stars = 0;
    }

    void Update()
    {
        _m.SetFloat("_Mult", _colorTintMult);
    }

    IEnumerator PlayAddStarSound()
    {
        yield return new WaitForSeconds(0.7f);
        AudioManager.Instance.PlayBattleStar();
    }
}
