/*
 * Serializable settings for one tutorial step: its node type, info text and animation, the hand
 * path, booster slot and target, a delay, a focus element and character prefabs.
 */
using UnityEngine;
using System;
namespace Game.Tutorial
{
    [Serializable]
    public class TutorialNode
    {
        public TutorialNodeType tutorialNodeType;
        public string infoText;
        public GameObject infoAnimator;
        public string infoAnimationName;
        public int handpathToActivate;
        public int boosterSlotToShow;
        public int boosterTargetMinnionID;
        public float delay;
        public int focusElementID;
        public GameObject characterAnimationPreset;
        public GameObject characterPrefab;
    }
}
