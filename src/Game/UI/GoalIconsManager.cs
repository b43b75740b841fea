/*
 * Provides a lazily created singleton that persists across scene loads, maps room names to backer
 * prefabs and spawns those backers as goal-icon frames. InitializePools must run before
 * Setup3DIcon. It reads the room list from the prefab loaded from Resources, fills the
 * room-to-prefab dictionary and asks UIManager to pre-instantiate each backer. Setup3DIcon then
 * spawns the room's backer under a parent and picks one visual style. It returns a callback that
 * later snaps the parent's Root onto the backer's slot.
 */
using UnityEngine;
using System.Collections.Generic;
using App.UI;

namespace Game.UI
{
    public class GoalIconsManager : MonoBehaviour
    {
        [System.Serializable]
        public class GoalTypeTileObjectivePrefabPair
        {
            public Goals.GoalType goalType;
            public Object tileObjectivePrefab;

            public bool canBeHighlighted;
        }


        [System.Serializable]
        public class RoomNameTileBackerPrefabPair
        {
            public string roomName;
            public Object tileBackerPrefab;
        }

        private static GoalIconsManager instance;
        /// <summary>
        /// The first access creates a new GameObject carrying this component, keeps it across scene
        /// loads and calls Initialize, so the pools and dictionary exist before any caller uses
        /// them; later accesses return the same object.
        /// </summary>
        public static GoalIconsManager Instance
        {
            get
            {
                if (instance == null)
                {
                    Util.ScriptProfiler.Get().Measure("GoalIconsManager create");

                    Util.ScriptProfiler.Get().Measure("GoalIconsManager initialize");
                    GameObject obj = new GameObject("GoalIconsManager");

                    instance = obj.AddComponent<GoalIconsManager>();
                    DontDestroyOnLoad(obj);

                    instance.Initialize();

                    Util.ScriptProfiler.Get().StopMeasure("GoalIconsManager initialize");
                    Util.ScriptProfiler.Get().StopMeasure("GoalIconsManager create");
                }
                return instance;
            }
        }

        public string slotName = "Slot";
        public string extName = "ExtensionSlot";
        private List<GoalTypeTileObjectivePrefabPair> objectivePrefabs;
        public List<RoomNameTileBackerPrefabPair> backersPrefabs;       // set in editor

        private Util.ObjectPool backerPool;
        private Util.ObjectPool tilePool;

        private bool poolsInitialized = false;

        /// <summary>
        /// Maps a room name to its backer prefab; only InitializePools fills it, and for a repeated
        /// room name the first entry wins.
        /// </summary>
        Dictionary<string, GameObject> backerForRoom; 

        public void Initialize()
        {
            backerPool = new Util.ObjectPool(transform, "ObjectPool");
            tilePool = new Util.ObjectPool(transform, "ObjectPool");

            backerForRoom = new Dictionary<string, GameObject>();
        }

        public void InitializePools()
        {
            Util.ScriptProfiler.Get().Measure("InitializeGoalIconsManagerPools");
            
            // goal icon pools are initialized here, dynamically at runtime
            
            Util.ScriptProfiler.Get().Measure("GoalIconsManager loadPrefab");
            GameObject prefab = (GameObject)ResourcesUtility.Load("Prefabs/Game/GoalIconsManager");
            // This local is the loaded prefab's component, not the singleton, so the backer list
            // below comes from the prefab's serialized data.
            GoalIconsManager instance = prefab.GetComponent<GoalIconsManager>();
            Util.ScriptProfiler.Get().StopMeasure("GoalIconsManager loadPrefab");

            UIManager uiManager = UIManager.Instance;

            foreach (RoomNameTileBackerPrefabPair pair in instance.backersPrefabs)
            {
                GameObject goal = (GameObject)pair.tileBackerPrefab;

                // The key is added before the null check, so a room whose prefab is missing still
                // gets an entry, mapped to null.
                if(!backerForRoom.ContainsKey(pair.roomName))
                    backerForRoom.Add(pair.roomName, goal);

                if (goal == null || tilePool.IsInitialized(goal))
                    continue;

                // Each distinct backer prefab gets 12 pre-spawned copies in its UIManager bucket.
                int preInstantiatedCount = 12;

                Util.ScriptProfiler.Get().Measure("GoalsMngr bucket: " + goal.name);
                uiManager.InitializeBucket(goal, preInstantiatedCount);
                Util.ScriptProfiler.Get().StopMeasure("GoalsMngr bucket: " + goal.name);
            }
            Util.ScriptProfiler.Get().StopMeasure("InitializeGoalIconsManagerPools");
        }

        /// <summary>
        /// Throws KeyNotFoundException if InitializePools has not registered sceneName. For style 1
        /// with three children under Main, only the second child stays active; a style outside the
        /// child range disables them all.
        /// </summary>
        public UnityEngine.Events.UnityAction Setup3DIcon(string sceneName, Goals.GoalType goalType, int style, GameObject parent)
        {
            GameObject backerPrefab = backerForRoom[sceneName];

            GameObject el = parent.SpawnUIElementAsChild(backerPrefab, null, /* silent: */ false);

            Transform slotTransform = el.transform.Find(slotName);
            // The extension slot is looked up on the parent, not the backer. When it is present,
            // the backer moves under it and is reset to local origin and unit scale so it sits
            // exactly on that slot.
            Transform ext = parent.transform.Find(extName);
            if (ext != null)
            {
                el.transform.SetParent(ext);
                el.transform.localPosition = Vector3.zero;
                el.transform.localScale = Vector3.one;
            }

            Transform main = el.transform.Find("Main");
            if (main != null)
            {
                for (int i = 0; i < main.childCount; i++)
                {
                    main.GetChild(i).gameObject.SetActive(i == style);
                }
            }

            // WARNING: should NEVER use slot's .parent
            return () =>
            {
                // The callback keeps the slot and parent from this call and can run again after
                // layout changes. It does nothing if the backer has no Slot child or the parent
                // has no Root child; otherwise it moves Root to the slot's world position.
                if (slotTransform != null)
                {
                    Transform rootTransform = parent.transform.Find("Root");

                    if (rootTransform != null)
                        rootTransform.transform.position = slotTransform.position;
                }
            };
        }

        void Start()
        {
        }

        void Update()
        {

        }
    }
}
