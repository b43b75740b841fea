using System.Collections.Generic;
using UnityEngine;

namespace Game.Tutorial
{
    /// <summary>
    /// Tutorial configuration prefab (Prefabs/Tutorial/TutorialConfigs): the step sequence of each
    /// tutorial type, and the character, animation preset and animators the tutorials show.
    /// </summary>
    public class TutorialConfig : MonoBehaviour
    {
        public List<TutorialConfigPair> tutorialConfigs = new List<TutorialConfigPair>();
        public GameObject defaultCharacter;
        public GameObject defaultPreset;
        public GameObject tutorialAnimator;
        public GameObject tutorialEyesAnimator;
    }
}
