/*
 * Pools and spawns the game's visual effects from a shared configuration object that maps effect
 * keys to prefabs and bucket capacities. Either constructor wires up the config, the overlay
 * camera and the pool, then registers itself as the static instance that Get returns. The pool
 * lives under one container object that SetLevelSection later moves under the tile grid.
 * Tile-based spawn methods turn grid coordinates into grid-local positions, draw a pooled
 * instance, initialise its SpawnableFX and usually tint and activate it. A static chain reaction
 * counter, shared by all instances, decides which score word effect appears.
 */
using UnityEngine;
using Util;
using Game;
using Game.Goals;
using System;
using System.Collections.Generic;
using App;

namespace Game {
	public class FXManager {
		/// <summary>
		/// Set by SetLevelSection; SpawnFlyingDebris reads it, so that call must come before any
		/// debris is spawned.
		/// </summary>
		private LevelSection levelSection;

		public FXManagerConfig resources;
		private ObjectPool fxPool;
		private Camera onTopOfUICamera;

		/// <summary>
		/// Shared by all instances and marked to survive scene loads; both constructors overwrite
		/// it.
		/// </summary>
		private static GameObject configInstance;
		private static FXManager instance = null;
		/// <summary>
		/// Static, so the count carries over to a new FXManager; a value of -1 switches the score
		/// words off until it is set again.
		/// </summary>
		private static int chainReactionCounter;
        private GameObject fxContainer;

        public FXManager() {

            ScriptProfiler.Get().Measure("FXManager consruct");

			// Destroys any config left by an earlier manager and clears the static, so the null
			// check below always passes and a fresh config is instantiated.
			OnDestroy();

			ScriptProfiler.Get().Measure("FXManager load cfg");

			GameObject prefab = (GameObject)ResourcesUtility.Load("Prefabs/Game/FXManagerConfig", false);
			ScriptProfiler.Get().StopMeasure("FXManager load cfg");

			ScriptProfiler.Get().Measure("FXManager instant cfg");
			if(configInstance == null) {
				configInstance = UnityEngine.GameObject.Instantiate(prefab, Vector3.zero, Quaternion.identity);
				UnityEngine.Object.DontDestroyOnLoad(configInstance);
			}
			ScriptProfiler.Get().StopMeasure("FXManager instant cfg");

			ScriptProfiler.Get().Measure("FXManager get cam comp");
			// Both lookups read the config that is now in place; the camera is taken from the
			// config object or its children.
			onTopOfUICamera = configInstance.GetComponentInChildren<Camera>();
			resources = configInstance.GetComponent<FXManagerConfig>();
			ScriptProfiler.Get().StopMeasure("FXManager get cam comp");

			ScriptProfiler.Get().StopMeasure("FXManager consruct");


			ScriptProfiler.Get().Measure("FXManager pool init");
			// Full capacities are used here, so CompleteLightInit adds nothing after this
			// constructor.
			InitializeFXPool(false);
			ScriptProfiler.Get().StopMeasure("FXManager pool init");

			instance = this;

			App.UI.UIManager ui = App.UI.UIManager.Instance;
		}

		/// <summary>
		/// Adopts a config object supplied by the caller instead of loading and instantiating the
		/// prefab, and leaves any earlier config in place rather than destroying it.
		/// </summary>
		public FXManager(GameObject fxManagerConfigInstance) {

            if (fxManagerConfigInstance == null) {
                Debug.Log("fxManagerConfigInstance is null!");
            }
			configInstance = fxManagerConfigInstance;

			ScriptProfiler.Get().Measure("FXManager consruct light");

			ScriptProfiler.Get().Measure("FXManager get cam comp");
			onTopOfUICamera = configInstance.GetComponentInChildren<Camera>();
			resources = configInstance.GetComponent<FXManagerConfig>();
			ScriptProfiler.Get().StopMeasure("FXManager get cam comp");

			ScriptProfiler.Get().StopMeasure("FXManager construct light");


			ScriptProfiler.Get().Measure("FXManager pool init");
			InitializeFXPool(false);
			ScriptProfiler.Get().StopMeasure("FXManager pool init");

			instance = this;
		}

		/// <summary>
		/// Returns the most recently constructed manager, or null before any has been built.
		/// </summary>
		public static FXManager Get()
		{
			return instance;
		}

		public delegate void Callback();

