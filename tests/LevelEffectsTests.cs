using Game;
using UnityEngine;
using Util;
using Xunit;

namespace Tests
{
    public class LevelEffectsTests
    {
        [Fact]
        public void AFinishedEffectGoesBackToItsPoolAndIsSpawnedAgain()
        {
            TestWorld.Fresh();
            LevelRig rig = new LevelRig();
            rig.Launch("level1");
            GameObject prefab = FXManager.Get().resources.fxObjectsSkins[FXObjectKey.StartIndicator];

            SpawnableFX first = FXManager.Get().SpawnFXAt(prefab, 2, 3).Activate();
            Assert.NotSame(first, FXManager.Get().SpawnFXAt(prefab, 2, 4));
            PlayerLoop.RunFor(first.lifeTime + 0.1f);
            Assert.False(first.gameObject.activeSelf);

            SpawnableFX again = FXManager.Get().SpawnFXAt(prefab, 3, 3);
            Assert.Same(first, again);
            Assert.True(again.gameObject.activeSelf);
        }

        [Fact]
        public void TheDragPathLineRunsThroughTheTilesOfTheDrag()
        {
            TestWorld.Fresh();
            LevelRig rig = new LevelRig();
            rig.Launch("level1");
            rig.RunUntil(() => rig.Section.TrainControlEnabled && rig.Section.laneController.TrainLanes[0].draggableTrain != null);
            rig.Drag(false, LevelRig.Across(3));

            CatmullRomTrackLogic line = Object.FindObjectOfType<CatmullRomTrackLogic>();
            for (int x = 1; x <= 3; x++)
            {
                Vector3 centre = rig.Section.WorldPositionForTile(x, 2, true);
                Assert.True((line.positionList[x - 1] - centre).magnitude < 1e-3f);
            }
        }
    }
}
