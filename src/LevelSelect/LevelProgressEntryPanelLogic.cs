/*
 * Fills one row of a level progress list and forwards its button click to the callback given to
 * Initialize.
 */
namespace LevelSelect
{
	using UnityEngine;
	using UnityEngine.UI;
	using UnityEngine.Events;

	public class LevelProgressEntryPanelLogic : MonoBehaviour
	{
		public Image backgroundImage;

		public Text levelNumberText;
		public Text levelNameText;
		public Text lockedText;
		public GameObject progressPanel;
		public GameObject starPanel;
		public Text scoreText;
		public Button button;
		public Sprite activatedStarSprite;

		private UnityAction onClickCallback;

		void Awake()
		{
		}

		void Start()
		{
		}

		void Update()
		{
		}

		public void Initialize(
			int levelIndex,
			string levelName,
			bool unlocked,
			Game.LevelProgressData progressData,
			UnityAction onClickCallback)
		{
			this.onClickCallback = onClickCallback;

			// For example, index 3 is shown as "[3]".
			levelNumberText.text = "[" + levelIndex + "]";
			levelNameText.text = levelName;

			if (progressData != null)
			{
				// "n0" adds group separators and drops decimals, so 12345 shows as "12,345" under
				// an English culture.
				scoreText.text = progressData.score.ToString("n0");

				int i = 0;
				// Star images are taken in child order, and the first numStars of them get the
				// activated sprite. For example, numStars 2 lights the first two.
				foreach (Transform starTransform in starPanel.transform)
				{
					var image = starTransform.gameObject.GetComponent<Image>();
					if (progressData.numStars > i)
					{
						image.sprite = activatedStarSprite;
					}
					i++;
				}
			}
			else
			{
				// Without progress data, the score and stars panel is hidden.
				progressPanel.SetActive(false);
			}

			if (unlocked)
			{
				button.onClick.AddListener(OnClickButton);
				lockedText.gameObject.SetActive(false);
			}
			else
			{
				// Locked rows get no click listener and keep the locked text visible.
				button.interactable = false;

				// Set grayscale color
				backgroundImage.color = new Color(0.8f, 0.8f, 0.8f);
			}
		}

		void OnClickButton()
		{
			this.onClickCallback();
		}
	}
}
