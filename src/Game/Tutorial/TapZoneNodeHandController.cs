using UnityEngine;

namespace Game.Tutorial
{
    /// <summary>
    /// Hand pointing at a tutorial tap zone: ShowUp shows it and plays its tapping animation,
    /// Hide takes it away.
    /// </summary>
    public class TapZoneNodeHandController : MonoBehaviour
    {
        public string tapAnimName = "Hand_Tap";

        public void ShowUp()
        {
            gameObject.SetActive(true);
            Animator handAnimator = GetComponent<Animator>();
            if (handAnimator != null)
            {
                handAnimator.Play(tapAnimName, 0, 0.0f);
            }
        }

        public void Hide()
        {
            gameObject.SetActive(false);
        }
    }
}
