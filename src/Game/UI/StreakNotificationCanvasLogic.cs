/*
 * Shows winning-streak progress as a grid of dots with a gift, then runs a particle along a curved
 * path through the dots, pulsing each dot it passes. Initialize reads the streak from
 * StaticGameData and spawns checked, unchecked and invisible filler dots. It hooks the layout's
 * rerender to LateInitialize, which builds the path from the laid-out positions and emits the
 * particle a second later. Update then steps the pulse tweens, moves the particle and pulses the
 * first unchecked dot. For an incomplete streak the particle stops at that dot. For a complete one
 * it reaches the gift, whose reveal opens a reward dialog and discards the streak.
 */
using UnityEngine;
using System.Collections;

using UnityEngine.SceneManagement;
using UnityEngine.Events;
using UnityEngine.UI;
using System.Collections.Generic;
using Util.Tweens;
using App;
using Game.Rewards;
using Game.UI;
using UnityEngine.EventSystems;
using System.Collections.Concurrent;
using Util;
using TMPro;
using App.UI;
using System;

namespace Game.UI {
    public class StreakNotificationCanvasLogic : PopUpDialogLogic {

        public class StreakNotificationModel : CanvasLogic.Model
        {
            public bool finished = false;
            public bool noMoreRewards = false;
            public UnityAction onFinishCallback;
        }

        public StreakNotificationModel Model
        {
            get { return (StreakNotificationModel)model; }
        }

        public Button viewRewardButton;
        public Button rewardOkButton;
        public Button dimPanelButton;
        public GameObject giftButton;
        public TMP_Text descriptionText;

        /// <summary>
        /// Inspector defaults; Initialize overwrites all three from the current streak.
        /// </summary>
        public int checkedNumber = 7;
        public int totalNumber = 20;
        public int startIndex = 1;

        public RectTransform dotsContainer;
        public CatmullRomTrackLogic pathController;
        public UnityEngine.Object circlePrefab;
        /// <summary>
        /// Relative amplitude of the pulse: the scale factor is 1 + sin(progress) *
        /// pulsationAmount, so 0.002 swings the dot between 99.8% and 100.2% of its size.
        /// </summary>
        public float pulsationAmount = 0.002f;
        public float pulsationSpeed = 2f;

        public ParticleSystem mPrSystem;
        private ParticleSystem.EmitParams emitParams;
        private ParticleSystem.Particle[] particles;
        /// <summary>
        /// Indices into pointList; the particle is interpolated from currentNode toward nextNode.
        /// </summary>
        private int nextNode = 1;
        private int currentNode = 0;
        /// <summary>
        /// Interpolation fraction between currentNode and nextNode. It is reset to 0 whenever the
        /// particle moves on, and the value 0 marks the frame on which the dots of a new segment
        /// are pulsed.
        /// </summary>
        private float particleTimer = 0;
        public float rayInitialSpeed = 1f;
        /// <summary>
        /// Set in Initialize to rayInitialSpeed * checkedNumber / 10. With rayInitialSpeed 1 and 7
        /// checked dots it is 0.7, so each path segment takes about 1.43 seconds.
        /// </summary>
        private float raySpeed = 1f;

        private float globalTimer = 0;

        public Vector3[] pointList;

        /// <summary>
        /// Every pulse tween is added here and stepped by Update; finished tweens stay in the list
        /// and are skipped.
        /// </summary>
        List<Tweener> circleTweeners;

        /// <summary>
        /// Keeps UpdateParticles from running until LateEmit has emitted the first particle.
        /// </summary>
        private bool initialized = false;

        /// <summary>
        /// Set when the pulse on the first unchecked dot finishes; from then on Update pulses that
        /// dot.
        /// </summary>
        private bool introAnimationOver = false;
        private float piulsationProgress = 0;

        public float maxSize = 0.007f;
        private float initialScale = 0.5f;

