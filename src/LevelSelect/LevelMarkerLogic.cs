using TMPro;
using UnityEngine;
using Util.Tweens;

namespace LevelSelect
{
    /// <summary>
    /// A level button on the map: its level, the player's result on it, and its skins. The map
    /// raycasts its collider; OnClick plays the press bounce and the map decides what to open.
    /// </summary>
    public class LevelMarkerLogic : MonoBehaviour
    {
        public TMP_Text levelText;
        /// <summary>
        /// Parent of the skins; also the target the tutorials point at.
        /// </summary>
        public Transform statesRoot;
        public GameObject normalSkin;
        public GameObject unavailableSkin;
        public GameObject blueSkin;
        public GameObject starIndicator;

        public float clickScale = 1.15f;
        public float showUpDuration = 0.6f;

        [HideInInspector]
        public int globalLevelIdx;
        [HideInInspector]
        public int score = -1;
        [HideInInspector]
        public int numStars;
        [HideInInspector]
        public bool unavailable;
        [HideInInspector]
        public bool keyObtained;
        [HideInInspector]
        public bool initialized;

        private Vector3 restScale;
        private Color textColor;
        private Tweener activeAnimation;

        void Awake()
        {
            if (statesRoot == null)
            {
                statesRoot = transform;
            }
            restScale = statesRoot.localScale;
            textColor = levelText != null ? levelText.color : Color.white;
        }

        void Update()
        {
            if (activeAnimation != null)
            {
                activeAnimation.Update();
                if (activeAnimation.IsDone)
                {
                    activeAnimation = null;
                }
            }
        }

        /// <summary>
        /// Sets the level and result shown; score is -1 for a level never played. The stars and
        /// key are shown by the marker's LevelMarkerStatsBase.
        /// </summary>
        public void Initialize(int globalLevelIdx, int score, int numStars, string text, bool unavailable, bool keyObtained)
        {
            this.globalLevelIdx = globalLevelIdx;
            this.score = score;
            this.numStars = numStars;
            this.unavailable = unavailable;
            this.keyObtained = keyObtained;

            if (levelText != null)
            {
                levelText.text = text;
            }
            EnableBlueSkin(false);

            LevelMarkerStatsBase stats = GetComponentInChildren<LevelMarkerStatsBase>();
            if (stats != null)
            {
                stats.Initialize(this, numStars);
            }

            initialized = true;
        }

        /// <summary>
        /// The blue skin marks the tutorial levels; turned off, the normal or unavailable skin
        /// shows again.
        /// </summary>
        public void EnableBlueSkin(bool enable)
        {
            SetActive(blueSkin, enable);
            SetActive(normalSkin, !enable && !unavailable);
            SetActive(unavailableSkin, !enable && unavailable);
        }

        public void EnableStarIndicator(bool enable)
        {
            SetActive(starIndicator, enable);
        }

        /// <summary>
        /// A short bounce of the button; a show-up animation in progress is left to finish.
        /// </summary>
        public void OnClick()
        {
            if (activeAnimation != null)
            {
                return;
            }

            activeAnimation = new SequenceTweener(
                new FloatTweener(1.0f, clickScale, SetScaleFactor).SetDuration(0.08f),
                new FloatTweener(clickScale, 1.0f, SetScaleFactor).SetEasingCurve(Tweener.EasingCurve.OUT_BACK).SetDuration(0.2f)
            );
        }

        /// <summary>
        /// The newly reached marker pops in and its number fades back to its colour (the map hides
        /// the number until the avatar arrives).
        /// </summary>
        public void TriggerShowUpAnimation()
        {
            Color hiddenColor = levelText != null ? levelText.color : textColor;
            activeAnimation = new MultiTweener(
                new FloatTweener(0.0f, 1.0f, SetScaleFactor).SetEasingCurve(Tweener.EasingCurve.OUT_BACK).SetDuration(showUpDuration),
                new FloatTweener(0.0f, 1.0f, delegate (float t)
                {
                    if (levelText != null)
                    {
                        levelText.color = Color.Lerp(hiddenColor, textColor, t);
                    }
                }).SetEasingCurve(Tweener.EasingCurve.LINEAR).SetDuration(showUpDuration)
            );
        }

        private void SetScaleFactor(float factor)
        {
            statesRoot.localScale = restScale * factor;
        }

        private static void SetActive(GameObject target, bool active)
        {
            if (target != null)
            {
                target.SetActive(active);
            }
        }
    }
}
