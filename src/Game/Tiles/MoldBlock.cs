/*
 * Models a mold block whose HP (1 to 3, taken from its tile ID) is drawn as a stack of pooled mold
 * pieces, one piece per two HP rounded up. The constructor sets up a DurabilityComponent. Its
 * decrease and increase callbacks swap, add or scale away the top piece through FX animations. The
 * animations' finish callbacks run OnHPChanged, which pops the accumulated score label and
 * re-places the shadow. pooledObjects and topIndex are the shared state, and the callbacks rely on
 * the layout SpawnObjects built rather than on the board.
 */
using System.Collections.Generic;
using App;
using FX;
using Game.Tiles.Components;
using UnityEngine;
using Util;
using Util.Tweens;

namespace Game.Tiles
{
	public class MoldBlock : SpecialBlock
	{
		/// <summary>
		/// Mold pieces from bottom to top; index 0 carries the shadow.
		/// </summary>
		private List<PooledObject> pooledObjects;
		/// <summary>
		/// Index of the current top piece. A decrease lowers it before the piece is removed. An
		/// odd-HP increase raises it after the new piece is appended.
		/// </summary>
		private int topIndex;
		/// <summary>
		/// Position of the last piece SpawnObjects placed, passed to every SpawnMoldBreak call.
		/// </summary>
		private Vector3 originalPosition;
		/// <summary>
		/// Per-level offsets along x and z in SpawnObjects; fSca and sGap are both zero, so every
		/// level spawns at the tile position.
		/// </summary>
		private const float fSca = 0f;

		/// <summary>
		/// Added to red and green once per level in GetColorForHeight.
		/// </summary>
		private const float sCol = 0.15f;
		private const float sGap = 0f;

		private DurabilityComponent durability;

		private bool hasCapturedItem;
		private BgBlockType capturedItem;

		private ShadowProjector shadowProj;
		/// <summary>
		/// Pose right after the shadow is spawned; UpdateShadow rebuilds from it each call, so its
		/// turn and offset don't build up.
		/// </summary>
		private Vector3 shadowBasePosition;
		private Quaternion shadowBaseOrientation;

		public MoldBlock(TileGrid tileGrid, int blockIdx) : base(tileGrid)
		{
			this.blockIdx = blockIdx;
			int currentID = tileGrid.GetTileAtIdx(blockIdx);
			// Tile IDs Mold1..Mold3 map to HP 1..3, e.g. Mold2 (31) gives 31 - 30 + 1 = 2.
			int hp = currentID - (int)SpecialBlockIDs.Mold1 + 1;
			
			// durability must be set before SpawnObjects runs, because UpdateShadow at the end of
			// SpawnObjects reads its HP.
			durability = (DurabilityComponent)AddBlockComponent(BlockComponentType.Durability);
			durability.BlockID = currentID;
			durability.SetHP(hp);
			durability.OnDurabilityDecreasedCallback = OnHPDecreased;
			durability.OnDurabilityIncreasedCallback = OnHPIncreased;
			durability.SetDamageMode(DurabilityComponent.DamageMode.ProximityClear);

			//Save a reference to the last objects placed so we can clear them later
			//We should always work with these last objects instead of checking what is on the board
			
			hasCapturedItem = false;
			pooledObjects = new List<PooledObject>();
			topIndex = 0;
			
			SpawnObjects(hp);
		}

		/// <summary>
		/// Red and green rise by sCol per level while blue stays fixed: level 0 gives (0.6, 0.835,
		/// 0.169) and level 1 gives (0.75, 0.985, 0.169).
		/// </summary>
		public static Color GetColorForHeight(int i)
		{
			return new Color(0.6f + (i*sCol), 0.835f + (i*sCol), 0.169f);
		}

		/// <summary>
		/// Sets the alpha of _Color on every Renderer under parent, inactive ones included, and
		/// keeps RGB. Going through Renderer.material gives each renderer its own material instance
		/// in Unity.
		/// </summary>
		public static void ChangeBaseColorAlpha(Transform parent, float colorAplha)
		{
			var renderers = parent.GetComponentsInChildren<Renderer>(true);
			foreach (var render in renderers)
			{
				//Some materials don't have this property
				if(!render.material.HasProperty("_Color"))
					continue;
				var color = render.material.GetColor("_Color");
				color = new Color(color.r, color.g, color.b, colorAplha);
				render.material.SetColor("_Color", color);
			}
		}

