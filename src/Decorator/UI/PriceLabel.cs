/*
 * Shows a price in one of several currency-specific layouts and pulses those layouts while the
 * label is focused. SetPriceLabel hides every layout, then shows the ones whose currency matches
 * and writes the price into their text. Focus restarts a two-step tween that scales from 1.0 to
 * 1.15 and back over a duration of 0.4. Update advances the tween each frame, applies the scale to
 * all layouts, and restarts it while Focused is true. Unfocus only clears the flag, so the running
 * pulse finishes before activeAnimation is cleared.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using Util.Tweens;

namespace Decorator.UI
{
    [System.Serializable]
    public class PriceLabelLayoutEntry
    {
        /// <summary>
        /// Currency matched in SetPriceLabel; several entries may share one type, and then all of
        /// them are shown.
        /// </summary>
        public PriceLabelCurrencyType currencyType;
        public GameObject layout;
        public TMP_Text priceLabel;
    }

    public class PriceLabel : MonoBehaviour
    {
        public List<PriceLabelLayoutEntry> layouts;

        /// <summary>
        /// Read by Update when a pulse ends: true restarts it, false lets it stop.
        /// </summary>
        private bool focused = false;
        /// <summary>
        /// Update does nothing while this is null; it is set only by StartFocusAnimation.
        /// </summary>
        private Tweener activeAnimation;
        private Tweener focusAnimation;
        private float focusScale;

        void Awake()
        {
             // Both halves write the same field, so the scale rises to 1.15 and falls back to 1.0.
             // Awake must run before Focus, since StartFocusAnimation uses this tween.
             focusAnimation = new SequenceTweener(
                new FloatTweener(1.0f, 1.15f, (float s)=>{focusScale = s;}, false),
                new FloatTweener(1.15f, 1.0f, (float s)=>{focusScale = s;}, false)
            );
            focusAnimation.SetDuration(0.4f);
        }

        public void SetPriceLabel(int price, PriceLabelCurrencyType currencyType)
        {
            // Every layout is hidden first, so a currency with no matching entry leaves nothing
            // visible.
            for (int i = 0; i < layouts.Count; ++i)
            {
                PriceLabelLayoutEntry entry = layouts[i];
                entry.layout.gameObject.SetActive(false);

                if (entry.currencyType == currencyType)
                {   
                    entry.priceLabel.text = price.ToString();
                    entry.layout.gameObject.SetActive(true);
                }
            }
        }

        public bool Focused
        {
           get { return focused; }
        }

        public void Focus()
        {
            focused = true;
            StartFocusAnimation();
        }

        public void Unfocus()
        {
            // The current pulse is not cut short; Update clears activeAnimation only once it is
            // done.
            focused = false;
        }

        private void StartFocusAnimation()
        {
            activeAnimation = focusAnimation;
            focusAnimation.Reset();
            focusAnimation.Start();
        }


        public void Update()
        {
            if (activeAnimation != null)
            {
                activeAnimation.Update();
                UpdateLayoutScales(focusScale);

                if (activeAnimation.IsDone)
                {
                    if (focused)
                    {
                        StartFocusAnimation();
                    }
                    else
                    {
                        activeAnimation = null;
                    }
                }
            }
        }

        private void UpdateLayoutScales(float scale)
        {
            for (int i = 0; i < layouts.Count; ++i)
            {
                PriceLabelLayoutEntry entry = layouts[i];
                // z stays 1, so only the x and y scale pulse.
                entry.layout.transform.localScale = new Vector3(scale, scale, 1);
            }
        }
    }
}
