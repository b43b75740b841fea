/*
 * Edits the barrier edges of a section grid. The constructor fills one EdgeData per cell, and each
 * barrier is handled as a small placeable index that the two switch methods translate to and from
 * BarrierType values. Index 0 stands for no barrier and has no sprite; indexes 1 to 12 use the
 * spritesheet entry one lower. Default blocks are BarrierBlock instances built with null.
 */
using System;
using System.Collections.Generic;
using App;
using Game;
using Game.Tiles;
using UnityEngine;

namespace LevelDesigner
{
    public class BarrierGridEditor : EdgeGridEditor {
        public BarrierGridEditor(SectionViewLogic sectionViewLogic, int width, int height, Placeable.Type placeableType, int sortingOrder = 0) : base(sectionViewLogic, width, height, placeableType, sortingOrder) {
            // One entry per cell, each starting as a new EdgeData; a 9 by 12 grid holds 108
            // entries.
            data = new List<EdgeData>(width * height);
            for (int i = 0; i < width * height; i++) data.Add(new EdgeData());
        }

        public override Sprite GetEdgeBlockSprite(int placeableIndex) {
            // Index 0 returns null so nothing is drawn; index 5 reads barrierSpritesheet[4].
            if (placeableIndex > 0) {
                return TileGridResources.barrierSpritesheet[placeableIndex - 1];
            }
            return null;
        }

        protected override EdgeBlock CreateDefaultEdgeBlock() {
            return new BarrierBlock(null);
        }

        /// <summary>
        /// Unknown indexes fall to the default case and map to None. This switch and
        /// GetPlaceableIndexFromEdgeBlockID must stay exact inverses, e.g. 8 goes to HeavyBarrier1
        /// and back to 8, or a round trip would change the barrier.
        /// </summary>
        public override int GetEdgeBlockIDFromPlaceableIndex(int placeableIndex) {
            switch (placeableIndex) {
                case 0:
                default:
                    return (int)BarrierType.None;
                case 1:
                    return (int)BarrierType.LightUnbreakable;
                case 2:
                    return (int)BarrierType.HeavyUnbreakable;
                case 3:
                    return (int)BarrierType.LightBarrier1;
                case 4:
                    return (int)BarrierType.LightBarrier2;
                case 5:
                    return (int)BarrierType.LightBarrier3;
                case 6:
                    return (int)BarrierType.LightBarrier4;
                case 7:
                    return (int)BarrierType.LightBarrier5;
                case 8:
                    return (int)BarrierType.HeavyBarrier1;
                case 9:
                    return (int)BarrierType.HeavyBarrier2;
                case 10:
                    return (int)BarrierType.HeavyBarrier3;
                case 11:
                    return (int)BarrierType.HeavyBarrier4;
                case 12:
                    return (int)BarrierType.HeavyBarrier5;
            }
        }

        /// <summary>
        /// Any id without a case returns 0, so it reads back as no barrier.
        /// </summary>
        public override int GetPlaceableIndexFromEdgeBlockID(int type) {
            switch ((BarrierType)type) {
                case BarrierType.None:
                default:
                    return 0;
                case BarrierType.LightUnbreakable:
                    return 1;
                case BarrierType.HeavyUnbreakable:
                    return 2;
                case BarrierType.LightBarrier1:
                    return 3;
                case BarrierType.LightBarrier2:
                    return 4;
                case BarrierType.LightBarrier3:
                    return 5;
                case BarrierType.LightBarrier4:
                    return 6;
                case BarrierType.LightBarrier5:
                    return 7;
                case BarrierType.HeavyBarrier1:
                    return 8;
                case BarrierType.HeavyBarrier2:
                    return 9;
                case BarrierType.HeavyBarrier3:
                    return 10;
                case BarrierType.HeavyBarrier4:
                    return 11;
                case BarrierType.HeavyBarrier5:
                    return 12;
            }
        }

        /// <summary>
        /// The top flag is inverted before it is passed on, and placeableIdx plays no part in the
        /// position.
        /// </summary>
        protected override Vector3 GetSpriteSpawnPosition(int i, int j, bool top, int placeableIdx) {
            return EdgeBlockLayer.EdgeBlockPosition(i, j, !top);
        }
    }
}
