/*
 * Clears the connected region of same-valued tiles around the touched tile. TrySingleTouch stores
 * the touched map position, the grid and the tile value. ExecuteBooster grows the region with a
 * recursive search, queues it as one blob match triggered at the touched tile, and starts the
 * board animation stepped by Update.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Collections;
using Game.Boosters;

namespace Game.Boosters
{
	public class BoosterFloodFill : Booster
	{
		IEnumerator resolveBoardAnim;

        TileGrid tg;
        int[] clickedPos;
        private int tile = -1;

        public BoosterFloodFill(LevelSection levelSection)
            : base(levelSection)
        {
        }

        public override BoosterType Type
        {
            get { return BoosterType.FloodFill; }
        }

        public override void Update() {
            if (resolveBoardAnim != null) {
                resolveBoardAnim.MoveNext();
            }
        }

        public override bool TrySingleTouch( Vector3 mousePosition ) {
            clickedPos = levelSection.GetTilePositionAtScreenPos( mousePosition );
            return CheckForTileTouch( clickedPos, levelSection, out tg, out tile );
        }

        public override void ExecuteBooster()
        {
            HashSet<int> filledIndices = new HashSet<int>();
            // The search works in grid-local coordinates: with offset (2, 1), a touch at map (5,
            // 4) starts at (3, 3).
            SearchBoard( tg, clickedPos[0] - tg.offsetX, clickedPos[1] - tg.offsetY, tile, filledIndices);

            ParentTrigger parentTrigger = new ParentTrigger(clickedPos[0] - tg.offsetX, clickedPos[1] - tg.offsetY);
            tg.matchInfoList.Add( new MatchInfo( MatchInfo.MatchType.Blob, parentTrigger, filledIndices, tg, true ) );

            resolveBoardAnim = AnimateResolveBoard();
        }

        /// <summary>
        /// This is a depth-first, four-way fill. HashSet.Add returns false for an index already
        /// visited, which ends that branch, so each tile is expanded once and recursion depth is
        /// bounded by the region size. Neighbours are skipped at grid edges and wherever
        /// BlocksPath, given map coordinates, reports a barrier between the two tiles.
        /// </summary>
        private void SearchBoard( TileGrid tileGrid, int i, int j, int color, HashSet<int> fillIndices) {

            int tileIndex = (i + j * tileGrid.width);

            if (tileGrid.GetTileAtIdx( tileIndex ) == color && fillIndices.Add( tileIndex )) {
                int mapX = tileGrid.offsetX + i;
                int mapY = tileGrid.offsetY + j;
                if (i > 0 && !levelSection.backgroundLayer.BlocksPath( mapX, mapY, mapX - 1, mapY ))
                    SearchBoard( tileGrid, i - 1, j, color, fillIndices );
                if (i < tileGrid.width - 1 && !levelSection.backgroundLayer.BlocksPath( mapX, mapY, mapX + 1, mapY ))
                    SearchBoard( tileGrid, i + 1, j, color, fillIndices );
                if (j > 0 && !levelSection.backgroundLayer.BlocksPath( mapX, mapY, mapX, mapY - 1 ))
                    SearchBoard( tileGrid, i, j - 1, color, fillIndices );
                if (j < tileGrid.height - 1 && !levelSection.backgroundLayer.BlocksPath( mapX, mapY, mapX, mapY + 1 ))
                    SearchBoard( tileGrid, i, j + 1, color, fillIndices );
            }
        }

	}
}
