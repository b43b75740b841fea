/*
 * Debug secret mission completed by holding F12: Update polls the key and marks the goal achieved.
 */
using DevMenu;
using UnityEngine;
using UnityEngine.UI;

namespace Game.Goals
{
    public class DebugF12Goal : Goal
    {
        public DebugF12Goal(GoalController goalController, LevelSection levelSection) : base(GoalType.F12Debug, goalController, levelSection)
        {
        }

        public override void Update()
        {

            // GetKey is true for as long as the key is held, so the match is notified on each
            // Update while F12 is down, though OnGoalAchieved still fires only once.
            if (Input.GetKey(KeyCode.F12))
            {
                Achieved = true;
                goalController.matchLogic.OnSecretMissionClear();
            }
        }

        public override string GetFriendlyStatusString()
        {
            if (!Achieved)
            {
                return "You haven't pressed F12";

            }
            return null;
        }
    }
}
