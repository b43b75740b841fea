/*
 * Plays the end-of-level bonus dialog. A panel drops in, a counter spins from zero to the item
 * count while the score grows, the score pops, and the panel slides away before onFinish is
 * called. Initialize fills the labels with their zero state and wraps the Animate coroutine in an
 * UninterruptibleAnimation, which Update advances each frame. Animate drives each tween by
 * yielding a frame and then updating it until it reports done. It hands the counting to
 * AnimateNumberSpin, which reports each step's points through onScoreUpdate.
 */
using App.UI;
using Util;
using Util.Tweens;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace Game.UI
{
    public class WinBonusCanvasLogic : BaseDialogLogic
    {
        /// <summary>
        /// The caller fills this before Initialize: numItems is the count to spin up to and
        /// pointsPerItem the score added per step.
        /// </summary>
        public class WinBonusModel : CanvasLogic.Model
        {
            public int numItems;
            public int pointsPerItem;

            public string itemNameSingular;
            public string itemNamePlural;
            public UnityEngine.Events.UnityAction onFinish;
            public UnityEngine.Events.UnityAction<int> onScoreUpdate;
        }

        public GameObject bonusPanel;
        public GameObject scorePanelPivot;

        public Text movesText;
        public Text bonusAmountText;
        public Text scoreText;
        public NumberSpriteWidget numberSpriteWidgetLogic;
        public Util.SparklerLogic sparkler;

        private UninterruptibleAnimation anim;

        /// <summary>
        /// Null when the assigned model is not a WinBonusModel.
        /// </summary>
        public WinBonusModel Model
        {
            get
            {
                return model as WinBonusModel;
            }
        }

        /// <summary>
        /// Hides the panel and sparkles so nothing shows before Animate places the panel
        /// off-screen.
        /// </summary>
        private void Awake()
        {
            sparkler.gameObject.SetActive(false);
            bonusPanel.SetActive(false);
        }

        public override void Initialize()
        {
            movesText.text = MovesTextFor(0);
            bonusAmountText.text = "x " + Model.pointsPerItem.ToString();
            scoreText.text = "0";

            anim = new UninterruptibleAnimation(this, Animate());
        }

        void Update()
        {
            if (anim != null)
                anim.Update();
        }

        IEnumerator Animate()
        {
            Canvas parentCanvas = this.gameObject.FindInParents<Canvas>();
            float screenHeightScaled = 0;
            if (parentCanvas.renderMode == RenderMode.WorldSpace)
            {
                // In world space the canvas's world height is converted into the panel parent's
                // local units; e.g. a canvas 1920 tall at scale 0.01 holding the panel gives 1920.
                screenHeightScaled = parentCanvas.GetComponent<RectTransform>().sizeDelta.y * parentCanvas.transform.lossyScale.y / bonusPanel.transform.parent.lossyScale.y;
            }
            else
            {
                // Screen-space height in canvas units; for example, 1080 pixels at scale factor
                // 0.5 gives 2160.
                screenHeightScaled = Screen.height / parentCanvas.scaleFactor;
            }
            bonusPanel.SetActive(true);
            // Forces a layout pass so the local position read next is the panel's laid-out target.
            Canvas.ForceUpdateCanvases();

            Vector3 targetPos = bonusPanel.transform.localPosition;
            // The panel starts one screen height above its target and later leaves by the same
            // distance below it.
            Vector3 startPos = targetPos + new Vector3(0, screenHeightScaled);
            Vector3 endPos = targetPos - new Vector3(0, screenHeightScaled);

            bonusPanel.transform.localPosition = startPos;
            scorePanelPivot.transform.localScale = new Vector3(1, 0, 1);

            // The drop-in runs first for 0.3 s. Then the score panel's Y scale grows from zero to
            // full over 0.5 s with an elastic overshoot.
            Tweener appearTween = new SequenceTweener(new LocalPositionTweener(bonusPanel.transform, targetPos).SetDuration(0.3f),
                new FloatTweener(0, 1, val =>
                {
                    scorePanelPivot.transform.localScale = new Vector3(1, val, 1);
                }).SetDuration(0.5f).SetEasingCurve(Tweener.EasingCurve.OUT_ELASTIC));
            while (!appearTween.IsDone)
            {
                yield return null;
                appearTween.Update();
            }

            // The long duration keeps the shuffle sound repeating for as long as the spin runs; it
            // is only updated inside that loop, so it stops being driven when the spin ends.
            Tweener shuffleSoundRepeater = new App.Audio.SoundRepeater("Win Bonus Number Shuffle", 0.1f).SetDuration(999);
            IEnumerator numberAnim = AnimateNumberSpin();
            while (numberAnim.MoveNext())
            {
                yield return null;
                shuffleSoundRepeater.Update();
            }

            sparkler.gameObject.SetActive(true);

            // The score text and counter each grow to 1.2 and shrink back to 1 over 0.4 s, in
            // parallel.
            Tweener popper = new MultiTweener(
                new SequenceTweener(new UniformLocalScaleTweener(scoreText.transform, 1.2f).SetDuration(0.2f),
                    new UniformLocalScaleTweener(scoreText.transform, 1f).SetDuration(0.2f)),
                new SequenceTweener(new UniformLocalScaleTweener(numberSpriteWidgetLogic.transform, 1.2f).SetDuration(0.2f),
                    new UniformLocalScaleTweener(numberSpriteWidgetLogic.transform, 1f).SetDuration(0.2f)));

            while (!popper.IsDone)
            {
                yield return null;
                popper.Update();
            }

            Tweener waiter = new WaitTweener().SetDuration(1.0f);
            while (!waiter.IsDone)
            {
                yield return null;
                waiter.Update();
            }

            Tweener disappearTween = new LocalPositionTweener(bonusPanel.transform, endPos).SetDuration(0.3f);
            while (!disappearTween.IsDone)
            {
                yield return null;
                disappearTween.Update();
            }
            // onFinish is optional here.
            if (Model.onFinish != null)
            {
                Model.onFinish();
            }
        }

        /// <summary>
        /// Only exactly 1 uses the singular; 0 and every other count use the plural.
        /// </summary>
        string MovesTextFor(int i)
        {
            return (i == 1 ? Model.itemNameSingular : Model.itemNamePlural);
        }

        IEnumerator AnimateNumberSpin()
        {
            // The step delay is capped at 0.05 s: 10 items gives 0.05 and 40 items gives 0.025.
            // With 0 items, 1f/0 is infinity, the cap gives 0.05, and the loop shows only the zero
            // step.
            float numberDelay = Mathf.Min(1f / Model.numItems, 0.05f);
            // Runs numItems + 1 steps so the display starts at 0 and ends exactly at numItems.
            for (int i = 0; i <= Model.numItems; ++i)
            {
                numberSpriteWidgetLogic.SetValue(i);
                movesText.text = MovesTextFor(i);
                scoreText.text = (Model.pointsPerItem * i).ToString();
                if (i > 0 && Model.onScoreUpdate != null)
                {
                    // Passes the per-item points, not the running total; the zero step is skipped
                    // so a listener summing these calls gets pointsPerItem * numItems.
                    Model.onScoreUpdate(Model.pointsPerItem);
                }
                Tweener waiter = new WaitTweener().SetDuration(numberDelay);
                while (!waiter.IsDone)
                {
                    yield return null;
                    waiter.Update();
                }            
            }
        }


    }
}
