/*
 * Shows one clear-goal entry: a tile sprite with a remaining count, swapped for a checkmark when
 * the count reaches zero.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Game.UI
{
	public class ClearGoalItemLogic : MonoBehaviour
	{
		public Image tileImage;
		public Text numberText;
		public Image checkmarkImage;
		
		//Cache the most recent number displayed.
		private int lastNumber;
		
		public void SetTileGraphic(Sprite sprite, Color color)
		{
			tileImage.sprite = sprite;
			tileImage.color = color;
		}
		
		/// <summary>
		/// Does nothing if num equals the cached count, unless force is set. Visibility is toggled
		/// only when coming from zero or when forced, so going from 5 to 3 only rewrites the text.
		/// lastNumber starts at 0, so the first non-zero count also shows the text.
		/// </summary>
		public void UpdateCount(int num, bool force=false)
		{
			//Allow for forced update.
			if (num != this.lastNumber || force)
			{
				if (num == 0)
				{
					this.numberText.gameObject.SetActive(false);
					this.checkmarkImage.gameObject.SetActive(true);
					this.lastNumber = num;
				}
				else
				{
					if (this.lastNumber == 0 || force)
					{
						this.checkmarkImage.gameObject.SetActive(false);
						this.numberText.gameObject.SetActive(true);
					}
					this.numberText.text = num.ToString();
					this.lastNumber = num;
				}
			}
		}
		
	}
}
