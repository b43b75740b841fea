/*
 * BarrierBlock models an edge barrier on a tile grid whose remaining hit points are drawn as a
 * stack of pooled objects. StackBarrier is called once per visual layer: it pushes each layer back
 * along local z, shrinks it, tints light barriers by layer index, and on the first layer spawns a
 * shadow projector. Setting BarrierType adds a durability component for the numbered heavy and
 * light types. When HP drops, that component calls OnHPDecreased, which swaps or removes the top
 * layer behind a break effect and then refreshes the shadow. EdgeBlock is the abstract base, with
 * id accessors and a hook for the edge object.
 */
using UnityEngine;
using System.Collections.Generic;
using Util;
using Game.Tiles.Components;

namespace Game.Tiles
{

	public class BarrierBlock : EdgeBlock
	{
		/// <summary>
		/// Static cache keyed by layer index and shared by every barrier; the first material passed
		/// for an index is cloned, and later calls for that index get the clone.
		/// </summary>
		public static Dictionary<int, Material> materialPool = new Dictionary<int, Material>();
		private BarrierType type;
		
		List <PooledObject> pooledObjects;
		/// <summary>
		/// Index of the top visible layer in pooledObjects, or -1 before any layer is stacked;
		/// StackBarrier raises it and OnHPDecreased lowers it when HP becomes even.
		/// </summary>
		int topIndex;
		/// <summary>
		/// Local position of layer 0, handed to the break effect.
		/// </summary>
		Vector3 originalPosition;

		/// <summary>
		/// Worked values: layer index 2 gives grey 0.6 + 0.3 = 0.9, and scale 1 - 0.2 = 0.8.
		/// </summary>
		const float bCol = 0.6f;
		const float sCol = 0.15f;
		const float fSca = 0.1f;
		const float sGap = 1.8f;

		public DurabilityComponent durability;

		private FX.BlockerShadowController shadowCtrl;
		private ShadowProjector shadowProj;
		private Vector3 shadowBasePosition;
		private Quaternion shadowBaseOrientation;

		public BarrierBlock(TileGrid tg) : base(tg)
		{
			pooledObjects = new List <PooledObject> ();
			this.topIndex = -1;
		}

		public BarrierBlock (TileGrid tg, BarrierType barrierType) : base(tg)
		{
			pooledObjects = new List<PooledObject> ();
			// Assigning through the property, not the field, is what runs InitDurability.
			this.BarrierType = barrierType;
			this.topIndex = -1;
		}

		public BarrierType BarrierType
		{
			get { return type; }
			set {
				type = value;
				InitDurability ();
			}
		}

		public override int Id()
		{
			return (int)type;
		}

		/// <summary>
		/// Goes through the property so a type set by id also gets its durability component.
		/// </summary>
		public override void SetId(int id)
		{
			this.BarrierType = (BarrierType)id;
		}

		public static Color GetColorForHP(int i)
		{
			// Index 0 gives grey 0.6 and each step adds 0.15, so index 3 gives 1.05 on every
			// channel.
			return new Color (bCol + sCol * i, bCol + sCol * i, bCol + sCol * i);
		}

		public static Vector3 GetScaleForHeight(int i)
		{
			// Each layer is 10% smaller than the one below it; index 10 gives zero scale.
			return new Vector3 (1.0f - i * fSca, 1.0f - i * fSca, 1.0f - i * fSca);
		}

		public static Material GetMaterialForHP(int i, Material oldMaterial)
		{
			// On a cache hit, oldMaterial is ignored.
			if (materialPool.ContainsKey (i)) return materialPool [i];
			Material m = new Material (oldMaterial);
			m.SetColor ("_Color", GetColorForHP(i));
			materialPool.Add (i, m);
			return m;
		}

		public void StackBarrier(PooledObject po)
		{
			// The offset uses the count before adding, so the third layer (count 2) moves back
			// 3.6.
			po.transform.localPosition -= new Vector3 (0.0f, 0.0f, sGap * pooledObjects.Count);
			po.transform.localScale = GetScaleForHeight (pooledObjects.Count);

			Renderer r = po.gameObject.GetComponentInChildren<Renderer> ();

			// Only types ordered at or after LightBarrier1 in the enum are tinted.
			if (this.BarrierType >= BarrierType.LightBarrier1) r.material = GetMaterialForHP (pooledObjects.Count, r.material);

			pooledObjects.Add (po);

			this.originalPosition = pooledObjects [0].transform.localPosition;
			this.topIndex++;

			// Shadow
			if (this.shadowProj == null && this.topIndex == 0)
			{
				// Runs only for the first layer, so each barrier gets one projector, parented to
				// its bottom layer.
				GameObject shadowObject         = FX.GameEntityShadowManager.SpawnBaseProjector(GetShadowType(), po.transform);
				this.shadowProj                 = shadowObject.GetComponent<ShadowProjector>();
				this.shadowProj.GlobalProjectionDir = -this.tileGrid.levelSection.gridTransform.forward;

				// The base pose is kept so that UpdateShadowUVRect offsets from it each time
				// instead of adding to earlier offsets.
				this.shadowBasePosition			= this.shadowProj.transform.position;
				this.shadowBaseOrientation		= this.shadowProj.transform.rotation;

				Rect shadowUVRect               = FX.GameEntityShadowManager.GetUVRectForShadowType(GetShadowType(), 0);
				this.UpdateShadowUVRect(shadowUVRect);

				this.UpdateShadow();
			}
		}

