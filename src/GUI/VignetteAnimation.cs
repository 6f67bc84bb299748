/*
 * Plays fade-in and fade-out animator triggers on a canvas and runs a one-shot callback when the
 * matching completion method is called. Fade-in hides the canvas at the end, while fade-out leaves
 * it shown.
 */
using System;
using UnityEngine;

namespace GUI
{
	public class VignetteAnimation : MonoBehaviour, IFader
	{
		[SerializeField]
		private Canvas _canvas;
		[SerializeField]
		private Animator _animator;

		private Action _fadeInAction;
		private Action _fadeOutAction;

		public void FadeIn(Action callback)
		{
			_fadeInAction = callback;
			FadeIn();
		}

		public void FadeIn()
		{
			_canvas.gameObject.SetActive(true);
			_animator.SetTrigger("FadeIn");
		}

		public void OnFadeInComplete()
		{
			_canvas.gameObject.SetActive(false);

			if (_fadeInAction != null)
			{
				var action = _fadeInAction;
				// Cleared before invoking, so a callback that starts a new fade can store its own
				// callback without it being wiped.
				_fadeInAction = null;
				action();
			}
		}

		public void FadeOut(Action callback)
		{
			_fadeOutAction = callback;
			FadeOut();
		}

		public void FadeOut()
		{
			_canvas.gameObject.SetActive(true);
			_animator.SetTrigger("FadeOut");
		}

		public void OnFadeOutComplete()
		{
			if (_fadeOutAction != null)
			{
				var action = _fadeOutAction;
				_fadeOutAction = null;
				action();
			}
		}
	}
}
