/*
 * Animates a hint effect's light shafts and glow sprite after the FXSpawnController on the same
 * object spawns its parts. It then finds the LightShaftsAnimationController and the "SlimeGlow"
 * sprite and sets them to the start values, a factor of 10 and alpha 0. ShowUp moves them toward a
 * factor of 1.25 and alpha 0.7 over 0.25 seconds, and Hide moves them back over 0.15 seconds. When
 * a hide completes, Finish cleans up the spawner and raises OnComplete, unless a dim is still
 * running. In that case the PreviewerDimmer's finished callback calls Finish once neither
 * animation is active. Update does nothing until both visual parts have been found.
 */
using UnityEngine;
using UnityEngine.Events;

namespace Game
{
    public class PreviewerLightShafts : MonoBehaviour
    {
        // Refs
        private const float showUpAnimTime = 0.25f; // In seconds
        private const float hideAnimTime = 0.15f; // In seconds

        private LightShaftsAnimationController lightShaftsAnimCtrl;
        private SpriteRenderer slimeGlowSprite;        
        private FXSpawnController fxSpawnCtrl;
        private PreviewerDimmer slimeDimmer;
        
        // Data
        private float initialLightShaftFactor = 10f;
        private float initialSlimeGlowAlpha = 0f;
        private float targetLightShaftFactor = 1.25f;
        private float targetSlimeGlowAlpha = 0.7f;
        /// <summary>
        /// Current animated values, pushed to the controller and the sprite every frame while a
        /// state is active.
        /// </summary>
        private float curLightShaftFactor;
        private float curSlimeGlowAlpha;
        /// <summary>
        /// Units per second, from the full range divided by the duration: for ShowUp (10 - 1.25) /
        /// 0.25 = 35 and (0.7 - 0) / 0.25 = 2.8; for Hide (10 - 1.25) / 0.15 ≈ 58.3.
        /// </summary>
        private float lightShaftFactorChangeSpeed;
        private float slimeGlowAlphaChangeSpeed;

        // States
        private bool showUp = false;
        private bool hide = false;
        private bool dimmed = false;

        // Callbacks
        public UnityAction<PreviewerLightShafts> OnComplete;

        // Properties
        public bool Shown { get { return this.showUp; } set { showUp = value; } }
        public bool Hidden { get { return this.hide; } set { hide = value; } }
        public bool Dimmed { get { return this.dimmed; } set { dimmed = value; } }
        
        private void Awake()
        {
            // Needs an FXSpawnController and a PreviewerDimmer on the same GameObject.
            fxSpawnCtrl = gameObject.GetComponent<FXSpawnController>();
            fxSpawnCtrl.OnFXPartsSpawned += OnLightShaftPartsSpawned;

            slimeDimmer = gameObject.GetComponent<PreviewerDimmer>();
            // Assigned in Awake so the dimmer can copy it when the parts spawn.
            slimeDimmer.onFinished = OnSlimeDimmerFinished;
        }

        private void OnLightShaftPartsSpawned()
        {
            int end = fxSpawnCtrl.spawnedFXParts.Count;

            for (int i = 0; i < end; ++i)
            {
                GameObject part = fxSpawnCtrl.spawnedFXParts[i];
                
                // The first matching controller and the first "SlimeGlow" child across the parts
                // are kept.
                if (lightShaftsAnimCtrl == null)
                {
                    lightShaftsAnimCtrl = part.GetComponentInChildren<LightShaftsAnimationController>();
                }
                
                if (slimeGlowSprite == null)
                {
                    Transform child = part.transform.Find("SlimeGlow");

                    if (child != null)
                    {
                        slimeGlowSprite = child.GetComponent<SpriteRenderer>();
                    }
                }
            }

            // Needs both the light-shaft controller and the glow sprite to have been found.
            ResetAnimationParams();
        }

        private void ResetAnimationParams()
        {
            this.curLightShaftFactor = initialLightShaftFactor;
            this.curSlimeGlowAlpha = initialSlimeGlowAlpha;            
            this.lightShaftsAnimCtrl.factor = this.curLightShaftFactor;
            this.slimeGlowSprite.SetAlpha(this.curSlimeGlowAlpha);
            this.lightShaftsAnimCtrl.Animate();
        }

