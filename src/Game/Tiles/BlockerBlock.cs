/*
 * Represents a blocker tile as a stack of pooled 3D cubes. Every two points of HP make one full
 * cube, and an odd remainder makes a half cube on top. The constructor derives HP from the tile
 * ID, attaches a durability component that takes damage from nearby clears, and builds the stack
 * and its shadow. Each time the durability component lowers HP, OnHPDecreased swaps or breaks the
 * top cube through an FX sequence and adds score scaled by chain depth. When that FX ends, it pops
 * the score label and re-fits the shadow.
 */
using Game.Tiles.Components;
using Util;
using System.Collections.Generic;
using UnityEngine;
using FX;
namespace Game.Tiles {
	public class BlockerBlock : SpecialBlock {
		public DurabilityComponent durability;
		/// <summary>
		/// Cache shared by every blocker and keyed only by stack height index. The first material
		/// built for an index is reused for all later cubes at that height, whatever skin they come
		/// from.
		/// </summary>
		public static Dictionary<int, Material> materialPool = new Dictionary<int, Material>();
		private List<PooledObject> pooledObjects;
		/// <summary>
		/// Index in pooledObjects of the current top cube. OnHPDecreased moves it down only when a
		/// whole cube is removed.
		/// </summary>
		private int topIndex;
		/// <summary>
		/// Local position of the bottom cube, handed to every break FX.
		/// </summary>
		private Vector3 originalPosition;

		private BlockerShadowController shadowCtrl;
		private ShadowProjector shadowProj;
		private Vector3 shadowBasePosition;
		private Quaternion shadowBaseOrientation;

		private const float bCol = .55f; // blanco original
		private const float sCol = .15f;
		private const float fSca = .1f; // factor de scale en altura
		private const float sGap = 1.8f; // separacion entre cada blocker en vertical

		public BlockerBlock(TileGrid tileGrid, int blockIdx) : base(tileGrid) {
			this.blockIdx = blockIdx;
			int tileID = tileGrid.GetTileAtIdx(blockIdx);
			// Blocker tile IDs run from 25 to 29 (see IsBlockerBlock), so HP is 1 to 5; tile 27
			// gives 3.
			int hp = tileID - 25 + 1;
			
			durability = (DurabilityComponent)AddBlockComponent(BlockComponentType.Durability);
			durability.BlockID = tileID;
			durability.SetHP(hp);
			durability.OnDurabilityDecreasedCallback = OnHPDecreased;
			durability.SetDamageMode(DurabilityComponent.DamageMode.ProximityClear);

			pooledObjects = new List<PooledObject>();
			topIndex = 0;
			// Needs hp of at least 1, since SpawnObjects reads the first spawned cube afterwards.
			SpawnObjects(hp);
		}

		/// <summary>
		/// Higher cubes are lighter grey: index 0 gives 0.55 on each channel, index 2 gives 0.85.
		/// </summary>
		public static UnityEngine.Color GetColorForHP(int i) {
			return new UnityEngine.Color(bCol + (sCol * i), bCol + (sCol * i), bCol + (sCol * i));
		}

		/// <summary>
		/// Each cube up the stack shrinks by a tenth: index 0 is full size, index 2 is 0.8.
		/// </summary>
		public static UnityEngine.Vector3 GetScaleForHeight(int i) {
			return new UnityEngine.Vector3(1f - (i * fSca), 1f - (i * fSca), 1f - (i * fSca));
		}

		/// <summary>
		/// Clones the given material only on the first request for an index; later calls return the
		/// cached one and ignore oldMaterial.
		/// </summary>
		public static UnityEngine.Material GetMaterialForHP(int i, Material oldMaterial) {
			if (materialPool.ContainsKey(i))
				return materialPool[i];
			else {
				Material material = new Material(oldMaterial);
				material.SetColor("_Color", GetColorForHP(i));
				materialPool.Add(i, material);
				return material;
			}
		}