        public UnityEngine.Object rewardItemPrefab;
        private RewardClaimScreenController rewardClaimScreenCtrl;
        /// <summary>
        /// OnPostDissapear calls the finish callback only while this is null.
        /// </summary>
        private GameObject rewardItemObject = null;

        private WinningStreakInfo streakInfo;

        public override void Initialize() {
            // Per-showing animation state is reset first, so a repeated Initialize starts the
            // particle at node 0 with no pending pulse.
            this.initialized = false;
            this.introAnimationOver = false;
            this.nextNode = 1;
            this.currentNode = 0;
            this.particleTimer = 0;
            this.piulsationProgress = 0;
            this.rewardItemObject = null;

            streakInfo = StaticGameData.CurrentProgressData.currentStreakInfo;
            var streak = StaticGameData.CurrentProgressData.GetCurrentStreak();

            checkedNumber = streakInfo.streakProgress;
            // The streak range is inclusive: streakStart 3 and streakEnd 12 give 10 dots.
            totalNumber = streak.streakEnd - streak.streakStart + 1;
            // The global number of the streak's first level becomes the offset for dot labels.
            startIndex = StaticGameData.roomMetadata.GetLevelAttributes(streakInfo.roomName, streak.streakStart).globalNumber;

            base.Initialize();

            this.mainPanel.transform.position = Vector3.zero;

            float singleWidth = dotsContainer.rect.width;
            float singleHeight = dotsContainer.rect.height;

            float ratio = (float)(singleWidth / singleHeight);
            int itemsNum = totalNumber;
            // Number of cells per row, ceil(sqrt(n * width/height)). For a 400x200 container and
            // 10 dots, sqrt(20) ≈ 4.47 gives 5 per row, and cells of 80.
            int itemsYn = Mathf.CeilToInt(Mathf.Sqrt(itemsNum * ratio));

            float newSize = singleWidth / itemsYn;
            dotsContainer.GetComponent<GridLayoutGroup>().cellSize = new Vector2(newSize, newSize);

            var sLG = dotsContainer.GetComponent<SnakeLayoutGroup>();
            // The path must follow the dots' laid-out positions, so it is built on each rerender;
            // each rerender also starts another delayed emission.
            sLG.onRerender = new UnityAction(() => { LateInitialize(); });

            //clean all existing dots
            for(int i=0; i<dotsContainer.childCount; i++)
            {
                // Dots from an earlier showing are despawned before new ones are spawned.
                dotsContainer.GetChild(i).gameObject.Despawn();
            }

            // The grid cell keeps the unclamped size, but the dot scale is clamped to maxSize.
            newSize = Mathf.Min(this.maxSize, newSize);
            int numNecessaryItems = totalNumber;
            // Checked dots show child 0 with the label i + startIndex and hide child 1. With
            // startIndex 41, the first dot reads "41".
            for (int i = 0; i < checkedNumber; i++)
            {
                GameObject newFrame = dotsContainer.gameObject.SpawnUIElementAsChild(this.gameObject, circlePrefab, dotsContainer.gameObject, false);
                newFrame.transform.localScale = new Vector3(newSize, newSize, newSize);
                TMP_Text text = newFrame.GetComponentInChildren<TMP_Text>();
                if (text != null) text.text = (i + startIndex) + string.Empty;
                newFrame.transform.GetChild(0).gameObject.SetActive(true);
                newFrame.transform.GetChild(1).gameObject.SetActive(false);
                UpdateLayers(newFrame);
            }

            //add the remaining dots
            for (int i = checkedNumber; i < numNecessaryItems; i++)
            {
                GameObject newFrame = dotsContainer.gameObject.SpawnUIElementAsChild(this.gameObject, circlePrefab, dotsContainer.gameObject, false);
                newFrame.transform.localScale = new Vector3(newSize, newSize, newSize);
                newFrame.transform.GetChild(0).gameObject.SetActive(false);
                newFrame.transform.GetChild(1).gameObject.SetActive(true);
                UpdateLayers(newFrame);
            }
            int remainingCells = totalNumber % itemsYn;
            int halfCells = Mathf.CeilToInt(itemsYn / 2.0f);
            // Filler count that leaves exactly halfCells dots in the last row. With 5 per row: 10
            // dots give 3 fillers, 12 give 1, and 14 give (5-4)+3 = 4, making 13, 13 and 18
            // children. Each of these totals ends with a row of 3.
            int itemsLeft = remainingCells <= halfCells ? halfCells - remainingCells : (itemsYn - remainingCells) + halfCells;

            //add the remaining dummies
            for (int i = 0; i < itemsLeft; i++)
            {
                // Fillers hide both children, so they take up layout space and path points but
                // show nothing.
                GameObject newFrame = dotsContainer.gameObject.SpawnUIElementAsChild(this.gameObject, circlePrefab, dotsContainer.gameObject, false);
                newFrame.transform.localScale = new Vector3(newSize, newSize, newSize);
                newFrame.transform.GetChild(0).gameObject.SetActive(false);
                newFrame.transform.GetChild(1).gameObject.SetActive(false);
                UpdateLayers(newFrame);
            }

            circleTweeners = new List<Tweener>();

            // The clamped dot scale is the base size for the pulse in Update.
            initialScale = newSize;

            raySpeed = rayInitialSpeed * checkedNumber / 10.0f;

            // Only an incomplete streak lets the dim panel close the dialog. For a completed
            // streak registerOnAppear is cleared instead, and the dialog closes through the gift
            // reveal.
            if (StaticGameData.CurrentProgressData.IsCurrentStreakCompleted() == false)
            {
                RegisterOnQuitTriggers(new UnityAction(OnQuit), this.dimPanelButton);
            }
            else
            {
                registerOnAppear = false;
            }
        }