		void InitDurability()
		{
			// A second assignment of BarrierType keeps the existing component and its HP.
			if (GetBlockComponent (BlockComponentType.Durability) != null) return;
			// None and the unbreakable types get no component, so durability stays null and
			// UpdateShadow does nothing for them.
			switch (type)
			{
				case BarrierType.HeavyBarrier1:
				case BarrierType.HeavyBarrier2:
				case BarrierType.HeavyBarrier3:
				case BarrierType.HeavyBarrier4:
				case BarrierType.HeavyBarrier5:
				{
					durability				  = (DurabilityComponent)AddBlockComponent(BlockComponentType.Durability);
					durability.BlockID        = (int) type;
					// Starting HP is the offset from HeavyBarrier1 plus one, so HeavyBarrier1
					// starts with 1.
					durability.SetHP		  (durability.BlockID - (int)BarrierType.HeavyBarrier1 + 1);
					durability.OnDurabilityDecreasedCallback = this.OnHPDecreased;
					durability.SetDamageMode  (DurabilityComponent.DamageMode.Clear);
				}
				break;
				case BarrierType.LightBarrier1:
				case BarrierType.LightBarrier2:
				case BarrierType.LightBarrier3:
				case BarrierType.LightBarrier4:
				case BarrierType.LightBarrier5:
				{
					durability				  = (DurabilityComponent)AddBlockComponent(BlockComponentType.Durability);
					durability.BlockID        = (int) type;
					durability.SetHP		  (durability.BlockID - (int)BarrierType.LightBarrier1 + 1);
					durability.OnDurabilityDecreasedCallback = this.OnHPDecreased;
					durability.SetDamageMode  (DurabilityComponent.DamageMode.Clear);
				}
				break;
			}
		}

		public void OnHPDecreased(DurabilityComponent durability)
		{
			PooledObject po = pooledObjects [topIndex];
			Vector3 position = po.transform.localPosition;
			Quaternion rotation = po.transform.localRotation;
			int currentHP = durability.GetHP ();

			// Each layer stands for two HP. HP 3 gives mHP 2 and rHP 1, so the top layer is
			// replaced. HP 2 gives mHP 1 and rHP 0, so the top layer is removed.
			int mHP = (int)Mathf.Ceil (currentHP / 2.0f);
			int rHP = currentHP % 2;

			GameObject originalObject = tileGrid.levelSection.sectionController.matchLogic.blockObjectsSkins [BgBlockType.BarrierA];
			GameObject newObject = tileGrid.levelSection.sectionController.matchLogic.blockObjectsSkins [BgBlockType.BarrierB];
			if (rHP == 1)
			{
				PooledObject newPO = tileGrid.levelSection.SpawnPooledObject (newObject, position, null);
				// Kept hidden until the break effect finishes, then shown in its callback.
				newPO.gameObject.SetActive (false);

				Renderer r = newPO.gameObject.GetComponentInChildren<Renderer> ();
				r.material = GetMaterialForHP (mHP - 1, r.material);

				newPO.transform.localRotation = rotation;

				newPO.transform.localScale = GetScaleForHeight (mHP - 1);

				// The replacement takes the top slot, while the broken object is appended so the
				// effect's list still holds it until the finish callback removes it.
				pooledObjects [topIndex] = newPO;
				pooledObjects.Add (po);

				FXManager.Get().SpawnBarrierBreak(po.transform, currentHP, GetColorForHP(mHP), this.pooledObjects, this.originalPosition).SetOnFinish(() =>
				{
					pooledObjects.Remove (po);
					tileGrid.levelSection.DestroyPooledSprite (po);
					newPO.gameObject.SetActive (true);
					this.OnDamageApplied();
					return;
				}).Activate();
			} 
			else
			{
				// With even HP no replacement is made: the top layer goes and the layer below
				// becomes the top.
				topIndex--;

				FXManager.Get().SpawnBarrierBreak(po.transform, currentHP, GetColorForHP(mHP), this.pooledObjects, this.originalPosition).SetOnFinish(() =>
				{
					pooledObjects.Remove (po);
					tileGrid.levelSection.DestroyPooledSprite (po);
					this.OnDamageApplied();
					return;
				}).Activate();
			}

			// Played at once for both branches, before either effect finishes.
			App.StaticGameData.FMODManager.TriggerEvent("event:/In_Game_FX/Barrier_Damaged", false);
		}