		public void SpawnObjects(int hp) {
			// Index 0 is the B skin, used for a lone half cube on top; index 1 is the A skin, used
			// for full cubes.
			GameObject[] blockerObjects = {
				tileGrid.levelSection.sectionController.matchLogic.blockObjectsSkins[BgBlockType.BlockerB],
				tileGrid.levelSection.sectionController.matchLogic.blockObjectsSkins[BgBlockType.BlockerA]
			};
			
			// Column and row within the grid, shifted by the grid offsets. With width 8, index 19
			// is column 3, row 2.
			int x = tileGrid.offsetX + blockIdx % tileGrid.width;
			int y = tileGrid.offsetY + blockIdx / tileGrid.width;
			// Two HP per cube: hp 5 gives 3 cubes with a spare of 1, so the top one is a half
			// cube.
			int cubeCount = (int)Mathf.Ceil(hp / 2f);
			int spareCount = hp % 2;

			for (int i = 0; i < cubeCount; i++) {
				Vector3 spawnPosition = TileGridResources.LocalPositionForTile(x, y, true);
				// Each higher cube is placed further along negative z.
				spawnPosition -= new Vector3(0, 0, sGap * i);
				int objIdx = (i == cubeCount - 1 && spareCount == 1) ? 0 : 1;
				GameObject blockerObject = blockerObjects[objIdx];
				PooledObject pooledObject = tileGrid.levelSection.SpawnPooledObject(blockerObject, spawnPosition);
				Renderer renderer = pooledObject.gameObject.GetComponentInChildren<Renderer>();
				renderer.material = BlockerBlock.GetMaterialForHP(i, renderer.material);

				pooledObject.transform.localScale = GetScaleForHeight(i);
				pooledObjects.Add(pooledObject);
				// One shadow projector per blocker, attached to the bottom cube. Its starting pose
				// is stored so UpdateShadow can rebuild from it.
				if (shadowProj == null && i == 0) {
					GameObject shadowGo = GameEntityShadowManager.SpawnBaseProjector(FX.GameEntityShadowType.Blocker, pooledObject.transform);
					shadowProj = shadowGo.GetComponent<ShadowProjector>();
					shadowProj.GlobalProjectionDir = -tileGrid.levelSection.gridTransform.forward;
					shadowBasePosition = shadowProj.transform.position;
					shadowBaseOrientation = shadowProj.transform.rotation;
					Rect rect = GameEntityShadowManager.GetUVRectForShadowType(FX.GameEntityShadowType.Blocker, 0);
					shadowProj.UVRect = rect;
				}
			}
			originalPosition = pooledObjects[0].transform.localPosition;
			topIndex = pooledObjects.Count - 1;
			UpdateShadow();

		}

		private void ObjectSwap() {
		}