        void LateInitialize()
        {
            if (pathController != null && dotsContainer != null)
            {
                List<Vector3> positionList = new List<Vector3>();
                
                pathController.positionList = new Vector3[dotsContainer.childCount];
                for (int i = 0; i < dotsContainer.childCount; i++)
                {
                    // Uses the positions of every child, fillers included. The gift's position is
                    // appended last, so the path ends at the gift.
                    positionList.Add(dotsContainer.GetChild(i).GetComponent<RectTransform>().localPosition);
                }

                positionList.Add(giftButton.transform.localPosition);

                pathController.positionList = positionList.ToArray();

                // The generated points are finer than the dots. Point i * numSubdivisions lies at
                // dot i, as UpdateParticles assumes when mapping indices back to dots.
                this.pointList = pathController.GenerateMesh();

                // Emission starts one second after the path is built.
                StartCoroutine(LateEmit(1f));
            }
        }

        private IEnumerator LateStart( float waitTime )
        {
            yield return new WaitForSeconds(waitTime);
            LateInitialize();
        }

        private IEnumerator LateEmit(float delay)
        {
            yield return new WaitForSeconds(delay);
            EmitParticle();
            initialized = true;
        }

        void OnQuit()
        {
            CloseDialog(PopUpDialogLogic.RetractBehaviour.All);
        }

        void OnQuitReward()
        {
        }

        private void EmitParticle()
        {
            emitParams = new ParticleSystem.EmitParams();
            // Emits one particle and moves only particle 0 to the current path point.
            this.mPrSystem.Emit(emitParams, 1);

            particles = new ParticleSystem.Particle[this.mPrSystem.particleCount];
            int count = this.mPrSystem.GetParticles(particles);

            for (int i = 0; i < 1; ++i)
            {
                particles[i].position = pointList[currentNode];
            }
            this.mPrSystem.SetParticles(particles, count);
        }

