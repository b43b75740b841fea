using App;
using Game;
using Game.Boosters;
using Game.UI;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;

namespace Tests
{
    public class LevelBoosterTests
    {
        /// <summary>
        /// Drags the HUD's booster button of a slot onto the head of the lane's train, as a finger
        /// does.
        /// </summary>
        static void DropBoosterOnTrain(LevelRig rig, int slot)
        {
            // Waits until trains can be moved and the lane has a draggable train, then drops at
            // the screen position of its head piece.
            rig.RunUntil(() => rig.Section.TrainControlEnabled && rig.Section.laneController.TrainLanes[0].draggableTrain != null);
            BoosterButtonLogic button = rig.match.HudCanvasLogic.boosterAnchors[slot].GetComponentInChildren<BoosterButtonLogic>();
            TrainPiece head = rig.Section.laneController.TrainLanes[0].draggableTrain.trainPieces[0];
            PointerEventData finger = new PointerEventData(EventSystem.current) { position = rig.Screen(head.x, head.y) };
            button.OnBeginDragBoosterButton(finger);
            button.OnDragBoosterButton(finger);
            button.OnDropBoosterButton(finger);
            // The condition is never true, so exactly 30 frames run for the booster to act.
            rig.RunUntil(() => false, 30);
        }

        [Fact]
        public void AJokerMakesEveryPieceMatchWhateverTileItLandsOn()
        {
            TestWorld.Fresh();
            LevelRig rig = new LevelRig();
            StaticGameData.CurrentProgressData.AddBooster(Booster.BoosterType.Joker, 1, Game.Statistics.BoosterGainSource.Earned);
            rig.Launch("level2", "Room1", 1);

            // Slot 1 holds the Joker button.
            DropBoosterOnTrain(rig, 1);
            Assert.Equal(0, StaticGameData.CurrentProgressData.boosterInventory[Booster.BoosterType.Joker]);
            rig.Move(LevelRig.Across(4));
            // Three pieces on three tiles, whatever their colours, doubled for the whole train.
            Assert.Equal(3 * 100 * 2, rig.match.scoreController.score);
            Assert.Empty(rig.errors);
        }

        [Fact]
        public void ASwapperRerollsTheTrainAndASuperPieceClearsItsRowAndColumn()
        {
            TestWorld.Fresh();
            LevelRig rig = new LevelRig();
            StaticGameData.CurrentProgressData.AddBooster(Booster.BoosterType.TrainChanger, 1, Game.Statistics.BoosterGainSource.Earned);
            StaticGameData.CurrentProgressData.AddBooster(Booster.BoosterType.Super, 1, Game.Statistics.BoosterGainSource.Earned);
            rig.Launch("level2", "Room1", 1);

            // Slot 0 holds the swapper, and slot 2 holds the Super.
            DropBoosterOnTrain(rig, 0);
            Assert.Equal(0, StaticGameData.CurrentProgressData.boosterInventory[Booster.BoosterType.TrainChanger]);
            Assert.True(rig.RunUntil(() => rig.match.boosterController.CurrentBooster.IsDone));
            Train train = rig.Section.laneController.TrainLanes[0].draggableTrain;
            // The reroll keeps the train's length of three pieces.
            Assert.Equal(3, train.trainPieces.Count);

            // One booster a train: the lane takes no other until the train has moved.
            DropBoosterOnTrain(rig, 2);
            // The Super count is still 1, so the second drop was refused.
            Assert.Equal(1, StaticGameData.CurrentProgressData.boosterInventory[Booster.BoosterType.Super]);
            rig.Move(LevelRig.Across(4));

            DropBoosterOnTrain(rig, 2);
            Assert.Equal(0, StaticGameData.CurrentProgressData.boosterInventory[Booster.BoosterType.Super]);
            TrainPiece head = rig.Section.laneController.TrainLanes[0].draggableTrain.trainPieces[0];
            // The Super makes the head piece carry both line bombs and match any colour.
            Assert.True(head.HasSpecialProperty(TrainPiece.SpecialProperties.HorizontalLineBomb | TrainPiece.SpecialProperties.VerticalLineBomb | TrainPiece.SpecialProperties.MatchAnyColor));
            int cleared = rig.match.levelStatsController.TilesCleared;
            rig.Move(LevelRig.Across(4));
            // The super piece clears the tiles of its row and column, whatever their colours: more
            // than the three pieces' own matches could.
            Assert.InRange(rig.match.levelStatsController.TilesCleared - cleared, 7, 49);
            Assert.Empty(rig.errors);
        }

        [Fact]
        public void ABoosterNotInTheInventoryIsRefused()
        {
            TestWorld.Fresh();
            LevelRig rig = new LevelRig();
            rig.Launch("level2", "Room1", 1);

            DropBoosterOnTrain(rig, 1);
            // With no Joker in the inventory, no booster is started and no piece turns into a
            // match-any piece.
            Assert.Null(rig.match.boosterController.CurrentBooster);
            foreach (TrainPiece piece in rig.Section.laneController.TrainLanes[0].draggableTrain.trainPieces)
                Assert.False(piece.HasSpecialProperty(TrainPiece.SpecialProperties.MatchAnyColor));
        }

        [Theory]
        [InlineData(0, true)]
        [InlineData(1, false)]
        public void ABoosterStaysLockedUntilItsLevelIsReached(int highestLevelPlayed, bool locked)
        {
            TestWorld.Fresh();
            // Locks the Super at level progress 2. Levels 0 to highestLevelPlayed get a score as
            // if they were played.
            StaticGameData.BoosterCfg.progressLocks.Add(new BoosterConfig.BoosterLvlLockPair { boosterType = Booster.BoosterType.Super, levelProgressLock = 2 });
            for (int i = 0; i <= highestLevelPlayed; i++) StaticGameData.CurrentProgressData.levelProgress[StaticGameData.GetLevelProgressKey(i)].score = 100;
            int lockIdx;
            Assert.Equal(locked, BoosterController.IsBoosterLevelProgressLocked(Booster.BoosterType.Super, out lockIdx));
            // The lock index is reported as 2 whether the booster is locked or not.
            Assert.Equal(2, lockIdx);
        }
    }
}
