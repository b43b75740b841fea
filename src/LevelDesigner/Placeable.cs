/*
 * Identifies something the designer can place: a Type category plus an integer index whose meaning
 * depends on that category, as built by ObjectPaletteLogic.
 */
using UnityEngine;

namespace LevelDesigner
{
    public class Placeable
    {
        /// <summary>
        /// The TutorialPath and TutorialFocus members must stay consecutive, because the palette
        /// derives them by adding offsets to TutorialPath1 and TutorialFocus1.
        /// </summary>
        public enum Type
        {
            BackgroundTile,
            SlimeTile,
            Item,
            Hider,
            Barrier,
            Selection,
            Treasure,
            Cage,
            Cover,
            FTSpawner,
            Modifier,
            Louver,
            Obscurity,
            TutorialPath1,
            TutorialPath2,
            TutorialPath3,
            TutorialPath4,
            TutorialFocus1,
            TutorialFocus2,
            TutorialFocus3,
            TutorialFocus4,
        }

        public Type type;
        public int index;

        public Placeable(Type type, int index)
        {
            this.type = type;
            this.index = index;
        }
    }
}
