/*
 * Shows a modal yes/no prompt that fades and shakes in, then fades out and runs the chosen
 * callback. Initialize sets the text and callbacks and starts the appear animation. The Yes, No,
 * background-click and Escape paths each replace it with the disappear animation. Animations are
 * plain iterators that Update steps once per frame, so only the most recently assigned one
 * advances.
 */
using System.Collections;
using Util.Tweens;
using UnityEngine;
using UnityEngine.UI;

namespace DevMenu
{
	/// Canvas controller for popup displays with yes/no buttons.
	public class SimpleYesNoPromptCanvasLogic : MonoBehaviour
	{
		public CanvasGroup canvasGroup;
		public GameObject mainPanel;
		public GameObject contentPanel;
		public GameObject yesButtonPanel;
		public GameObject noButtonPanel;
		public Button bgButton;
		public Button yesButton;
		public Button noButton;
		public Text promptText;

		public UnityEngine.Events.UnityAction onClickYesCallback;
		public UnityEngine.Events.UnityAction onClickNoCallback;

		/// <summary>
		/// Current animation iterator. Assigning a new one abandons the old one where it stands,
		/// and a finished one just keeps returning false from MoveNext.
		/// </summary>
		private IEnumerator anim;

		private void Awake()
		{
			// The prompt starts hidden and ignores input. Only the appear fade's finish callback
			// turns interaction on and activates the buttons.
			canvasGroup.interactable = false;
			canvasGroup.alpha = 0;
			bgButton.onClick.AddListener(OnClickNo);
		}

		private void Update()
		{
			if (anim != null)
				anim.MoveNext();

			if (noButton.interactable && Input.GetKeyUp(KeyCode.Escape))
			{
				OnClickNo();
			}
		}

		public void Initialize(string message, UnityEngine.Events.UnityAction onClickYesCallback, UnityEngine.Events.UnityAction onClickNoCallback)
		{
			promptText.text = message;
			this.onClickYesCallback = onClickYesCallback;
			this.onClickNoCallback = onClickNoCallback;

			anim = AnimateAppear();
		}

		public void OnClickYes()
		{
			anim = AnimateDisappear(onClickYesCallback);
		}

		public void OnClickNo()
		{
			anim = AnimateDisappear(onClickNoCallback);
		}

		IEnumerator AnimateAppear()
		{
			var fadeInTweener = new FloatTweener(0, 1, value => canvasGroup.alpha = value);
			fadeInTweener.SetDuration(0.35f);
			fadeInTweener.SetEasingCurve(Tweener.EasingCurve.OUT_QUARTIC);
			fadeInTweener.SetOnFinish(() =>
			{
				canvasGroup.interactable = true;
				yesButton.gameObject.SetActive(true);
				noButton.gameObject.SetActive(true);
			});

			var shakeContent = new RotationTweener(contentPanel.transform, Quaternion.AngleAxis(3, Vector3.forward));
			shakeContent.SetToggle(true, true);
			shakeContent.SetBounceCount(2);
			shakeContent.SetEasingCurve(Tweener.EasingCurve.IN_OUT_QUADRATIC);
			shakeContent.SetSecondsPerBounce(0.1f);

			// Both tweeners run together under a 0.08 stagger value. The loop performs one update
			// per frame and yields until both report done.
			var staggerShake = new StaggeredMultiTweener(0.08f, fadeInTweener, shakeContent);

			while (!staggerShake.IsDone)
			{
				staggerShake.Update();
				yield return null;
			}
		}

		IEnumerator AnimateDisappear(UnityEngine.Events.UnityAction action)
		{
			var fadeOutTweener = new MultiTweener(
				new FloatTweener(1, 0, value => canvasGroup.alpha = value),
                new RotationTweener(contentPanel.transform, Quaternion.AngleAxis(0, Vector3.forward))
            );

            fadeOutTweener.SetDuration(0.35f);
			fadeOutTweener.SetEasingCurve(Tweener.EasingCurve.OUT_QUARTIC);

			while (!fadeOutTweener.IsDone)
			{
				fadeOutTweener.Update();
				yield return null;
			}

			// The callback runs only after the fade-out completes, and a null callback is skipped.
			if (action != null)
				action();
		}
	}
}
