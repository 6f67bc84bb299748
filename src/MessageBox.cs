/*
 * A modal dialog with three modes: a message with only OK, a prompt with OK and Cancel, and an
 * error whose only button quits the application. Each Show method activates the object, stores the
 * callbacks, picks the visible buttons and sets the Animator's Visible flag. The OK and Cancel
 * handlers run their stored callback and clear the flag, leaving deactivation to OnMessageBoxHide.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class MessageBox : MonoBehaviour
{
	[SerializeField]
	private Button _btnOk;

	[SerializeField]
	private Button _btnCancel;

	[SerializeField]
	private Button _btnQuit;

	[SerializeField]
	private Text _text;

	private Action _okAction;

	private Action _cancelAction;

	private Animator _animator;

	private void Awake()
	{
		_animator = GetComponent<Animator>();
	}

	public void ShowMessage(string msg, Action okAction)
	{
		gameObject.SetActive(true);
		_okAction = okAction;
		// Cleared so a Cancel callback left from an earlier prompt cannot be kept.
		_cancelAction = null;
		_btnOk.gameObject.SetActive(true);
		_btnCancel.gameObject.SetActive(false);
		_btnQuit.gameObject.SetActive(false);
		_text.text = msg;
		_animator.SetBool("Visible", true);
	}

	public void ShowPromt(string msg, Action okAction, Action cancelAction)
	{
		gameObject.SetActive(true);
		_okAction = okAction;
		_cancelAction = cancelAction;
		_btnOk.gameObject.SetActive(true);
		_btnCancel.gameObject.SetActive(true);
		_btnQuit.gameObject.SetActive(false);
		_text.text = msg;
		_animator.SetBool("Visible", true);
	}

	public void ShowError(string msg)
	{
		gameObject.SetActive(true);
		// Both callbacks are cleared, since the quit button uses neither and nothing from an
		// earlier dialog should remain stored.
		_okAction = (_cancelAction = null);
		_btnQuit.gameObject.SetActive(true);
		_btnOk.gameObject.SetActive(false);
		_btnCancel.gameObject.SetActive(false);
		_text.text = msg;
		_animator.SetBool("Visible", true);
	}

	public void HandlerOkClicked()
	{
		if (_okAction != null)
		{
			_okAction();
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

	public void HandlerQuitClicked()
	{
		Application.Quit();
	}

	public void OnMessageBoxHide()
	{
		gameObject.SetActive(false);
	}

	public void OnMessageBoxShow()
	{
	}
}
