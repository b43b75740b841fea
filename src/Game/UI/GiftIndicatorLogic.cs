/*
 * Shows a pile of gift boxes and a ray effect that track GiftingManager.AvailableGiftsCount. Awake
 * subscribes to the manager's fetch and claim events. Refresh then activates one box per available
 * gift and shows or hides the root. Hide and claim animations share one tweener slot, which Update
 * advances by hand each frame. Only when that slot is empty does Update check for the count
 * dropping to zero, which starts a fade-out that finally deactivates the root and stops the audio
 * emitter.
 */
using System.Collections.Generic;
using App;
using FMODUnity;
using Game.Social;
using Street;
using UnityEngine;
using UnityEngine.UI;
using Util.Tweens;
using Backend;

namespace Game.UI {

    public class GiftIndicatorLogic : MonoBehaviour
    {
        public Transform root;
        public GameObject mainPanel;

        public Transform pileRoot;
        private Transform activeGift;
        private Vector3 initPosition;
        private Quaternion initRotation;
        private Vector3 initScale;

        public GameObject rays;

        /// <summary>
        /// Starting a new animation overwrites this slot, so a running one stops being advanced.
        /// </summary>
        private Tweener dissapearAnimation;
        /// <summary>
        /// Holds whether the count was zero on the last idle frame, so the hide fade starts once
        /// per drop to zero.
        /// </summary>
        private bool hidden = false;

        private Color raysInitColor;

        private GiftingManager giftingManager;

        void Awake() {
            // Captured before any fade changes it; AnimateHide scales it down and
            // ChangeGiftsVisibility restores it.
            raysInitColor = rays.GetComponent<Renderer>().material.GetColor("_Color");
            // Kept so OnDestroy unsubscribes from the same instance it subscribed to.
            giftingManager = GiftingManager.Instance;
            GiftingManager.Instance.OnGiftsFetched += OnGiftsStateChanged;
            GiftingManager.Instance.OnClaimRequested += AnimateClaim;

            Refresh();
        }

        void OnDestroy() {
            // A manager that is already gone (quit, scene teardown) is not created again here.
            if (giftingManager != null) {
                giftingManager.OnGiftsFetched -= OnGiftsStateChanged;
                giftingManager.OnClaimRequested -= AnimateClaim;
            }
        }

        private void OnGiftsStateChanged()
        {
            Refresh();
        }

        public void ChangeGiftsVisibility(bool isVisible, bool skipBoxes = false) {
            int giftsCount = GiftingManager.Instance.AvailableGiftsCount;

            if (pileRoot != null && !skipBoxes) {
                for (int i = 0; i < pileRoot.childCount; ++i) {
                    // Child i shows when i is below the count, e.g. count 2 with five children
                    // shows children 0 and 1.
                    pileRoot.GetChild(i).gameObject.SetActive(i < giftsCount);
                    // Resets alpha to opaque, undoing earlier fades; the true argument also finds
                    // renderers on inactive objects.
                    pileRoot.GetChild(i).GetComponentInChildren<Renderer>(true).material.SetColor("_Color", Color.white);
                }
            }

            StudioEventEmitter audioSnapshot = GetComponent<StudioEventEmitter>();
            // Skips playing again when already playing, so repeated refreshes do not restart the
            // sound.
            if (isVisible && audioSnapshot && !audioSnapshot.IsPlaying()) {
                audioSnapshot.Play();
            }

            root.gameObject.SetActive(isVisible);

            rays.GetComponent<Renderer>().material.SetColor("_Color", raysInitColor);
        }

        void Update(){
            int giftsCount = GiftingManager.Instance.AvailableGiftsCount;
            
            if(dissapearAnimation != null)
            {
                // Tweeners here are not self-running; this call is what advances them.
                if(!dissapearAnimation.IsDone)
                {
                    dissapearAnimation.Update();
                }
                else 
                {
                    // Clearing the slot lets the idle branch run on the next frame.
                    dissapearAnimation = null;
                }
            }
            else
            {
                if(!hidden && giftsCount == 0 && root.gameObject.activeSelf)
                {
                    AnimateHide();
                }
                hidden = giftsCount == 0;
            }
        }

