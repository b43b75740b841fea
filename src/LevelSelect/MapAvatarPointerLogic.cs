/*
 * Drives the player's avatar marker on the level map: it pulses in scale while idle, shows the
 * player's profile picture, and can play one queued transition to a newly reached level. A caller
 * first builds the transition with SetPathAnimation (slide along a list of points) or
 * SetCrossfadeAnimation (fade out, jump, fade in), optionally sets the marker to reveal with
 * SetNewLevelMarker, then calls TriggerAnimation. Update advances the built tweener tree only
 * after that call and drops it once it is done. The pulsate flag, the pulsation amount and the
 * sprite colour are shared between Update and the tween callbacks, so a transition switches
 * pulsing off and restores it as it runs.
 */
using Game.Social;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Util;
using Util.Tweens;

namespace LevelSelect
{
    public class MapAvatarPointerLogic : MonoBehaviour
    {
        public enum TransitionAnimationType
        {
            CrossFade,
            AlongPath
        }

        public Image profilePic;
        public GameObject pointer;
        public GameObject uiPointer;
        public Vector3 initialScale;

        List<Vector3> nodePositions;
        /// <summary>
        /// Root of the transition built by SetPathAnimation or SetCrossfadeAnimation; null when
        /// none is queued or after Update has run it to completion.
        /// </summary>
        Tweener pathAnimation;

        /// <summary>
        /// Resting local offset of the pointer child, captured in Awake; the path animation springs
        /// the pointer to zero offset and then drops it back here.
        /// </summary>
        Vector3 pointerAnchorPoint;

        /// <summary>
        /// Set by TriggerAnimation and cleared only when a queued animation finishes, so arming
        /// before any animation is built makes the next one start as soon as it is assigned.
        /// </summary>
        bool animTrigger;

        /// <summary>
        /// Read by the finishing tween callbacks at the moment they fire, so the callback passed to
        /// TriggerAnimation is used even when the animation was built earlier.
        /// </summary>
        UnityEngine.Events.UnityAction OnFinish;

        Camera uiCamera;
        Camera worldCamera;

        bool pulsate;
        float pulsateProgress;
        /// <summary>
        /// Used both as the pulsation phase rate in Update and as the travel speed along path
        /// segments in world units per second.
        /// </summary>
        public float speed = 3.0f;
        public float pulsationAmount = 0.1f;

        public LevelMarkerLogic oldLevelMarker;
        public LevelMarkerLogic newLevelMarker;

        MapAvatarPointerLogic.TransitionAnimationType animationType;
        public MapAvatarPointerLogic.TransitionAnimationType AnimationType
        {
            get
            {
                return animationType;
            }
            set
            {
                animationType = value;
            }
        }

        void Awake()
        {
            pointerAnchorPoint = pointer.transform.localPosition;
            initialScale = transform.localScale;
        }

		void Start()
		{
            this.RefreshAvatar();
			animTrigger = false;
            worldCamera = Camera.main;
            this.pulsate = true;
        }

        void Update()
        {
            if (pulsate)
            {
                // The scale factor swings between 1 - pulsationAmount and 1 + pulsationAmount;
                // with the defaults 0.1 and speed 3 that is 0.9 to 1.1 over a cycle of about 2.1
                // seconds (2π / 3).
                float jerk = 1f + Mathf.Sin(this.pulsateProgress) * pulsationAmount;
                this.pulsateProgress += Time.deltaTime * speed;

                transform.localScale = new Vector3(initialScale.x * jerk, initialScale.y * jerk, initialScale.z * jerk);
            }
            else
            {
                transform.localScale = initialScale;
            }

            if (pathAnimation != null)
            {
                // animation "single shot"
                if (animTrigger)
                {
                    // Once done, the tree and the trigger are both cleared, so each built
                    // animation plays only once and a new one must be built and triggered again.
                    if (!pathAnimation.IsDone)
                    {
                        pathAnimation.Update();
                    }
                    else
                    {
                        pathAnimation = null;
                        animTrigger = false;
                    }
                }
            }
        }

        void OnEnable()
        {
            // Refreshes now and again each time friends data finishes loading, so the picture
            // follows later loads as well.
            SimpleEventManager.Instance.StartListening("FriendsManagerLoaded", this.RefreshAvatar);
            this.RefreshAvatar();
        }