        private void UpdateParticles()
        {
            particles = new ParticleSystem.Particle[this.mPrSystem.particleCount];
            int count = this.mPrSystem.GetParticles(particles);
            
            // Returns once no particle is alive, which stops movement after the particle's
            // lifetime has been set to 0.
            if (count == 0) return;

            for (int i = 0; i < particles.Length; i++)
            {
                // Every particle sits on the segment between the two nodes, offset 0.001 units
                // against the container's forward axis.
                particles[i].position = Vector3.Lerp(pointList[currentNode], pointList[nextNode], particleTimer) - dotsContainer.forward * 0.001f;
            }

            //try unlock circle
            if (particleTimer == 0)
            {
                // Scans each path index in [currentNode, nextNode) that lands on a dot, so dots
                // skipped by a large frame step still pulse. With numSubdivisions 4, indices 0, 4
                // and 8 map to dots 0, 1 and 2.
                for (int i = currentNode; i < nextNode; i++)
                {
                    if (i % pathController.numSubdivisions == 0)
                    {
                        Transform circle = dotsContainer.GetChild(i / pathController.numSubdivisions);
                        Tweener circleTween = GetImpulseAnimation(circle.gameObject);
                        if (checkedNumber < totalNumber)
                        {
                            // Reaching the first unchecked dot ends an incomplete streak's run.
                            // The particle is killed, and when the pulse finishes the dot switches
                            // to its checked look and pulsing begins.
                            if (i / pathController.numSubdivisions == checkedNumber)
                            {
                                //final circle active
                                //this means the last reveal
                                for (int j = 0; j < count; j++)
                                {
                                    particles[j].remainingLifetime = 0;
                                }

                                circleTween.SetOnFinish(() => {
                                    // Labels the newly reached dot checkedNumber + startIndex, so
                                    // with 7 checked and startIndex 41 it reads "48".
                                    UpdateCircle(circle, checkedNumber);
                                    introAnimationOver = true;
                                });

                                StaticGameData.FMODManager.GetEvent("event:/UI/Streak_Progress").SetParameter("Progress", 1).Start();
                                
                                }
                            else
                            {
                                StaticGameData.FMODManager.GetEvent("event:/UI/Streak_Progress").SetParameter("Progress", 0).Start();
                            }
                        } 

                        circleTweeners.Add(circleTween);
                    }
                }
            }

            particleTimer+= Time.deltaTime * raySpeed;
            globalTimer += Time.deltaTime;

            if (particleTimer > 1) {
                currentNode = nextNode;

                // Advances by the whole part of the timer, so a long frame that pushes it to 2.3
                // skips ahead two nodes.
                nextNode += Mathf.FloorToInt(particleTimer);
                particleTimer = 0;
            }

            // For a complete streak, running past the last point, which is the gift, resets the
            // nodes and kills the particle. It then pulses the gift, whose finish plays the
            // progress sound and reveals the gift.
            if (nextNode >= pointList.Length && checkedNumber == totalNumber) {
                nextNode = 1;
                currentNode = 0;
                for (int j = 0; j < count; j++)
                {
                    particles[j].remainingLifetime = 0;
                }

                Tweener tween = GetImpulseAnimation(giftButton, 1.0f);
                tween.SetOnFinish(() => { StaticGameData.FMODManager.GetEvent("event:/UI/Streak_Progress").SetParameter("Progress", 1).Start(); RevealGift(); });
                circleTweeners.Add(tween);
            }
            // Writes the moved or killed particles back to the system.
            this.mPrSystem.SetParticles(particles, count);
        }

        private void UpdateCircle(Transform circle, int index)
        {
            circle.GetChild(0).gameObject.SetActive(true);
            circle.GetChild(1).gameObject.SetActive(false);
            // Unlike the checked dots spawned in Initialize, this one gets its label from index,
            // the number of dots checked before it.
            circle.GetChild(0).GetComponentInChildren<TMP_Text>().text = (index + startIndex) + string.Empty;
        }

