/*
 * Represents a cover block in the 5000–5999 ID range. It spawns a pooled cover object at a given
 * position, passes the i and j offsets to its glass behaviour, and attaches one shadow projector
 * offset from the object. Static helpers test IDs and pick its sprite.
 */
using Game.Tiles.Components;
using Util;
using UnityEngine;

namespace Game.Tiles {
	public class CoverBlock : BgBlock {
		public static int CoverBlockIDBase = 5000;
		public static int CoverBlockIDMax = 5999;
		public int coverBlockID;
		private ShadowProjector shadowProj;
		private Vector3 shadowBasePosition;
		private Quaternion shadowBaseOrientation;

		private static int[] spriteIDs = {
			40
		};

		public CoverBlock(TileGrid tg, int cageBlockID, Vector3 position, int i, int j) : base(tg, BgBlockType.Cover) {
			this.coverBlockID = cageBlockID;
			// The spawned object is kept as this block's sprite object.
			spriteObj = SpawnObjects(position, i, j);
		}

		public PooledObject SpawnObjects(Vector3 position, int i, int j) {
			GameObject coverObject = tileGrid.levelSection.sectionController.matchLogic.blockObjectsSkins[BgBlockType.Cover];
			PooledObject pooledObject = tileGrid.levelSection.SpawnPooledObject(coverObject, position);
			((GlassBehaviour)pooledObject.gameObject.GetComponent<GlassBehaviour>()).xoffset = i;
			((GlassBehaviour)pooledObject.gameObject.GetComponent<GlassBehaviour>()).yoffset = j;

			// Only the first spawn creates a projector. Its base pose is stored, then it is moved
			// 0.7 along the parent's negative right and 1 along its negative up.
			if (shadowProj == null) {
				GameObject shadowGo = FX.GameEntityShadowManager.SpawnBaseProjector(FX.GameEntityShadowType.Cover, pooledObject.transform);
				shadowProj = shadowGo.GetComponent<ShadowProjector>();
				shadowProj.GlobalProjectionDir = -tileGrid.levelSection.gridTransform.forward;
				shadowBasePosition = shadowProj.transform.position;
				shadowBaseOrientation = shadowProj.transform.rotation;
				shadowProj.transform.position = shadowBasePosition - shadowProj.transform.parent.right * 0.7f - shadowProj.transform.parent.up * 1f;
				Rect rect = FX.GameEntityShadowManager.GetUVRectForShadowType(FX.GameEntityShadowType.Cover, 0);
				shadowProj.UVRect = rect;
			}
			return pooledObject;
		}
		


		public static bool IsCoverBlock(BgBlockType blockType) {
			return ((int)blockType >= CoverBlockIDBase && (int)blockType <= CoverBlockIDMax);
		}

		public static int GetSpriteIDForCoverID(int coverBlockID) {
			// With a single entry, every ID maps to sprite 40.
			return spriteIDs[(coverBlockID % 10) % spriteIDs.Length];
		}

		public static Sprite FindCoverSprite(int coverBlockID) {
			return TileGridResources.specialBlockSpritesheet[GetSpriteIDForCoverID(coverBlockID)];
		}
	}
}
