using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using TMPro;

namespace Game.UI
{
	/// <summary>
	/// Shows a non-negative integer with one digit image per slot, aligned to the right.
	/// </summary>
	public class NumberSpriteWidget : MonoBehaviour
	{
		// Pulbic variables.
		public Sprite[] digitSprites;
		public Image[] placeImages;

		// Private variables.
		private int value;
		/// <summary>
		/// Starts dirty so the first frame draws the initial value of zero.
		/// </summary>
		private bool dirty = true;

		// Use this for initialization
		void Start()
		{
			
		}
		
		// Update is called once per frame
		void Update()
		{
			if (dirty)
        	{
				UpdateSprites();
			}
		}

		public void SetValue(int value)
		{
			this.value = value;
			dirty = true;
		}
		
		private void UpdateSprites()
		{
            // This list is never filled; digits go straight to the images.
            List<int> digits = new List<int>(10);

            int num = this.value;   // variable to store manipulated score value
            
            // iterate from the last placeholder in the array
            // such that e.g. if 3 zeros in the array, placeImages[2] is the first 0
            int placeholderIndex = placeImages.Length - 1;

            // The loop runs at least once so zero still shows one "0" digit.
            do
            {
                int digit = num % 10;
                // A value with more digits than slots runs the index below zero and throws.
                num = (num - digit) / 10;
                placeImages[placeholderIndex].gameObject.SetActive(true);
                placeImages[placeholderIndex].sprite = digitSprites[digit];

                placeholderIndex--;
            }
            while (num > 0);

            // Slots to the left of the number are hidden rather than showing leading zeros.
            for (int i = placeholderIndex; i >= 0; --i)
            {
                placeImages[i].gameObject.SetActive(false);
            }
		}
	}
}
