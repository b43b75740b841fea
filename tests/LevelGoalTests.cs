using Game;
using Game.Goals;
using Xunit;

namespace Tests
{
    public class LevelGoalTests
    {
        [Fact]
        public void ClearGoalCountsDownAndTheSecretMissionGivesTheKey()
        {
            TestWorld.Fresh();
            LevelRig rig = new LevelRig();
            rig.Launch("level3", "Room1", 2);
            Goal goal = Assert.Single(rig.match.goalController.sectionGoals[rig.Section]);
            Assert.Equal(GoalController.SecretMissionState.Locked, rig.match.goalController.CurrentSecretMissionState);

            rig.Move(LevelRig.Across(4));
            Assert.Equal(3, goal.goalAmounts[0]);
            Assert.False(goal.Achieved);
            Assert.Equal(GoalController.SecretMissionState.KeyObtainedTentative, rig.match.goalController.CurrentSecretMissionState);

            rig.Move(LevelRig.Across(4));
            Assert.Equal(0, goal.goalAmounts[0]);
            Assert.True(goal.Achieved);
            Assert.True(rig.Ended);
            Assert.Empty(rig.errors);
        }
    }
}
