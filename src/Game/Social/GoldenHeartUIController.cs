/*
 * Plays a short heart meter animation. ShowIncrement starts a burst of fireworks, a fade-in and a
 * squash-and-overshoot scale. It also starts a sequence that plays a sound, tweens the red fill
 * from the old step count to the new one, calls onFinish and then fades the whole group out over
 * two seconds. The tweeners advance only in Update, so they progress only while the component is
 * active. Init runs on every enable, drops any running tweeners and hides the group.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Util.Tweens;

namespace Game.Social
{
    public class GoldenHeartUIController : MonoBehaviour
    {
        public ParticleSystem fireworksFX;
        public Image goldenHeartFill;
        public Image redHeartFill;
        
        float currentFillProgress;
        float nextFillProgress;

        Tweener fillTweener;
        Tweener burstTweener;

        Vector3 initialScale;

        void Awake()
        {
            initialScale = transform.localScale;
            GetComponent<CanvasGroup>().SetAlpha(0);
        }

        public void OnEnable() {
            Init();
        }

        public void Init()
        {
            //reset alpha just out of paranoia
            GetComponent<CanvasGroup>().SetAlpha(0);
            fillTweener = null;
            burstTweener = null;
        }
        
        /// <summary>
        /// Step counts map onto fill amounts between 0.18 and 0.80, and Mathf.Lerp clamps any
        /// fraction above 1. Example: with 5 fill steps, going from 2 to 3 tweens the fill from
        /// 0.428 to 0.552. The red fill is set to the old amount first so the tween starts from
        /// there. onFinish runs when the fill tween ends, before the fade-out.
        /// </summary>
        public void ShowIncrement(int lastStepsFilled, int currentStepsFilled, UnityEngine.Events.UnityAction onFinish)
        {
            const float EMPTY_FILL_PERCENTAGE = 0.18f;
            const float FULL_FILL_PERCENTAGE = 0.80f;
            
            int goldenHeartFillSteps = App.StaticGameData.baseGamePrefs.goldenHeartFillSteps;
            float percentageOfTotalSteps = (float) lastStepsFilled / (float) goldenHeartFillSteps;
            currentFillProgress = Mathf.Lerp(EMPTY_FILL_PERCENTAGE, FULL_FILL_PERCENTAGE, percentageOfTotalSteps);
            percentageOfTotalSteps = (float) currentStepsFilled / (float) goldenHeartFillSteps;
            nextFillProgress = Mathf.Lerp(EMPTY_FILL_PERCENTAGE, FULL_FILL_PERCENTAGE, percentageOfTotalSteps);
            
            redHeartFill.fillAmount = currentFillProgress;

            TriggerFireworks();

            // The 0.35-second wait covers most of the burst, whose scale sequence takes 0.4
            // seconds.
            fillTweener = new SequenceTweener(new Tweener[]
                {
                    //give time for burst to show
                    new WaitTweener(0.35f).SetOnFinish(() =>
                    {
                        App.StaticGameData.FMODManager.TriggerEvent("event:/UI/Heart_Fills", false);
                    }),
                    new FloatTweener(currentFillProgress, nextFillProgress, (float val) => {
                        redHeartFill.fillAmount = val;
                    }).SetOnFinish(() =>
                    {
                        if(onFinish != null) onFinish();
                    }),

                    //fade out for the burst
                    new FloatTweener(1, 0.0f, (float a) =>
                    {
                        this.GetComponent<CanvasGroup>().SetAlpha(a);
                    }).SetDuration(2.0f)
                    
                }
            );
            
            goldenHeartFill.gameObject.SetActive(false);
        }

        void Update()
        {
            // Each tweener is stepped only until IsDone. After Init both are null, so nothing
            // plays.
            if(fillTweener != null && !fillTweener.IsDone)
            {
                fillTweener.Update();
            }

            if(burstTweener != null && !burstTweener.IsDone)
            {
                burstTweener.Update();
            }
        }

        /// <summary>
        /// Runs two tracks at once. The group waits 0.1 s, then fades in over 0.1 s. Meanwhile the
        /// scale moves to 0.6, then 1.2, then back to 1 times the initial x scale over 0.1, 0.1 and
        /// 0.2 s, applied equally to all axes.
        /// </summary>
        void TriggerFireworks()
        {
            fireworksFX.gameObject.SetActive(true);
            fireworksFX.Play();

            burstTweener = new MultiTweener(new Tweener[] 
                {
                    new SequenceTweener(new Util.Tweens.Tweener[] {
                        new WaitTweener(0.1f),
                        new FloatTweener(0.0f, 1.0f, (float a) =>
                        {
                            this.GetComponent<CanvasGroup>().SetAlpha(a);
                        }).SetDuration(0.1f)
                    }),
                    new SequenceTweener(new Tweener[]       
                    {
                        new FloatTweener(initialScale.x, (initialScale.x * 0.6f), (float s) =>
                        {
                            transform.localScale = new Vector3(s, s, s);
                        }).SetDuration(0.1f),
                        new FloatTweener((initialScale.x * 0.6f), initialScale.x * 1.2f, (float s) =>
                        {
                            transform.localScale = new Vector3(s, s, s);
                        }).SetDuration(0.1f),
                        new FloatTweener((initialScale.x * 1.2f), initialScale.x, (float s) =>
                        {
                            transform.localScale = new Vector3(s, s, s);
                        }).SetDuration(0.2f),
                    })
                }
            );
        }
               
    }
}