        public void ShowUp()
        {
            // Repeated calls while showing are ignored.
            if (this.showUp)
            {
                return;
            }

            // The tile hint sound starts only if it is not already playing.
            App.FMODManager.ParamEventInstance eventFX = App.StaticGameData.FMODManager.GetStaticEvent("event:/In_Game_FX/Tile_Hint");

            if(!eventFX.IsPlaying())
            {
                eventFX.Start();
            }

            // showUp is false here, so this is true only when a hide is in progress; values then
            // jump back to the start instead of reversing from where the hide reached.
            if (this.showUp != this.hide)
            {
                ResetAnimationParams();
            }

            this.showUp = true;
            this.hide = false;
            this.lightShaftFactorChangeSpeed = Mathf.Abs(initialLightShaftFactor - targetLightShaftFactor) / showUpAnimTime;
            this.slimeGlowAlphaChangeSpeed = Mathf.Abs(initialSlimeGlowAlpha - targetSlimeGlowAlpha) / showUpAnimTime;

            // Sends Hide to the dimmer; the dimmed flag stays set until the dimmer reports it has
            // finished.
            CancelDim();
        }

        public void Hide()
        {
            if (this.hide)
            {
                return;
            }

            this.hide = true;
            this.showUp = false;
            // Unlike ShowUp, nothing is reset, so the hide continues from the current values at
            // the faster rate.
            this.lightShaftFactorChangeSpeed = Mathf.Abs(initialLightShaftFactor - targetLightShaftFactor) / hideAnimTime;
            this.slimeGlowAlphaChangeSpeed = Mathf.Abs(initialSlimeGlowAlpha - targetSlimeGlowAlpha) / hideAnimTime;
        }

        public void Dim()
        {
            // While dimmed is set, a completed hide does not call Finish; OnSlimeDimmerFinished
            // does it later.
            this.dimmed = true;
            slimeDimmer.Show();
        }

        public void CancelDim()
        {
            slimeDimmer.Hide();
        }

        private void Update()
        {
            if (lightShaftsAnimCtrl == null || slimeGlowSprite == null)
            {
                return;
            }

            if (this.showUp)
            {                
                // Clamping keeps the factor in [1.25, 10] and the alpha in [0, 0.7]; at 60 fps the
                // factor drops about 0.58 per frame and reaches 1.25 after about 15 frames. showUp
                // stays true after the target is reached.
                this.curLightShaftFactor = Mathf.Clamp(this.curLightShaftFactor - this.lightShaftFactorChangeSpeed * Time.deltaTime,
                    this.targetLightShaftFactor, this.initialLightShaftFactor);

                this.curSlimeGlowAlpha = Mathf.Clamp(this.curSlimeGlowAlpha + this.slimeGlowAlphaChangeSpeed * Time.deltaTime,
                    this.initialSlimeGlowAlpha, this.targetSlimeGlowAlpha);

                this.lightShaftsAnimCtrl.factor = this.curLightShaftFactor;
                this.slimeGlowSprite.SetAlpha(this.curSlimeGlowAlpha);
            }

            if (this.hide)
            {
                this.curLightShaftFactor = Mathf.Clamp(this.curLightShaftFactor + this.lightShaftFactorChangeSpeed * Time.deltaTime,
                    this.targetLightShaftFactor, this.initialLightShaftFactor);

                this.curSlimeGlowAlpha = Mathf.Clamp(this.curSlimeGlowAlpha - this.slimeGlowAlphaChangeSpeed * Time.deltaTime,
                    this.initialSlimeGlowAlpha, this.targetSlimeGlowAlpha);

                this.lightShaftsAnimCtrl.factor = this.curLightShaftFactor;
                this.slimeGlowSprite.SetAlpha(this.curSlimeGlowAlpha);

                // Exact comparison works because Clamp returns the bound itself once it is
                // reached.
                if (this.curLightShaftFactor == this.initialLightShaftFactor && this.curSlimeGlowAlpha == this.initialSlimeGlowAlpha)
                {
                    this.hide = false;
                    this.showUp = false;

                    if (!dimmed)
                    {
                        Finish();
                    }
                }
            }
        }

        private void OnSlimeDimmerFinished()
        {
            dimmed = false;

            // Finishes only if no animation is active; if a hide is still running, its completion
            // in Update calls Finish, since dimmed is now false.
            if (!hide && !showUp)
            {
                Finish();
            }
        }

        private void Finish()
        {
            // OnComplete receives this instance.
            gameObject.GetComponent<FXSpawnController>().Cleanup();

            if (OnComplete != null)
            {
                OnComplete(this);
            }
        }
    }
}
