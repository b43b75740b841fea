using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Game.Tutorial
{
    /// <summary>
    /// The 3D part of the tutorial canvas, wired in the editor: the character socket and its
    /// button, the info bubble's animator, text and animation anchor, and the focus point the
    /// vignette centres on. charAnimationPreset is the character placed in the socket.
    /// </summary>
    public class Tutorial3DContentController : MonoBehaviour
    {
        public CharacterAnimationPreset charAnimationPreset;
        public Animator animator;
        public TextMeshProUGUI infoText;
        public GameObject characterSocket;
        public GameObject tutorialFocusPoint;
        public Transform infoAnimationAnchor;
        public Button characterButton;
    }
}
