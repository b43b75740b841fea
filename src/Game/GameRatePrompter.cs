/*
 * Runs the rate-the-game flow as a coroutine. When the saved progress shows the player is due, it
 * opens a yes/no opinion dialog and then waits frame by frame until some callback sets
 * ratingCompleted. A yes answer leads to a star rating prompt and a no answer leads to a feedback
 * prompt. Closing the opinion dialog without answering ends the flow at once. Every exit from the
 * opinion dialog stores the current run and level counts as the last ask and saves progress, and
 * those marks drive the next ShouldPromptRating check.
 */
using System.Collections;
using UnityEngine;
using App;
using App.UI;
using Game.UI;
using Util;

namespace Game
{
    public class GameRatePrompter
    {
        private Game.UI.RateYesNoPromptCanvasLogic.RateYesNoPromptModel rateYesNoModel;
        private Game.UI.RateCanvasLogic.RateCanvasModel rateModel;
        
        /// <summary>
        /// Set by the last callback of whichever branch the player takes; CheckForRatingPrompt
        /// polls it each frame.
        /// </summary>
        private bool ratingCompleted;
        private bool acceptedToRate;
        /// <summary>
        /// Lets the opinion dialog's close callback tell a close with no answer apart from a close
        /// that follows a yes or no.
        /// </summary>
        private bool opinionAnswered;

        private const int InitialLevelToPromptRate = 12;
        private const int GameRunsToAskForRateAgain = 7;
        private const int LevelCompletionsToAskForRateAgain = 20;

        private string feedbackLink = "http://www.studio.example/#contact";
        private CanvasLogic leaveFeedbackPrompt;

        /// <summary>
        /// Never prompts after the player opted out or rated. Until an ask is recorded (both
        /// last-asked marks zero) it waits for 12 completed levels. After that it asks again once 7
        /// more game runs or 20 more completed levels have passed since the last ask. Example: last
        /// asked at run 4 and level 15, it returns true from run 11 or from level 35 onward.
        /// </summary>
        public bool ShouldPromptRating()
        {
            PlayerProgressData pd = StaticGameData.CurrentProgressData;

            if (pd.dontAskForRateFlag || pd.gameRated) {
                return false;
            }

            int levelsCompleted = pd.GetTotalLevelsCompleted();
            int gameRunsCount = pd.gameRunCount;

            int lastLevelRateAsked = pd.lastLevelRateAsked;
            int lastGameRunRateAsked = pd.lastGameRunRateAsked;

            int gamesRunSinceLastRate = gameRunsCount - lastGameRunRateAsked;
            int levelCompletedSinceLastRate = levelsCompleted - lastLevelRateAsked;
            bool didNotRateYet = lastLevelRateAsked == 0 && lastGameRunRateAsked == 0;

            if (didNotRateYet && levelsCompleted >= InitialLevelToPromptRate) {
                // Should ask for the first time
                return true;
            } else if (!didNotRateYet && gamesRunSinceLastRate >= GameRunsToAskForRateAgain) {
                // Should ask after a while, if the player didn't say yes
                return true;
            } else if (!didNotRateYet && levelCompletedSinceLastRate >= LevelCompletionsToAskForRateAgain) {
                // Should ask after a while, if the player didn't say yes
                return true;
            }

            return false;
        }

        /// <summary>
        /// Meant to run as a coroutine. If no prompt is due it ends without yielding; otherwise it
        /// yields once per frame until a callback marks the flow complete.
        /// </summary>
        public IEnumerator CheckForRatingPrompt()
        {
            if (ShouldPromptRating()) {
                // Cleared before spawning so that a true value left from an earlier flow cannot
                // end this wait early.
                ratingCompleted = false;
                SpawnGameOpinion();

                while (!ratingCompleted) {
                    yield return null;
                }
            }
        }

        #region Opinion prompt (would you say game is good yes/no)

        public void SpawnGameOpinion()
        {
            UIManager uiManager = UIManager.Instance;

            opinionAnswered = false;
            rateYesNoModel = new RateYesNoPromptCanvasLogic.RateYesNoPromptModel();
            rateYesNoModel.message = StringUtility.Translate("EnjoyAD");
            rateYesNoModel.checkBoxMessage = StringUtility.Translate("DontAskAgain");
            rateYesNoModel.onClickYesCallback = OnGameOpinionPositive;
            rateYesNoModel.onClickNoCallback = OnGameOpinionNegative;
            rateYesNoModel.onClosedCallback = OnGameOpinionDialogClose;
            rateYesNoModel.DontAutoCloseOnConfirm = false;
            uiManager.SpawnCanvasLogic(UIPrefabKey.RateYesNo, rateYesNoModel);
        }

