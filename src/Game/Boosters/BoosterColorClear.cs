/*
 * Clears every tile on the touched tile's grid that has the same value as the touched tile.
 * TrySingleTouch stores the touched map position, the grid and the tile value. ExecuteBooster
 * scans that grid, queues one blob match and starts the board animation, which Update advances one
 * step per call.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Game.Boosters;

namespace Game.Boosters
{
	public class BoosterColorClear : Booster
	{
		IEnumerator resolveBoardAnim;
        TileGrid tg;
        int[] clickedPos;
        private int tile = -1;

        public BoosterColorClear(LevelSection levelSection) : base(levelSection) {
        }

		public override BoosterType Type{
			get{ return BoosterType.ColorClear; }
		}

        public override void Update() {
            if (resolveBoardAnim != null) {
                resolveBoardAnim.MoveNext();
            }
        }

        public override bool TrySingleTouch(Vector3 mousePosition) {
            clickedPos = levelSection.GetTilePositionAtScreenPos( mousePosition );
            return CheckForTileTouch( clickedPos, levelSection, out tg, out tile );
        }

        public override void ExecuteBooster() {
            HashSet<int> fillIndices = new HashSet<int>();
            // This is a row-major scan, so on a grid 8 wide, column 3 of row 2 gives index 3 + 2 *
            // 8 = 19. It relies on tg and tile having been set by a successful TrySingleTouch.
            for (int j = 0; j < tg.height; j++) {
                for (int i = 0; i < tg.width; i++) {
                    int tileIdx = i + j * tg.width;
                    if (tg.GetTileAtIdx( tileIdx ) == tile) {
                        fillIndices.Add( tileIdx );
                    }
                }                
            }
            MatchInfo colorClearGems = new MatchInfo( 
                MatchInfo.MatchType.Blob,
                new ParentTrigger( clickedPos[0] - tg.offsetX, clickedPos[1] - tg.offsetY ),
                fillIndices, tg, true
            );
            tg.matchInfoList.Add( colorClearGems );

            resolveBoardAnim = AnimateResolveBoard();
        }
    }
}
