/*
 * Plain holder of values from the last play session, with no behaviour of its own.
 */
using UnityEngine;

namespace App
{
	public class LastPlaySession
	{
		public int lastPassedLevel = -1;
		public bool playerPressedNext = false;
		public bool displayTransition = false;
		public int stars = 0;
		public int prevStars = 0;
	}
}
