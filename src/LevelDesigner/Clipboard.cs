using UnityEngine;
using Game.Tiles;
using Facebook.MiniJSON;
using App;
using Game;
using LevelDesigner.Undo;

namespace LevelDesigner
{
    public class Clipboard
    {
        private SelectionBuffer clipboardData;

        public Clipboard() { }

        /// <summary>
        /// A selection buffer that is already floating takes priority over the selection grid.
        /// Cutting moves the buffer itself instead of a clone, so the section loses it.
        /// </summary>
        public void CopyCurrentSelection(SectionViewLogic section, bool cut) {
            if (section.currentSelectionBuffer != null) {
                //there is an outstanding selection buffer we have to copy
                if (cut) {
                    clipboardData = section.currentSelectionBuffer;

                    // the current selection block will have a "ghost" of the tiles we're pasting, but those should be actually 
                    // removed when we're cutting
                    section.EraseToolModifiers(section.currentSelectionBuffer);
                    section.currentSelectionBuffer = null;
                }
                else {
                    clipboardData = section.currentSelectionBuffer.Clone();
                }
            }
            else {
                // Commits pending tool changes to the selection grid first, so the copy sees the
                // current selection.
                section.selectionGrid.ApplyToolModifier();
                SelectionBuffer newSelectionBuffer = new SelectionBuffer(section);
                // Only replaces the clipboard when something was actually copied, so an empty
                // selection keeps the previous contents.
                if (newSelectionBuffer.CopySelectedRegion(cut)) {
                    clipboardData = newSelectionBuffer;
                    if (cut) {
                        section.selectionGrid.ClearAllTiles();
                    }
                }
            }
        }

        public void PasteClipboardData(SectionViewLogic section) {
            if (clipboardData != null) {
                // The same buffer instance is pasted each time, so pasting again reuses the stored
                // data.
                section.PasteSelectionBuffer(clipboardData);
            }
        }
    }
}