		/// <summary>
		/// With lightInit each bucket gets one object. Otherwise capacity comes from the per-key
		/// override or the default, so a key with no override and a default of 8 gets 8. Every part
		/// prefab listed in an effect's fxParts gets a bucket with the same capacity as its parent
		/// effect.
		/// </summary>
		private void InitializeFXPool(bool lightInit = false) {
            fxContainer = new GameObject("FXPoolContainer");
            GameObject.DontDestroyOnLoad(fxContainer);
			// Runs while fxPool is still unset, so it only places the container at the scene root
			// and marks it persistent; the pool receives the container transform directly below.
			SetFXContainerParent(null);

            fxPool = new ObjectPool(fxContainer.transform, "ObjectPool");
			foreach (FXObjectKey key in resources.fxObjectsSkins.Keys) {
				GameObject prefab = resources.fxObjectsSkins[key];
				SpawnableFX spawnable = prefab.GetComponent<SpawnableFX>();

				int capacity = 1;
				if( !lightInit )
					capacity = resources.fxCustomCapacity.ContainsKey(key) ? resources.fxCustomCapacity[key] : resources.defaultCapacityPerBucket;

				ScriptProfiler.Get().Measure("Bucket " + resources.fxObjectsSkins[key].name);
				fxPool.InitializeBucket(resources.fxObjectsSkins[key], capacity);
				ScriptProfiler.Get().StopMeasure("Bucket " + resources.fxObjectsSkins[key].name);

				if (spawnable != null && spawnable.fxParts != null) {
					foreach (SpawnableFX.FxPartParams part in spawnable.fxParts) {
						ScriptProfiler.Get().Measure("Bucket " + part.prefab.name + " capacity: " + capacity);
						fxPool.InitializeBucket(part.prefab, capacity);
						ScriptProfiler.Get().StopMeasure("Bucket " + part.prefab.name + " capacity: " + capacity);
					}
				}
			}
		}

		/// <summary>
		/// Repeats the bucket setup at full capacity, which is the step that follows a pool built
		/// with lightInit set. It is the InitializeFXPool loop without the capacity branch.
		/// </summary>
		public void CompleteLightInit() {
		
			foreach (FXObjectKey key in resources.fxObjectsSkins.Keys) {
				GameObject prefab = resources.fxObjectsSkins[key];
				SpawnableFX spawnable = prefab.GetComponent<SpawnableFX>();

				int capacity = resources.fxCustomCapacity.ContainsKey(key) ? resources.fxCustomCapacity[key] : resources.defaultCapacityPerBucket;

				ScriptProfiler.Get().Measure("Bucket " + resources.fxObjectsSkins[key].name);
				fxPool.InitializeBucket(resources.fxObjectsSkins[key], capacity);
				ScriptProfiler.Get().StopMeasure("Bucket " + resources.fxObjectsSkins[key].name);

				if (spawnable != null && spawnable.fxParts != null) {
					foreach (SpawnableFX.FxPartParams part in spawnable.fxParts) {
						ScriptProfiler.Get().Measure("Bucket " + part.prefab.name + " capacity: " + capacity);
						fxPool.InitializeBucket(part.prefab, capacity);
						ScriptProfiler.Get().StopMeasure("Bucket " + part.prefab.name + " capacity: " + capacity);
					}
				}
			}
		}

		public void Reset() {
			fxPool.Reset();
		}

		public void Init() {
		}

		public Camera GetFXUIOverlayCamera() {
			return resources.fxUIOverlayCamera;
		}

		/// <summary>
		/// Reparents the pool container to the grid so tile-local positions land on this section.
		/// It also hands the section's camera controller to the config so the overlay camera can
		/// follow it.
		/// </summary>
		public void SetLevelSection(LevelSection levelSection) {
			this.levelSection = levelSection;
			SetFXContainerParent(levelSection.gridTransform);
			resources.SetCameraController(levelSection.sectionController.matchLogic.cameraController);
		}

		public SpawnableFX SpawnFXAt(GameObject prefab, int i, int j) {
			// The effect is spawned at the tile centre.
			Vector3 position = TileGridResources.LocalPositionForTile(i, j, centered: true);

			return InstantiateSpawnableFX(prefab, position);
		}

