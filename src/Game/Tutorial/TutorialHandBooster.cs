/*
 * Shows and hides a tutorial hand through its Animator. ShowUp activates the object and plays the
 * show-up state, Hide plays the hide state but leaves the object active, and Disable deactivates
 * it.
 */
using UnityEngine;

namespace Game.Tutorial
{
    public class TutorialHandBooster : MonoBehaviour
    {
        #region Private Definitions -------------------------
        private const string showUpAnimName = "Booster_ShowUp";
        private const string hideAnimName = "Booster_Hide";
        #endregion

        #region Private Fields -------------------------------
        private TutorialHandBooster tutorialHandBooster;
        private Animator boosterHandAnimator;
        #endregion

        #region Initialize -----------------------------------
        public void Awake()
        {
            // The Animator is looked up once here, so ShowUp and Hide need an Animator on this
            // same GameObject.
            boosterHandAnimator = GetComponent<Animator>();
        }
        #endregion

        #region Public Functions -------------------------------
        public void ShowUp()
        {
            // Activating first also runs Awake on a first activation, so the Animator is cached
            // before Play uses it.
            gameObject.SetActive(true);
            boosterHandAnimator.Play(showUpAnimName);
        }

        public void Hide()
        {
            // The object stays active after this; Disable has to be called separately to turn it
            // off.
            boosterHandAnimator.Play(hideAnimName);
        }

        public void Disable()
        {
            gameObject.SetActive(false);
        }
        #endregion
    }
}