		/// <summary>
		/// Runs from DurabilityComponent.DecreaseHP after HP has already dropped, so hp here is the
		/// new value. If the new HP is odd, the top was a full cube that becomes a half cube;
		/// otherwise the top half cube is removed outright. For example, 4 to 3 swaps the second
		/// cube, and 3 to 2 removes it and lowers topIndex.
		/// </summary>
		private void OnHPDecreased(DurabilityComponent durability) {
			ScoreController sc = tileGrid.levelSection.sectionController.matchLogic.scoreController;
			ScoringPrefs scoring = sc.matchLogic.scoringPrefs;
			PooledObject top = pooledObjects[topIndex];
			Vector3 topPosition = top.transform.localPosition;
			int hp = durability.GetHP();
			int cubeCount = (int)Mathf.Ceil(hp / 2f);
			int spareCount = hp % 2;
			GameObject bottomObject = tileGrid.levelSection.sectionController.matchLogic.blockObjectsSkins[BgBlockType.BlockerA];
			GameObject topObject = tileGrid.levelSection.sectionController.matchLogic.blockObjectsSkins[BgBlockType.BlockerB];

			if (spareCount == 1) {
				// The half-cube replacement takes the old top's slot and stays hidden until the
				// break FX ends. The old top is appended so the FX still sees it in the list, and
				// it is removed when the FX finishes. cubeCount - 1 is the top index here, since
				// the cube count does not change.
				PooledObject replacement = tileGrid.levelSection.SpawnPooledObject(topObject, topPosition);
				replacement.gameObject.SetActive(false);
				Renderer replacementRenderer = replacement.gameObject.GetComponentInChildren<Renderer>();
				replacementRenderer.material = BlockerBlock.GetMaterialForHP(cubeCount - 1, replacementRenderer.material);
				replacement.transform.localScale = GetScaleForHeight(cubeCount - 1);
				pooledObjects[topIndex] = replacement;
				pooledObjects.Add(top);

				FXManager.Get().SpawnBlockerBreak(top.transform, hp, GetColorForHP(cubeCount), false, pooledObjects, originalPosition).SetOnFinish(() => {
					pooledObjects.Remove(top);
					tileGrid.levelSection.DestroyPooledSprite(top);
					replacement.gameObject.SetActive(true);
					OnDamageApplied();
				}).Activate();
			} else {
				// A whole cube goes away, so the next one down becomes the top. At HP 0 this
				// reaches -1, and the list empties when the FX ends.
				topIndex--;
				FXManager.Get().SpawnBlockerBreak(top.transform, hp, GetColorForHP(cubeCount), true, pooledObjects, originalPosition).SetOnFinish(() => {
					pooledObjects.Remove(top);
					tileGrid.levelSection.DestroyPooledSprite(top);
					OnDamageApplied();
				}).Activate();
			}

			App.StaticGameData.FMODManager.TriggerEvent("event:/In_Game_FX/Blocker_Damaged", false);

			// GAME FEEL APPLIED TO BLOCKER
			int spriteID = durability.GetTileIDForCurrentHP();
			// GetTileIDForCurrentHP gives -1 once HP is zero; that case is looked up as 24
			// instead.
			spriteID = spriteID == -1 ? 24 : spriteID;
			int x, y;
			tileGrid.LocalIdxToWorldXY(blockIdx, tileGrid.levelSection.backgroundLayer, out x, out y);
			float multiplier = 1;
			// The earliest recorded match is still the one behind this hit, because DecreaseHP
			// drops it from the list only after this callback returns.
			MatchInfo mInfo = durability.GetEarliestDamageMatchInfo();
			int depth = mInfo != null ? mInfo.matchRoot.depth : 0;
			if (mInfo != null) {
				// Scales with chain depth: a chain multiplier of 1.5 at depth 2 gives 2.0. A
				// non-positive result falls back to 1, and no match info leaves it at 1.
				multiplier = 1 + ((scoring.chainReactionMultiplier - 1) * mInfo.matchRoot.depth);
				multiplier = multiplier <= 0 ? 1 : multiplier;
			}

			// The score tier comes from the tile ID after the hit, plus one. IDs outside the five
			// blocker tiers add no score.
			switch ((SpecialBlockIDs)spriteID + 1) {
			case SpecialBlockIDs.Blocker1:
				tileGrid.levelSection.AddScoreToTile(x, y, (int)(scoring.blocker1Score * multiplier), depth);
				break;
			case SpecialBlockIDs.Blocker2:
				tileGrid.levelSection.AddScoreToTile(x, y, (int)(scoring.blocker2Score * multiplier), depth);
				break;
			case SpecialBlockIDs.Blocker3:
				tileGrid.levelSection.AddScoreToTile(x, y, (int)(scoring.blocker3Score * multiplier), depth);
				break;
			case SpecialBlockIDs.Blocker4:
				tileGrid.levelSection.AddScoreToTile(x, y, (int)(scoring.blocker4Score * multiplier), depth);
				break;
			case SpecialBlockIDs.Blocker5:
				tileGrid.levelSection.AddScoreToTile(x, y, (int)(scoring.blocker5Score * multiplier), depth);
				break;
			}
		}

		public static bool IsBlockerBlock(int tileID) {
			if(tileID >= 25 && tileID <= 29)
				return true;
			return false;
		}

		/// <summary>
		/// Runs when a break FX finishes. The score was already added at hit time; here the label
		/// pops and the shadow is re-fitted to the remaining stack.
		/// </summary>
		private void OnDamageApplied() {
			ApplyScore();
			UpdateShadow();
		}

		private void ApplyScore() {
			int x, y;
			tileGrid.LocalIdxToWorldXY(blockIdx, tileGrid.levelSection.backgroundLayer, out x, out y);
			tileGrid.levelSection.PopupAccumulatedScoreLabel(x, y);
		}

		private void UpdateShadow() {
			// Rotation is rebuilt from the stored base orientation on each call, so repeated
			// updates do not compound.
			shadowProj.transform.rotation = Quaternion.AngleAxis(-90, shadowProj.transform.parent.up) * shadowBaseOrientation;

			if (durability != null) {
				int hp = durability.GetHP();
				if (hp > 0 && pooledObjects != null && pooledObjects.Count > 0) {
					// Reattaches the shadow to whichever cube is now first in the list, then
					// offsets it from the stored base position.
					GameEntityShadowManager.ChangeShadowParent(FX.GameEntityShadowType.Blocker, shadowProj.transform, pooledObjects[0].transform);
					shadowProj.transform.position = shadowBasePosition - shadowProj.transform.parent.right * 1f - shadowProj.transform.parent.up * 1.3f;
					// One shadow sprite per cube count: hp 5 uses index 2, and hp 1 or 2 uses
					// index 0.
					int spriteIndex = (int)Mathf.Ceil(hp / 2f) - 1;
					Rect rect = GameEntityShadowManager.GetUVRectForShadowType(FX.GameEntityShadowType.Blocker, spriteIndex);
					shadowProj.UVRect = rect;
				}
			}

		}
	}
}