        public bool InStreet() {
            bool result = false;
            if (mainPanel != null) {
                LevelSelectCanvasLogic panelLogic = mainPanel.GetComponent<LevelSelectCanvasLogic>();
                if (panelLogic != null) {
                    // Returns false when there is no panel or it lacks LevelSelectCanvasLogic.
                    result = panelLogic.Model.inStreet;
                }
            }
            return result;
        }

        public void Refresh() {
            bool InStreet = this.InStreet();

            int giftsCount = GiftingManager.Instance.AvailableGiftsCount;

            // A count above zero shows the root and zero hides it, with the box pile always reset.
            bool showNotification = giftsCount > 0;

            if (root != null) {
                ChangeGiftsVisibility(showNotification);
            }
        }

        public void AnimateHide()
        {   
            int giftsCount = GiftingManager.Instance.AvailableGiftsCount;

            List<Tweener> animationTweeners = new List<Tweener>();

            if (pileRoot != null)
            {
                for(int i = 0; i < pileRoot.childCount; i++)
                {
                    Transform gift = pileRoot.GetChild(i);
                    // The claimed box has its own fade from AnimateClaim.
                    if (gift == activeGift)
                        continue;

                    animationTweeners.Add(
                        new FloatTweener(1.0f, 0.0f, delegate(float val) { 
                                gift.GetComponentInChildren<Renderer>(true).material.SetColor("_Color", new Color(1.0f, 1.0f, 1.0f, val));
                            })
                    );
                }
            }

            animationTweeners.Add(
                        new FloatTweener(1.0f, 0.0f, delegate(float val) { 
                                // Multiplying the whole colour by val fades both tint and alpha
                                // toward zero.
                                rays.GetComponent<Renderer>().material.SetColor("_Color", raysInitColor * val);
                            })
                    );

            // Only when every fade finishes is the root hidden and the sound stopped.
            dissapearAnimation = new MultiTweener(animationTweeners).SetOnFinish(delegate{ 
                root.gameObject.SetActive(false);
                StudioEventEmitter audioSnapshot = GetComponent<StudioEventEmitter>();
                if (audioSnapshot) {
                    audioSnapshot.Stop();
                }
            });   
        }

        public void AnimateClaim()
        {
            int giftsCount = GiftingManager.Instance.AvailableGiftsCount;
            // More gifts than boxes means no box matches the count, so nothing is animated.
            if(giftsCount > pileRoot.childCount)
                return;

            // The topmost visible box is child count-1, e.g. a count of 3 picks child 2.
            activeGift = giftsCount > 0 ? pileRoot.GetChild(giftsCount - 1) : null;

            //play animation
            GetComponentInChildren<Animator>().Play("Shake");            
               
            // Saved so the finish callback can put the box back for reuse.
            initPosition = activeGift.position;
            initScale = activeGift.localScale;

            Tweener waitTweener = new WaitTweener();

            // Three parallel tweens: the box rises one unit along its own up axis, scales
            // uniformly from its initial x scale to 5, and fades to transparent over 0.5 s after a
            // 0.5 s wait.
            dissapearAnimation = new MultiTweener(new Tweener[]{     
                new LocalPositionTweener(activeGift, activeGift.localPosition + activeGift.up),
                new FloatTweener(initScale.x, 5.0f, delegate(float val) { 
                   activeGift.localScale = Vector3.one * val;
                }),
                new SequenceTweener(new Tweener[]{
                    new WaitTweener(0.5f),
                    new FloatTweener(1.0f, 0.0f, delegate(float val) { 
                            activeGift.GetComponentInChildren<Renderer>().material.SetColor("_Color", new Color(1.0f, 1.0f, 1.0f, val));
                        }).SetDuration(0.5f)
                })
              }).SetOnFinish(delegate(){
                    activeGift.position = initPosition;
                    activeGift.localScale = initScale;

                    // Deactivated after restoring its transform, so it stays hidden until
                    // ChangeGiftsVisibility turns it back on.
                    activeGift.gameObject.SetActive(false);
                });
        }
    }
}
