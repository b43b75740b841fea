/*
 * Shows its monitor's lastOrientation as text, red when it matches activeOrientation and white
 * otherwise.
 */
using UnityEngine;
using TMPro;

namespace App.UI
{
	public class OrientationTestLogic : MonoBehaviour
	{
		public Canvas canvas;
		
		public TextMeshPro txt;
		
		OrientationMonitor orientationMonitor = new OrientationMonitor();

		void Update () {
			txt.text = orientationMonitor.lastOrientation.ToString();

			if (orientationMonitor.lastOrientation == orientationMonitor.activeOrientation)
			{
				txt.color = Color.red;
			}
			else
			{
				txt.color = Color.white;
			}
		}
	 
	}
}
