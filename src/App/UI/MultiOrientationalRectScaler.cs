/*
 * Scales this transform uniformly so it follows size changes of rectTransform. The baseline is the
 * landscape or portrait reference rect, chosen by baseDialog.isLandscape. LateUpdate recomputes
 * scale and vertical position only when rectTransform.sizeDelta differs from the last size it saw.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using App.UI;

namespace App.UI
{
	public class MultiOrientationalRectScaler : UIBehaviour
	{
		public RectTransform rectTransform;

		public RectTransform portraitRef;
		public RectTransform landscapeRef;

		public BaseDialogLogic baseDialog;

		public float initialScale = 1.1f;

		public enum MatchWidthOrHeight
		{
			Width,
			Height
		}

		Vector2 originalRectSize;
		Vector2 lastRectSize;

		MatchWidthOrHeight matchWidthOrHeight = MatchWidthOrHeight.Height;

		protected override void Awake()
		{
			// lastRectSize receives the default (0,0) here because originalRectSize is not yet
			// set. A first LateUpdate with a non-zero size therefore always rescales.
			lastRectSize = originalRectSize;
			originalRectSize = rectTransform.sizeDelta;
		}

		void LateUpdate()
		{
			if (lastRectSize != rectTransform.sizeDelta)
			{
				if(baseDialog.isLandscape){
                    originalRectSize = landscapeRef.sizeDelta;
                }
                else{
                    originalRectSize = portraitRef.sizeDelta;
                }

                lastRectSize = rectTransform.sizeDelta;

				// The ratio uses the height, because matchWidthOrHeight is never changed from
				// Height. For example, a ref height of 1080 and a rect height of 1620 give 1.5,
				// then 1.65 after initialScale 1.1. The y position then becomes -refY*1.65.
				float a = (matchWidthOrHeight == MatchWidthOrHeight.Width ? lastRectSize.x / originalRectSize.x : lastRectSize.y / originalRectSize.y);
				a*=initialScale;
				TransformUtility.SetUniformLocalScale(transform, a);

				if(baseDialog.isLandscape)
					transform.localPosition = new Vector3(transform.localPosition.x, -landscapeRef.localPosition.y*a, transform.localPosition.z);
				else 
					transform.localPosition = new Vector3(transform.localPosition.x, -portraitRef.localPosition.y*a, transform.localPosition.z);
			}
		}
	}
}