		public void SpawnObjects(int hp)
		{
			//Get objects
			GameObject full = tileGrid.levelSection.sectionController.matchLogic.blockObjectsSkins[BgBlockType.MoldA];
			GameObject body = tileGrid.levelSection.sectionController.matchLogic.blockObjectsSkins[BgBlockType.MoldB];
			GameObject damaged = tileGrid.levelSection.sectionController.matchLogic.blockObjectsSkins[BgBlockType.MoldC];
				
			int x = tileGrid.offsetX + blockIdx % tileGrid.width;
			int y = tileGrid.offsetY + blockIdx / tileGrid.width;
			// HP 1 and 2 give one piece; HP 3 gives two.
			int height = (int)Mathf.Ceil(hp/2f);
			
			for (int j = 0; j < height; j++)
			{
				Vector3 position = TileGridResources.LocalPositionForTile(x, y);
				position = position - new Vector3(fSca*j, 0, sGap*j);
				originalPosition = position;
				GameObject obj = body;
				// Only the top piece varies. HP 1 uses the MoldA skin, HP 3 uses MoldC, and HP 2
				// and every lower piece use MoldB. So HP 3 is MoldB under MoldC, the layout the HP
				// callbacks rebuild.
				if( j == height - 1) 
				{
					if(hp == 1)
						obj = full;
					if(hp == 3)
						obj = damaged;
				}
				
				var po = tileGrid.levelSection.SpawnPooledObject(obj, position);
				FXManager.Get().SpawnMoldBreak(po.gameObject.transform, hp, GetColorForHeight(j), false, 
					pooledObjects, originalPosition).Activate();
				
				po.gameObject.GetComponent<MoldBehaviour>().SetScaleUpAnimation();
				pooledObjects.Add(po);
				
				//Only the first one receives a shadow
				if (shadowProj == null && j == 0)
				{
					GameObject mold = GameEntityShadowManager.SpawnBaseProjector(GameEntityShadowType.Mold, po.transform);
					shadowProj = mold.GetComponent<ShadowProjector>();
					shadowProj.GlobalProjectionDir = -tileGrid.levelSection.gridTransform.forward;
					shadowBasePosition = shadowProj.transform.position;
					shadowBaseOrientation = shadowProj.transform.rotation;
					
					var rect = GameEntityShadowManager.GetUVRectForShadowType(GameEntityShadowType.Mold, 0);
					shadowProj.UVRect = rect;
				}
			}

			// E.g. 1 for HP 3.
			topIndex = pooledObjects.Count-1;
			
			App.StaticGameData.FMODManager.TriggerEvent("event:/In_Game_FX/Mold_Grow", false);
			
			UpdateShadow();
		}
		