		/// <summary>
		/// Spawns at the parent's origin and stores stickToRoot on the effect; the effect is not
		/// activated here.
		/// </summary>
		public SpawnableFX SpawnFXAt(GameObject prefab, Transform parent, bool stickToRoot)
		{
			SpawnableFX spawnedFX = InstantiateSpawnableFX(prefab, Vector3.zero, parent);

			if (spawnedFX != null)
			{
				spawnedFX.stickToRoot = stickToRoot;
			}
			return spawnedFX;
		}

		/// <summary>
		/// Colours go to the FXSpawnController slots in array order starting at slot 0, each passed
		/// as a new Color with the same components. Without a controller the colours are ignored.
		/// The result is not activated, so callers call Activate themselves.
		/// </summary>
		public SpawnableFX SpawnFXAt(GameObject prefab, int i, int j, Color[] colors) {
			SpawnableFX spawnable = SpawnFXAt(prefab, i, j);
			int colorIndex = 0;

			FXSpawnController spawnController = spawnable.GetComponent<FXSpawnController>();

			if( spawnController != null) {

				foreach( Color color in colors ) {
					spawnable.GetComponent<FXSpawnController>().SetColor(colorIndex++, new Color(color.r, color.g, color.b, color.a));
				}
			}

			return spawnable;
		}
		
		/// <summary>
		/// No alternate parent is given, so the position is in the pool container's space. Unlike
		/// the tile overloads, this one clears stickToRoot explicitly.
		/// </summary>
		public SpawnableFX SpawnFXAt(GameObject prefab, Vector3 position) {
			SpawnableFX spawnedFX = InstantiateSpawnableFX(prefab, position, null);
			if( spawnedFX != null )
			{
				spawnedFX.stickToRoot = false;
			}
			return spawnedFX;
		}


		/// <summary>
		/// The rotation is applied as a local rotation before activation, and the activated effect
		/// is returned.
		/// </summary>
		public SpawnableFX SpawnFXAt(GameObject prefab, Vector3 position, Quaternion rotation) {
			SpawnableFX spawnedFX = SpawnFXAt(prefab, position);
			if( spawnedFX != null ) {
				spawnedFX.transform.localRotation = rotation;
			}
			return spawnedFX.Activate();
		}
		
		/// <summary>
		/// The pool supplies the instance. When it carries a SpawnableFX (Unity's bool conversion
		/// is false for a missing or destroyed component), the effect receives the pool and its
		/// pooled wrapper and then runs Init, before any caller tints or activates it. Returns null
		/// when the prefab has no SpawnableFX.
		/// </summary>
		public SpawnableFX InstantiateSpawnableFX(GameObject prefab, Vector3 origin, Transform alternateParent = null) {
			PooledObject poolObject = fxPool.SpawnObject(prefab, origin, alternateParent, true);
			GameObject obj = poolObject.gameObject;

			SpawnableFX spawnable = obj.GetComponent<SpawnableFX>();
			
			if( (bool)spawnable ) { 
                spawnable.SetObjectPool(fxPool, poolObject);
				spawnable.Init();
            }
			return spawnable;
		}


		/// <summary>
		/// Returns the raw pooled GameObject without looking for or initialising a SpawnableFX; the
		/// caller positions and manages it.
		/// </summary>
		public GameObject SpawnStaticFXAt( GameObject prefab, int i, int j ) {
			Vector3 position = TileGridResources.LocalPositionForTile(i, j, centered: true );
			PooledObject poolObject = fxPool.SpawnObject(prefab, position, null, true);
			GameObject obj = poolObject.gameObject;

			return obj;
		}
		
		public void SpawnSlimeSplashAt(int i, int j, Color col) {

			GameObject slimeFX = resources.fxObjectsSkins[FXObjectKey.SlimeClean];
			
			// Multiplying a Color by a float scales alpha as well, so the tint ends with alpha 0.5
			// × 0.85 = 0.425.
			col.a = 0.5f;
			Color[] colors = {col * 0.85f};

			SpawnFXAt( slimeFX, i, j, colors ).Activate();
		}

		public void SetChainReactionCounter(int counter=0){
			chainReactionCounter = counter;
		}

		public int GetChainReactionCount(){
			return chainReactionCounter;
		}
		
