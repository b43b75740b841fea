using App;
using App.UI;
using Game.UI;
using UnityEngine;

namespace Game
{
    /// <summary>
    /// Unlimited-lives mode: it runs for baseGamePrefs.infiniteLivesDuration seconds from
    /// PlayerProgressData.infiniteLivesTriggerTimeStamp (UTC Unix seconds). Filling the golden heart
    /// starts it. While it runs, the timer canvas can be shown; it counts down and hides itself
    /// when the mode ends.
    /// </summary>
    public class InfiniteHeartsTimerController : MonoBehaviour
    {
        private static InfiniteHeartsTimerController instance;

        private bool initialized;
        private bool heartIntroShown;
        private CanvasLogic timerCanvas;
        private InfiniteHeartsTimerCanvasLogic.InfiniteHeartsTimerCanvasModel timerModel;

        public static InfiniteHeartsTimerController Get()
        {
            if (instance == null)
            {
                GameObject controllerObject = new GameObject("InfiniteHeartsTimerController");
                DontDestroyOnLoad(controllerObject);
                instance = controllerObject.AddComponent<InfiniteHeartsTimerController>();
            }
            return instance;
        }

        /// <summary>
        /// Starts listening to the golden heart; calling it again does nothing.
        /// </summary>
        public void Initialize()
        {
            if (!initialized)
            {
                initialized = true;
                PlayerProgressData.OnGoldenHeartStepsFilledChange += OnGoldenHeartStepsFilledChange;
            }
        }

        public bool InfiniteHeartsModeOn()
        {
            return GetRemainingInifiniteHeartsDuration() > 0;
        }

        /// <summary>
        /// Seconds left in the mode, 0 when it is off.
        /// </summary>
        public int GetRemainingInifiniteHeartsDuration()
        {
            PlayerProgressData progress = StaticGameData.CurrentProgressData;
            if (progress == null || progress.infiniteLivesTriggerTimeStamp <= 0 || StaticGameData.baseGamePrefs == null)
            {
                return 0;
            }

            long end = progress.infiniteLivesTriggerTimeStamp + StaticGameData.baseGamePrefs.infiniteLivesDuration;
            long remaining = end - System.DateTimeOffset.UtcNow.ToUnixTimeSeconds();
            return remaining > 0 ? (int)remaining : 0;
        }

        /// <summary>
        /// Shows the timer while the mode runs and it is not already shown. The heart intro plays
        /// only the first time.
        /// </summary>
        public void TryShowTimerUI()
        {
            if (!InfiniteHeartsModeOn() || timerCanvas != null)
            {
                return;
            }

            timerModel = new InfiniteHeartsTimerCanvasLogic.InfiniteHeartsTimerCanvasModel();
            timerModel.skipHeart = heartIntroShown;
            timerModel.infiniteHeartsDuration = GetRemainingInifiniteHeartsDuration();
            timerModel.onFinishCallback = () => { timerCanvas = null; };
            heartIntroShown = true;

            timerCanvas = UIManager.Instance.SpawnCanvasLogic(UIPrefabKey.InfiniteHeartsTimer, timerModel);
        }

        /// <summary>
        /// Plays the timer's hide animation; the canvas destroys itself when it ends.
        /// </summary>
        public void HideTimerUI()
        {
            if (timerCanvas != null && timerModel != null)
            {
                timerModel.hideTimer = true;
            }
        }

        private void Update()
        {
            if (timerCanvas == null || timerModel == null)
            {
                return;
            }

            timerModel.infiniteHeartsDuration = GetRemainingInifiniteHeartsDuration();
            if (timerModel.infiniteHeartsDuration == 0)
            {
                HideTimerUI();
            }
        }

        /// <summary>
        /// A full golden heart starts the mode: the trigger time is now and the heart empties.
        /// </summary>
        private void OnGoldenHeartStepsFilledChange()
        {
            PlayerProgressData progress = StaticGameData.CurrentProgressData;
            if (progress == null || InfiniteHeartsModeOn())
            {
                return;
            }

            int fillSteps = StaticGameData.baseGamePrefs.goldenHeartFillSteps;
            if (fillSteps > 0 && progress.GoldenHeartStepsFilled >= fillSteps)
            {
                progress.infiniteLivesTriggerTimeStamp = System.DateTimeOffset.UtcNow.ToUnixTimeSeconds();
                progress.GoldenHeartStepsFilled = 0;
                StaticGameData.SaveProgressDataToFile();
                TryShowTimerUI();
            }
        }

        private void OnDestroy()
        {
            if (initialized)
            {
                PlayerProgressData.OnGoldenHeartStepsFilledChange -= OnGoldenHeartStepsFilledChange;
            }
            if (instance == this)
            {
                instance = null;
            }
        }
    }
}
