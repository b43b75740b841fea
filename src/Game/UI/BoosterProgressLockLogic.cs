/*
 * Shakes the object for 0.4 s on Start and on each Shake call. A new call replaces a running
 * shake, and Update steps the tween until it is done.
 */
using UnityEngine;
using UnityEngine.UI;
using Util.Tweens;
using TMPro;

namespace Game.UI
{
	public class BoosterProgressLockLogic : MonoBehaviour
	{

		public TextMeshProUGUI lvlLockLabel;

		Tweener shakeAnim = null;
	
		private void Start()
		{
			Shake();
		}
		
		public void Shake(){

			shakeAnim = new ShakeTweener(this.transform, 0.12f, true, true);
			shakeAnim.SetDuration(0.4f);
		}

		private void Update()
		{
			if (shakeAnim != null)
			{
				if (!shakeAnim.IsDone)
				{
					shakeAnim.Update();
				}
			}
		}

	}
}