        void RevealGift()
        {
            // This dialog is retracted first, then a reward notification is spawned for the single
            // streak reward.
            CloseDialog(PopUpDialogLogic.RetractBehaviour.WaitForIt);
            ADReward reward = ADRewardManager.Get().GetStreakReward(streakInfo.roomName, streakInfo.streakIndex);

            var model = new RewardNotificationCanvasLogic.RewardNotificationModel();
            model.onFinishCallback = new UnityAction(OnItemTap);
            model.rewardsToIssue = new List<int>();
            model.rewardsToIssue.Add(reward.rewardID);

            CanvasLogic claims = UIManager.Instance.SpawnCanvasLogic(UIPrefabKey.RewardNotification, model);

            RewardNotificationCanvasLogic rewardNotification = claims.GetCurrentCanvas().GetComponent<RewardNotificationCanvasLogic>();
            rewardNotification.dontDim = true;//Disable the dimming
            // Closing the reward notification runs OnRewardNotificationClosed, which finishes this
            // dialog.
            rewardNotification.OnClosed = new UnityAction(OnRewardNotificationClosed);

            // The streak is discarded as soon as the reward dialog is spawned; OnItemTap looks the
            // reward up again through the streakInfo captured in Initialize.
            App.StaticGameData.CurrentProgressData.DiscardCurrentStreak();
        }

        void OnItemTap()
        {
            ADReward reward = ADRewardManager.Get().GetStreakReward(streakInfo.roomName, streakInfo.streakIndex);
            ADRewardManager.Get().ClaimReward(reward);
            // Set after the reward is claimed through ADRewardManager.
            Model.noMoreRewards = true;
        }

        void OnRewardNotificationClosed()
        {
            CloseDialog(PopUpDialogLogic.RetractBehaviour.FinishHim);
        }

        /// <summary>
        /// Scales x and y to 1.4 times their value over 0.2 seconds, then back over 0.2 seconds
        /// with an out-back ease, keeping z. A dot at 0.005 grows to 0.007 and returns.
        /// </summary>
        private Tweener GetImpulseAnimation(GameObject go, float eventSoundProgress = 0)
        {
            float localScaleX = go.transform.localScale.x;
            return new SequenceTweener(
                new FloatTweener(localScaleX, localScaleX * 1.4f, delegate (float s)
                {
                    go.transform.localScale = new Vector3(s, s, go.transform.localScale.z);
                }
                    , false).SetDuration(0.2f),

                new FloatTweener(localScaleX * 1.4f, localScaleX, delegate (float s)
                {
                    go.transform.localScale = new Vector3(s, s, go.transform.localScale.z);
                }
                    , false).SetDuration(0.2f).SetEasingCurve(Tweener.EasingCurve.OUT_BACK)
                );
        }

        void Update()
        {
            base.Update();

            if (circleTweeners != null)
            {
                foreach (Tweener tween in circleTweeners)
                {
                    if (tween.IsDone == false)
                    {
                        tween.Update();
                    }
                }
            }

            // Pulses the dot at index checkedNumber, which is the first unchecked one, once the
            // intro has finished.
            if (introAnimationOver && dotsContainer.childCount > checkedNumber )
            {
                this.piulsationProgress += Time.deltaTime * pulsationSpeed;
                Transform circle = dotsContainer.GetChild(checkedNumber);
                
                // With pulsationSpeed 2 the sine completes a cycle every π seconds, about 3.14.
                float pulsation = 1 + Mathf.Sin(this.piulsationProgress) * this.pulsationAmount;
                circle.localScale = new Vector3(initialScale * pulsation, initialScale * pulsation, initialScale * pulsation);
            }

            // Particles move only after the first emission and while the particle system is
            // playing.
            if (initialized && mPrSystem.isPlaying)
            {
                UpdateParticles();
            }
        }

        protected override void OnPreAppear()
        {
            StaticGameData.FMODManager.TriggerEvent("event:/UI/Streak_Dialog");
        }

        protected override void OnPostDissapear()
        {
            Model.finished = true;
            // Finished is set even when no callback is invoked; the callback runs only if it is
            // set and rewardItemObject is still null.
            if (Model.onFinishCallback != null && this.rewardItemObject == null) Model.onFinishCallback();
        }
    }

}
