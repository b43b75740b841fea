using UnityEngine;
using FX;

namespace Game.Tiles {
	public class BombBlock : BgBlock {

		public bool activated;
		public int timesTriggered;

		public BombBlock(TileGrid tg, BgBlockType blockType) : base(tg, blockType) {
		}
        
        /// <summary>
        /// Spawns a bomb shadow projector under parent, casts it opposite the section grid's
        /// forward axis, and picks its UV rect by block type.
        /// </summary>
        public static void AttachShadowProjector(BgBlockType bombType, LevelSection levelSection, Transform parent) {
            GameObject spObj = GameEntityShadowManager.SpawnBaseProjector(GameEntityShadowType.Bomb, parent);
            ShadowProjector sp = spObj.GetComponent<ShadowProjector>();
            sp.GlobalProjectionDir = -levelSection.gridTransform.forward;
            sp.ShadowSize = 5.5f;
            // Shifts the projector 0.2 units against the parent's right axis and 0.35 units
            // against its up axis, in world space.
            sp.transform.position = sp.transform.position - (sp.transform.parent.right * 0.2f) - (sp.transform.parent.up * 0.35f);
            Rect spRect;
            int rectNum = 0;
            // ItemVBomb uses rect 1 and ItemBomb uses rect 2; any other type keeps rect 0.
            if (bombType == BgBlockType.ItemVBomb) rectNum = 1;
            else if (bombType == BgBlockType.ItemBomb) rectNum = 2;
            spRect = GameEntityShadowManager.GetUVRectForShadowType(GameEntityShadowType.Bomb, rectNum);
            sp.UVRect = spRect;
        }
	}
}
