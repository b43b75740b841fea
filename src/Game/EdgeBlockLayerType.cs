/*
 * Two layer kinds for edge blocks: Barrier is 0 and Louver is 1.
 */
using UnityEngine; using System.Collections;

namespace Game {
	public enum EdgeBlockLayerType {
		Barrier,
		Louver
	}
}