        void OnDisable()
        {
            SimpleEventManager.Instance.StopListening("FriendsManagerLoaded", this.RefreshAvatar);
        }

        void RefreshAvatar()
        {
            FriendsManager fbManager = FriendsManager.Instance;
            profilePic.sprite = fbManager.playerFbInfo.profilePic;
        }

        public void SetPathAnimation(List<Vector3> nodes)
        {
            // current animation type 
            AnimationType = MapAvatarPointerLogic.TransitionAnimationType.AlongPath;

            // wait -> move along path -> drop
            // wait -> stop pulsation -> move along path -> drop -> start pulsation 

            List<Tweener> moveAlongPathSubseq = new List<Tweener>();
            Pulsation pulsationComp = GetComponent<Pulsation>();

            // Zero-length first step whose only job is to switch off pulsing as the whole sequence
            // starts.
            Tweener wait = new WaitTweener(0.0f)
            .SetOnFinish(delegate
            {
                this.pulsate = false;
            });

            // Captured once; each fade multiplies it by a 0..1 factor, which scales alpha as well
            // as RGB, and the drop fades back up to exactly this value.
            Color initColor = this.GetColor();

            // add a wait and elastic for the local pointer at the end
            MultiTweener localPointerTweener = new MultiTweener(new Tweener[]
            {
                new LocalPositionTweener(pointer.transform, Vector3.zero)
                    .SetEasingCurve(Tweener.EasingCurve.OUT_ELASTIC)
                    .SetDuration(3.0f),
                new FloatTweener(1.0f, 0.0f, delegate (float val)
                {
                    this.SetColor(initColor * val);
                })
                    .SetEasingCurve(Tweener.EasingCurve.LINEAR)
            });

            // Runs alongside the path movement: the scale goes from its current value to the rest
            // scale over 2 s, while the pointer child springs to zero offset over 3 s and the
            // sprite fades out.
            MultiTweener scaleAndPointerTweener = new MultiTweener(new Tweener[]
            {
                new FloatTweener(this.transform.localScale.x, this.initialScale.x, (float val) =>
                {
                    this.transform.localScale = Vector3.one * val;
                })
                    .SetDuration(2.0f),
                localPointerTweener
            });

            // wait a bit before starting to move
            moveAlongPathSubseq.Add(new WaitTweener(0.5f));

            // One linear segment per neighbouring pair, so n points give n - 1 moves, each lasting
            // distance / speed; points 2 units apart at speed 3 take about 0.67 s. node1 and node2
            // are declared inside the loop, so each closure keeps its own pair.
            for (int i = 0; i < nodes.Count - 1; i++)
            {
                Vector3 node1 = nodes[i];
                Vector3 node2 = nodes[i + 1];

                Tweener moveFromNode1ToNode2 = new FloatTweener(0f, 1f, delegate (float val)
                {
                    // Re-set on every tick while moving so pulsing cannot resume mid-path.
                    pulsate = false;
                    this.SetPosition(Vector3.Lerp(node1, node2, val));
                })
                .SetDuration(Vector3.Magnitude(node1 - node2) / speed)
                .SetEasingCurve(Tweener.EasingCurve.LINEAR);

                moveAlongPathSubseq.Add(moveFromNode1ToNode2);
            }

            // Played after the last segment: the pointer child springs back to its rest offset
            // over 2 s while the sprite fades back to its starting colour.
            Tweener handleDrop = new MultiTweener(
                new Tweener[]
                {
                    new LocalPositionTweener(this.pointer.transform, this.pointerAnchorPoint)
                        .SetEasingCurve(Tweener.EasingCurve.OUT_ELASTIC)
                        .SetDuration(2.0f),
                    new FloatTweener(0f, 1f, delegate (float val)
                    {
                        this.SetColor(initColor * val);
                    })
                        .SetEasingCurve(Tweener.EasingCurve.LINEAR)
                }
            );

            // sequence of wait, animate along path, then ...
            Tweener moveAlongPath = new SequenceTweener(moveAlongPathSubseq)
                .SetEasingCurve(Tweener.EasingCurve.LINEAR);

            // After 0.3 s pulsing restarts from phase zero with zero amplitude, so the scale does
            // not jump, and the new level marker is told to show up.
            Tweener startPulsation = new WaitTweener(0.3f)
                .SetOnFinish(delegate
                {
                    this.pulsate = true;
                    this.pulsateProgress = 0.0f;
                    this.pulsationAmount = 0.0f;

                    if (this.newLevelMarker != null)
                    {
                        this.newLevelMarker.TriggerShowUpAnimation();
                    }
                });

            // Then ramps the amplitude to 0.1 over 2 s, leaving pulsationAmount at 0.1 afterwards.
            Tweener animatePulsation = new FloatTweener(0.0f, 0.1f, delegate (float val)
            {
                this.pulsationAmount = val;
            })
            .SetDuration(2.0f);

            Tweener finalSubseq = new SequenceTweener(
                new Tweener[]
                {
                    startPulsation,
                    animatePulsation
                }
            );
            // The completion callback hangs on the pulsation ramp, which runs in parallel with the
            // drop.
            finalSubseq.SetOnFinish(delegate
            {
                if (this.OnFinish != null)
                {
                    this.OnFinish();
                }
            });

            Tweener subseqMoveAlongPath = new SequenceTweener(new Tweener[]
            {
                moveAlongPath,
                new MultiTweener(new Tweener[]
                {
                    finalSubseq,
                    handleDrop
                })
            });

            pathAnimation = new SequenceTweener(new Tweener[]
            {
                wait,
                new MultiTweener(new Tweener[]
                {
                    scaleAndPointerTweener,
                    subseqMoveAlongPath
                })
            });
        }

