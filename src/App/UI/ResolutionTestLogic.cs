/*
 * Shows the current screen size in a text label, writing it once at start and again whenever the
 * monitor, polled every frame, reports a resolution change.
 */
using UnityEngine;
using UnityEngine.UI;

namespace App.UI
{
	public class ResolutionTestLogic: MonoBehaviour
	{
		public Text txt;

		ResolutionMonitor resolutionMonitor;

		public ResolutionTestLogic()
		{
		}

		void Start()
		{
			resolutionMonitor = new ResolutionMonitor();
			resolutionMonitor.onResolutionChange = OnResolutionChange;

			OnResolutionChange();
		}

		void Update()
		{
			resolutionMonitor.Update();
		}

		void OnResolutionChange()
		{
			txt.text = "Res: " + Screen.width + "x" + Screen.height;
		}
	}
}
