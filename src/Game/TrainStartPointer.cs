using UnityEngine;

namespace Game
{
    /// <summary>
    /// Pointer at the lane start that shows new players where to drag a train from. ShowUp shows
    /// it with its appear animation, Hide takes it away.
    /// </summary>
    public class TrainStartPointer : MonoBehaviour
    {
        public string showUpAnimName = "ShowUp";

        public void ShowUp()
        {
            gameObject.SetActive(true);
            Animator animator = GetComponent<Animator>();
            if (animator != null)
            {
                animator.Play(showUpAnimName, 0, 0.0f);
            }
        }

        public void Hide()
        {
            gameObject.SetActive(false);
        }
    }
}