        public void SetPosition(Vector3 position)
        {
            // Places the avatar 0.2 units along its own up axis from the given point, so it sits
            // over the marker rather than on it.
            transform.position = position + transform.up * 0.2f;
        }

        public void SetColor(Color color)
        {
            // Only the first SpriteRenderer in this object or its children is tinted; with none,
            // the call does nothing.
            if (this.GetComponentInChildren<SpriteRenderer>() != null)
            {
                SpriteRenderer spriteRenderer = this.GetComponentInChildren<SpriteRenderer>();
                spriteRenderer.color = color;
            }
        }

        private Color GetColor()
        {
            // Falls back to white when there is no SpriteRenderer, so fades then work from a white
            // base.
            Color toRet = Color.white;
            if (this.GetComponentInChildren<SpriteRenderer>() != null)
            {
                SpriteRenderer spriteRenderer = this.GetComponentInChildren<SpriteRenderer>();
                toRet = spriteRenderer.color;
            }
            return toRet;
        }

        public void SetCrossfadeAnimation()
        {
            this.AnimationType = MapAvatarPointerLogic.TransitionAnimationType.CrossFade;

            Color initColor = this.GetColor();

            // alpha mult at both old marker & new marker
            this.pathAnimation = new SequenceTweener(new Tweener[]
            {
                new FloatTweener(1f, 0f, (float val) =>
                {
                    // Alpha goes to a CanvasGroup on this same object, so the crossfade expects
                    // one to be present.
                    this.GetComponent<CanvasGroup>().alpha = val;
                    this.SetColor(initColor * val);
                })
                .SetOnFinish(delegate
                {
                    // While fully hidden, the avatar jumps to the camera target stored on
                    // LevelSelectLogic and the new level marker is revealed.
                    transform.position = LevelSelectLogic.Get().NextCameraTarget;

                    if(this.newLevelMarker != null)
                    {
                        this.newLevelMarker.TriggerShowUpAnimation();
                    }
                }),

                // wait a little bit so that player can see what they passed
                new WaitTweener(1.0f),

                new FloatTweener(0f, 1f, (float val) =>
                {
                    this.GetComponent<CanvasGroup>().alpha = val;
                    this.SetColor(initColor * val);
                })
                .SetOnFinish(delegate
                {
                    if (this.OnFinish != null)
                    {
                        this.OnFinish();
                    }
                })
            });
        }

        public void SetOldLevelMarker(LevelMarkerLogic marker)
        {
            oldLevelMarker = marker;
        }

        public void SetNewLevelMarker(LevelMarkerLogic marker)
        {
            newLevelMarker = marker;
        }

        public Tweener GetTransitionAnimation()
        {
            return pathAnimation;
        }

        public void TriggerAnimation(UnityEngine.Events.UnityAction onFinish)
        {
            this.OnFinish = onFinish;
            animTrigger = true;
        }
    }
}
