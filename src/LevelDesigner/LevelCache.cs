/*
 * Loads level scenes additively, one at a time, and caches what it finds in them. Callers queue a
 * scene name with a callback, and Update steps a hand-driven enumerator each frame. A pass either
 * answers a request from the cache or starts an async load held back from activation; on later
 * frames it lets the scene activate, locates its LevelRoot, records each section's game camera
 * placement for portrait and landscape, and hands the record to the callback. Only one load is in
 * flight at a time, and queued requests wait until it finishes. Reset drops all state, and
 * UnloadUnusedLevels destroys the roots that are no longer in use.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.SceneManagement;
using UnityEngine.Events;
using LevelDesigner.SceneElements;
using App.UI;
using Util;

namespace LevelDesigner {
    public class LevelCache : MonoBehaviour {

        public class SectionInfo {
            public Transform transform;

            public Vector3 camPositionPortrait;
            public Quaternion camRotationPortrait;
            public float camFovPortrait;
            public float camOffsetAtStartPortrait;
            public Vector3 camPositionLandscape;
            public Quaternion camRotationLandscape;
            public float camFovLandscape;
            public float camOffsetAtStartLandscape;
            public float zNear;
            public float zFar;

            /// <summary>
            /// On mobile, landscape is chosen from the UI manager's reported device orientation,
            /// and elsewhere from the window's aspect ratio: 1920x1080 gives 1.78 and picks
            /// landscape, while 1080x1920 or an exactly square window picks portrait. On mobile,
            /// any orientation other than the two landscape ones, such as face up, counts as
            /// portrait. The clip planes are shared by both orientations.
            /// </summary>
            public void GetGameCameraParameters(out Vector3 pos, out Quaternion rot, out float fov, out float offsetAtStart, out float zNear, out float zFar ) {
                bool useLandscape;
                if (Application.isMobilePlatform) {
                    DeviceOrientation orientation = UIManager.Instance.CurrentOrientation;
                    if (orientation == DeviceOrientation.LandscapeLeft || orientation == DeviceOrientation.LandscapeRight) {
                        useLandscape = true;
                    }
                    else {
                        useLandscape = false;
                    }
                } else {
                    float aspect = (float)Screen.width / (float)Screen.height;
                    useLandscape = aspect > 1.0f;
                }

                if (useLandscape) {
                    pos = camPositionLandscape;
                    rot = camRotationLandscape;
                    fov = camFovLandscape;
                    offsetAtStart = camOffsetAtStartLandscape;
                } else {
                    pos = camPositionPortrait;
                    rot = camRotationPortrait;
                    fov = camFovPortrait;
                    offsetAtStart = camOffsetAtStartPortrait;
                }

                zNear = this.zNear;
                zFar = this.zFar;
            }

            /// <summary>
            /// Each getter re-runs the full orientation check and discards the other values, so its
            /// result follows the orientation at the time of the call.
            /// </summary>
            public Vector3 GetPosition() {
                Vector3 pos;
                Quaternion rot;
                float fov, offsetAtStart, zNear, zFar;
                GetGameCameraParameters(out pos, out rot, out fov, out offsetAtStart, out zNear, out zFar);
                return pos;
            }

            public Quaternion GetRotation() {
                Vector3 pos;
                Quaternion rot;
                float fov, offsetAtStart, zNear, zFar;
                GetGameCameraParameters(out pos, out rot, out fov, out offsetAtStart, out zNear, out zFar);
                return rot;
            }

            public float  GetFOV() {
                Vector3 pos;
                Quaternion rot;
                float fov, offsetAtStart, zNear, zFar;
                GetGameCameraParameters(out pos, out rot, out fov, out offsetAtStart, out zNear, out zFar);
                return fov;
            }

            public float GetOffsetAtStart() {
                Vector3 pos;
                Quaternion rot;
                float fov, offsetAtStart, zNear, zFar;
                GetGameCameraParameters(out pos, out rot, out fov, out offsetAtStart, out zNear, out zFar);
                return offsetAtStart;
            }

            public float  GetZNear() {
                Vector3 pos;
                Quaternion rot;
                float fov, offsetAtStart, zNear, zFar;
                GetGameCameraParameters(out pos, out rot, out fov, out offsetAtStart, out zNear, out zFar);
                return zNear;
            }

            public float  GetZFar() {
                Vector3 pos;
                Quaternion rot;
                float fov, offsetAtStart, zNear, zFar;
                GetGameCameraParameters(out pos, out rot, out fov, out offsetAtStart, out zNear, out zFar);
                return zFar;
            }
        }

        public class LevelInfo {
            // INTERNAL COORD SYSTEM FOR LEVELS
            // The "LevelRoot" objects *always* will be located at this location (nl: at the "zero element" of a sequence)
            // this is used to offset all *other* (ie. non-level) geometry away in the position-plane, so nothing interferes
            public static readonly Vector3 nonLevelGridOrigin  = new Vector3 (0, 1000, 0);
            public static readonly Vector3 nonLevelGridSpacing = new Vector3 (100, 0, 0);
            public static readonly Vector3 defaultCameraOffset = new Vector3 (0, 0, -50);

            public string levelSceneName;
            public GameObject levelRoot;
            /// <summary>
            /// Sections in the child order of the level's Sections object; only sections whose
            /// camera was found are included.
            /// </summary>
            public List<SectionInfo> sections = new List<SectionInfo>();
        }

        private class LevelLoadOrder {
            public string levelSceneName;
            public UnityAction<LevelInfo> onLevelLoad;
        }

        /// <summary>
        /// First-in, first-out queue of requests, read only while no load is pending.
        /// </summary>
        private List<LevelLoadOrder>        loadOrders = new List<LevelLoadOrder>();
        /// <summary>
        /// The request whose scene is loading; while it is set, DoLevelLoad only polls the load and
        /// leaves the queue alone.
        /// </summary>
        private LevelLoadOrder              pendingOrder = null;

        private AsyncOperation              sceneLoadOperation = null;
        /// <summary>
        /// Enumerator advanced by hand from Update rather than started as a coroutine.
        /// </summary>
        private IEnumerator                 currentLoad = null;

        private List<LevelInfo>             levelInfos = new List<LevelInfo> ();
        private Dictionary<string, LevelInfo> levelRoots = new Dictionary<string, LevelInfo>();

        public void LoadLevelScene(string levelSceneName, UnityAction<LevelInfo> onLevelLoad) {
            // A null name is logged and dropped, and its callback is never invoked.
            if (levelSceneName != null) {
                loadOrders.Add (new LevelLoadOrder {
                    levelSceneName = levelSceneName,
                    onLevelLoad = onLevelLoad
                });
            } else {
                Debug.LogError ("Tried to load a null scene name.");
            }

        }
			
        /// <summary>
        /// Activation is allowed before the operation is dropped, so an in-flight load is not left
        /// waiting for activation.
        /// </summary>
        public void Reset() {
            this.loadOrders     = new List<LevelLoadOrder>();
            this.levelInfos     = new List<LevelInfo>();
            this.levelRoots     = new Dictionary<string, LevelInfo>();
            this.pendingOrder   = null;
            if (this.sceneLoadOperation != null) {
                this.sceneLoadOperation.allowSceneActivation = true;
            }
            this.sceneLoadOperation = null;
        }

        void Update() {
            // When there is no enumerator, or the current one has finished, a fresh DoLevelLoad is
            // created. Its body first runs on the next frame's MoveNext, so state is re-checked
            // every frame. A pass that starts a load ends after its last yield, and the next pass
            // sees pendingOrder set and polls.
            if ((currentLoad != null && currentLoad.MoveNext()) == false) {
                currentLoad = DoLevelLoad();
            } 
        }

        IEnumerator DoLevelLoad() {
            if (this.pendingOrder == null) {
                // handle a request to load or return an existing level.
                bool keepLoading = true;
                while (loadOrders.Count > 0 && keepLoading) {
                    // A frame passes before each request is taken, so several queued cache hits
                    // are answered one per frame.
                    yield return null; 
                    var loadOrder = loadOrders [0];
                    loadOrders.RemoveAt (0);
                    
                    LevelInfo existingRecord;
                    // Requests for a scene that were queued while that scene was loading reach
                    // this check only after the load finishes, so they are answered from the cache
                    // instead of loading the scene twice.
                    if (levelRoots.TryGetValue (loadOrder.levelSceneName, out existingRecord)) {
                        loadOrder.onLevelLoad.Invoke (existingRecord);
                    } else {
                        this.pendingOrder = loadOrder;
                        Util.SceneLoadTimeDebugger.Get().OnSceneLoadStart (loadOrder.levelSceneName);
                        sceneLoadOperation = SceneManager.LoadSceneAsync (loadOrder.levelSceneName, LoadSceneMode.Additive);
                        // With activation held back, Unity stops the load at 0.9 progress until
                        // activation is allowed in a later pass.
                        sceneLoadOperation.allowSceneActivation = false;
                        keepLoading = false;
                        yield return null; 
                    }
                } // end of: for all pending loads
            }
            else if (sceneLoadOperation != null) {
                // While activation is held, reaching 0.9 progress means everything but activation
                // is done. Switching activation on makes later passes fall through to the isDone
                // check, which finishes the level once activation completes.
                bool cancelWhenLoaded = sceneLoadOperation.allowSceneActivation == false;
                if (cancelWhenLoaded && sceneLoadOperation.progress >= 0.9f) {
                    sceneLoadOperation.allowSceneActivation = true;
                }
                else if (sceneLoadOperation.isDone) {
                    // Find matches by name across loaded scenes; renaming the root to LevelRoot_
                    // plus the scene name keeps later loads from finding this one. If no object
                    // named LevelRoot exists, nothing is recorded and pendingOrder stays set, so
                    // this check repeats every frame.
                    GameObject levelRoot = GameObject.Find ("LevelRoot");
                    if (levelRoot != null) {
                        levelRoot.name = "LevelRoot_" + pendingOrder.levelSceneName;
                        LevelInfo record = new LevelInfo ();
                        record.levelSceneName = pendingOrder.levelSceneName;

                        record.levelRoot = levelRoot;
                        Transform sectionsTransform = levelRoot.transform.Find ("Sections");
                        if (sectionsTransform != null) {
                            foreach (Transform sectionTransform in sectionsTransform.transform) {
                                SetupSectionInfo(sectionTransform, record.sections);
                            }
                        } else {
                            Debug.LogError ("Did not find grids under levelroot object");
                        }
                        levelInfos.Add (record);
                        // Keyed by scene name for the cache check in the request branch.
                        levelRoots.Add (record.levelSceneName, record);

                        pendingOrder.onLevelLoad.Invoke (record);
                        this.pendingOrder = null;
                    }
                }
            }
        }

        /// <summary>
        /// Builds one SectionInfo from a section's GridGizmo and the matching child camera, then
        /// removes the section's cameras.
        /// </summary>
        private void SetupSectionInfo( Transform gridObjTransform, List<SectionInfo> sectionInfos ) {
            float physicalScreenSizeInInches = ScreenUtility.GetPhysicalScreenSizeInInches();
            Debug.Log("Detected physical screen size: " + physicalScreenSizeInInches + " inches.");
            // physicalDevice is true in the editor and on non-mobile platforms. There the first
            // camera config is used unless the static flag asks for selection by screen size,
            // while mobile builds always select by screen size.
            bool physicalDevice = Application.isEditor || !Application.isMobilePlatform;
            GridGizmo gridGizmo = gridObjTransform.GetComponent<GridGizmo>();
            GridGizmo.CameraConfig config = gridGizmo.cameraConfigs[0];
            int configIdx = 0;

            if (!physicalDevice || App.StaticGameData.useScreenSizeCamConfigsForStandalone) {
                configIdx = gridGizmo.GetCameraConfigIdxForScreenSize( physicalScreenSizeInInches );
                config = gridGizmo.GetCameraConfigForScreenSize (physicalScreenSizeInInches);
            }

            // Inactive cameras are included; the one used is named Camera plus the config index,
            // for example Camera2 for index 2, and its parent is remembered so it can be removed.
            Camera[] cameras = gridObjTransform.GetComponentsInChildren<Camera> (true);
            Camera camera = null;
            Transform cameraHolder = null;
            foreach (var possibleCam in cameras) {
                if (possibleCam.name.Equals ("Camera" + configIdx)) {
                    camera = possibleCam;
                    cameraHolder = camera.transform.parent;
                    break;
                }
            }

            if( camera != null ) {
                SectionInfo record = new SectionInfo { transform = gridObjTransform };

                // The same camera is positioned twice, and its transform and field of view are
                // read after each call: after the call with false they are stored as portrait,
                // after the call with true as landscape. The clip planes are read after the
                // landscape call and serve both.
                GridGizmo.RepositionCamera(gridGizmo, camera, config, false);

                record.camPositionPortrait = camera.transform.position;
                record.camRotationPortrait = camera.transform.rotation;
                record.camFovPortrait = camera.fieldOfView;
                record.camOffsetAtStartPortrait = config.camStartDistance;

                GridGizmo.RepositionCamera(gridGizmo, camera, config, true);
                record.camPositionLandscape = camera.transform.position;
                record.camRotationLandscape = camera.transform.rotation;
                record.camFovLandscape = camera.fieldOfView;
                record.camOffsetAtStartLandscape = config.camStartDistanceLandscape;
                record.zNear = camera.nearClipPlane;
                record.zFar = camera.farClipPlane;

                sectionInfos.Add (record);

                // Every camera under the section is destroyed, not just the one used, together
                // with the used camera's holder; Destroy takes effect at the end of the frame.
                foreach(var possibleCam in cameras) {
                    GameObject.Destroy (possibleCam.gameObject);
                }
                if (cameraHolder != null) {
                    GameObject.Destroy (cameraHolder.gameObject);
                }
            } else {
                Debug.LogError ("Found grid but camera configuration is invalid.");
            }

            if (gridGizmo != null) {
                gridGizmo.enabled = false;  // We currently only need the gridGizmo objects for their cameras and transforms... this may change in the future. here we disable things to save a bit of performance.
            }
        }

        /// <summary>
        /// Unused levels are collected first and removed in a second loop, because removing from
        /// levelInfos while enumerating it would throw.
        /// </summary>
        public void UnloadUnusedLevels(HashSet<LevelInfo> levelsInUse) {
            HashSet<LevelInfo> levelsNotUsed = new HashSet<LevelInfo>();
            foreach (LevelInfo level in levelInfos) {
                if (!levelsInUse.Contains (level)) { 
                    levelsNotUsed.Add (level);
                }
            }

            foreach (LevelInfo level in levelsNotUsed) {
                // Only the root object is destroyed, and both cache entries are dropped, so a
                // later request for that scene loads it again.
                GameObject.Destroy (level.levelRoot);
                level.levelRoot = null;

                levelRoots.Remove (level.levelSceneName);
                levelInfos.Remove (level);
            }
            int unloadCount = levelsNotUsed.Count;
            if( unloadCount > 0) {
                // One unloaded level logs as "level", more as "levels", e.g. "Unloaded 3 levels."
                Debug.Log ("Unloaded " + unloadCount + " level" + (unloadCount == 1 ? string.Empty : "s") +".");
            }
        }
    }

}
