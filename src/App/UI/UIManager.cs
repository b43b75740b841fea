/*
 * Runs the 3D dialog UI as a singleton that is created on first access and kept across scene
 * loads. On creation it builds one perspective camera for each layer named "3D UI 0", "3D UI 1"
 * and so on, and removes those layers and the FX layers from the main camera's culling mask.
 * Spawned canvases are stacked in a list, and the topmost active canvas gets the camera at slot
 * active-count minus one. UpdateCameraProperties enables the cameras up to that slot. Each frame
 * it polls the orientation and resolution monitors, delays orientation switches while any dialog
 * holds a lock, then rotates and resizes every canvas. It also owns a prewarmed UI object pool, an
 * Escape-key listener stack, and builders for dialog tweens.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using Util;
using Util.Tweens;
using Game.UI;

namespace App.UI
{
	public class UIManager : MonoBehaviour
	{
		#region constants
		/// <summary>
		/// Layer names are this prefix followed by a decimal index from 0 upward; Initialize probes
		/// indices until a name is missing.
		/// </summary>
		public static readonly string UILayerNamePattern = "3D UI ";
		#endregion


		#region serialized inspector fields
		/// <summary>
		/// Serializable map from prefab key to prefab; InitializeUIPools replaces this instance's
		/// copy with the one on the Resources prefab, and SpawnCanvasLogic(UIPrefabKey, ...) reads
		/// it.
		/// </summary>
		[Serializable]
		public class UIPrefabsDictionary : SerializableDictionaryBase<UIPrefabKey, GameObject> { }
		
		[SerializeField]
		public UIPrefabsDictionary UIPrefabs;
		
		[Serializable]
		public class UIPrefabsCapacityDictionary : SerializableDictionaryBase<UIPrefabKey, int> { }

		/// <summary>
		/// Initial pool capacity per prefab key; keys with no entry here get a capacity of 1.
		/// </summary>
		[SerializeField]
		public UIPrefabsCapacityDictionary UIPrefabsCaps;
		#endregion


		#region private member variables
		/// <summary>
		/// Canvases in stacking order, bottom first; a canvas's index sets its z offset and, among
		/// active canvases, its camera slot. Destroyed entries can remain until
		/// ClearDestroyedCanvases runs.
		/// </summary>
		private List<CanvasLogic> canvases = new List<CanvasLogic>();

		private OrientationMonitor orientationMonitor;
		private ResolutionMonitor resolutionMonitor;

		/// <summary>
		/// Dialogs that block orientation switching; while the set is non-empty, Update holds the
		/// switch.
		/// </summary>
		private HashSet<BaseDialogLogic> orientationLockedDialogs = new HashSet<BaseDialogLogic>();

		private ObjectPool uiPool;

		/// <summary>
		/// activeOrientation is the orientation canvases are laid out for; nextOrientation is the
		/// latest requested one, and the two differ while a switch is pending.
		/// </summary>
		private DeviceOrientation activeOrientation = DeviceOrientation.Portrait;
		private DeviceOrientation nextOrientation = DeviceOrientation.Portrait;

		/// <summary>
		/// Starts true so the first Update sizes canvases; each orientation or resolution change
		/// sets it again, and Update clears it once per frame.
		/// </summary>
		private bool resolutionChanged = true;

		/// <summary>
		/// Both values feed GetScaleForCurrentDimensions; dividing by the negative refDepth cancels
		/// the negative camera z, so the result is positive.
		/// </summary>
		private float refScale = 1.0f;
		private float refDepth = -4.5f;

		/// <summary>
		/// transitioning is set when PreOrientationChange hooks acquired locks;
		/// postTransitionOrientation is the target applied once all locks are released.
		/// </summary>
		private bool transitioning = false;
		private DeviceOrientation postTransitionOrientation = DeviceOrientation.Portrait;

		/// <summary>
		/// Z gap between stacked canvas roots; canvas i sits at z = -layerSpacing * i.
		/// </summary>
		private static float layerSpacing;

		/// <summary>
		/// Built once in Initialize and static; list index is the stack slot, dictionary key is the
		/// Unity layer number.
		/// </summary>
		private static List<UICameraInfo> cameraLayerList;
		private static Dictionary<int, UICameraInfo> layerToCameraInfo;

		private UIShadowHelper uiShadowHelper;

		/// <summary>
		/// Caches the last seen Camera.main so the exclusion mask is applied once per camera
		/// change; the mask holds the FX layers and every 3D UI layer found.
		/// </summary>
		private Camera mainGameCamera;
		private int mainCameraExcludedLayers;
		/// <summary>
		/// Local z of every UI camera under the manager, and the base distance that
		/// GetScaleForCurrentDimensions scales by zoom.
		/// </summary>
		private const float uiCameraInitialDistance = -15.0f;

		/// <summary>
		/// Used as a stack: Escape invokes only the most recently registered listener.
		/// </summary>
		private List<UnityAction> goBackQueue = new List<UnityAction>();
		private bool goBackBlocked = false;

		/// <summary>
		/// Makes InitializeUIPools a one-time call.
		/// </summary>
		private bool poolsInitialized = false;
		#endregion


		#region public member variables
		public UnityAction OnOrientationChangeCallback;
		public UnityAction<CanvasLogic> OnCanvasSpawnedCallback;
		public UnityAction OnCanvasActiveStateChangedCallback;

		/// <summary>
		/// While true, LateUpdate ignores Escape.
		/// </summary>
		public bool GoBackBlocked { get { return goBackBlocked; } set { goBackBlocked = value; } }
		#endregion


		#region singleton pattern
		private static UIManager instance;
		/// <summary>
		/// Lazily builds the manager GameObject, keeps it across scene loads and initializes it;
		/// later accesses return the same component.
		/// </summary>
		public static UIManager Instance
		{
			get
			{
				if(instance == null)
				{
					ScriptProfiler.Get().Measure("UIManager create");

					ScriptProfiler.Get().Measure("UIManager initialize");
					GameObject managerGameObject = new GameObject("UIManager");
					instance = managerGameObject.AddComponent<UIManager>();
					DontDestroyOnLoad(managerGameObject);
					// Initialize parents cameras to UIManager.instance.transform, so instance must
					// be assigned before this call.
					instance.Initialize();
					ScriptProfiler.Get().StopMeasure("UIManager initialize");

					ScriptProfiler.Get().StopMeasure("UIManager create");
				}
				return instance;
			}
		}
		#endregion


		#region properties
		public DeviceOrientation CurrentOrientation { get { return activeOrientation; } }
		#endregion


		#region public methods
		/// <summary>
		/// Loads the UIManager prefab from Resources and prewarms one pool bucket per non-null
		/// prefab that has no bucket yet, using the capacity from UIPrefabsCaps or 1. It then
		/// copies both dictionaries onto this instance and asks GoalIconsManager to set up its
		/// pools.
		/// </summary>
		public void InitializeUIPools()
		{
			if(poolsInitialized) { return; }

			ScriptProfiler.Get().Measure("InitializeUIPools");

			ScriptProfiler.Get().Measure("UIManager loadPrefab");
			// The runtime instance is a bare AddComponent, so the prefab asset's serialized
			// dictionaries are the source of prefabs and capacities.
			GameObject uiManagerPrefab = ResourcesUtility.Load<GameObject>("Prefabs/Game/UIManager", false);
			UIManager uiManagerPrefabComponent = uiManagerPrefab.GetComponent<UIManager>();
			ScriptProfiler.Get().StopMeasure("UIManager loadPrefab");

			// prewarm pools
			foreach(UIPrefabKey key in uiManagerPrefabComponent.UIPrefabs.Keys)
			{
				GameObject prefab = uiManagerPrefabComponent.UIPrefabs[key];

				if(prefab == null)  { continue; }  // can null ref if we don't ever use prefab
				// Skips buckets that already exist, for example ones created earlier through
				// InitializeBucket.
				if(uiPool.IsInitialized(prefab)) { continue; }

				int initialCapacity = 1;
				if(uiManagerPrefabComponent.UIPrefabsCaps.ContainsKey(key))
				{
					initialCapacity = uiManagerPrefabComponent.UIPrefabsCaps[key];
				}

				ScriptProfiler.Get().Measure("UIMngr bucket: " + uiManagerPrefabComponent.UIPrefabs[key].name);
				InitializeBucket(uiManagerPrefabComponent.UIPrefabs[key], initialCapacity);
				ScriptProfiler.Get().StopMeasure("UIMngr bucket: " + uiManagerPrefabComponent.UIPrefabs[key].name);
			}

			ScriptProfiler.Get().StopMeasure("InitializeUIPools");

			poolsInitialized = true;

			// From here on, SpawnCanvasLogic with a UIPrefabKey resolves against the prefab's
			// dictionary.
			UIPrefabs = uiManagerPrefabComponent.UIPrefabs;
			UIPrefabsCaps = uiManagerPrefabComponent.UIPrefabsCaps;

			Game.UI.GoalIconsManager.Instance.InitializePools();
		}
		
		public void InitializeBucket(GameObject go, int capacity)
		{
			uiPool.InitializeBucket(go, capacity);
		}

		/// <summary>
		/// A HashSet, so a dialog that acquires the lock twice is counted once, and one release
		/// clears it.
		/// </summary>
		public void AcquireOrientationLock(BaseDialogLogic dialog)
		{
			orientationLockedDialogs.Add(dialog);
		}

		public void ReleaseOrientationLock(BaseDialogLogic dialog)
		{
			orientationLockedDialogs.Remove(dialog);
		}

		/// <summary>
		/// Duplicates are allowed; Unregister removes only the first matching entry.
		/// </summary>
		public void RegisterGoBackListener(UnityAction action)
		{
			goBackQueue.Add(action);
		}

		public void UnregisterGoBackListener(UnityAction action)
		{
			goBackQueue.Remove(action);
		}
		#endregion


		#region monobehaviour
		void Update()
		{
			// The monitors run first so their callbacks can set nextOrientation and
			// resolutionChanged in time for the checks below in the same frame.
			orientationMonitor.Update();
			resolutionMonitor.Update();
			
			// orientation updating
			if(transitioning)
			{
				// A pending transition completes in the first frame with no locks held, using the
				// latest target stored by OnOrientationChange.
				if(orientationLockedDialogs.Count == 0)
				{
					transitioning = false;
					nextOrientation = postTransitionOrientation;
					SwitchOrientation(nextOrientation);
				}
			}
			else if(orientationLockedDialogs.Count == 0 && nextOrientation != activeOrientation)
			{
				// Each canvas's current dialog gets PreOrientationChange before anything rotates.
				// Those hooks may acquire locks, which is why the lock count is checked again
				// right after.
				int angleDiff = DeviceOrientationUtility.GetRotationAngleDegrees(activeOrientation, nextOrientation);
				foreach(CanvasLogic canvas in canvases)
				{
					// Every registered canvas is expected to have a current canvas that carries a
					// BaseDialogLogic.
					BaseDialogLogic dialogLogic = canvas.GetCurrentCanvas().GetComponent<BaseDialogLogic>();
					dialogLogic.PreOrientationChange(angleDiff);
				}

				if(orientationLockedDialogs.Count != 0)
				{
					transitioning = true;
					postTransitionOrientation = nextOrientation;
				}
				else
				{
					SwitchOrientation(nextOrientation);
				}
			}
			
			
			// Runs after any switch made above, because SwitchOrientation sets this flag, so
			// canvases are resized in the same frame.
			if(resolutionChanged)
			{
				resolutionChanged = false;

				UpdateCameraResolution();
			}

			// check for update to main game camera culling mask
			CheckAndUpdateMainCameraCullMask();


			#region device testing
			// Holding Right Ctrl and Right Shift and releasing an arrow key simulates a device
			// rotation through the same path the monitor uses.
			bool cornerDown = Input.GetKey(KeyCode.RightControl) && Input.GetKey(KeyCode.RightShift);
			if(cornerDown && Input.GetKeyUp(KeyCode.UpArrow))
			{
				OnOrientationChange(DeviceOrientation.Portrait);
			}
			if(cornerDown && Input.GetKeyUp(KeyCode.DownArrow))
			{
				OnOrientationChange(DeviceOrientation.PortraitUpsideDown);
			}
			if(cornerDown && Input.GetKeyUp(KeyCode.LeftArrow))
			{
				OnOrientationChange(DeviceOrientation.LandscapeLeft);
			}
			if(cornerDown && Input.GetKeyUp(KeyCode.RightArrow))
			{
				OnOrientationChange(DeviceOrientation.LandscapeRight);
			}
			#endregion
		}

		void LateUpdate()
		{
			// LateUpdate runs after every Update, so listeners registered during this frame's
			// Updates are already in the list. A listener stays registered after it fires until
			// UnregisterGoBackListener is called.
			if( Input.GetKeyUp(KeyCode.Escape) && goBackQueue.Count > 0 && !GoBackBlocked)
			{
				goBackQueue[goBackQueue.Count - 1].Invoke();
			}
		}

		/// <summary>
		/// Recomputes every canvas's world size from the current orientation, screen aspect and
		/// camera distance, and pushes it to the canvas.
		/// </summary>
		void UpdateCameraResolution()
		{
			for(int i = 0; i < canvases.Count; ++i)
			{
				Vector2 size = GetCanvasSizeForCurrentResolution(canvases[i]);
				canvases[i].SetAspectRatio(size.x, size.y);
			}
		}
		#endregion


		#region private members
		void Initialize()
		{
			// build list of cameras from user layers
			cameraLayerList = new List<UICameraInfo>();
			layerToCameraInfo = new Dictionary<int, UICameraInfo>();

			// FX layers
			int layer = LayerMask.NameToLayer("UI FX");
			int layerMask = 1 << layer;
			mainCameraExcludedLayers |= layerMask;

			layer = LayerMask.NameToLayer("UI FX Overlay");
			layerMask = 1 << layer;
			mainCameraExcludedLayers |= layerMask;

			// layers and cameras
			int layerIdx = 0;
			bool keepTrying = true;
			while(keepTrying)
			{
				// Probing stops at the first missing name, so the layers must be numbered without
				// gaps; any layer after a gap gets no camera.
				layer = LayerMask.NameToLayer(UILayerNamePattern + layerIdx);
				layerMask = 1 << layer;
				// NameToLayer returns -1 for an unknown name, so the mask computed just above is
				// only used when the layer exists.
				if(layer == -1)
				{
					keepTrying = false;
					break;
				}

				// layer mask for entire game, so only record this if we're here
				mainCameraExcludedLayers |= layerMask;

				// create 3D UI camera
				GameObject cameraGameObject = new GameObject("UI Camera " + layerIdx);
				Camera cameraComponent = cameraGameObject.AddComponent<Camera>();

				// Depth-only clearing lets each camera draw over the ones below it. Depth is 50 +
				// 2 * index, so slot 0 draws at 50 and slot 3 at 56, which makes higher slots
				// render later.
				cameraComponent.clearFlags = CameraClearFlags.Depth;
				cameraComponent.cullingMask = layerMask;
                cameraComponent.depth = 50 + layerIdx * 2;
				cameraComponent.orthographic = false;
                cameraComponent.fieldOfView = 55;


				// set parent for the camera
				cameraComponent.transform.SetParent(UIManager.instance.transform, false);
				cameraComponent.transform.localPosition = new Vector3(0, 0, uiCameraInitialDistance);


				UICameraInfo cameraInfo = new UICameraInfo();
				cameraInfo.cameraComponent = cameraComponent;
				// layerIndex holds the Unity layer number, not the stack slot.
				cameraInfo.layerIndex = layer;

				cameraLayerList.Add(cameraInfo);
				layerToCameraInfo.Add(layer, cameraInfo);

				layerIdx++;
			}

			CheckAndUpdateMainCameraCullMask();

			uiShadowHelper = new UIShadowHelper();

			orientationMonitor = new OrientationMonitor();
			// The monitor is polled once before its activeOrientation is read, so the initial
			// layout matches the device; the change callback is hooked only after this first poll.
			orientationMonitor.Update();
			orientationMonitor.onOrientationChange = OnOrientationChange;
			activeOrientation = orientationMonitor.activeOrientation;
			nextOrientation = activeOrientation;
			
			resolutionMonitor = new ResolutionMonitor();
			resolutionMonitor.onResolutionChange = OnResolutionChange;
			
			if(OnOrientationChangeCallback != null)
			{
				OnOrientationChangeCallback();
			}
			
			// The pool root is parented to the manager, so pooled objects also survive scene
			// loads.
			uiPool = new ObjectPool(transform, "ObjectPool");
			// Pooled dialogs wake only once their canvas takes them out of the pool.
			uiPool.parentTransform.gameObject.SetActive(false);
		}

		/// <summary>
		/// The angle is taken from the old activeOrientation before it is overwritten. Every root
		/// is rotated and relaid out before any PostOrientationChange hook runs, so the hooks see
		/// the final layout. resolutionChanged makes Update resize the canvases afterward.
		/// </summary>
		void SwitchOrientation(DeviceOrientation orientation)
		{
			int angleDiff = DeviceOrientationUtility.GetRotationAngleDegrees(activeOrientation, orientation);
			activeOrientation = orientation;
			resolutionChanged = true;
			
			Quaternion canvasRotation = GetCanvasRootRotation(activeOrientation);
			foreach(CanvasLogic canvas in canvases)
			{
				canvas.transform.localRotation = canvasRotation;
				canvas.SetLayout(DeviceOrientationUtility.IsLandscape(activeOrientation));
			}
			
			foreach(CanvasLogic canvas in canvases)
			{
				BaseDialogLogic dialogLogic = canvas.GetCurrentCanvas().GetComponent<BaseDialogLogic>();
				dialogLogic.PostOrientationChange(angleDiff);
			}

			if(OnOrientationChangeCallback != null)
			{
				OnOrientationChangeCallback();
			}
		}
		
		/// <summary>
		/// Moves a canvas to the top of the stack. It does nothing for canvases with no children,
		/// canvases not in the list, or canvases with no active child. It first makes layers follow
		/// list order. It then gives the canvas whose top child sits on the layer from
		/// GetNextUILayerForUILayer a lower layer, takes that layer for this canvas, and moves this
		/// canvas to the last list slot. A final refresh reassigns layers by the new list order.
		/// </summary>
		public void ShiftCanvasLayerUp(CanvasLogic canvas)
		{
			// ignore calls on empty canvases
			if(canvas.transform.childCount == 0 ||
			   canvases.FindIndex(item => item == canvas) == -1) { return; }
			
			

			// recalc active ui layers so that layer ordering does not skip layers
			RefreshUILayersBasedOnOrder();


			
			// find the topmost canvas
			Transform topCanvasTransform = null;
			// The last active child in hierarchy order is treated as the top canvas.
			for(int i = 0; i < canvas.transform.childCount; ++i)
			{
				Transform childTransform = canvas.transform.GetChild(i);
				if(childTransform.gameObject.activeInHierarchy)
				{
					topCanvasTransform = childTransform;
				}
			}
			
			if(topCanvasTransform == null) { return; }
			
			// get layer that belongs to next canvas down
			int nextLayerDown = GetNextUILayerForUILayer(topCanvasTransform.gameObject.layer);
			
			// find the canvas we need to swap with
			bool foundCanvasToSwapWith = false;
			for(int i = 0; i < canvases.Count; ++i)
			{
				CanvasLogic otherCanvas = canvases[i];

				// get the topmost canvas for this otherCanvas
				topCanvasTransform = null;
				for(int j = 0; j < otherCanvas.transform.childCount; ++j)
				{
					Transform childTransform = otherCanvas.transform.GetChild(j);
					if(childTransform.gameObject.activeInHierarchy)
					{
						topCanvasTransform = childTransform;
					}
				}

				if(topCanvasTransform == null)
				{
					continue;
				}

				if(topCanvasTransform.gameObject.layer == nextLayerDown)
				{
					// swap canvas above us to lower layers
					for(int j = 0; j < otherCanvas.transform.childCount; ++j)
					{
						Transform childTransform = otherCanvas.transform.GetChild(j);
						int idx = nextLayerDown;
						// When the target is the "3D UI 1" layer, the other canvas drops three
						// layer numbers; for every other target it drops one.
						if(nextLayerDown == LayerMask.NameToLayer(UILayerNamePattern + "1"))
						{
							idx -= 3;
						}
						else
						{
							idx -= 1;
						}
						childTransform.gameObject.SetLayerRecursively(idx);
					}

					foundCanvasToSwapWith = true;
				}
			}
			
			
			// swap our canvas to the top layer
			if(foundCanvasToSwapWith)
			{
				for(int i = 0; i < canvas.transform.childCount; ++i)
				{
					Transform childTransform = canvas.transform.GetChild(i);
					childTransform.gameObject.SetLayerRecursively(nextLayerDown);
				}
				
				// For [A, B, C], shifting A gives [B, C, C], and the next line turns it into [B,
				// C, A].
				ShiftDownCanvases( canvases.FindIndex(item => item == canvas) );
                canvases[canvases.Count - 1] = canvas;
            }
			
			
			// fix layers since they're now off
			RefreshUILayersBasedOnOrder();
			
			// update camera sizes
			UpdateCameraProperties();
        }
		

		/// <summary>
		/// Copies each entry one slot toward the front, starting at the given index; the last slot
		/// keeps its old value, so the caller must overwrite it.
		/// </summary>
		public void ShiftDownCanvases(int nonInclusiveStartingIdx)
		{
			for(int i = nonInclusiveStartingIdx; i < canvases.Count - 1; ++i)
			{
				canvases[i] = canvases[i + 1];
			}
		}

		public void RefreshUILayersAndCameras()
		{
			RefreshUILayersBasedOnOrder();
			
			UpdateCameraProperties();
		}
		
		/// <summary>
		/// Gives active canvases consecutive UI layers by list position; inactive canvases are
		/// skipped and use no index. For [A active, B inactive, C active], A gets "3D UI 0" and C
		/// gets "3D UI 1".
		/// </summary>
		void RefreshUILayersBasedOnOrder()
		{
			int activeIdx = 0;
			for(int i = 0; i < canvases.Count; ++i)
			{
				CanvasLogic canvas = canvases[i];
				if(!canvas.gameObject.activeInHierarchy) { continue; }
				
				for(int j = 0; j < canvas.transform.childCount; ++j)
				{
					Transform childTransform = canvas.transform.GetChild(j);
					childTransform.gameObject.SetLayerRecursively(GetUILayerForIndex(activeIdx));
				}
				activeIdx++;
			}
		}
		
		/// <summary>
		/// Layers "3D UI 0" and "3D UI 4" jump 3 and 6 layer numbers; any other layer moves to the
		/// next layer number.
		/// </summary>
		int GetNextUILayerForUILayer(int layer)
		{
			int firstUICameraIdx = LayerMask.NameToLayer(UILayerNamePattern + "0");
			int firstUIPopupCameraIdx = LayerMask.NameToLayer(UILayerNamePattern + "4");
			
			int nextDownLayer = layer;
			
			if(layer == firstUICameraIdx)
			{
				nextDownLayer += 3;
			}
			else if(layer == firstUIPopupCameraIdx)
			{
				nextDownLayer += 6;
			}
			else
			{
				nextDownLayer += 1;
			}
			
			return nextDownLayer;
		}
		
		/// <summary>
		/// NameToLayer returns -1 when no layer exists for the index, for example an index past the
		/// last camera.
		/// </summary>
		int GetUILayerForIndex(int idx)
		{
			int firstUICameraIdx = LayerMask.NameToLayer(UILayerNamePattern + idx);
			return firstUICameraIdx;
		}

		/// <summary>
		/// Z-axis rotation for canvas roots; on desktop it is always the identity. Upside-down adds
		/// -180°, and landscape adds a further -90°. Landscape that is not upside-down gives -90°,
		/// upside-down portrait gives -180°, and upside-down landscape gives -270°.
		/// </summary>
		public Quaternion GetCanvasRootRotation(DeviceOrientation orientation)
		{
			// canvas layout rotations
			Quaternion result = Quaternion.identity;
	        if (!DesktopPlatform)
	        {
	            if (DeviceOrientationUtility.IsUpsideDown(orientation))
	            {
	                result = Quaternion.AngleAxis(-180.0f, Vector3.forward);
	            }
	            else
	            {
	                result = Quaternion.identity;
	            }
        
	            if(DeviceOrientationUtility.IsLandscape(orientation))
	            {
					result = result * Quaternion.AngleAxis(-90.0f, Vector3.forward);
	            }
	        }
        
			return result;
		}

		/// <summary>
		/// Uses the same cases as GetCanvasRootRotation, but the landscape term here is +90.
		/// Landscape that is not upside-down gives 90, and upside-down landscape gives -90.
		/// </summary>
		public float GetCanvasRotationAngle(DeviceOrientation orientation)
		{
			// canvas layout rotations
			float result = 0;
			if (!DesktopPlatform)
			{
				if (DeviceOrientationUtility.IsUpsideDown(orientation))
				{
					result = -180.0f;
				}
				else
				{
					result = 0;
				}

				if (DeviceOrientationUtility.IsLandscape(orientation))
				{
					result = result + 90.0f;
				}
			}

			return result;
		}

		/// <summary>
		/// Gives the slot of the topmost active canvas, or -1 when none is active. Spawn methods
		/// call it right after adding a new, active canvas, so the new canvas gets the top slot.
		/// </summary>
		int GetNextCameraIndex()
		{
			return GetActiveCanvasCount() - 1;
		}
		
		int GetActiveCanvasCount()
		{
			int result = 0;
			for(int i = 0; i < canvases.Count; ++i)
			{
				if(canvases[i].gameObject.activeInHierarchy)
				{
					result++;
				}
			}
			return result;
		}

		/// <summary>
		/// Unity's overloaded == reports destroyed components as null. Removing from the back keeps
		/// the collected indices valid.
		/// </summary>
		void ClearDestroyedCanvases()
		{
			List<int> indexesToRemove = new List<int>();
			for(int i = 0; i < canvases.Count; ++i)
			{
				if(canvases[i] == null)
				{
					indexesToRemove.Add(i);
				}
			}

			for(int i = indexesToRemove.Count - 1; i >= 0; --i)
			{
				canvases.RemoveAt(indexesToRemove[i]);
			}
		}
        #endregion
        
		#region public members
		
		/// <summary>
		/// An unknown key returns null without logging.
		/// </summary>
		public CanvasLogic SpawnCanvasLogic(UIPrefabKey prefabKey, CanvasLogic.Model model)
		{
			if(UIPrefabs.ContainsKey(prefabKey))
			{
				return SpawnCanvasLogic(UIPrefabs[prefabKey], model);
			}
			
			return null;
		}
		
		/// <summary>
		/// The number of canvases, active or not, is capped by the number of UI cameras. The new
		/// root is named after the prefab with "Landscape" removed. Its z uses the count before
		/// Add, so it sits in front of existing canvases. The canvas is added and cameras are
		/// refreshed before Initialize, so the top-slot camera it receives is already enabled.
		/// </summary>
		public CanvasLogic SpawnCanvasLogic(UnityEngine.Object prefab, CanvasLogic.Model model = null)
		{
			
			if(cameraLayerList.Count > canvases.Count)
			{
				// create game object node
                string stringName = prefab.name.Replace("Landscape", string.Empty);
                GameObject go = new GameObject(stringName);
                go.transform.SetParent(UIManager.instance.transform, false);
				go.transform.localPosition = new Vector3(0, 0, -layerSpacing * canvases.Count);
				go.transform.localRotation = GetCanvasRootRotation(activeOrientation);
				
				// add canvas logic
				CanvasLogic canvasLogic;
				if((canvasLogic = go.GetComponent<CanvasLogic>()) == null)
				{
					canvasLogic = go.AddComponent<CanvasLogic>();
				}
				canvasLogic.OnCanvasActiveStateChangeCallback = OnCanvasActiveStateChanged;
				canvases.Add(canvasLogic);
				
				// update cameras
				UpdateCameraProperties();
				
				// initialize using new camera
				canvasLogic.Initialize(prefab, cameraLayerList[GetNextCameraIndex()], model);

				UpdateCameraResolution();
				
				uiShadowHelper.SetClearingUIShadowROControllers(cameraLayerList, GetNextCameraIndex());

				if(OnCanvasSpawnedCallback != null)
				{
					OnCanvasSpawnedCallback(canvasLogic);
				}

				return canvasLogic;
			}
			
			Debug.LogError("Cannot spawn more than " + cameraLayerList.Count + " 3D UI dialogs!");
			return null;
		}

		/// <summary>
		/// Same flow as SpawnCanvasLogic, plus a forced monitor poll and a full Update and a resize
		/// flag before building. The root rotation comes from the monitor's orientation, while the
		/// landscape flag passed to Initialize comes from activeOrientation. The two can differ
		/// while a switch is held by a lock.
		/// </summary>
		public MultiOrientationCanvasLogic SpawnMultiOrientationCanvas(UnityEngine.Object landscapeCanvasPrefab, UnityEngine.Object portraitCanvasPrefab, CanvasLogic.Model model)
		{
			if(cameraLayerList.Count > canvases.Count)
			{
				// iPhone X -> does not initialize rotation until after an Update call
				orientationMonitor.Update();
				Update();
				OnResolutionChange();

				// create game object node
                string stringName = landscapeCanvasPrefab.name.Replace("Landscape", string.Empty);
                GameObject go = new GameObject(stringName);
                go.transform.SetParent(UIManager.instance.transform, false);
				go.transform.localPosition = new Vector3(0, 0, -layerSpacing * canvases.Count);
				go.transform.localRotation = GetCanvasRootRotation(orientationMonitor.activeOrientation);
				
				// add canvas logic
				MultiOrientationCanvasLogic canvasLogic = go.AddComponent<MultiOrientationCanvasLogic>();
				
				canvasLogic.OnCanvasActiveStateChangeCallback = OnCanvasActiveStateChanged;
				canvases.Add(canvasLogic);
				
				// update cameras
				UpdateCameraProperties();
				
				// initialize using new camera
				canvasLogic.Initialize(landscapeCanvasPrefab, portraitCanvasPrefab, cameraLayerList[GetNextCameraIndex()], model, DeviceOrientationUtility.IsLandscape(activeOrientation));
				UpdateCameraResolution();
				
				uiShadowHelper.SetClearingUIShadowROControllers(cameraLayerList, GetNextCameraIndex());

				if(OnCanvasSpawnedCallback != null)
				{
					OnCanvasSpawnedCallback(canvasLogic);
				}

				return canvasLogic;
			}
			
			Debug.LogError("Cannot spawn more than " + cameraLayerList.Count + " 3D UI dialogs!");
			return null;
		}
		
		/// <summary>
		/// When a canvas becomes active, its children are moved onto the layer of the topmost
		/// active slot and their Canvas.worldCamera is set to that camera. The early return when no
		/// canvas is active also skips OnCanvasActiveStateChangedCallback.
		/// </summary>
		void OnCanvasActiveStateChanged(CanvasLogic canvas)
		{
			bool isActive = canvas.gameObject.activeInHierarchy;
			
			// ensure correct UI layers
			if(isActive)
			{
				int camIdx = GetNextCameraIndex();
				if(camIdx < 0) { return; }
				
				UICameraInfo uiCameraInfo = cameraLayerList[camIdx];
				for(int i = 0, cCount = canvas.transform.childCount; i < cCount; ++i)
				{
					Transform childTransform = canvas.transform.GetChild(i);
					// Every direct child of a canvas root is expected to carry a Canvas component.
					Canvas uiCanvas = childTransform.GetComponent<Canvas>();
					
					childTransform.gameObject.ReplaceLayerRecursively(childTransform.gameObject.layer, uiCameraInfo.layerIndex);
					uiCanvas.worldCamera = uiCameraInfo.cameraComponent;
				}

				// update screen size without waiting to do it in normal update loops
				Vector2 size = Instance.GetCanvasSizeForCurrentResolution(canvas);
				canvas.SetAspectRatio(size.x, size.y);
				UpdateCameraProperties();
			}
			else
			{
				UpdateCameraProperties();
			}
			
			if(OnCanvasActiveStateChangedCallback != null)
			{
				OnCanvasActiveStateChangedCallback();
			}
		}
		
		/// <summary>
		/// Enables cameras 0 through the topmost active slot and disables the rest, then assigns
		/// cameras to active canvases in list order. With no active canvas, nothing is changed and
		/// the cameras keep their previous state.
		/// </summary>
		void UpdateCameraProperties()
		{
			// update cameras
			int camIdx = GetActiveCanvasCount() - 1;
			
			// deactivate unused cameras and refresh orthographic sizes
			if(camIdx >= 0)
			{
				for(int i = 0; i < cameraLayerList.Count; ++i)
				{
					Camera camera = cameraLayerList[i].cameraComponent;
					if(i < camIdx)
					{
						camera.clearFlags = CameraClearFlags.Depth;
					}
					else if(i == camIdx)
					{
						camera.clearFlags = CameraClearFlags.Depth;
					}
					
					camera.gameObject.SetActive(i <= camIdx);
				}
				
				int activeIdx = 0;
				for(int i = 0; i < canvases.Count; ++i)
				{
					if(canvases[i].gameObject.activeInHierarchy)
					{
						canvases[i].SetWorldCamera(cameraLayerList[activeIdx].cameraComponent);
						activeIdx++;
					}
				}
				
				UpdateCameraResolution();
				
				// Unlike camIdx, this index counts inactive canvases too.
				uiShadowHelper.SetClearingUIShadowROControllers(cameraLayerList, canvases.Count - 1);
			}
		}
		
		/// <summary>
		/// Compares GameObject names, which are prefab names with "Landscape" removed; it returns
		/// the first match from the bottom of the stack.
		/// </summary>
		public CanvasLogic FindCanvas(string name)
		{
			for(int i = 0; i < canvases.Count; ++i)
			{
				if(canvases[i].name.Equals(name))
				{
					return canvases[i];
				}
			}
			
			return null;
		}

		public PooledObject FindObjectInUIPool(string name)
		{
			return uiPool.FindPooledObject(name);
		}
		
		/// <summary>
		/// A null argument only purges destroyed entries. Otherwise the method releases orientation
		/// locks held by the canvas's dialogs, removes and destroys the canvas, and reassigns
		/// layers to the remaining canvases. A canvas advances the camera slot only if it has an
		/// active canvas. It then restacks z positions and refreshes the cameras.
		/// </summary>
		public void DestroyCanvas(CanvasLogic canvasLogic)
		{
			// to make sure destroyed canvases actually get removed from our canvases list
			if(canvasLogic == null)
			{
				ClearDestroyedCanvases();
				return;
			}

			int destroyedIndex = canvases.FindIndex(item => item == canvasLogic);
			if(destroyedIndex != -1)
			{
				foreach(Canvas canvas in canvases[destroyedIndex].GetAllCanvases())
				{
					orientationLockedDialogs.Remove(canvas.GetComponent<BaseDialogLogic>());
				}
				
				canvases.RemoveAt(destroyedIndex);
				
				// destroy canvas logic
				canvasLogic.Destroy();
				
				// Unity's Destroy takes effect at the end of the frame; the canvas has already
				// left the list, so later code no longer sees it.
				Destroy(canvasLogic.gameObject);
				
				int camIdx = 0;
				for(int i = 0; i < canvases.Count; ++i)
				{
					
					UICameraInfo cameraInfo = cameraLayerList[camIdx];
					bool foundActiveCanvasForCurrentCameraInfo = false;
					
					foreach(Canvas canvas in canvases[i].GetAllCanvases())
					{
						if(canvas.transform.parent.gameObject.activeInHierarchy)
						{
							GameObject canvasGameObject = canvas.gameObject;
							foundActiveCanvasForCurrentCameraInfo = true;
							if(canvasGameObject.layer != cameraInfo.layerIndex)
							{
								canvasGameObject.ReplaceLayerRecursively(canvasGameObject.layer, cameraInfo.layerIndex);
							}
						}
					}
					
					if(foundActiveCanvasForCurrentCameraInfo)
					{
						camIdx++;
					}
				}
				
				// reposition layers and update cameras
				RecalculateLayerPositions();
				UpdateCameraProperties();
			}
			else
			{
				Debug.Log("Could not destroy canvas - not found in list.");
			}
		}
		
		/// <summary>
		/// Iterates over a copy because DestroyCanvas removes entries from canvases.
		/// </summary>
		public void DestroyAllCanvases()
		{
			List<CanvasLogic> destroyList = new List<CanvasLogic>();
			foreach(CanvasLogic canvasLogic in canvases)
			{
				destroyList.Add(canvasLogic);
			}
			
			foreach(CanvasLogic canvasLogic in destroyList)
			{
				DestroyCanvas(canvasLogic);
			}
			
			// Also drops any entries DestroyCanvas did not find.
			canvases.Clear();
			destroyList.Clear();
		}
		
		/// <summary>
		/// Closes z gaps after a removal, so slot i sits at -layerSpacing * i.
		/// </summary>
		void RecalculateLayerPositions()
		{
			for(int i = 0; i < canvases.Count; ++i)
			{
				canvases[i].transform.localPosition = new Vector3(0, 0, -layerSpacing * (i));
			}
		}
		
		/// <summary>
		/// During a locked transition the new target replaces the pending one, so only the last
		/// request is applied once the locks clear.
		/// </summary>
		void OnOrientationChange(DeviceOrientation newOrientation)
		{
			nextOrientation = newOrientation;
			if(transitioning)
			{
				postTransitionOrientation = newOrientation;
			}
			resolutionChanged = true;
		}
		
		void OnResolutionChange()
		{
			resolutionChanged = true;
		}

		/// <summary>
		/// Moves the canvas camera to z = uiCameraInitialDistance * zoomMult / zoomFactor and
		/// returns that frustum's half-height scaled by refScale / refDepth. For zoomFactor 1,
		/// ratioScaler 0, not flipped and FOV 55, zoomMult is 1 and z is -15. tan(27.5°) ≈ 0.52,
		/// giving 0.52 * 15 / 4.5 ≈ 1.73. Without a current canvas it returns 1 and leaves the
		/// camera untouched.
		/// </summary>
		public float GetScaleForCurrentDimensions(CanvasLogic canvasLogic, float aspect, bool flippedForMobile = false)
		{
			Canvas canvas = canvasLogic.GetCurrentCanvas();
			if (canvas == null) return 1;

			Vector3 oldCamPos = canvas.worldCamera.transform.position;
			float ratioScaler = canvasLogic.GetCurrentCanvas().GetComponent<BaseDialogLogic>().ratioScaler;
			float zoomFactor = canvasLogic.GetCurrentCanvas().GetComponent<BaseDialogLogic>().zoomFactor;
			float zoomMult = 1;
			if (flippedForMobile)
			{
				// With ratioScaler 0 the multiplier is 1/aspect, and with 1 it is 1; the unflipped
				// branch is the reverse.
				zoomMult = Mathf.Lerp(1 / aspect, 1, ratioScaler);
			}
			else
			{
				zoomMult = Mathf.Lerp(1, 1 / aspect, ratioScaler);
			}
			canvas.worldCamera.transform.position = new Vector3(oldCamPos.x, oldCamPos.y, 1 / zoomFactor * uiCameraInitialDistance * zoomMult);

			float fov = canvas.worldCamera.fieldOfView;
			float dist = canvas.worldCamera.transform.position.z;
			float rad = Mathf.PI * fov / 360f;
			float tan = Mathf.Tan(rad);
			float hFrustum = tan * refScale / refDepth * dist;

			return hFrustum;
		}

		/// <summary>
		/// On a device in landscape the canvas root is rotated 90°, so half the width is used
		/// instead of half the height.
		/// </summary>
		public float GetCameraOrthographicSize(Vector2 canvasSize)
		{
			if(DesktopPlatform)
			{
				return canvasSize.y/2;
			}
			
			if(DeviceOrientationUtility.IsLandscape(activeOrientation))
			{
				return canvasSize.x / 2;
			}
			
			return canvasSize.y / 2;
		}
		
		/// <summary>
		/// The canvas is 9 units times the scale, with aspect applied to width. In landscape the
		/// aspect goes on height because the root is rotated. For 1080x1920 portrait (aspect
		/// 0.5625) and scale 1.73, height is about 15.6 and width about 8.8.
		/// </summary>
		public Vector2 GetCanvasSizeForCurrentResolution(CanvasLogic canvas)
		{
			bool isLandscape = DeviceOrientationUtility.IsLandscape(activeOrientation);
            
			float aspectRatio = (float)Screen.width / Screen.height;
			if(DesktopPlatform)
			{
				float scale = GetScaleForCurrentDimensions(canvas, aspectRatio);
				float myWidth = 9.0f * scale * aspectRatio, myHeight = 9.0f * scale;
				return new Vector2(myWidth, myHeight);
			}
            
			if(isLandscape)
			{
				float scale = GetScaleForCurrentDimensions(canvas, aspectRatio, true);
				float myWidth = 9.0f * scale, myHeight = 9.0f * scale * aspectRatio;
				return new Vector2(myWidth, myHeight);
			}
			
			float scaleb = GetScaleForCurrentDimensions(canvas, aspectRatio);
			float myWidthb = 9.0f * scaleb * aspectRatio, myHeightb = 9.0f * scaleb;
			return new Vector2(myWidthb, myHeightb);
		}
		
		/// <summary>
		/// Clears the UI bits from a new main camera once; a null Camera.main is cached without
		/// change.
		/// </summary>
		void CheckAndUpdateMainCameraCullMask()
		{
			if(mainGameCamera != Camera.main)
			{
				mainGameCamera = Camera.main;
				
				if(mainGameCamera != null)
				{
					mainGameCamera.cullingMask &= ~mainCameraExcludedLayers;
				}
			}
		}
		
		/// <summary>
		/// Reads the orientation monitor, so it is valid only after Initialize has run.
		/// </summary>
		public bool DesktopPlatform
		{
			get
			{
				return orientationMonitor.desktopPlatform;
			}
		}
		
		/// <summary>
		/// Takes a Unity layer number; any layer without a UI camera returns null.
		/// </summary>
		public Camera FindUICameraForLayer(int layerIdx)
		{
			UICameraInfo cameraInfo;
			if(layerToCameraInfo.TryGetValue(layerIdx, out cameraInfo))
			{
				return cameraInfo.cameraComponent;
			}

			return null;
		}

		/// <summary>
		/// Uses the requested nextOrientation, so the result can lead the current layout while a
		/// switch is pending.
		/// </summary>
		public Quaternion GetTargetCameraRotation()
		{
			if(!DesktopPlatform)
			{
				switch(nextOrientation)
				{
				case DeviceOrientation.LandscapeLeft:
					return Quaternion.AngleAxis(90, Vector3.forward);
				case DeviceOrientation.LandscapeRight:
					return Quaternion.AngleAxis(-90, Vector3.forward);
				case DeviceOrientation.PortraitUpsideDown:
					return Quaternion.AngleAxis(180, Vector3.forward);
				}
			}
			return Quaternion.identity;
		}
		
		/// <summary>
		/// Fades the dim plane's alpha from 0 to 0.8 over 0.3 s, keeping the RGB read when the
		/// tween is built. A null plane still yields a tween whose setter does nothing.
		/// </summary>
		public Tweener GetAppearTweener(GameObject dimPlane)
		{
			Color startCol = dimPlane == null ? Color.black : dimPlane.GetComponent<Renderer>().material.GetColor("_Color");
				
			MultiTweener main = new MultiTweener(
				new FloatTweener(0.0f, 0.8f, (float value) =>
                {
                    if (dimPlane != null)
                    {
                        dimPlane.GetComponent<Renderer>().material.SetColor("_Color", new Color(startCol.r, startCol.g, startCol.b, value));
                    }
                }, false).SetDuration(0.3f)
			);
			
			return main;
		}

		public Tweener GetAppearTweener(GameObject mainContainer, GameObject dimPlane)
		{
			Color startCol = dimPlane == null ? Color.black : dimPlane.GetComponent<Renderer>().material.GetColor("_Color");

			// The zero-length wait's finish callback places the container at the world origin.
			MultiTweener main = new MultiTweener(
				new WaitTweener(0.0f).SetOnFinish(() => {mainContainer.transform.position = Vector3.zero;}),
				new FloatTweener(0.0f, 0.8f, (float value) =>
                {
                    if (dimPlane != null)
                    {
                        dimPlane.GetComponent<Renderer>().material.SetColor("_Color", new Color(startCol.r, startCol.g, startCol.b, value));
                    }
                }, false).SetDuration(0.3f)
			);

			return main;
		}

		/// <summary>
		/// Fades the dim plane from 0.8 to 0 and slides the container 12 units opposite its right
		/// vector with IN_BACK easing, both over 0.3 s. A missing plane or container is replaced by
		/// a zero wait, so the MultiTweener always gets two parts.
		/// </summary>
		public Tweener GetDisappearTweener(GameObject mainContainer, GameObject dimPlane, bool playDefaultSound = true)
		{
			if (playDefaultSound)
				StaticGameData.FMODManager.TriggerEvent("event:/UI/Dialog_Disappear", false);

			Tweener alpahPortion = new WaitTweener(0);
			if (dimPlane != null)
			{
				Color startCol = dimPlane.GetComponent<Renderer>().material.GetColor("_Color");
				alpahPortion = new MultiTweener(
					new FloatTweener(0.8f, 0.0f, (float value) =>
						{
							dimPlane.GetComponent<Renderer>().material.
							SetColor("_Color", new Color(startCol.r, startCol.g, startCol.b, value));
						}, false).SetDuration(0.3f)
				);
			}

			Tweener translationPortion = new WaitTweener(0);
			if (mainContainer != null)
			{
				Vector3 startPosition = mainContainer.transform.position;
				translationPortion =
					new MultiTweener(
						new FloatTweener(0,
							1.0f, (float val) => {
								// The start position is captured when the tween is built, but
								// transform.right is read on every step.
								mainContainer.transform.position =
									Vector3.Lerp(startPosition, startPosition - mainContainer.transform.right * 12.0f, val); }, false)
							.SetEasingCurve(Tweener.EasingCurve.IN_BACK)
							.SetDuration(0.3f)
					);

			}

			MultiTweener main = new MultiTweener(alpahPortion, translationPortion);

			return main;
		}
		
		public Tweener GetInputUnlockTweener(CanvasGroup canvasGroup, Animator animatorComponent)
		{
			// The wait length is the number of clips playing on animator layer 0, or 0 without an
			// animator; when it finishes, the group becomes interactable.
			float openDelay = animatorComponent != null ? animatorComponent.GetCurrentAnimatorClipInfo(0).Length : 0;
			Tweener unlockInputTweener = new WaitTweener(openDelay).SetOnFinish(() => { canvasGroup.interactable = true; });
			
			return unlockInputTweener;
		}
		
		public PooledObject SpawnPooledObject(GameObject prefab)
		{
			return uiPool.SpawnObject(prefab, Vector3.zero);
		}
		
		public PooledObject SpawnPooledObject(GameObject prefab, Vector3 position)
		{
			return uiPool.SpawnObject(prefab, position);
		}
		
		public void DespawnPooledObject(GameObject prefab)
		{
			uiPool.DestroyObject(prefab);
		}
		
		public void DespawnPooledObject(PooledObject pooledObject)
		{
			uiPool.DestroyObject(pooledObject);
		}

		public PooledObject GetPooledObject(GameObject go)
		{
			return uiPool.GetPooledObject(go);
		}

		/// <summary>
		/// Returns true only when the prefab has a bucket and the spawn returned an object;
		/// otherwise po stays null. The cast requires the prefab to be a GameObject.
		/// </summary>
		public bool TrySpawnFromPool(UnityEngine.Object prefab, out PooledObject po)
		{
			bool val = false;
			po = null;

			if(uiPool.HasBucket((GameObject)prefab))
			{
				po = SpawnPooledObject((GameObject)prefab);
				if(po != null)
				{
					return true;
				}
			}

			return val;
		}

		#endregion
		
		
		#region static methods
		public static bool IsLandscape()
		{
			// Reads the static field instead of Instance, so it never creates the manager;
			// Instance must have been accessed first.
			return DeviceOrientationUtility.IsLandscape(instance.activeOrientation);
		}
		#endregion
		
		
		#region classes
		public class UICameraInfo
		{
			public Camera cameraComponent;
			/// <summary>
			/// Layer number of the camera's culling layer; -1 until Initialize fills it in.
			/// </summary>
			public int layerIndex = -1;
		}
		#endregion
		
		/// <summary>
		/// Spawns the confirmation prompt through its prefab key; autoCloseOnConfirm is stored
		/// inverted. It returns null when that key is missing or every camera slot is already used.
		/// </summary>
		public static CanvasLogic SpawnYesNoDialog(string message, YesNoExtraInfoType extraInfo,
			UnityEngine.Events.UnityAction onConfirm,
			UnityEngine.Events.UnityAction onCancel,
			UnityEngine.Events.UnityAction onClosed = null,
			bool autoCloseOnConfirm = true)
		{
			YesNoPromptCanvasLogic.YesNoPromptModel model = new YesNoPromptCanvasLogic.YesNoPromptModel();
			
			model.message = message;
			model.onClickYesCallback = onConfirm;
			model.onClickNoCallback = onCancel;
			model.onClosedCallback = onClosed;
			model.DontAutoCloseOnConfirm = !autoCloseOnConfirm;
			model.extraInfoType = extraInfo;

			var result = Instance.SpawnCanvasLogic(UIPrefabKey.ConfirmationPrompt, model);

			return result;
		}
	}
}