		/// <summary>
		/// A counter of -1 disables the words. A counter of 0 shows nothing but advances to 1. From
		/// 1 upward, fx is the counter minus 1, capped at 5: counter 3 picks key value 21 and sound
		/// level 0.4, and any counter of 6 or more picks key value 24 and level 1.0. The counter
		/// rises after every call that is not disabled.
		/// </summary>
		public void SpawnChainReactionWordFX(int i, int j) {
			if(chainReactionCounter == -1){
				return;
			}
			int fx = Mathf.Min(chainReactionCounter-1, 5);
			if( chainReactionCounter > 0 ) {
				// The key is chosen by integer value, ranging from 19 to 24 depending on the
				// counter.
				GameObject wordFX = resources.fxObjectsSkins[(FXObjectKey)(19+fx)];

				SpawnFXAt( wordFX, i, j ).Activate();
				App.FMODManager.ParamEventInstance inst = App.StaticGameData.FMODManager.GetEvent("event:/HUD/Score_Words");

				if(inst != null){
					// Playback starts only if both the event lookup and the parameter call return
					// an instance.
					App.FMODManager.ParamEventInstance param = inst.SetParameter("level", fx / 5.0f);

					if( param != null){
						param.Start();
					}
				}
			}

			++chainReactionCounter;
		}

		public void SpawnSuperCleanerExplosionAt(int i, int j, Color col) {
			GameObject fxexplosion = resources.fxObjectsSkins[FXObjectKey.SuperCleanerExplosion];
			Color[] colors = new Color[]{new Color(1.0f, 1.0f, 1.0f, 1.0f), col};

			SpawnFXAt( fxexplosion, i, j, colors ).Activate();
		}
		
		public void SpawnIncreasingBubbleCleanAt(int i, int j, Color col, int dist) {
			GameObject fxexplosion = resources.fxObjectsSkins[FXObjectKey.CleanExplosion];
			Color[] colors = new Color[]{new Color(1.0f, 1.0f, 1.0f, 1.0f), col};

			var spawnableFX = SpawnFXAt( fxexplosion, i, j, colors );
			// Scale grows by 0.75 per unit of distance and is capped at 3: dist 2 gives 1.5, and
			// dist 4 or more gives 3.
			float scaleMultiplier = Mathf.Min(dist * 0.75f, 3f);
			spawnableFX.SetScaleMultiplier(scaleMultiplier);
			spawnableFX.Activate();
		}

		public void SpawnBubbleCleanAt(int i, int j, Color col) {
			GameObject fxexplosion = resources.fxObjectsSkins[FXObjectKey.CleanExplosion];
			Color[] colors = new Color[]{new Color(1.0f, 1.0f, 1.0f, 1.0f), col};

			SpawnFXAt( fxexplosion, i, j, colors ).Activate();
		}

		public void SpawnBubbleBombAt(int i, int j, Color col) {
			GameObject fxexplosion = resources.fxObjectsSkins[FXObjectKey.BombExplosion];
			Color[] colors = new Color[]{new Color(1.0f, 1.0f, 1.0f, 1.0f), col};

			SpawnFXAt( fxexplosion, i, j, colors ).Activate();
		}

		public UnityEngine.Object SpawnBillyJeanAt(int i, int j, Color col) {
			GameObject billy = resources.fxObjectsSkins[FXObjectKey.BillyJean];

			// The first tint is brightened 1.5× and the second darkened 0.6×, with alpha scaled
			// along with the colour.
			Color[] colors = {col * 1.5f, col * 0.6f};

			return SpawnFXAt( billy, i, j, colors ).Activate().gameObject;
		}
		
		public UnityEngine.Object SpawnPreviewerBillyJeanAt(int i, int j, Color col) {
			GameObject preview = resources.fxObjectsSkins[FXObjectKey.TrainMatchPreviewGlow];

			Color[] colors = {col * 1.5f, col * 0.6f};

			// Uses the same two tints as SpawnBillyJeanAt, but is activated through
			// ActivateWithNoSelfDestroy.
			return SpawnFXAt( preview, i, j, colors ).ActivateWithNoSelfDestroy().gameObject;
		}
		
		/// <summary>
		/// Both effects sit at the parent's origin; the pre-explosion starts at once and the main
		/// explosion starts after the delay.
		/// </summary>
		public void SpawnBigStarExplosion(Transform parent, float delay) {
			GameObject fx = resources.fxObjectsSkins[FXObjectKey.PreBigStarExplosion];
			SpawnFXAt(fx, parent, false).Activate(0f);

			fx = resources.fxObjectsSkins[FXObjectKey.BigStarExplosion];
			SpawnFXAt(fx, parent, false).Activate(delay);
		}

