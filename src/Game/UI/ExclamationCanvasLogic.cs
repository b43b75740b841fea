/*
 * Plays a short full-screen message. The panel fades in, an image moves from its start anchor to
 * its end anchor while the message text fades in, the panel holds and fades out, and then the
 * model's onFinish callback runs. Awake caches the anchor positions so Initialize can put the
 * moving anchor back before each showing. Initialize must run before ShowUp, which starts the
 * sequence; Update advances it. Sparkles are tracked with their tweens in a dictionary and
 * despawned by CleanUp.
 */
using App;
using App.UI;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Util.Tweens;
using UnityEngine.UI;
using TMPro;

namespace Game.UI {
    public class ExclamationCanvasLogic : BaseDialogLogic {

        public ExclamationCanvasModel Model { get { return (ExclamationCanvasModel)model; } }

        public class ExclamationCanvasModel : CanvasLogic.Model {
            public UnityEngine.Events.UnityAction onFinish;
			public string exclamationMessage;
		}
		public CanvasGroup mainPanelCanvasGroup;
        public TMP_Text exclamationText;
        public Transform spongeStartAnchor;
        public Transform spongeEndAnchor;
        public Transform spongeADelta;
        public Transform spongeBDelta;
        public Image cleanStreakImage;

        public Util.BubblerLogic bubblerLogic;

        /// <summary>
        /// Positions cached in Awake; Initialize restores the start anchor to spongeStart because
        /// the tween moves that anchor itself.
        /// </summary>
        private Vector3 spongeStart;
        private Vector3 spongeEnd;
        private Vector3 spongeA;
        private Vector3 spongeB;

        private UninterruptibleAnimation anim;

        private float sparkleTime;
        private float sparkleDelay = 0.1f;
        private int maxSparkles = 50;

        public Object bigSparklePrefab;
        /// <summary>
        /// Sparkle objects mapped to the tween that drives each; CleanUp despawns and removes them.
        /// </summary>
        private Dictionary<GameObject, Tweener> sparkles = new Dictionary<GameObject, Tweener>();
        

        void Awake() {
            spongeA = spongeADelta.localPosition;
            spongeB = spongeBDelta.localPosition;
            spongeStart = spongeStartAnchor.transform.localPosition;
            spongeEnd = spongeEndAnchor.localPosition;
        }

        public override void Initialize() {
			// A forced clean-up despawns every sparkle left from a previous showing.
			CleanUp(true);

			bubblerLogic.Initialize();

            spongeStartAnchor.localPosition = spongeStart;
            spongeEndAnchor.localPosition = spongeEnd;

            cleanStreakImage.fillAmount = 0f;
            cleanStreakImage.fillAmount = 0f;
            exclamationText.text = Model.exclamationMessage;
            exclamationText.alpha = 0f;

            // The panel and the text start invisible; Animate fades them in.
            mainPanelCanvasGroup.alpha = 0f;
            sparkles.Clear();
        }

        public void ShowUp() {
            anim = new UninterruptibleAnimation(this, Animate());
        }

        // Steps the show-up animation each frame; onFinish runs when it ends.
        public override void Update() {
            if (anim != null) anim.Update();
        }

        /// <summary>
        /// Order: a 0.3 s panel fade-in that plays the swoosh and shimmer sounds when done; then
        /// the sponge tween (0.4 s, linear) together with the text group; a 1 s hold; and a 0.3 s
        /// fade-out.
        /// </summary>
        IEnumerator Animate() {

            mainPanelCanvasGroup.alpha = 0f;

            Tweener mainPanelAppear = new FloatTweener(0f, 1f, (float value) => {
                mainPanelCanvasGroup.alpha = value;
            }).SetDuration(0.3f).SetOnFinish(delegate() {
                StaticGameData.FMODManager.TriggerEvent("event:/HUD/Big_Sponge_Swoosh", true);
                StaticGameData.FMODManager.TriggerEvent("event:/HUD/Big_Sponge_Shimmer");
            });

            MultiTweener textAppearTweeener = new MultiTweener(new Tweener[] {
                new WaitTweener(1.5f),
                new FloatTweener(0f, 1f, (float value) => {
                    exclamationText.alpha = value;
                })
            });

            // Moves the start anchor's transform to the end anchor's position; arriving there
            // stops the bubbler's emission.
            Tweener spongeTween = new LocalPositionTweener(spongeStartAnchor.transform, spongeEndAnchor.transform.localPosition)
                                                            .SetEasingCurve(Tweener.EasingCurve.LINEAR)
                                                            .SetDuration(0.4f)
                                                            .SetOnFinish(OnSpongeReachedDestination);

            Tweener mainPanelDisappear = new FloatTweener(1f, 0f, (float value) => {
                mainPanelCanvasGroup.alpha = value;
            }).SetDuration(0.3f);

            SequenceTweener tween = new SequenceTweener(new Tweener[] {
                mainPanelAppear,
                new MultiTweener(new Tweener[]{
                    spongeTween,
                    textAppearTweeener
                }),
                new WaitTweener(1f),
                mainPanelDisappear
            });

            while (!tween.IsDone) {
                yield return null;
                tween.Update();
            }

            // Invoked without a null check, so onFinish must be set before ShowUp.
            Model.onFinish();
        }

        void CleanUp(bool force = false) {
            // Keys are gathered first and removed afterwards, because removing from the dictionary
            // while enumerating it would throw.
            HashSet<GameObject> delete = new HashSet<GameObject>();

            foreach (KeyValuePair<GameObject, Tweener> entry in sparkles) {
                // Each call also advances every sparkle tween by one step.
                entry.Value.Update();
                if (entry.Value.IsDone || force) {
                    delete.Add(entry.Key);
                }
            }

            foreach (GameObject go in delete) {
                go.Despawn();
                sparkles.Remove(go);
            }
        }

        void OnSpongeReachedDestination()
        {
            bubblerLogic.StopEmittion();
        }
        
    }
}