		/// <summary>
		/// Runs after HP drops. An odd new HP (2 to 1) swaps the top piece for a hidden MoldA
		/// piece, appends the old top so it stays listed while its break FX plays, then removes it
		/// on finish. An even new HP (3 to 2, 1 to 0) lowers topIndex and scales the top piece
		/// away. The score label pops only in these finish callbacks.
		/// </summary>
		private void OnHPDecreased(DurabilityComponent durability)
		{
			//This block grew or broke, we should apply now our accumulated score
			ScoreController scoreController = tileGrid.levelSection.sectionController.matchLogic.scoreController;
			ScoringPrefs p = scoreController.matchLogic.scoringPrefs;
			
			//Last set 
			var top = pooledObjects[topIndex];
			Vector3 position = top.transform.localPosition;
			int newHP = durability.GetHP();
			int height = (int)Mathf.Ceil(newHP / 2f);
			int mod = newHP % 2;
			GameObject full = tileGrid.levelSection.sectionController.matchLogic.blockObjectsSkins[BgBlockType.MoldA];
			GameObject body = tileGrid.levelSection.sectionController.matchLogic.blockObjectsSkins[BgBlockType.MoldB];

			//If new set is full, replace last prefab and add the others
			if (mod == 1)
			{
				//We need to switch for pooled objects also here
				//Spawn full anyway
				var fill = tileGrid.levelSection.SpawnPooledObject(full, position);
				// Hidden at its initial scale so it plays no scale-up of its own; it appears once
				// the old top is destroyed.
				fill.gameObject.SetActive(false);
				fill.gameObject.GetComponent<MoldBehaviour>().SetInitialScale();

				pooledObjects[topIndex] = fill;
				pooledObjects.Add(top);
				//Add Anim
				FXManager.Get().SpawnMoldBreak(top.transform, newHP, GetColorForHeight(height), false, 
						pooledObjects, originalPosition).SetOnFinish(() =>
					{
						pooledObjects.Remove(top);
						tileGrid.levelSection.DestroyPooledSprite(top);
						OnHPChanged();
						fill.gameObject.SetActive(true);
					}).Activate();

			}
			else
			{
				//Decrease -> scale animation
				topIndex--;
				top.gameObject.transform.GetComponent<MoldBehaviour>().SetScaleDownAnimation(() =>
				{
					FXManager.Get().SpawnMoldBreak(top.transform, newHP, GetColorForHeight(height), true, 
						pooledObjects, originalPosition).Activate();
				}).SetOnFinish(() =>
				{
					OnHPChanged();
					pooledObjects.Remove(top);
					tileGrid.levelSection.DestroyPooledSprite(top);
				});
			}

			App.StaticGameData.FMODManager.TriggerEvent("event:/In_Game_FX/Mold_Damaged", false);

			int prevTileID = durability.GetTileIDForCurrentHP();
			// A -1 result maps to the ID just below Mold1, so the switch on prevTileID + 1 lands
			// on Mold1 and scores mold1Score.
			prevTileID = prevTileID == -1 ? (int)SpecialBlockIDs.Mold1 - 1 : prevTileID;

			int worldX;
			int worldY;
			tileGrid.LocalIdxToWorldXY(blockIdx, tileGrid.levelSection.backgroundLayer, out worldX, out worldY);
			float multiplier = 1f;
			MatchInfo earlistDamage = durability.GetEarliestDamageMatchInfo();
			
			if (earlistDamage != null)
			{
				// Grows linearly with the depth of the earliest damaging match:
				// chainReactionMultiplier 1.5 at depth 2 gives 1 + 0.5 * 2 = 2. A result of zero
				// or less falls back to 1.
				multiplier = 1f + (p.chainReactionMultiplier-1) * (earlistDamage.matchRoot.depth);
				multiplier = multiplier <= 0 ? 1 : multiplier;
			}
			int depth = earlistDamage != null ? earlistDamage.matchRoot.depth : 0;
			// IDs outside Mold1..Mold3 add no score; each case truncates the scaled score, e.g. 25
			// * 1.5 gives 37.
			switch ((SpecialBlockIDs)(prevTileID + 1))
			{
				case SpecialBlockIDs.Mold1:
					tileGrid.levelSection.AddScoreToTile(worldX, worldY, (int)((float)(p.mold1Score)* multiplier), depth);
					break;
				case SpecialBlockIDs.Mold2:
					tileGrid.levelSection.AddScoreToTile(worldX, worldY, (int)((float)(p.mold2Score) * multiplier), depth);
					break;
				case SpecialBlockIDs.Mold3:
					tileGrid.levelSection.AddScoreToTile(worldX, worldY, (int)((float)(p.mold3Score) * multiplier), depth);
					break;
			}

			if (durability.GetHP() == 0 && hasCapturedItem)
			{
				hasCapturedItem = false;
			}
		}

