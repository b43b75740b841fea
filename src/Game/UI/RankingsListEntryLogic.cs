/*
 * Fills one row of a level rankings list with a picture, name, score, rank number and up to three
 * stars. A row with no picture falls back to the cached profile picture at index 0. If no picture
 * is cached, it requests the user's own picture and caches it when it arrives.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using App;
using Util;

namespace Game.UI
{
	public class RankingsListEntryLogic : MonoBehaviour
	{
		// Public variables.
		public Image profilePicImage;
		public TMP_Text nameText;
		public TMP_Text scoreText;
		public TMP_Text numberText;
		public Image bgImage;
		public Image[] starImages;
		public Sprite enabledStarSprite;
		[HideInInspector] public int score;

		// Private variables.
		private Sprite disabledStarSprite;

		/// <summary>
		/// The sprite the first star starts with is taken as the unlit star, so it must be read
		/// before Initialize replaces it.
		/// </summary>
		void Awake()
		{
			disabledStarSprite = starImages[0].sprite;
		}
      
		public void Initialize(Sprite pic, string name, int score, int numStars)
		{
			if (pic != null)
			{
				bgImage.color = new Color(0, 0, 0, 0);
				profilePicImage.sprite = pic;
			}
			else 
			{
				Sprite sprite;
				if(StaticGameData.GetFBProfilePicSprite(0, out sprite))
				{
					profilePicImage.sprite = sprite;
				}
				else if (FacebookController.GotUserInfo) 
				{
					FacebookController.GetMyPicture(256, 256, new FacebookController.UserPictureCallback(OnGetPicture), new FacebookController.Callback(() => {}));
				}
			}
			// Clamped so that, for example, 5 lights all three stars and -1 lights none. Missing
			// or null star slots are skipped.
			numStars = Mathf.Clamp(numStars, 0, 3);

			for (int i = 0; i < numStars; i++)
			{
				if (i < starImages.Length && starImages[i] != null)
				{
					starImages[i].sprite = enabledStarSprite;
				}
			}
			
			for (int i = numStars; i < 3; i++)
			{
				if (i < starImages.Length && starImages[i] != null)
				{
					starImages[i].sprite = disabledStarSprite;
				}
			}
			

			nameText.text = name;
			scoreText.text = score.ToString();
			this.score = score;
		}

		public void SetRankingNumber(int num)
		{
			// Zero or a negative number hides the rank label instead of showing it.
			if (num > 0)
			{
				numberText.text = string.Format("{0}.",num);
			}
			else
			{
				numberText.gameObject.SetActive(false);
			}
		}
		
		private void OnGetPicture(Sprite sprite) 
		{
			App.StaticGameData.AddFBProfilePicSprite(0, sprite);
			profilePicImage.sprite = sprite;
		}

		// Use this for initialization
		void Start ()
		{
		
		}
		
		// Update is called once per frame
		void Update ()
		{
		
		}
	}
}
