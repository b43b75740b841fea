using System.Collections.Generic;
using System.Linq;
using Game;
using Xunit;

namespace Tests
{
    public class LevelMoveTests
    {
        [Fact]
        public void DraggingTheTrainClearsItsColourScoresAndRefills()
        {
            TestWorld.Fresh();
            LevelRig rig = new LevelRig();
            rig.Launch("level1");
            rig.Move(LevelRig.Across(4));

            Assert.Equal(4, rig.match.trainMovesLeft);
            // Three pieces on three tiles of their colour, doubled for the whole train.
            Assert.Equal(3 * 100 * 2, rig.match.scoreController.score);
            TileGrid grid = rig.Section.sectionTileGrid;
            for (int y = 2; y < 6; y++)
                for (int x = 2; x < 6; x++) Assert.Equal(0, grid.GetTileAtLevelCoord(x, y));
            Assert.True(rig.RunUntil(() => rig.Section.laneController.TrainLanes[0].draggableTrain != null));
            Assert.Empty(rig.errors);
        }

        [Fact]
        public void OnlyPiecesLandingOnTheirColourMatch()
        {
            TestWorld.Fresh();
            LevelRig rig = new LevelRig();
            rig.Launch("level2", "Room1", 1);
            rig.RunUntil(() => rig.Section.TrainControlEnabled);
            TileGrid grid = rig.Section.sectionTileGrid;
            List<TrainPiece> pieces = new List<TrainPiece>(rig.Section.laneController.TrainLanes[0].draggableTrain.trainPieces);
            // Dragged four cells along row 2, the head stops on column 5 and the others behind it.
            bool[] onTheirColour = pieces.Select((piece, i) => grid.GetTileAtLevelCoord(5 - i, 2) == piece.tile).ToArray();
            rig.Move(LevelRig.Across(4));

            // The board's colours are drawn at random: a matched piece may also clear the tiles
            // of its colour around it, so only which pieces cleared and whether anything scored is fixed.
            Assert.Equal(onTheirColour, pieces.Select(piece => piece.cleared));
            Assert.Equal(onTheirColour.Contains(true), rig.match.scoreController.score > 0);
            Assert.Equal(2, rig.match.trainMovesLeft);
        }

        [Fact]
        public void ATrainLetGoWhereItWasTakenIsNoMove()
        {
            TestWorld.Fresh();
            LevelRig rig = new LevelRig();
            rig.Launch("level1");
            rig.RunUntil(() => rig.Section.TrainControlEnabled);
            rig.Drag(new[] { 1, 2 }, new[] { 2, 2 }, new[] { 1, 2 });
            rig.RunUntil(() => !rig.Section.TrainControlEnabled, 60);

            Assert.True(rig.Section.TrainControlEnabled);
            Assert.Equal(5, rig.match.trainMovesLeft);
            Assert.Equal(0, rig.match.scoreController.score);
        }
    }
}