		/// <summary>
		/// Without a parent the PowerUpParent effect is used. With a parent, PowerUpChild is used
		/// and its MergeMoveController is aimed at that parent, so that prefab must carry the
		/// component.
		/// </summary>
		public GameObject SpawnGlowingGuy(Transform parent, int i, int j) {
			GameObject glowPrefab;

			if(parent == null) {
				glowPrefab = resources.fxObjectsSkins[FXObjectKey.PowerUpParent];
			} else {
				glowPrefab = resources.fxObjectsSkins[FXObjectKey.PowerUpChild];
			}
			SpawnableFX fx = SpawnFXAt(glowPrefab, i, j);

			if(parent != null){
				fx.GetComponent<MergeMoveController>().target = parent;
			}

			//Positioning it in local UI space, but in front of whatever was there before.
			fx.transform.localPosition += new Vector3(0, 0, -1.5f);
			// The Overlay render queue draws it after regular geometry.
			fx.GetComponentInChildren<Renderer>().material.renderQueue = (int)UnityEngine.Rendering.RenderQueue.Overlay;

			return fx.gameObject;
		}

		/// <summary>
		/// ClearTiles and any unlisted goal type use debris; hiders and mold share the grime drops.
		/// </summary>
		FXObjectKey GetKeyForGoalType(GoalType goalType) {
			switch (goalType) {

				case GoalType.ClearTiles:
				default:
					return FXObjectKey.FlyingDebris;
				case GoalType.ClearHiders:
					return FXObjectKey.FlyingGrimeDrops;
				case GoalType.ClearMold:
					return FXObjectKey.FlyingGrimeDrops;
			}
		}

		/// <summary>
		/// The orientation flag comes from the level section's HUD, so SetLevelSection must already
		/// have run. The callback is invoked once here, and the vacuum sound plays only when it
		/// returns a point other than exactly the zero vector.
		/// </summary>
		public SpawnableFX SpawnFlyingDebris(int i, int j, Color col, Func<Vector3> getDustConvergencePoint, GoalType goalType) {
			FXObjectKey key = GetKeyForGoalType(goalType);

			GameObject debris = resources.fxObjectsSkins[key];

			col.a = 0.5f;
			Color[] colors = {col * 1.65f, col * 1.65f};

			SpawnableFX fx = SpawnFXAt( debris, i, j, colors );
			fx.GetComponent<FXFlyingParticleController>().SetConvergencePointCallback(
				getDustConvergencePoint, levelSection.sectionController.matchLogic.HudCanvasLogic.isLandscape
			);

            // Play sound effect
		    Vector3 convergencePoint = getDustConvergencePoint();

            if (!convergencePoint.Equals(Vector3.zero)) {
                App.StaticGameData.FMODManager.TriggerEvent("event:/In_Game_FX/Tile_Vacuum", false);
            }

            return fx;
		}

		/// <summary>
		/// The big variant uses the break prefab and also tints colour slot 1. The explicit cast
		/// throws InvalidCastException if the spawned SpawnableFX is another type, while a null
		/// result passes through. The effect is placed at the parent's local position and is not
		/// activated here.
		/// </summary>
		public FXSpawnBreaker SpawnBlockerBreak( Transform parent, int variant, Color color, bool bigOne, List<PooledObject> shakeBase, Vector3 origPos) {
			GameObject breakFX;
			if(bigOne) {
				breakFX = resources.fxObjectsSkins[FXObjectKey.BlockerBreak];
			}
			else {
				breakFX = resources.fxObjectsSkins[FXObjectKey.BlockerCrack];
			}

			FXSpawnBreaker fx = (FXSpawnBreaker) SpawnFXAt( breakFX, parent.localPosition);

			if( fx != null ) {
				fx.originalPosition = origPos;
				fx.shakeBase = shakeBase;

				fx.SetColor(0, color);

				if(bigOne) {
					fx.SetColor(1, color);
				}
			}

			return fx;
		}
		
