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

        /// <summary>A louver on a row's first cell does not block a step in the last column above it.</summary>
        [Fact]
        public void ALouverInTheNextRowDoesNotBlockTheLastColumn()
        {
            TestWorld.Fresh();
            LevelRig rig = new LevelRig();
            rig.Launch("level1");
            BgLayer bg = rig.Section.backgroundLayer;
            int idx = bg.GetIndexAt(0, 4);
            bg.edgeBlockLayers[EdgeBlockLayerType.Louver].GetEdgeDataAtIdx(idx).top =
                new Game.Tiles.LouverBlock(rig.Section.sectionTileGrid, Game.Tiles.LouverType.Short, Game.Tiles.LouverRotation.At9, idx);

            Assert.False(bg.BlocksPath(bg.width - 1, 2, bg.width - 1, 3));
            Assert.False(bg.BlocksPath(bg.width - 1, 3, bg.width - 1, 2));
        }

        /// <summary>Mold cleared from the whole board grows back where it started.</summary>
        [Fact]
        public void MoldClearedFromTheWholeBoardGrowsBack()
        {
            TestWorld.Fresh();
            LevelRig rig = new LevelRig();
            // One mold under the cell where the train's head lands.
            string level1 = UnityEngine.Resources.Load<UnityEngine.TextAsset>("LevelFiles/level1").text;
            UnityEngine.Resources.Register("LevelFiles/level1", new UnityEngine.TextAsset(level1
                .Replace("23,0, 0,0,1,1,1,1,0, 0,0,1,1,1,1,0", "23,0, 0,0,1,1,1,1,0, 0,0,1,1,1,30,0")));
            rig.Launch("level1");
            TileGrid grid = rig.Section.sectionTileGrid;
            int idx = grid.GetTileIdxForLevelCoord(5, 3);
            Game.Tiles.SpecialBlock mold = grid.GetSpecialBlock(idx);
            rig.Move(LevelRig.Across(4));

            // The move's clear beside it took the mold, and a new one grew in its place.
            Assert.True(MoldTileController.IsMold(grid.GetTileAtIdx(idx)));
            Assert.NotSame(mold, grid.GetSpecialBlock(idx));
            Assert.Empty(rig.errors);
        }

        /// <summary>A heavy barrier keeps the clear of the tile beside it from reaching the blocker behind it.</summary>
        [Fact]
        public void AHeavyBarrierShieldsABlockerFromTheClearBesideIt()
        {
            TestWorld.Fresh();
            LevelRig rig = new LevelRig();
            // A blocker under the cell where the train's head lands, a heavy barrier on its top edge.
            int[] barriers = new int[2 * 7 * 7];
            barriers[5 + 3 * 7] = (int)Game.Tiles.BarrierType.HeavyUnbreakable;
            string level1 = UnityEngine.Resources.Load<UnityEngine.TextAsset>("LevelFiles/level1").text;
            UnityEngine.Resources.Register("LevelFiles/level1", new UnityEngine.TextAsset(level1
                .Replace("23,0, 0,0,1,1,1,1,0, 0,0,1,1,1,1,0", "23,0, 0,0,1,1,1,1,0, 0,0,1,1,1,25,0")
                .Replace("\"itemGrid\":", "\"barrierGrid\":{\"width\":7,\"height\":7,\"tileData\":[" + string.Join(",", barriers) + "]},\n   \"itemGrid\":")));
            rig.Launch("level1");
            rig.Move(LevelRig.Across(4));

            Assert.Equal(25, rig.Section.sectionTileGrid.GetTileAtLevelCoord(5, 3));
            Assert.Empty(rig.errors);
        }
    }
}
