/*
 * Shows a message with three choices, stores one callback per choice and animates the dialog in
 * and out through the Animator's "Visible" bool. ShowMessage activates the object and replaces any
 * earlier callbacks. Each click handler runs its callback if one was given, then clears "Visible".
 * Deactivation happens only in OnMessageBoxHide.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace GUI
{
    public class ConfirmAccountConnection : MonoBehaviour
    {
        [SerializeField] private Button _btnCurrent;
        [SerializeField] private Button _btnSocial;
        [SerializeField] private Button _btnCancel;
        [SerializeField] private Text _text;

        private Action _currentAction;
        private Action _socialAction;
        private Action _cancelAction;
        private Animator _animator;

        void Awake()
        {
            // ShowMessage and every click handler use this cached Animator, so one must sit on the
            // same GameObject.
            _animator = GetComponent<Animator>();
        }

        public void ShowMessage(string msg, Action currentAction, Action socialAction, Action cancelAction)
        {
            // The object is activated before "Visible" is set so that the Animator is running when
            // the bool changes.
            gameObject.SetActive(true);
            _currentAction = currentAction;
            _socialAction = socialAction;
            _cancelAction = cancelAction;
            _text.text = msg;
            _animator.SetBool("Visible", true);
        }

        public void HandlerCurrentClicked()
        {
            // Any callback may be null, and then the click only hides the dialog.
            if (_currentAction != null)
            {
                _currentAction();
            }
            _animator.SetBool("Visible", false);
        }

        public void HandlerSocialClicked()
        {
            if (_socialAction != null)
            {
                _socialAction();
            }
            _animator.SetBool("Visible", false);
        }

        public void HandlerCancelClicked()
        {
            if (_cancelAction != null)
            {
                _cancelAction();
            }
            _animator.SetBool("Visible", false);
        }

        public void OnMessageBoxHide()
        {
            // The click handlers only clear "Visible", so the object stays active until this
            // method runs.
            gameObject.SetActive(false);
        }
        
        public void OnMessageBoxShow()
        {
        }
    }
}
