/*
 * An empty MonoBehaviour base type that the level bar control derives from.
 */
using UnityEngine;
using UnityEngine.UI;
using Util.Tweens;

namespace App.UI
{
	public class SettingsControlBase: MonoBehaviour
	{
		public SettingsControlBase()
		{
		}

		void Start()
		{
		}

		void Update()
		{
		}
	}
}
