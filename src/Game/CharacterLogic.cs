/*
 * Drives one game character: it spawns and re-skins the character model for a tile colour, swaps
 * and blends its materials, sets animator parameters for movement actions and idle breakers, and
 * runs pooled trail effects that follow it. Awake builds the trail pool, clones the body material
 * and collects one model prefab per colour preset; Init links the match, and SetTile then picks
 * the model and colour from the tile index. A static counter hands out sequential indices through
 * AssignIndex until ClearCounter resets it. InitiateSlotMachine borrows one pooled character per
 * colour, flips their visibility with a tween that Update advances, hands the chosen one to the
 * train piece and returns the rest to the pool after a delay.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using UnityEngine;
using UnityEngine.Events;

using Util.Tweens;

using FX;

namespace Game
{
    public class CharacterLogic : MonoBehaviour
    {
        /// <summary>
        /// Movement lifecycle kept in AnimationProperties.state; Awake and the class's Reset leave
        /// a character in Waiting, while AnimationProperties.Reset sets Finished.
        /// </summary>
        public enum CharacterState
        {
            Waiting,
            Ready,
            Moving,
            Finished
        }

        /// <summary>
        /// Cast to int and written straight to the animator's "action" parameter, so reordering
        /// members changes the values the animator receives; GetActionFromWalkDirection maps
        /// WalkDirection onto these.
        /// </summary>
        public enum ActionType
        {
            Idle,
            MoveUp,
            MoveDown,
            MoveLeft,
            MoveRight,
        }

        /// <summary>
        /// Cast to int and written to "breakerIndex": Breaker0-2 are 0-2 (the ones FixedUpdate
        /// picks at random), Spin is 3, and ColourSwap, CapeWeapon and Joker are 4-6, the range
        /// where TriggerIdleBreaker also drives the eyes animator.
        /// </summary>
        public enum IdleBreaker
        {
            Breaker0,
            Breaker1,
            Breaker2,
            Spin,
            ColourSwap,
            CapeWeapon,
            Joker
        }

        private ActionType curAction;
        public ActionType CurrentAction
        {
            get { return curAction; }
            // The animator is touched only when its "action" differs, so assigning the same action
            // again does not fire "finishLoop" and restart the loop; the field is updated even
            // when no animator exists.
            set 
            {
                curAction = value;
                if (animator && animator.GetInteger("action") != (int) curAction)
                {
                    animator.SetTrigger("finishLoop");
                    animator.SetInteger("action", (int) curAction);
                }
            }
        }

        private Animator animator;
        private Animator eyesAnimator;

        /// <summary>
        /// Shared by every instance; holds how many indices AssignIndex has handed out since the
        /// last ClearCounter.
        /// </summary>
        private static int numberOfCharacters;
        public int index;
        /// <summary>
        /// Colour number stored by SetTile; it indexes characterModelPrefabs and is what
        /// DelayCleanup uses to return this character to the match pool.
        /// </summary>
        private int tileIndex;

        public AnimationCurve horizontalCurve;
        public AnimationCurve upCurve;
        public AnimationCurve downCurve;

        /// <summary>
        /// SpawnModel picks one clip at random from each of these arrays for every new model, so
        /// each array needs at least one clip.
        /// </summary>
        public AnimationClip[] slideDownStarts;
        public AnimationClip[] spins;
        //used for attaching hair fx
        public Transform centerJoint;

        /// <summary>
        /// False after Init, so the first eligible FixedUpdate fires a full idle breaker; once
        /// true, FixedUpdate only reshuffles the index. The slot machine sequence also sets it true
        /// when it ends.
        /// </summary>
        private bool breakerTriggered;

        private Material bodyMat;
        public GameObject characterModel;
        /// <summary>
        /// One prefab per colour preset of the active level scene, in preset order, so tile number
        /// n uses entry n; a null entry makes SetTile keep the current model.
        /// </summary>
        private List<Object> characterModelPrefabs;

        public GameObject trailFxPrefab;
        public Vector3 hsvCorrection = Vector3.one;

        public Util.ObjectPool trailFXPool;
        /// <summary>
        /// Trails spawned by OnCharacterPlacedInTrain; FixedUpdate feeds them velocity and
        /// OnTrailFinished takes them out again.
        /// </summary>
        private List<Util.PooledObject> activeTrails;
        public string bodyGeoName = "geo_body";

        [System.Serializable]
        public class MaterialTypeMaterialPair
        {
            public MaterialType materialType;
            public Material material;
        }
            
        private Vector3 lastPosition;
        /// <summary>
        /// Displacement since the previous FixedUpdate, not divided by time.
        /// </summary>
        private Vector3 velocity;

        /// <summary>
        /// Pushed into the renderer's "_Blend" and "_Tint" every Update, which is what drives the
        /// blend after TransformMaterial switches to the Transforming material.
        /// </summary>
        public float meterialTransformBlend;
        public Color materialTransformTint;

        public enum MaterialType
        {
            Normal,
            Glowing,
            Super,
            Joker,
            Transforming
        }

        public enum WalkDirection
        {
            Neutral, Up, Down, Left, Right
        }

        private MatchLogic matchLogic;

        /// <summary>
        /// Movement record for one step; in this class it is cleared by Reset, drawn by
        /// OnDrawGizmos, and FixedUpdate reads origin to decide whether idle breakers may play.
        /// </summary>
        public struct AnimationProperties
        {
            public int origin;
            public int start;
            public int target;
            public int maxTarget;

            public float timer;
            public int length;
            public float duration;

            public bool launched;

            public Vector3 location;
            public Vector3 destination;
            public Vector3 maxDesitnation;

            public WalkDirection lastDirection;
            public WalkDirection direction;
            public CharacterState state;

            /// <summary>
            /// Zeroes every number and vector and sets both directions to Down and state to
            /// Finished; the class's Reset then overrides direction and state on anim only.
            /// </summary>
            public void Reset()
            {
                origin = 0;
                start = 0;
                target = 0;
                maxTarget = 0;

                timer = 0;
                length = 0;
                duration = 0;

                launched = false;

                location = Vector3.zero;
                destination = Vector3.zero;
                maxDesitnation = Vector3.zero;

                lastDirection = CharacterLogic.WalkDirection.Down;
                direction = CharacterLogic.WalkDirection.Down;
                state = CharacterState.Finished;
            }
        }

        public AnimationProperties anim;
        public AnimationProperties nextAnim;

        /// <summary>
        /// Material and colour saved by the first SwapMaterial; a non-null mainMat means a swapped
        /// material is showing, and Reset puts these back and clears mainMat.
        /// </summary>
        Material mainMat;
        Color mainColor;

        [SerializeField]
        public MaterialTypeMaterialPair[] materials;

        /// <summary>
        /// Advanced by hand in Update rather than by a tween runner, and only while it is not done.
        /// </summary>
        private Tweener slotMachineTweener;

        #region API

        public int GetIndex()
        {
            return index;
        }

        /// <summary>
        /// Post-increment: the first character gets 0, the next 1, and the counter then equals the
        /// number of indices assigned.
        /// </summary>
        public static void AssignIndex(CharacterLogic logic)
        {
            logic.index = numberOfCharacters++;
        }

        public static int GetNumberOfCharacters()
        {
            return numberOfCharacters;
        }

        public static void ClearCounter()
        {
            numberOfCharacters = 0;
        }

        #endregion
            
        void Awake()
        {
            // Pool pre-filled with 3 trail instances of trailFxPrefab.
            trailFXPool = new Util.ObjectPool(null, "BubbleTrailPool");
            trailFXPool.InitializeBucket(trailFxPrefab, 3);

            //set up trail fx position
            List<Util.PooledObject> prefabBucket = trailFXPool.GetBucket(trailFxPrefab);
            // Each pooled trail is placed on the character, told to follow this transform and to
            // report back through OnTrailFinished, then hidden until OnCharacterPlacedInTrain
            // spawns it.
            for (int i = 0; i < prefabBucket.Count; i++)
            {
                Util.PooledObject currPooledObject = prefabBucket[i];
                currPooledObject.transform.position = transform.position;
                currPooledObject.transform.rotation = transform.rotation;

                //set up the trail controller for root  and OnFinish callback
                FXTrailController trailController = currPooledObject.gameObject.GetComponentInChildren<FXTrailController>();
                if (trailController != null)
                {
                    trailController.root = transform;
                    trailController.OnFinished = OnTrailFinished;   //set up the callback function for object pooling
                }

                //set up inactive state
                currPooledObject.gameObject.SetActive(false);
            }

            activeTrails = new List<Util.PooledObject>();

            // Only a first guess; SetupAnimators replaces it with the animator on the spawned
            // model, and eyesAnimator stays null until then.
            animator = GetComponentInChildren<Animator>();

            //clone the material to distinguish from the prefab
            SkinnedMeshRenderer bodyRenderer = characterModel.transform.Find(bodyGeoName).gameObject.GetComponent<SkinnedMeshRenderer>();
            bodyMat = new Material(bodyRenderer.material);
            bodyRenderer.material = bodyMat;

            characterModelPrefabs = new List<Object>();

            // The order of these presets defines the tile numbering SetTile relies on.
            List<CharacterColorPresetConfig.CharacterColorPresetEntry> colorPresets = CharacterColorPresetConfig.GetCharacterColorPresetsForActiveLevelScene();
            foreach (CharacterColorPresetConfig.CharacterColorPresetEntry entry in colorPresets)
            {
                characterModelPrefabs.Add(entry.characterPrefab);
            }

            // Reset repeats these two assignments so a character reused from the pool starts in
            // the same state as a fresh one.
            anim.direction = WalkDirection.Neutral;
            anim.state = CharacterState.Waiting;
        }

        public void Init(MatchLogic matchLogic)
        {
            breakerTriggered = false;
            this.matchLogic = matchLogic;
        }

        /// <summary>
        /// Prepares a character for reuse: restores the material and colour saved before any swap,
        /// clears both movement records, stops running trails, and shows the model again, since the
        /// slot machine may have hidden it.
        /// </summary>
        public void Reset()
        {
            if (mainMat != null)
            {
                characterModel.GetComponentInChildren<Renderer>().material = mainMat;
                characterModel.GetComponentInChildren<Renderer>().material.SetColor("_Color", mainColor);
                mainMat = null;
            }

            anim.Reset();
            nextAnim.Reset();

            anim.direction = WalkDirection.Neutral;
            anim.state = CharacterState.Waiting;

            //reclaim trails
            for (int i = 0; i < activeTrails.Count; i++)
            {
                Util.PooledObject pooledTrail = activeTrails[i];
                if (pooledTrail != null)
                {
                    FXTrailController trailController = pooledTrail.gameObject.GetComponentInChildren<FXTrailController>();
                    if (trailController != null)
                    {
                        // The list itself is not cleared here; entries only leave it through
                        // OnTrailFinished.
                        trailController.Stop();
                    }
                }
            }

            Util.MeshHelper.SetVisibility(characterModel, true);
        }

        void Start()
        {
            lastPosition = transform.position;
        }

        void FixedUpdate()
        {
            // Computed before lastPosition is updated, so it is the motion over the last fixed
            // step.
            velocity = transform.position - lastPosition;
            for (int i = 0; i < activeTrails.Count; i++)
            {
                Util.PooledObject pooledTrail = activeTrails[i];
                //update velocity
                FXTrailController trailController = pooledTrail.gameObject.GetComponentInChildren<FXTrailController>();
                trailController.velocity = velocity;
            }
            lastPosition = transform.position;

            // The tutorial can hold off breakers through firstCharacterAnimationLock; without a
            // match or a tutorial controller the lock stays off.
            bool firstCharacterAnimationLock = false;
            if (matchLogic != null)
            {
                Tutorial.TutorialController tutorialController = matchLogic.tutorialController;
                if (tutorialController != null)
                {
                    firstCharacterAnimationLock = tutorialController.firstCharacterAnimationLock;
                }
            }

            //trigger idle breaker
            if (index == 0 && anim.origin == 0 && (!firstCharacterAnimationLock))
            {
                // Only character 0 with anim.origin 0 plays breakers. The first time it fires a
                // breaker with a random id from 0 to 2 (the int Random.Range excludes its max);
                // later, while "breakerIndex" is below 4, it picks a new 0-2 id every fixed step
                // so the next loop varies, and an id of 4 or more, such as ColourSwap, is left
                // alone.
                if (!breakerTriggered)
                {
                    TriggerIdleBreaker(Random.Range(0, 3));
                    breakerTriggered = true;
                }
                else if (animator.GetInteger("breakerIndex") < 4)
                {
                    ShuffleBreakerIndex(Random.Range(0, 3));
                }
            }
        }

        void Update()
        {
            if (characterModel != null)
            {
                // Written every frame so changes to meterialTransformBlend and
                // materialTransformTint show at once on whatever material is current.
                characterModel.GetComponentInChildren<Renderer>().material.SetColor("_Tint", materialTransformTint);
                characterModel.GetComponentInChildren<Renderer>().material.SetFloat("_Blend", meterialTransformBlend);
            }

            if (slotMachineTweener != null && !slotMachineTweener.IsDone)
            {
                slotMachineTweener.Update();
            }
        }

        //remove the old model and instantiate a new model as child
        public void SetCharacterModel(Object characterModelPrefab)
        {
            // Keeps the old model's local pose, destroys it, spawns the new prefab in that pose,
            // then rebinds the animators to the new model.
            Vector3 oldLocalPos;
            Quaternion oldLocalRot;
            
            if (characterModel != null)
            {
                //get original transform
                oldLocalPos = characterModel.transform.localPosition;
                oldLocalRot = characterModel.transform.localRotation;

                //remove the old model
                Object.Destroy(characterModel);

                characterModel = null;
            }
            else //initialise localpos and local rotation if no old model exists
            {
                // With no old model the new one sits half a tile below the root, e.g. y = -0.5 for
                // a tile size of 1, turned 180 degrees about Y.
                oldLocalPos = new Vector3(0, -0.5f * TileGridResources.tileSize, 0);
                oldLocalRot = Quaternion.AngleAxis(180f, Vector3.up);
            }

            //spawn a new model
            characterModel = SpawnModel(characterModelPrefab, oldLocalPos, oldLocalRot);

            //re-initialise animators
            SetupAnimators();

        }

        /// <summary>
        /// The root animator must sit on the model itself; the eyes animator is the second one
        /// found in its hierarchy.
        /// </summary>
        public void SetupAnimators()
        {
            animator = characterModel.GetComponent<Animator>();
            eyesAnimator = GetEyesAnimatorFor(characterModel);
        }

        //adds an instance of the character prefab passed in as a child of gameobject
        public GameObject SpawnModel(Object characterModelPrefab, Vector3 localPos, Quaternion localRot)
        {
            GameObject newCharModel = gameObject.AddPrefabAsChild(characterModelPrefab, false);
            newCharModel.transform.localPosition = localPos;
            newCharModel.transform.localRotation = localRot;
            
            //set random slidedown animation
            int numSlideDownStarts = slideDownStarts.Length;
            int numSpins = spins.Length;
            // Each model gets its own random "Slide_Down_Start" and "Spin" clips, so characters
            // don't move in lockstep; Init runs only after both clips are added.
            newCharModel.GetComponent<CharacterAnimationPreset>().AddClipToAuxiliary("Slide_Down_Start", slideDownStarts[Random.Range(0, numSlideDownStarts)]);
            newCharModel.GetComponent<CharacterAnimationPreset>().AddClipToAuxiliary("Spin", spins[Random.Range(0, numSpins)]);
            newCharModel.GetComponent<CharacterAnimationPreset>().Init();

            // Looked up again on every spawn because the previous model, and the joint with it,
            // was destroyed.
            centerJoint = TransformUtility.FindChildRecursive(newCharModel.transform, "spine_flexiPlane_export_jnt_b");
            
            return newCharModel;
        }

        public void SetCharacterColor(Color color)
        {
            // bodyMat gets the HSV-corrected colour while the renderer's "_Color" gets the raw
            // colour.
            bodyMat.color = CharacterColorPresetConfig.AdjustHSV(color, hsvCorrection);
            characterModel.GetComponentInChildren<Renderer>().material.SetColor("_Color", color);
        }

        /// <summary>
        /// Touches only the given model's renderer; bodyMat and this character's own model are left
        /// as they are.
        /// </summary>
        public void SetCharacterColor(Color color, GameObject model)
        {
            model.GetComponentInChildren<Renderer>().material.SetColor("_Color", color);
        }

        public Color GetCharacterColor()
        {
            return characterModel.GetComponentInChildren<Renderer>().material.GetColor("_Color");
        }

        /// <summary>
        /// The tile is stored even when its prefab is null, in which case model and colour stay
        /// unchanged; the colour comes from tileColors through GetSpriteIndexForColorNumber.
        /// </summary>
        public void SetTile(int tileIndex)
        {
            //store tile
            this.tileIndex = tileIndex;

            if (characterModelPrefabs[tileIndex] == null)
            {
                return;
            }
            
            //set model
            SetCharacterModel(characterModelPrefabs[tileIndex]);
            
            //set the colour
            Color color = TileGridResources.tileColors[TileGridResources.GetSpriteIndexForColorNumber(tileIndex)];
            SetCharacterColor(color);
        }

        public int GetTile()
        {
            return tileIndex;
        }

        /// <summary>
        /// Half a tile right, half a tile down and -1 on z from the character's position.
        /// </summary>
        public Vector3 GetCenterOffset()
        {
            //used for FX and explosions
            return new Vector3(TileGridResources.tileSize / 2f, -TileGridResources.tileSize / 2f, -1);
        }

        public Quaternion GetRotationOffset()
        {
            // A 20 degree tilt about the character's own right axis.
            return Quaternion.AngleAxis(-20f, transform.right);
        }

        public Animator GetAnimator()
        {
            return animator;
        }

        public Animator GetEyesAnimator()
        {
            return eyesAnimator;
        }

        /// <summary>
        /// Relies on GetComponentsInChildren listing the model's own animator first and the eyes
        /// animator second; with one animator it returns null.
        /// </summary>
        public Animator GetEyesAnimatorFor(GameObject model)
        {
            Animator[] animators = model.GetComponentsInChildren<Animator>();
            if (animators.Length > 1)
            {
                return animators[1];
            }
            return null;
        }

        /// <summary>
        /// Waits for the delay, then swaps with a white colour.
        /// </summary>
        private IEnumerator DelayedMaterialSwapping(MaterialType newMaterialType, float delay)
        {
            yield return new WaitForSeconds(delay);
            SwapMaterial(newMaterialType, Color.white);
        }

        public void SwapMaterial(MaterialType newMaterialType, float delay)
        {
            StartCoroutine(DelayedMaterialSwapping(newMaterialType, delay));
        }

        /// <summary>
        /// A type with no entry in materials changes nothing. Only the first swap saves the
        /// original, so after several swaps Reset still restores the very first material.
        /// </summary>
        public void SwapMaterial(MaterialType newMaterialType, Color color)
        {
            Material newMaterial = MaterialTypeToMaterial(newMaterialType);
            if (newMaterial != null)
            {
                if (mainMat == null)
                {
                    mainMat = characterModel.GetComponentInChildren<Renderer>().material;
                    mainColor = characterModel.GetComponentInChildren<Renderer>().material.GetColor("_Color");
                }

                characterModel.GetComponentInChildren<Renderer>().material = newMaterial;
                characterModel.GetComponentInChildren<Renderer>().material.SetColor("_Color", color);
            }
        }

        /// <summary>
        /// Linear search returning the first pair with that type, or null when none matches.
        /// </summary>
        private Material MaterialTypeToMaterial(MaterialType materialType)
        {
            foreach(MaterialTypeMaterialPair pair in materials) 
            {
                if (pair.materialType == materialType)
                {
                    return pair.material;
                }
            }
            return null;
        }

        /// <summary>
        /// Grid y grows downward: (2,3) to (2,4) is Down, (2,3) to (2,2) is Up, (2,3) to (1,3) is
        /// Left. The same cell gives Neutral, and a diagonal step logs an error and also gives
        /// Neutral.
        /// </summary>
        public static WalkDirection GetWalkDirection(int x0, int y0, int x1, int y1)
        {
            if (x0 == x1)
            {
                if (y1 > y0)
                {
                    return WalkDirection.Down;
                }
                else if (y1 < y0)
                {
                    return WalkDirection.Up;
                }
                else
                {
                    return WalkDirection.Neutral;
                }
            }
            else if (y0 == y1)
            {
                if (x1 < x0)
                {
                    return WalkDirection.Left;
                }
                else if (x1 > x0)
                {
                    return WalkDirection.Right;
                }
                else
                {
                    return WalkDirection.Neutral;
                }
            }
            else //is not on the same vertical or horizontal axis, must be diagonal
            {
                Debug.LogError("Tried to get walk direction for a diagonal movement.");
                return WalkDirection.Neutral;
            }
        }

        /// <summary>
        /// E.g. (0,0) to (1,0) is Right, so MoveRight; a diagonal ends as Idle.
        /// </summary>
        public static ActionType GetAction(int x0, int y0, int x1, int y1)
        {
            return GetActionFromWalkDirection(GetWalkDirection(x0, y0, x1, y1));
        }

        public static ActionType GetActionFromWalkDirection(WalkDirection walkDirection)
        {
            switch (walkDirection)
            {
                case WalkDirection.Up:
                    return ActionType.MoveUp;
                case WalkDirection.Down:
                    return ActionType.MoveDown;
                case WalkDirection.Left:
                    return ActionType.MoveLeft;
                case WalkDirection.Right:
                    return ActionType.MoveRight;
                default: // WalkDirection.Neutral
                    return ActionType.Idle;
            }
        }

        /// <summary>
        /// Disabling the root animator freezes the pose; the eyes animator keeps running.
        /// </summary>
        public void SetPauseState(bool paused)
        {
            if (paused)
            {
                animator.enabled = false;
            }
            else
            {
                animator.enabled = true;
            }
        }

        private IEnumerator DelayStart(UnityAction action, float delay = 3)
        {
            yield return new WaitForSeconds(delay);
            action();
        }

        //reset the pooled characters after the explosion effect is done
        private IEnumerator DelayCleanup(List<Util.PooledObject> pooledCharacters, MatchLogic matchLogic, UnityAction action, float delay = 3)
        {
            // Each remaining character is Reset before going back to the match pool under its
            // tile, and the callback runs once after all are returned.
            yield return new WaitForSeconds(delay);
            foreach (Util.PooledObject pc in pooledCharacters)
            {
                CharacterLogic logic = pc.gameObject.GetComponent<CharacterLogic>();
                logic.Reset();
                matchLogic.ReturnCharacter(logic.GetTile(), pc);
            }
            action();
        }

        /// <summary>
        /// Example: 5 colours, tileIndex 2, finalIndex 3. The int Random.Range(2, 3) always gives
        /// 2, so the value runs from 2 to 5 * 2 + 3 = 13; each rounded value mod 5 picks the
        /// visible character, and the last one, 13 % 5 = 3, is pooledCharacters[finalIndex], which
        /// is colour finalIndex because the list is filled in colour order.
        /// </summary>
        public void InitiateSlotMachine(int finalIndex, TrainPiece trainPiece, UnityAction onFinishCallback, float duration = 2f, float initialDelay = 0.5f)
        {
            var matchLogic = trainPiece.train.levelSection.sectionController.matchLogic;
            // One slot candidate per colour in the level.
            var perLevelColorCount = App.StaticGameData.baseGamePrefs.numColors;
            List<Util.PooledObject> pooledCharacters = new List<Util.PooledObject>();
            int trainIndex = this.index;

            //delay start before actually getting stuff from character pool!
            StartCoroutine(DelayStart(delegate() 
            {
                //for every prefab, spawn a model
                for (int i = 0; i < perLevelColorCount; i++)
                {
                    Util.PooledObject pooled;
                    // Other colours come from the match pool, placed over the piece's current
                    // character; this character's own colour reuses the piece's existing
                    // spriteObj.
                    if (tileIndex != i)
                    {
                        pooled = matchLogic.GetCharacter(i);
                        pooled.transform.position = trainPiece.spriteObj.transform.position;
                        pooled.transform.rotation = trainPiece.spriteObj.transform.rotation;
                        pooled.transform.localScale = trainPiece.spriteObj.transform.localScale;
                    }
                    else
                    {
                        pooled = trainPiece.spriteObj;
                    }
                    

                    CharacterLogic otherLogic = pooled.gameObject.GetComponent<CharacterLogic>();
                    // Every candidate takes this character's index.
                    otherLogic.index = index;
                    pooledCharacters.Add(pooled);

                    //set all visibilities to off
                    if (tileIndex != i)
                    {
                        // Only the piece's own character stays visible at the start.
                        Util.MeshHelper.SetVisibility(otherLogic.characterModel, false);
                    }
                    

                    // ColourSwap is 4, so the eyes animators fire too and FixedUpdate stops
                    // reshuffling their index.
                    otherLogic.TriggerIdleBreaker(IdleBreaker.ColourSwap);
                }

                //pick first prefab to be active
                int randIndex = 0;
                // Starts as the visible character, so the first tween step hides the right model.
                Util.PooledObject currentPooledCharacter = trainPiece.spriteObj;

                //start tweener
                slotMachineTweener = new Util.Tweens.SequenceTweener(new Tweener[] {
                    new Util.Tweens.WaitTweener(0.8f),
                    new Util.Tweens.FloatTweener(tileIndex, pooledCharacters.Count * UnityEngine.Random.Range(2, 3) + finalIndex, delegate(float val) 
                    {
                        // Each step hides the shown model, picks the candidate for the rounded
                        // value and shows it.
                        GameObject model = currentPooledCharacter.gameObject.GetComponent<CharacterLogic>().characterModel;
                        Util.MeshHelper.SetVisibility(model, false);

                        // E.g. val 7.4 rounds to 7, and 7 % 5 gives slot 2.
                        randIndex = Mathf.RoundToInt(val) % pooledCharacters.Count;
                        currentPooledCharacter = pooledCharacters[randIndex];
                        model = currentPooledCharacter.gameObject.GetComponent<CharacterLogic>().characterModel;
                        Util.MeshHelper.SetVisibility(model, true);
                    }, false)
                        .SetEasingCurve(Tweener.EasingCurve.IN_OUT_QUADRATIC)
                        .SetDuration(duration)
                        .SetOnFinish(delegate ()
                        {
                            // Ends the chosen model's loops, removes it from the list so cleanup
                            // skips it, schedules the rest to be returned after 2 seconds, bursts
                            // stars at its centre joint with sound after 1.2 seconds, then gives
                            // it and its tile to the train piece.
                            GameObject model = currentPooledCharacter.gameObject.GetComponent<CharacterLogic>().characterModel;

                            Animator animator = model.GetComponent<Animator>();
                            Animator eyesAnimator = GetEyesAnimatorFor(model);

                            animator.SetTrigger("finishLoop");
                            eyesAnimator.SetTrigger("finishing");
                            pooledCharacters.Remove(currentPooledCharacter);
                            StartCoroutine(DelayCleanup(pooledCharacters, matchLogic, onFinishCallback, delay: 2f));

                            centerJoint = TransformUtility.FindChildRecursive(model.transform, "spine_flexiPlane_export_jnt_b");
                            FXManager.Get().SpawnBigStarExplosion(centerJoint, 1.2f);
							// Invoked by method name, so renaming TriggerBigStarSound silently
							// stops the sound.
							Invoke("TriggerBigStarSound", 1.2f);

                            trainPiece.UpdateTrainModel(currentPooledCharacter);
                            trainPiece.tile = currentPooledCharacter.gameObject.GetComponent<CharacterLogic>().GetTile();
                        }),
                }).SetOnFinish(delegate()
                {
                    //idle breaker can be freely triggered now
                    breakerTriggered = true;
                });
            }, initialDelay));
        }

		private void TriggerBigStarSound()
		{
			App.StaticGameData.FMODManager.TriggerEvent("event:/HUD/Booster_Star", false);
		}

        public void TriggerIdleBreaker(IdleBreaker breaker)
        {
            TriggerIdleBreaker((int)breaker);
        }

        public void TriggerIdleBreaker(int breakerId)
        {
            TriggerIdleBreaker(breakerId, animator, eyesAnimator);
        }

        public void TriggerIdleBreaker(IdleBreaker breaker, Animator rootAnimator, Animator eyesAnimator)
        {
            TriggerIdleBreaker((int)breaker, rootAnimator, eyesAnimator);
        }

        /// <summary>
        /// The index is written before the trigger fires, so the animator already sees the new
        /// breaker when it transitions.
        /// </summary>
        public void TriggerIdleBreaker(int breakerId, Animator rootAnimator, Animator eyesAnimator)
        {
            ShuffleBreakerIndex(breakerId, rootAnimator, eyesAnimator);
            rootAnimator.SetTrigger("idleBreaker");
            if (eyesAnimator && breakerId >= 4) //don't show eyes and hair animations for first three breakers
            {
                eyesAnimator.SetTrigger("idleBreaker");
            }
        }

        public void ShuffleBreakerIndex(int breakerId)
        {
            ShuffleBreakerIndex(breakerId, animator, eyesAnimator);
        }

        /// <summary>
        /// The eyes animator's parameter is named "index", not "breakerIndex".
        /// </summary>
        public void ShuffleBreakerIndex(int breakerId, Animator rootAnimator, Animator eyesAnimator)
        {
            rootAnimator.SetInteger("breakerIndex", breakerId);
            // eyesAnimator may be null when the model has a single Animator or none was assigned yet.
            if (eyesAnimator)
            {
                eyesAnimator.SetInteger("index", breakerId);
            }
        }

        /// <summary>
        /// In the Scene view, blue runs from location to destination and red from destination to
        /// maxDesitnation.
        /// </summary>
        void OnDrawGizmos()
        {
            Gizmos.color = Color.blue;
            Gizmos.DrawLine(anim.location, anim.destination);
            Gizmos.color = Color.red;
            Gizmos.DrawLine(anim.destination, anim.maxDesitnation);
        }

        /// <summary>
        /// newMaterialType needs an entry in materials. The Transforming material keeps the current
        /// colour, receives the target's main texture as "_BlendMap" and the previous "_Intensity",
        /// then the "transform" trigger starts the sequence while Update feeds "_Blend" and
        /// "_Tint".
        /// </summary>
        public void TransformMaterial(MaterialType newMaterialType)
        {
            //retain intensity from current material
            float intensity = characterModel.GetComponentInChildren<Renderer>().material.GetFloat("_Intensity");

            //swap to transforming material, storing blend target as texture
            Texture mapTexture = MaterialTypeToMaterial(newMaterialType).mainTexture;
            // GetCharacterColor runs before SwapMaterial does, so the colour read is the pre-swap
            // one.
            SwapMaterial(MaterialType.Transforming, GetCharacterColor());

            //store blend texture in material
            characterModel.GetComponentInChildren<Renderer>().material.SetTexture("_BlendMap", mapTexture);

            //reset intensity
            characterModel.GetComponentInChildren<Renderer>().material.SetFloat("_Intensity", intensity);

            //trigger animation sequence for transformation
            Invoke("TriggerTransformAnimation", 0f);
        }

        /// <summary>
        /// Uses an Animator on this object, not the model's animator field, and runs via Invoke, so
        /// after TransformMaterial has returned.
        /// </summary>
        private void TriggerTransformAnimation()
        {
            GetComponent<Animator>().SetTrigger("transform");
        }

        public void SetShadowCastDirection(Vector3 dir)
        {
            // The shadow controller is looked up on the first child only.
            CharacterShadowController shadowController = transform.GetChild(0).GetComponent<CharacterShadowController>();
            if (shadowController != null && shadowController.ingameShadowProjector != null)
            {
                shadowController.ingameShadowProjector.GlobalProjectionDir = dir;
            }
        }

        /// <summary>
        /// Every placement spawns one more trail, so several can be active at once.
        /// </summary>
        public void OnCharacterPlacedInTrain()
        {
            // get a trail add it to the list of trails, and make it visible
            Util.PooledObject trail = trailFXPool.SpawnObject(trailFxPrefab, transform.position, null, true);
            trail.gameObject.SetActive(true);
            activeTrails.Add(trail);
        }

        /// <summary>
        /// Matches by GameObject, marks the pooled entry inactive and hides it; the loop stops at
        /// the first match because the list was just modified.
        /// </summary>
        private void OnTrailFinished(GameObject trailGO)
        {
            for (int i = 0; i < activeTrails.Count; i++)
            {
                Util.PooledObject trail = activeTrails[i];
                if (trail.gameObject == trailGO)
                {
                    //remove from active list and disable
                    activeTrails.Remove(trail);
                    trail.active = false;
                    trail.gameObject.SetActive(false);
                    break;
                }
            }
        }
    }
}