		/// <summary>
		/// The numbered light types fall through the switch and return false.
		/// </summary>
		public bool IsHeavy
		{
			get
			{
				switch (type)
				{
					case BarrierType.None:
					case BarrierType.LightUnbreakable:
						return false;
					case BarrierType.HeavyUnbreakable:
					case BarrierType.HeavyBarrier1:
					case BarrierType.HeavyBarrier2:
					case BarrierType.HeavyBarrier3:
					case BarrierType.HeavyBarrier4:
					case BarrierType.HeavyBarrier5:
						return true;
				}

				return false;
			}
		}

		// Shadow
		private void UpdateShadow()
		{
			if (this.durability != null)
			{
				int currentHP = this.durability.GetHP();
				if (currentHP > 0 && this.pooledObjects != null && this.pooledObjects.Count > 0)
				{
					FX.GameEntityShadowManager.ChangeShadowParent(this.GetShadowType(), this.shadowProj.transform, pooledObjects[0].transform);

					// Picks the shadow frame by HP minus one and reparents the shadow to the
					// bottom layer.
					Rect shadowUVRect = FX.GameEntityShadowManager.GetUVRectForShadowType(this.GetShadowType(), currentHP - 1);
					this.UpdateShadowUVRect(shadowUVRect);
				}
			}
		}

		private void OnDamageApplied()
		{
			this.UpdateShadow();
		}

		private FX.GameEntityShadowType GetShadowType()
		{
			FX.GameEntityShadowType shadowType = FX.GameEntityShadowType.Barrier;
			if (this.BarrierType == BarrierType.LightUnbreakable)
			{
				shadowType = FX.GameEntityShadowType.BarrierUnbreakableLight;
			}
			else if (this.BarrierType == BarrierType.HeavyUnbreakable)
			{
				shadowType = FX.GameEntityShadowType.BarrierUnbreakableHeavy;
			}

			return shadowType;
		}

		private void UpdateShadowUVRect(Rect uvRect)
		{
			// A parent z rotation under 10 degrees counts as inverted. The UV rect is then
			// mirrored by moving x by the width and negating it, so x 0.25 and width 0.25 become x
			// 0.5 and width -0.25.
			bool inverted = this.shadowProj.transform.parent.localRotation.eulerAngles.z < 10.0f;
			// Recomputed from the saved base orientation so that repeated calls don't add
			// rotations.
			this.shadowProj.transform.rotation = Quaternion.AngleAxis(-90.0f, this.shadowProj.transform.parent.forward) * this.shadowBaseOrientation;
			if (inverted)
			{
				uvRect.x += uvRect.width;
				uvRect.width *= -1;

				if (this.GetShadowType() == FX.GameEntityShadowType.BarrierUnbreakableLight)
				{
					this.shadowProj.transform.position = this.shadowBasePosition - this.shadowProj.transform.parent.right * (0.05f) - this.shadowProj.transform.parent.up * (0.9f);
				}
				else
				{
					this.shadowProj.transform.position = this.shadowBasePosition - this.shadowProj.transform.parent.right * (0.40f) - this.shadowProj.transform.parent.up * (1.5f);
				}
				
			}
			else
			{
				if (this.GetShadowType() == FX.GameEntityShadowType.BarrierUnbreakableLight)
				{
					this.shadowProj.transform.position = this.shadowBasePosition - this.shadowProj.transform.parent.right * (0.4f) - this.shadowProj.transform.parent.up * (0.05f);
				}
				else
				{
					this.shadowProj.transform.position = this.shadowBasePosition - this.shadowProj.transform.parent.right * (0.5f) - this.shadowProj.transform.parent.up * (0.4f);
				}
			}

			this.shadowProj.UVRect = uvRect;
		}

	}

	/// <summary>
	/// Abstract base for blocks on tile edges, with numeric ids and a change hook for the edge
	/// object.
	/// </summary>
	public abstract class EdgeBlock : BlockComponentManager
	{
		public abstract int Id();
		public abstract void SetId(int id);

		public Util.PooledSprite sprite;
		public GameObject edgeBlockObject;
		protected int ownerBlockIdx;

		public EdgeBlock(TileGrid tg) : base(tg)
		{}

		public GameObject EdgeBlockObject
		{
			get { return edgeBlockObject;  }
			// Only assignment through this property calls the hook; writing the public field
			// directly skips it.
			set { edgeBlockObject = value; OnEdgeBlockObjectSet();}
		}

		protected virtual void OnEdgeBlockObjectSet()
		{
		}
	}
}
