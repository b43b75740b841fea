/*
 * Fills the history list box with the document's major undo and redo steps and turns a click on a
 * row into the matching number of undo or redo calls. Rows are laid out with the redo entries
 * first in grey, then the undo entries from newest to oldest. The row whose index equals the redo
 * count stands for the current state.
 */
using UnityEngine;
using UnityEngine.UI;

using Util;
using LevelDesigner.Undo;
using LevelDesigner.SceneElements;
using DevMenu;

/// <summary>
/// MonoBehavior for feeding data and event callbacks into the history palette UI.
/// </summary>
namespace LevelDesigner {
    public class HistoryDialogLogic : MonoBehaviour {

        public ListBoxLogic listBoxLogic;
        private LevelDesignerRootLogic  levelDesignerRootLogic;

        public void Initialize( LevelDesignerRootLogic levelDesignerRootLogic) {
            this.levelDesignerRootLogic = levelDesignerRootLogic;
            listBoxLogic.Initialize (OnSelectEntry, null);
        }
            
        public void OnSelectEntry (int idx) {
            Document document = levelDesignerRootLogic.CurrentDocument;
            int numRedoSteps = document.undoQueue.NumMajorRedoSteps;
            // Rows before the current one are redo entries: with 2 redo and 3 undo rows, picking
            // row 0 redoes 2 steps, picking row 4 undoes 4 - 2 = 2 steps, and picking row 2
            // changes nothing.
            if (idx < numRedoSteps) {
                int diff = numRedoSteps - idx;
                if (diff > 0) {
                    for (int i = 0; i < diff; ++i) {
                        document.undoQueue.Redo (true);
                    }
                    OnHistoryChange (document);
                }
            }
            else {
                int diff = idx - numRedoSteps;
                if (diff > 0) {
                    for (int i = 0; i < diff; ++i) {
                        document.undoQueue.Undo (true);
                    }
                    OnHistoryChange (document);
                }
            }
        }

	    public void OnDocumentSwitch(Document doc) {            
		    // The list is rebuilt from scratch on every call, and a null document leaves it empty.
		    listBoxLogic.Clear ();
		    if (doc != null) {
                int numRedoSteps = 0;
                foreach (UndoState undoState in doc.undoQueue.redoStack) { 
                    if (!undoState.minorStep) {
                        listBoxLogic.AddSelectableEntry (
                            new ListBoxLogic.IconProperties(null),
                            new ListBoxLogic.TextProperties(undoState.friendlyName) {color=Color.grey}
                        );
                        numRedoSteps++;
                    }
                }
                int numUndoSteps = 0;
			    for (int i = doc.undoQueue.undoStack.Count-1; i >= 0; i--) {
				    UndoState undoState = doc.undoQueue.undoStack [i];
				    if (!undoState.minorStep) {
					    listBoxLogic.AddSelectableEntry (
						    new ListBoxLogic.IconProperties(null),
						    new ListBoxLogic.TextProperties(undoState.friendlyName)
					    );
					    numUndoSteps++;
				    }
			    }
                // Highlights the newest undo row as the current state; when there are no undo
                // steps, nothing is selected.
                if (listBoxLogic.NumEntries > 0 && numUndoSteps > 0) {
                    listBoxLogic.SelectEntry( numRedoSteps, false);
                }
		    }
	    }

	    public void OnHistoryChange(Document doc) {
		    OnDocumentSwitch (doc);
	    }
    }
}