		/// <summary>
		/// Runs after HP rises. An even new HP (1 to 2) plays the FX, then replaces the top MoldA
		/// piece at the same index with a full-scale MoldB piece. An odd new HP (2 to 3) plays the
		/// FX, then appends a MoldC piece that scales up and raises topIndex.
		/// </summary>
		private void OnHPIncreased(DurabilityComponent durability)
		{
			ScoreController scoreController = tileGrid.levelSection.sectionController.matchLogic.scoreController;
			var top = pooledObjects[topIndex];
			Vector3 savedPos = top.transform.localPosition;
			int newHP = durability.GetHP();
			int height = (int)Mathf.Ceil(newHP / 2f);
			int mod = newHP % 2;
			GameObject undamaged = tileGrid.levelSection.sectionController.matchLogic.blockObjectsSkins[BgBlockType.MoldB];
			GameObject damaged = tileGrid.levelSection.sectionController.matchLogic.blockObjectsSkins[BgBlockType.MoldC];

			//If new set is empty, replace last prefab and add the others
			if (mod == 0)
			{
				FXManager.Get().SpawnMoldBreak(top.transform, newHP, GetColorForHeight(height), false, 
					pooledObjects, originalPosition).SetOnFinish(() =>
				{
					// topIndex is read when the FX finishes, not when it starts.
					tileGrid.levelSection.DestroyPooledSprite(pooledObjects[topIndex]);
					pooledObjects[topIndex] = null;
					
					var change = tileGrid.levelSection.SpawnPooledObject(undamaged, savedPos);
					//We have to set the scale now so we avoid get the animation later
					change.gameObject.GetComponent<MoldBehaviour>().SetInitialScale();
					pooledObjects[topIndex] = change;
					
					OnHPChanged();
				}).Activate();
			}
			else
			{
				FXManager.Get().SpawnMoldBreak(top.transform, newHP, GetColorForHeight(height), true, 
					pooledObjects, originalPosition).SetOnFinish(() =>
				{
					var refId = tileGrid.levelSection.SpawnPooledObject(damaged, savedPos);
					refId.gameObject.GetComponent<MoldBehaviour>().SetScaleUpAnimation();
					pooledObjects.Add(refId);
					
					topIndex++;
					OnHPChanged();
				}).Activate();
			}

			App.StaticGameData.FMODManager.TriggerEvent("event:/In_Game_FX/Mold_Grow", false);
		}

		/// <summary>
		/// Called from animation finish callbacks, so the label and shadow follow the finished
		/// visual change.
		/// </summary>
		private void OnHPChanged()
		{
			ApplyScore();
			UpdateShadow();
		}

		private void ApplyScore()
		{
			int worldX;
			int worldY;
			tileGrid.LocalIdxToWorldXY(blockIdx, tileGrid.levelSection.backgroundLayer, out worldX, out worldY);
			tileGrid.levelSection.PopupAccumulatedScoreLabel(worldX, worldY);
		}

		/// <summary>
		/// Needs the shadowProj made in SpawnObjects. Each call turns the saved orientation -90
		/// degrees about the parent's up axis. While HP is above zero, it reparents the projector
		/// to the bottom piece and offsets it from its base position along -right and -up.
		/// </summary>
		private void UpdateShadow()
		{
			//Orient shadow, because is based in space
			shadowProj.transform.rotation = Quaternion.AngleAxis(-90, shadowProj.transform.parent.up) * shadowBaseOrientation;

			if (durability != null)
			{
				int hp = durability.GetHP();
				if (hp > 0 && pooledObjects != null && pooledObjects.Count > 0)
				{
					GameEntityShadowManager.ChangeShadowParent(GameEntityShadowType.Mold, shadowProj.transform, 
						pooledObjects[0].transform);

					shadowProj.transform.position = shadowBasePosition - shadowProj.transform.parent.right*1f - shadowProj.transform.parent.up*1.1f;
					var rect = GameEntityShadowManager.GetUVRectForShadowType(GameEntityShadowType.Mold, 0);
					shadowProj.UVRect = rect;
				}
			}
		}

		/// <summary>
		/// Only stores the item; OnHPDecreased clears the flag once HP reaches zero.
		/// </summary>
		public void CaptureItem(BgBlockType item)
		{
			capturedItem = item;
			hasCapturedItem = true;
		}
		
		/// <summary>
		/// True for tile IDs 30 to 32 inclusive.
		/// </summary>
		public static bool IsMoldBlock(int tileID)
		{
			if (tileID >= (int)SpecialBlockIDs.Mold1 && tileID <= (int)SpecialBlockIDs.Mold3)
			{
				return true;
			}
			return false;
		}
	}    
}
