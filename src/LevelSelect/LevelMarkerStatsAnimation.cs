using System.Collections.Generic;
using UnityEngine;
using Util.Tweens;

namespace LevelSelect
{
    /// <summary>
    /// The animated copy of a marker's stars and key, spawned by LevelMarkerStatsBase: it starts
    /// with the stars the player had before the last play, and its animation fills in the stars
    /// won since, one by one, then pops the key in when the level has it.
    /// </summary>
    public class LevelMarkerStatsAnimation : MonoBehaviour
    {
        public List<SpriteRenderer> starObjs;
        public Sprite coloredStarSprite;
        public GameObject keyObject;

        public float popDuration = 0.35f;

        private List<Sprite> emptyStarSprites = new List<Sprite>();
        private List<Vector3> starScales = new List<Vector3>();
        private Vector3 keyScale;

        void Awake()
        {
            foreach (SpriteRenderer star in starObjs)
            {
                emptyStarSprites.Add(star.sprite);
                starScales.Add(star.transform.localScale);
            }
            keyScale = keyObject != null ? keyObject.transform.localScale : Vector3.one;
        }

        /// <summary>
        /// Shows starsNumber coloured stars (a negative number counts as none) and hides the key.
        /// </summary>
        public void Initialize(LevelMarkerLogic levelMarker, int starsNumber)
        {
            for (int i = 0; i < starObjs.Count; i++)
            {
                starObjs[i].gameObject.SetActive(true);
                starObjs[i].sprite = i < starsNumber ? coloredStarSprite : emptyStarSprites[i];
                starObjs[i].transform.localScale = starScales[i];
            }

            if (keyObject != null)
            {
                keyObject.SetActive(false);
            }
        }

        /// <summary>
        /// One pop per star from prevStars up to stars, then the key when keyObtained.
        /// </summary>
        public Tweener GetStatsAnimation(int prevStars, int stars, bool keyObtained)
        {
            List<Tweener> steps = new List<Tweener>();

            for (int i = Mathf.Max(0, prevStars); i < Mathf.Min(stars, starObjs.Count); i++)
            {
                SpriteRenderer star = starObjs[i];
                Vector3 scale = starScales[i];
                steps.Add(new WaitTweener(0.0f).SetOnFinish(delegate { star.sprite = coloredStarSprite; }));
                steps.Add(GetPopTweener(star.transform, scale));
            }

            if (keyObtained && keyObject != null)
            {
                steps.Add(new WaitTweener(0.0f).SetOnFinish(delegate { keyObject.SetActive(true); }));
                steps.Add(GetPopTweener(keyObject.transform, keyScale));
            }

            if (steps.Count == 0)
            {
                return new WaitTweener(0.0f);
            }
            return new SequenceTweener(steps);
        }

        private Tweener GetPopTweener(Transform target, Vector3 scale)
        {
            return new FloatTweener(0.0f, 1.0f, delegate (float t) { target.localScale = scale * t; })
                .SetEasingCurve(Tweener.EasingCurve.OUT_BACK)
                .SetDuration(popDuration);
        }
    }
}
