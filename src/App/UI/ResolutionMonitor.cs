/*
 * Reports screen size changes through onResolutionChange when polled via Update. The baseline size
 * is read when the object is constructed. The callback also fires once on an unchanged frame if
 * firstRun is still set and a listener exists. firstRun is cleared only in that branch.
 */
using UnityEngine;
using UnityEngine.Events;
using Debug = UnityEngine.Debug;
using App.UI;

namespace App.UI
{
	public class ResolutionMonitor
	{
		int[] lastResolution = new int[]{Screen.width, Screen.height};
		
		public UnityAction					onResolutionChange;
		
		bool firstRun = true;
		
		public void Update()
		{
			if (Screen.width != lastResolution[0] || Screen.height != lastResolution[1])
			{
				lastResolution[0] = Screen.width;
				lastResolution[1] = Screen.height;
				if (onResolutionChange != null)
				{
					onResolutionChange();
				}
			}
			else if (firstRun && onResolutionChange != null)
			{
				firstRun = false;
				onResolutionChange();
			}
		}
	}
}
