/*
 * Shares one loading-screen model and advances its completed-step counter, capped at the model's
 * total. The coroutine form then waits delaySteps frames, five by default, so a caller that yields
 * on it resumes only after those frames. Both forms leave the model untouched until Initialize
 * sets it.
 */
using App.UI;
using Game;
using Game.UI;
using System.Collections;
using UnityEngine;
using static Game.UI.LoadingScreenCanvasLogic;

namespace Game
{
    public class LoadingScreenController
    {
        private static LoadingScreenController instance;

        private LoadingScreenModel model;
        private int delaySteps = 5;

        public LoadingScreenController()
        {
        }

        public static LoadingScreenController Get()
        {
            if (instance == null)
            {
                instance = new LoadingScreenController();
            }

            return instance;
        }

        public void Initialize(LoadingScreenModel model)
        {
            this.model = model;
        }


        public IEnumerator OnLoadingStepCompleted(int stepCount = 1)
        {
            if (model != null)
            {
                // Example: 8 of 10 steps done plus a stepCount of 3 gives Min(11, 10) = 10, so the
                // counter never passes the total.
                model.stepsCompleted = Mathf.Min(model.stepsCompleted + stepCount, model.totalLoadingSteps);
            }

            for (int i = 0; i < delaySteps; ++i)
            {
                yield return null;
            }
        }

        public void OnLoadingStepCompletedInstant(int stepCount = 1)
        {
            if (model != null)
            {
                model.stepsCompleted = Mathf.Min(model.stepsCompleted + stepCount, model.totalLoadingSteps);
            }
        }
    }
}
