/*
 * Sets up the pre-level booster selection screen: inspector-assigned groups of transforms are
 * shown or hidden per panel, and the play button is positioned and pulsed every frame. Awake
 * applies the disable flags. EnableCleanerPanel also sets whether the play button is lifted.
 * LateUpdate takes each play button's first local position as its base, then re-applies the lift
 * and the pulsing scale on every frame.
 */
namespace Game.UI
{
	using UnityEngine;
	using UnityEngine.UI;
	using TMPro;
	using Util.Tweens;

	public class BoosterSelectCanvasConfig : MonoBehaviour
	{
		public Transform[] chainTransforms;
		public Transform[] cleanerPanelTransforms;
		public Transform[] playButtonTransforms;
		public Transform[] objectivesTransforms;
		public Transform[] rankingsTransforms;
		public Transform[] plainTextObjectiveTransforms;
		public Transform[] playButtonAnimTransforms;
		public Button objectivesButton;
		public Transform objectivesButtonArrow;
		public Button rankingsButton;
		public Transform rankingsButtonArrow;

		public TextMeshProUGUI plainTextObjectiveLabel;

		public Transform secretMissionButton;

		private float playButtonPulsationProgress;
		private bool offsetPlayButton;
		private Vector3[] playButtonBasePositions;
		/// <summary>
		/// The lift in local units, chosen by device orientation.
		/// </summary>
		private float playButtonOffsetSizePortrait = 3.8f;
		private float playButtonOffsetSizeLandscape = 3.8f;

		public bool disableCleanerPanel;
		public bool disableChains = true;
		public bool disableObjectives;
		public bool disableRankings;
		public bool playButtonPulsationOn = true;

		public void Awake()
		{
			// Each panel's flag is inverted to give its enable value; disableChains
			// defaults to true, so the chains start hidden.
			EnableTopChains(!disableChains);
			EnableObjectivesPanel(!disableObjectives);
			EnableCleanerPanel(!disableCleanerPanel);
		}

		public void LateUpdate()
		{
			float playButtonOffsetSize = (App.UI.UIManager.Instance.CurrentOrientation == DeviceOrientation.Portrait
				|| App.UI.UIManager.Instance.CurrentOrientation == DeviceOrientation.PortraitUpsideDown)
				? playButtonOffsetSizePortrait : playButtonOffsetSizeLandscape;

			// Base positions are captured once, on the first LateUpdate. Any later moves made
			// elsewhere are overwritten by base plus offset.
			if (playButtonBasePositions == null)
			{
				playButtonBasePositions = new Vector3[playButtonTransforms.Length];
				for (int i = 0; i < playButtonTransforms.Length; i++)
				{
					playButtonBasePositions[i] = playButtonTransforms[i].localPosition;
				}
			}

			int buttonIndex = 0;
			foreach (var playButton in playButtonTransforms)
			{
				Quaternion root = App.UI.UIManager.Instance.GetCanvasRootRotation(App.UI.UIManager.Instance.CurrentOrientation);

				Vector3 offset = offsetPlayButton ? Vector3.up * playButtonOffsetSize : Vector3.zero;
				// The offset is added to the button's starting localPosition every LateUpdate.
				playButton.transform.localPosition = playButtonBasePositions[buttonIndex++] + offset;
			}

			if (playButtonPulsationOn)
			{
				// The phase advances 4 radians per second, so one pulse takes about 1.57 seconds.
				playButtonPulsationProgress += UnityEngine.Time.deltaTime * 4;
				// The scale swings 5% around 0.0038, between about 0.00361 and 0.00399. Z stays at
				// 1.
				float scaleValue = (1 + Mathf.Sin(playButtonPulsationProgress) * 0.05f) * 0.0038f;
				foreach (Transform playButtonAnimTransform in playButtonAnimTransforms)
				{
					playButtonAnimTransform.localScale = new Vector3(scaleValue, scaleValue, 1);
				}
			}
		}

		public void EnableTopChains(bool enable)
		{
			foreach (Transform chainTransform in chainTransforms)
			{
				chainTransform.gameObject.SetActive(enable);
			}
		}

		public void EnableObjectivesPanel(bool enable)
		{
			foreach (Transform objectivesTransform in objectivesTransforms)
			{
				objectivesTransform.gameObject.SetActive(enable);
			}
		}

		public void EnableObjectivesButton(bool enable)
		{
			// Disabling the Button component stops clicks but leaves it drawn; only the arrow is
			// hidden.
			this.objectivesButton.enabled = enable;
			this.objectivesButtonArrow.gameObject.SetActive(enable);
		}

		public void EnableRankingsPanel(bool enable)
		{
			foreach (Transform rankingsTransform in rankingsTransforms)
			{
				rankingsTransform.gameObject.SetActive(enable);
			}
		}

		public void EnableRankingsButton(bool enable)
		{
			this.rankingsButton.enabled = enable;
			this.rankingsButtonArrow.gameObject.SetActive(enable);
		}

		public void EnableCleanerPanel(bool enable)
		{
			// Hiding the cleaner panel lifts the play button on the next LateUpdate, and showing
			// the panel drops it back to its base position.
			offsetPlayButton = !enable;

			foreach (Transform cleanerTransform in cleanerPanelTransforms)
			{
				cleanerTransform.gameObject.SetActive(enable);
			}
		}

		public void EnablePlainTextObjectivePanel(bool enable)
		{
			foreach (Transform plainObjectivesTransform in plainTextObjectiveTransforms)
			{
				plainObjectivesTransform.gameObject.SetActive(enable);
			}
		}

		public void SetPlainTextObjectiveTitle(string text)
		{
			plainTextObjectiveLabel.text = text;
		}

		public void EnableSecretMissionButton(bool enable)
		{
			this.secretMissionButton.gameObject.SetActive(enable);
		}
	}
}
