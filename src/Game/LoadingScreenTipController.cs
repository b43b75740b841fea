/*
 * Cycles through a shuffled list of four tip keys and translates one at a time into the current
 * tip text. Refresh shows nothing until a second after loadingStartTime and until canShowTip is
 * set. After that it moves to the next tip at most every 2.5 seconds and keeps the last one once
 * all four are used. UpdateTipLabel runs Refresh, copies the text into the model and writes it to
 * the loading screen's label when the current canvas has one. Timing uses realtimeSinceStartup, so
 * it is unaffected by time scale.
 */
using System.Collections.Generic;
using UnityEngine;
using Game;
using App.UI;
using Game.UI;

namespace Game
{
	public class LoadingScreenTipController
	{
        public bool canShowTip;
        public float loadingStartTime;

        private List<string> tips;
        private int currentTip;
        private string currentTipText;
        /// <summary>
        /// A negative value means no tip has been shown yet, so the first tip appears as soon as
        /// the one-second delay and canShowTip allow.
        /// </summary>
        private float lastTipShowTime = -1.0f;

        public LoadingScreenTipController()
        {
        }

        public void Initialize()
        {
            tips = new List<string>( new string[] { "LoadingTip01" , "LoadingTip02" , "LoadingTip03" , "LoadingTip04" } );
            currentTipText = string.Empty;
            tips.Shuffle();
            lastTipShowTime = -1.0f;
            currentTip = 0;
            canShowTip = false;
        }

        public void Refresh()
        {
            float timeSinceStart = Time.realtimeSinceStartup - loadingStartTime;
            if ( timeSinceStart > 1.0f && canShowTip )
            {
                float showTipFrequency = 2.5f;
                float timeSinceLastTip = Time.realtimeSinceStartup - lastTipShowTime;
                if ( lastTipShowTime < 0.0f || timeSinceLastTip > showTipFrequency )
                {
                    if ( currentTip < tips.Count )
                    {
                        // currentTip only grows, so after the fourth tip the text stays fixed
                        // until Initialize reshuffles the list and resets the index.
                        currentTipText = StringUtility.Translate( tips[ currentTip++ ] );
                        lastTipShowTime = Time.realtimeSinceStartup;
                    }
                }
            }
        }

        public string GetCurrentTipText()
        {
            return currentTipText;
        }

       public static void UpdateTipLabel(LoadingScreenCanvasLogic.LoadingScreenModel loadingScreenModel, CanvasLogic loadingScreenCanvasLogic)
       {
            loadingScreenModel.tipCtrl.Refresh();
            loadingScreenModel.tipText = loadingScreenModel.tipCtrl.GetCurrentTipText();

            Canvas canvas = loadingScreenCanvasLogic.GetCurrentCanvas();
            LoadingScreenCanvasLogic loadingScreen = canvas.GetComponent<LoadingScreenCanvasLogic>();
            if ( loadingScreen != null )
            {
                loadingScreen.tipText.text = loadingScreenModel.tipText;
            }
        }
	}
}
