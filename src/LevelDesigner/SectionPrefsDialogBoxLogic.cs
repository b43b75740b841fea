/*
 * Hosts a prefs editor menu for one section inside a list box dialog and turns edits into undo
 * states on the current document. Initialize replaces the list box content with a fresh menu
 * instance and routes its field change events to OnFieldChanged, which writes the edited prefs
 * back through the level designer. The undoIgnoreInitFieldChanges flag is set on Initialize,
 * refresh and disable, and cleared each LateUpdate. While it is set, changes made as values are
 * filled in do not become undo steps. Closing the dialog drops the menu and strips the ChangePref
 * undo states from the queue.
 */
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace LevelDesigner
{
    public class SectionPrefsDialogBoxLogic : MonoBehaviour
    {
        [HideInInspector]
        public LevelDesignerRootLogic levelDesigner;

        public DevMenu.ListBoxLogic listBoxLogic;
        public UnityEngine.Object prefsMenuPrefab;

        DevMenu.GamePrefsMenuLogic prefsMenuLogic;

        /// <summary>
        /// True means field changes are applying initial values rather than user edits. LateUpdate
        /// clears it, so change events raised in the same frame as Initialize or a rebuild are
        /// skipped.
        /// </summary>
        private bool undoIgnoreInitFieldChanges = true;
        
        public void Initialize(LevelDesignerRootLogic levelDesigner, int sectionIdx, Game.SectionPrefs sectionPrefs)
        {
            this.levelDesigner = levelDesigner;

            // Cleared first so that reopening the dialog does not stack a second menu on top of
            // the old one.
            listBoxLogic.listboxContentPane.transform.DestroyAllChildren();

            var prefsMenuObj = listBoxLogic.listboxContentPane.AddPrefabAsChild(prefsMenuPrefab);
            prefsMenuLogic = prefsMenuObj.GetComponent<DevMenu.GamePrefsMenuLogic>();
            prefsMenuLogic.scrollRectComponent = listBoxLogic.listboxScrollRect;
            prefsMenuLogic.onFieldChangedCallback = OnFieldChanged;
            prefsMenuLogic.InitializeSectionPrefsExternal(sectionIdx, sectionPrefs);

            listBoxLogic.EnableQuitButton(OnClose);

            undoIgnoreInitFieldChanges = true;
        }

        void OnFieldChanged(object obj, string fieldName, object newVal, object oldVal)
        {
            if (prefsMenuLogic != null)
            {
                // Prefs are written back on every change, including initial ones that produce no
                // undo state.
                levelDesigner.UpdateCurrentSectionPrefs(prefsMenuLogic.GetEditableObject<Game.SectionPrefs>());

                // Ignore undo actions from setting initial values
                if (!undoIgnoreInitFieldChanges)
                {
                    // The undo state receives RefreshSectionPrefs, which reads the menu's prefs
                    // back into the designer and rebuilds the dialog.
                    var undoState = new Undo.ChangePref(levelDesigner.CurrentDocument.undoQueue, obj, fieldName, newVal, oldVal, RefreshSectionPrefs)
                        .SetFriendlyName("Change section pref");
                    levelDesigner.CurrentDocument.undoQueue.PushUndoState(undoState);
                }
            }
        }

        void RefreshSectionPrefs()
        {
            levelDesigner.UpdateCurrentSectionPrefs(prefsMenuLogic.GetEditableObject<Game.SectionPrefs>());
            // Set before the rebuild so the change events it raises are not recorded as new undo
            // steps.
            undoIgnoreInitFieldChanges = true;
            prefsMenuLogic.RebuildSectionPrefsDialog();
        }

        void OnDisable()
        {
            undoIgnoreInitFieldChanges = true;
        }

        void LateUpdate()
        {
            undoIgnoreInitFieldChanges = false;
        }

        void OnClose()
        {
            listBoxLogic.listboxContentPane.transform.DestroyAllChildren();
            prefsMenuLogic = null;
            gameObject.SetActive(false);
            // RefreshSectionPrefs dereferences prefsMenuLogic, which is now null, so the
            // ChangePref states that hold it as a callback are removed when the dialog closes.
            levelDesigner.CurrentDocument.undoQueue.RemoveUndoStatesOfType<Undo.ChangePref>();
        }
    }
}
