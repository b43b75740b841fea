/*
 * Explodes the lines through the touched tile once for each value of ExplodeLine's boolean flag,
 * forming a cross. TrySingleTouch records the map position. ExecuteBooster queues both explosions
 * into the section's match list and starts the board animation that Update steps once per call.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System;
using Game.Boosters;

namespace Game.Boosters
{
	public class BoosterCross : Booster
	{
		IEnumerator resolveBoardAnim;
        int[] clickedPos;

		public BoosterCross( LevelSection levelSection ) : base(levelSection){
		}

		public override BoosterType Type{
			get{ return BoosterType.Cross; }
		}

        public override void Update() {
            if (resolveBoardAnim != null) {
                resolveBoardAnim.MoveNext();
            }
        }

        public override bool TrySingleTouch( Vector3 mousePosition ) {
            clickedPos = levelSection.GetTilePositionAtScreenPos( mousePosition );
            TileGrid tg;
            int tile = -1;
            return CheckForTileTouch( clickedPos, levelSection, out tg, out tile );
        }

        public override void ExecuteBooster() {
            // Both calls use the same clickedPos from the last TrySingleTouch, so the cross is
            // centred on the touched tile.
            levelSection.ExplodeLine( clickedPos[0], clickedPos[1], false, levelSection.sectionTileGrid.matchInfoList );
            levelSection.ExplodeLine( clickedPos[0], clickedPos[1], true, levelSection.sectionTileGrid.matchInfoList );
		
            resolveBoardAnim = AnimateResolveBoard();
        }
    }
}
