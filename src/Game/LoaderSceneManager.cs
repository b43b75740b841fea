/*
 * Keeps one persistent manager object that preloads loader scenes additively with activation held
 * back, and then switches between them. StartLoaderScenePreload stores one AsyncOperation per
 * scene type. Update polls those operations until each finished scene's root object, found by the
 * type's name, is cached, and it hides any root that is not the current loader. LaunchLoaderScene
 * makes a temporary active scene, hides the cached roots and unloads every non-persistent scene.
 * It then either restarts a cached loader or releases its preload. SetActiveScene then picks the
 * level scene, moves the temporary scene's roots into it and unloads the temporary scene.
 */
using System.Collections.Generic;
using UnityEngine.SceneManagement;
using UnityEngine;
using Util;

namespace Game
{
    public class LoaderSceneManager : MonoBehaviour
    {
        
        /// <summary>
        /// Scenes whose name exactly matches an entry here survive the unload sweep in
        /// LaunchLoaderScene.
        /// </summary>
        private string[] persistantScenes = new string[] { "LoaderSceneNew", "LoaderMenuScene", "LevelSelectCommon"};

        /// <summary>
        /// Set only by Get, on a GameObject marked DontDestroyOnLoad, so the cached dictionaries
        /// outlive scene changes.
        /// </summary>
        private static LoaderSceneManager instance;

        //Map of preloaded level loader scenes, e.g mapping from LoaderSceneNew to ->  Loaded Async scene operation
        private Dictionary<LoaderSceneType, AsyncOperation> loaderPreloadOperations;

        //Map of level loader scenes gameobject root, e.g mapping from LoaderSceneNew to -> LoaderSceneNew root gameobject
        private Dictionary<LoaderSceneType, GameObject> loaderGameObjects;

        /// <summary>
        /// Set when a new preload starts and cleared by Update once every preloaded type has a
        /// cached root; Update polls only while it is true.
        /// </summary>
        private bool waitForLoaderGOs = false;

        public LoaderSceneType currentLoaderScene;
        public LoaderTrigger loaderTrigger;

        private LoaderSceneManager()
        {
            loaderPreloadOperations = new Dictionary<LoaderSceneType, AsyncOperation>();
            loaderGameObjects = new Dictionary<LoaderSceneType, GameObject>();
        }

        public static LoaderSceneManager Get()
        {
            if (instance == null)
            {
                var newLoaderManager = new GameObject("LoaderSceneManager");
                DontDestroyOnLoad(newLoaderManager);
                instance = newLoaderManager.AddComponent<LoaderSceneManager>();
            }
            return instance;
        }

        public void StartLoaderScenePreload(LoaderSceneType sceneType)
        {
            // Repeat calls for a type are ignored because the key is never removed here, so each
            // scene type is requested at most once per manager.
            if(!loaderPreloadOperations.ContainsKey(sceneType))
            {
                waitForLoaderGOs = true;

                loaderPreloadOperations.Add(sceneType, null);

                SceneLoadTimeDebugger.Get().OnSceneLoadStart(sceneType.ToString());
                loaderPreloadOperations[sceneType] = SceneManager.LoadSceneAsync(sceneType.ToString(), LoadSceneMode.Additive);
                // With activation held back, Unity loads the scene in the background and stops its
                // progress at 0.9 until LaunchLoaderScene or ForcePreloadedSceneIntegration allows
                // activation.
                loaderPreloadOperations[sceneType].allowSceneActivation = false;
            }
        }

        public bool IsLoaderScenePreloaded(LoaderSceneType sceneType)
        {
            if (loaderPreloadOperations.ContainsKey(sceneType))
            {
                AsyncOperation loaderPreloadOperation = loaderPreloadOperations[sceneType];

                // Progress reaches 0.9 for a load parked before activation and stays at or above
                // it once the load is activated, so both count as preloaded; a type that was never
                // requested returns false.
                if ((loaderPreloadOperation != null) && ( loaderPreloadOperation.progress >= 0.9f ))
                {
                    return true;
                }
            }
            return false;
        }

        // Called on out of marathon timer, to force level loaders to go to "integrate" at once
        public void ForcePreloadedSceneIntegration()
        {
            foreach(var entry in loaderPreloadOperations)
            {
                AsyncOperation sceneOp = entry.Value;
                
                // Only loads parked at 0.9 with activation still held back are released; loads
                // still in progress or already activated are left alone.
                if (sceneOp.progress >= 0.9f  && !sceneOp.allowSceneActivation) 
                {
                    sceneOp.allowSceneActivation = true;
                }
            }
        }

