/*
 * Scales this transform uniformly by how far rectTransform's size has moved from its size at
 * Awake, on the chosen axis. For example, a height going from 800 to 1200 under Height gives a
 * scale of 1.5. Work happens only on frames where the size changed.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using App.UI;

namespace App.UI
{
	public class RectScaler : UIBehaviour
	{
		public RectTransform rectTransform;
		public enum MatchWidthOrHeight
		{
			Width,
			Height
		}

		public MatchWidthOrHeight matchWidthOrHeight;

		Vector2 originalRectSize;
		Vector2 lastRectSize;

		protected override void Awake()
		{
			originalRectSize = rectTransform.sizeDelta;
			lastRectSize = originalRectSize;
		}

		void Update()
		{
			if (lastRectSize != rectTransform.sizeDelta)
			{
				lastRectSize = rectTransform.sizeDelta;
				
				float a = (matchWidthOrHeight == MatchWidthOrHeight.Width ? lastRectSize.x / originalRectSize.x : lastRectSize.y / originalRectSize.y);
				TransformUtility.SetUniformLocalScale(transform, a);
			}
		}
	}
}