        /// <summary>
        /// Records the ask, then opens the star rating prompt; ratingCompleted stays false so the
        /// coroutine keeps waiting for that prompt's submit or close.
        /// </summary>
        public void OnGameOpinionPositive()
        {
            opinionAnswered = true;
            SaveDontAskFlag();
            
            SpawnRatePrompt();

            acceptedToRate = true;
            ratingCompleted = false;
        }

        /// <summary>
        /// Records the ask and hands the rest of the flow to the feedback dialog, whose confirm,
        /// cancel and close callbacks each end it.
        /// </summary>
        public void OnGameOpinionNegative()
        {
            opinionAnswered = true;
            SaveDontAskFlag();

            SpawnFeedbackPrompt();
        }

        /// <summary>
        /// Closing the opinion dialog records the ask. If neither yes nor no was chosen it sets
        /// ratingCompleted; otherwise the coroutine waits for the rate or feedback callbacks.
        /// </summary>
        public void OnGameOpinionDialogClose()
        {
            SaveDontAskFlag();
            if (!opinionAnswered) {
                ratingCompleted = true;
            }
        }

        /// <summary>
        /// Reads the checkbox from rateYesNoModel, so it must run after SpawnGameOpinion has built
        /// that model. Storing the current run and level counts makes the next ShouldPromptRating
        /// measure its 7-run and 20-level gaps from this ask. A checked box blocks every later
        /// prompt.
        /// </summary>
        private void SaveDontAskFlag()
        {
            var pd = StaticGameData.CurrentProgressData;
            pd.lastGameRunRateAsked = pd.gameRunCount;
            pd.lastLevelRateAsked = pd.totalLevelsCompleted;
            pd.dontAskForRateFlag = rateYesNoModel.checkBoxChecked;
            StaticGameData.SaveProgressDataToFile();
        }

        #endregion

        #region Feedback Prompt and opinion prompt (would you say game is good yes/no)

        public void SpawnFeedbackPrompt()
        {
            string msg = StringUtility.Translate("LeaveFeedback");
            leaveFeedbackPrompt = UIManager.SpawnYesNoDialog(
                msg,
                YesNoExtraInfoType.None,
                OnLeaveFeedbackConfirm,
                OnLeaveFeedbackCancel,
                OnLeaveFeedbackClosed,
                true
            );
        }

        /// <summary>
        /// Opens the configured feedback address with the platform's URL handler and ends the flow.
        /// </summary>
        private void OnLeaveFeedbackConfirm()
        {
            Application.OpenURL(feedbackLink);
            ratingCompleted = true;
        }

        private void OnLeaveFeedbackCancel()
        {
            DestroyFeedbackDialog();
            ratingCompleted = true;
        }
        
        private void OnLeaveFeedbackClosed()
        {
            DestroyFeedbackDialog();
            ratingCompleted = true;
        }

        /// <summary>
        /// The null check and the reset let cancel and close both call this without destroying the
        /// dialog twice.
        /// </summary>
        private void DestroyFeedbackDialog()
        {
            if (leaveFeedbackPrompt != null) {
                UIManager.Instance.DestroyCanvas(leaveFeedbackPrompt);
                leaveFeedbackPrompt = null;
            }
        }

        #endregion
        
        #region Game Rate

        public void SpawnRatePrompt()
        {
            UIManager uiManager = UIManager.Instance;
            
            rateModel = new RateCanvasLogic.RateCanvasModel {
                submitText = StringUtility.Translate("Submit"),
                titleText = StringUtility.Translate("RateOurGame"),
                onSubmit = OnRatingSubmitted,
                onClose = OnRatingClose,
                starsSelected = 0,
            };
            uiManager.SpawnCanvasLogic(UIPrefabKey.RatePrompt, rateModel);
        }

        /// <summary>
        /// Only ratings of 3 or more go on to AppRateHelper; for example, 4 opens it and 2 does
        /// not. Any submitted rating sets gameRated and saves, so ShouldPromptRating returns false
        /// from then on.
        /// </summary>
        private void OnRatingSubmitted(int rating)
        {
            if (rating >= 3) {
                AppRateHelper appRateHelper = new AppRateHelper();

                appRateHelper.Initialize();
                appRateHelper.Open();
            }

            var pd = StaticGameData.CurrentProgressData;
            pd.gameRated = true;
            StaticGameData.SaveProgressDataToFile();

            ratingCompleted = true;
        }

        /// <summary>
        /// Closing without submitting ends the flow but leaves gameRated unset, so the player can
        /// be asked again later.
        /// </summary>
        private void OnRatingClose()
        {
            ratingCompleted = true;
        }

        #endregion
    }
}