        //Called from logo scene to wait "Integrate" ,i.e become a scene and launch the loader scene from Resources
        public void LaunchLoaderScene(LoaderSceneType sceneType, LoaderTrigger loaderTrigger)
        {
            Debug.Log("LaunchLoaderScene: " + sceneType);

            //Cache the current loader scene
            currentLoaderScene = sceneType;
            this.loaderTrigger = loaderTrigger;

            // An empty scene is made active before the sweep, so objects created during the switch
            // land there rather than in a scene about to be unloaded; the sweep skips it and
            // SetActiveScene empties it later.
            Scene tempTransScene = SceneManager.CreateScene("TempScene");
            SceneManager.SetActiveScene(tempTransScene);

            //Deactivate all previously launched loader scenes.
            foreach (var entry in loaderGameObjects)
            {
                Debug.Log("Directly disabling Loader: " + loaderGameObjects[entry.Key].gameObject.name);
                loaderGameObjects[entry.Key].SetActive(false);
            }


            //Unload any previous loaded scenes or persistent scenes used for  launching (previous loader scene was additionally loaded
            //and the root gameobject activeness toggled on and off.
            List<Scene> scenesToBeDeleted = new List<Scene>();

            // Scenes are collected first and unloaded after the scan, so unloading does not shift
            // the indexes GetSceneAt walks; the temporary scene is excluded by identity.
            for (int i=0; i<SceneManager.sceneCount; i++)
            {
                Scene scene = SceneManager.GetSceneAt(i);
                bool isPersistent = false;

                for (int j=0; j<persistantScenes.Length; j++)
                {
                    if (scene.name == persistantScenes[j])
                    {
                        isPersistent = true;
                        break;
                    }
                }

                if(!isPersistent && (scene != tempTransScene))
                {
                    scenesToBeDeleted.Add(SceneManager.GetSceneAt(i));
                }
            }

            for(int i=0; i<scenesToBeDeleted.Count; i++)
            {
                Debug.Log("Unload scene : " + scenesToBeDeleted[i].name);
                SceneManager.UnloadScene(scenesToBeDeleted[i]);
            }

            //Unload highly unlikely currently unused assets.
            Resources.UnloadUnusedAssets();


            // A cached root means its scene survived the sweep, so it is shown again and its
            // logic's Start is called by hand, because Unity runs Start only once per component;
            // other cached types are only reactivated.
            if (loaderGameObjects.ContainsKey(sceneType))
            {
                loaderGameObjects[sceneType].SetActive(true);
                
                //Invoke loaderGameObject's internal "Start"  , we'll use the cached gameobject for the cached scene.
                if (sceneType == LoaderSceneType.LoaderSceneNew)
                {
                    loaderGameObjects[sceneType].GetComponentInChildren<LevelLoaderLogic>().Start();
                }
                else if (sceneType == LoaderSceneType.LoaderMenuScene)// MenuLogicStart
                {
                    loaderGameObjects[sceneType].GetComponentInChildren<MenuLoaderLogic>().Start();
                }

            }
            else if(loaderPreloadOperations.ContainsKey(sceneType))
            {
                Debug.Log("Allowing load completion: " + sceneType);
                loaderPreloadOperations[sceneType].allowSceneActivation = true;
            }
            
        }

        public void Update()
        {
            if(waitForLoaderGOs)
            {
                bool stillWaitingForGOs = false;

                foreach (var entry in loaderPreloadOperations)
                {
                    LoaderSceneType loaderSceneType = entry.Key;
                    AsyncOperation loadOp = entry.Value;

                    if ( !loaderGameObjects.ContainsKey(loaderSceneType))
                    {
                        stillWaitingForGOs = true;

                        // isDone turns true only after activation is allowed, so a held-back
                        // preload is not searched for until it is released.
                        if (loadOp.isDone)
                        {
                            // GameObject.Find returns only active objects, so the loaded scene
                            // needs an active object named exactly like the scene type; until one
                            // appears, the search repeats each frame.
                            GameObject loaderGO = GameObject.Find(loaderSceneType.ToString());
                            if (loaderGO != null)
                            {
                                Debug.Log("FOUND :" + loaderSceneType);
                                loaderGameObjects.Add(loaderSceneType, loaderGO);
                                if (currentLoaderScene != loaderSceneType)
                                {
                                    loaderGO.SetActive(false);
                                }
                            }
                        }
                    }
                }

                if(!stillWaitingForGOs)
                {
                    waitForLoaderGOs = false;
                }
            }
        }

        //Called from loader scene registers itself for caching.
        public void RegisterLoader(LoaderSceneType sceneType, GameObject loaderGO)
        {
            // A second registration replaces the cached root, and registering a type also stops
            // Update from searching for it.
            if(!loaderGameObjects.ContainsKey(sceneType))
            {
                Debug.Log("Register loader: " + sceneType);
                loaderGameObjects.Add(sceneType, loaderGO);

            }
            else
            {
                loaderGameObjects[sceneType] = loaderGO;
            }
        }

        //When the loader behaviour has completed, cleanup all scenes except the LevelScene and set the active scene to the LevelScene
        public void SetActiveScene()
        {
            Scene activeScene = SceneManager.GetActiveScene();
            bool foundLevelScene = false;

            // The first scene in load order whose name contains LevelScene or equals one of the
            // two listed names becomes active.
            for (int i = 0; i < SceneManager.sceneCount; i++)
            {
                Scene scene = SceneManager.GetSceneAt(i);

                if (scene.name.Contains("LevelScene") || scene.name == "AmbitiousStreet" || scene.name == "LevelSelectMain")
                {
                    activeScene = scene;
                    foundLevelScene = true;

                    SceneManager.SetActiveScene(scene);
                    break;
                }
            }
            
            for (int i = 0; i < SceneManager.sceneCount; i++)
            {
                Scene scene = SceneManager.GetSceneAt(i);

                // The temporary scene's roots are moved into the level scene before it is
                // unloaded; if no level scene was found, they are unloaded with it.
                if (scene.name == "TempScene")
                {
                    if(foundLevelScene)
                    { 
                        foreach (var go in scene.GetRootGameObjects())
                        {
                            SceneManager.MoveGameObjectToScene(go, activeScene);//Move rather than destroy to prevent callbacks.
                        }
                    }

                    SceneManager.UnloadScene(scene);
                }
            }

            Resources.UnloadUnusedAssets();
        }
    }
}
