/*
 * Explodes the single line through the touched tile with ExplodeLine's flag false, then starts the
 * board animation that Update advances one step per call. clickedPos comes from the last
 * TrySingleTouch.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

using Game.Boosters;

namespace Game.Boosters
{
public class BoosterSlide : Booster
{

	IEnumerator resolveBoardAnim;

    int[] clickedPos;

	public BoosterSlide(LevelSection levelSection) 
		: base(levelSection)
	{
	}

	public override BoosterType Type
	{
		get { return BoosterType.Slide; }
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

    public override void ExecuteBooster()
    {      
		levelSection.ExplodeLine (clickedPos[0],clickedPos[1], false, levelSection.sectionTileGrid.matchInfoList);		
		resolveBoardAnim = AnimateResolveBoard();
	}
}
}
