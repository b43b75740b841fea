/*
 * Switches the attached camera to orthographic transparency sorting once, in Awake.
 */
using UnityEngine;

namespace Util {
	public class TransparencySort : MonoBehaviour {
		void Awake () {
			GetComponent<Camera>().transparencySortMode = TransparencySortMode.Orthographic;
		}

		// Use this for initialization
		void Start () {
		
		}
	}
}
