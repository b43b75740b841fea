/*
 * Shadow kinds for game entities; Unity serializes this enum by integer, so reordering members
 * changes stored values.
 */
using UnityEngine; 

namespace FX {
	[System.Serializable]
	public enum GameEntityShadowType {
		Barrier,
		BarrierUnbreakableLight,
		BarrierUnbreakableHeavy,
		Blocker,
		Cover,
		Bomb,

		Mold,
		LouverShort,
		LouverLong,
		LouverStopper
	}
}
