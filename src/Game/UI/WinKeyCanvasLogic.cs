/*
 * Plays the key-won celebration. Initialize spawns fireworks, plays the explosion sound and hides
 * the key mesh. Animate then grows the key while fading it and its sparkles out and pulsing a
 * vignette, lets the particles finish, and calls onFinish. The coroutine is wrapped in an
 * UninterruptibleAnimation that Update advances each frame.
 */
using App.UI;
using Util.Tweens;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace Game.UI
{
    public class WinKeyCanvasLogic : BaseDialogLogic
    {
        public class WinKeyCanvasModel : CanvasLogic.Model
        {
            public UnityEngine.Events.UnityAction onFinish;
        }

        public UnityEngine.Object fireworksPrefab;
        private GameObject fireworksInstance;
        public GameObject vignette;
        public RectTransform container; // needed for dynamically-added children
        public GameObject keyObject;
        public GameObject keyMesh;
        public ParticleSystem sparkles;

        private float timeout = 15.0f;
        private float startScale;
        public float endScale;

        public WinKeyCanvasModel Model
        {
            get
            {
                return model as WinKeyCanvasModel;
            }
        }
        private UninterruptibleAnimation anim;
        
        private void Awake()
        {
            // Captures the mesh's authored X scale before Initialize zeroes it; the grow tween
            // starts from this value.
            startScale = keyMesh.transform.localScale.x;    
        }

        void Start()
        {
        }

        public override void Initialize()
        {
            fireworksInstance = this.gameObject.SpawnUIElementAsChild(fireworksPrefab, container.gameObject, /*silent:*/ false);
            anim = new UninterruptibleAnimation(this, Animate());
            // Pushes the fireworks 20 units along their own forward axis from the spawn point.
            fireworksInstance.transform.position += fireworksInstance.transform.forward * 20.0f;
            UpdateLayers(fireworksInstance);
            App.StaticGameData.FMODManager.TriggerEvent("event:/HUD/Win_Key_Bubble_Explosion");
            // Vector3.zero times any scale is zero, so the key stays invisible until the first
            // tween update sets it to startScale.
            keyMesh.transform.localScale = Vector3.zero * startScale;
        }

        void Update()
        {
            if (anim != null)
                anim.Update();
        }

        IEnumerator Animate()
        {
            keyMesh.GetComponent<Renderer>().material.SetColor("_Color", new Color(1, 1, 1, 1));
            sparkles.startColor = new Color(1, 1, 1, 1);
            // Three tracks run in parallel, and the tween ends when the longest finishes. The key
            // scales over 2 s. Key and sparkle alpha fade from 1 to 0 during the second second.
            // The vignette fades in over 0.5 s, holds for 0.5 s, then fades out.
            MultiTweener tween = new MultiTweener(
                new FloatTweener(startScale, endScale, val =>
                {
                    keyMesh.transform.localScale = Vector3.one * val;
                }).SetDuration(2.0f),
                new SequenceTweener(
                    new WaitTweener(1.0f),
                    new FloatTweener(1f, 0, val =>
                    {
                        keyMesh.GetComponent<Renderer>().material.SetColor("_Color", new Color(1, 1, 1, val));
                        sparkles.startColor = new Color(1, 1, 1, val);
                    }).SetDuration(1.0f)),
                new SequenceTweener(
                    new FloatTweener(0f, 1f, val =>
                    {
                        vignette.GetComponent<Image>().SetAlpha(val);
                    }).SetDuration(0.5f),
                    new WaitTweener(.5f),
                    new FloatTweener(1f, 0f, val =>
                    {
                        vignette.GetComponent<Image>().SetAlpha(val);
                    })));

            while (!tween.IsDone)
            {
                yield return null;
                tween.Update();
            }

            // Turning looping off lets running particle systems finish their current cycle instead
            // of being cut off.
            foreach (ParticleSystem x in GetComponentsInChildren<ParticleSystem>())
                x.loop = false;

            // There is no null check here, so the model must supply onFinish.
            Model.onFinish();
        }
    }
}