		public FXSpawnBreaker SpawnMoldBreak( Transform parent, int variant, Color color, bool bigOne, List<PooledObject> shakeBase, Vector3 origPos) {
			GameObject breakFX;
			if(bigOne) {
				breakFX = resources.fxObjectsSkins[FXObjectKey.MoldBreak];
			}
			else {
				breakFX = resources.fxObjectsSkins[FXObjectKey.MoldBreak];
			}

			// Placed 1.6 units toward negative z from the parent's local position, with both
			// colour slots tinted.
			FXSpawnBreaker fx = (FXSpawnBreaker) SpawnFXAt( breakFX, parent.localPosition + new UnityEngine.Vector3(0,0,-1.6f));
			if( fx != null ) {
				fx.originalPosition = origPos;
				fx.shakeBase = shakeBase;

				fx.SetColor(0, color);
				fx.SetColor(1, color);
			}
			return fx;
		}

		public FXSpawnBreaker SpawnBarrierBreak( Transform parent, int variant, Color color, List<PooledObject> shakeBase, Vector3 origPos ) {
			GameObject breakFX = resources.fxObjectsSkins[FXObjectKey.BarrierBreak];
			// Copies the parent's local rotation, and the rotation overload activates the effect
			// before it is returned.
			FXSpawnBreaker fx = (FXSpawnBreaker) SpawnFXAt( breakFX, parent.localPosition, parent.localRotation);

			if( fx != null ) {
				
				fx.originalPosition = origPos;
				fx.SetColor(0, color);
				fx.shakeBase = shakeBase;

			}

			return fx;
		}

		public GameObject SpawnCleanTileSparkle( Transform gridTransform, int i, int j ) {
			GameObject sparkleFX = resources.fxObjectsSkins[FXObjectKey.LevelEndCleanTileSparkle];
			GameObject fx = SpawnStaticFXAt(sparkleFX, i, j);
			fx.transform.localScale = Vector3.one; // match tile scale
			fx.transform.position = fx.transform.position - gridTransform.forward; // bring forward to avoid CleanTileReveal mask
			return fx;
		}
		
		/// <summary>
		/// Spawned at tile 0,0 and then reparented, so the prefab asset's own world position
		/// becomes the local offset under the parent.
		/// </summary>
		public GameObject SpawnBlockerShadowProjector(Transform parent){
			GameObject shadowParent = resources.fxObjectsSkins[FXObjectKey.BlockerShadowCaster];
			Vector3 shadowPos = shadowParent.transform.position;

			GameObject obj = SpawnStaticFXAt(shadowParent, 0, 0);

			obj.transform.parent = parent;
			obj.transform.localPosition = shadowPos;

			return obj;
		}

		public GameObject SpawnBarrierShadowProjector(Transform parent){
			GameObject shadowParent;
			// A z rotation of exactly 0 picks the vertical caster, and any other angle picks the
			// other one. The prefab's position and rotation become the local offset and rotation.
			if(parent.localRotation.eulerAngles.z == 0){
				shadowParent = resources.fxObjectsSkins[FXObjectKey.BarrierVerticalShadowCaster];
			}
			else{
				shadowParent = resources.fxObjectsSkins[FXObjectKey.BarrierShadowCaster];
			}
			Vector3 shadowPos = shadowParent.transform.position;
			Quaternion shadowRotation = shadowParent.transform.rotation;

			GameObject obj = SpawnStaticFXAt(shadowParent, 0, 0);

			obj.transform.parent = parent;
			obj.transform.localPosition = shadowPos;
			obj.transform.localRotation = shadowRotation;

			return obj;
		}

		/// <summary>
		/// Destroys the shared config and clears the static reference; the first constructor calls
		/// this, so building through it replaces the config.
		/// </summary>
		private void OnDestroy() {
            GameObject.Destroy(configInstance);
			configInstance = null;
		}

		/// <summary>
		/// SetParent with false keeps the local values, which are then zeroed so the container sits
		/// exactly on the parent. DontDestroyOnLoad applies only to root objects, so it is
		/// reapplied whenever the container returns to the root. The pool's parent transform is
		/// filled in here only if it is still unset.
		/// </summary>
		public void SetFXContainerParent(Transform parent) {
            fxContainer.transform.SetParent(parent, false);
            fxContainer.transform.localPosition = Vector3.zero;
            fxContainer.transform.localRotation = Quaternion.identity;
			if (parent == null) {
                GameObject.DontDestroyOnLoad(fxContainer);
			}
			if (fxPool != null && fxPool.parentTransform == null) {
				fxPool.parentTransform = fxContainer.transform;
			}
		}
	}
}
