/*
 * Drives the layer list: on Awake it adds one row per layer, each with an eye button, and wires
 * the active-layer toggles to the activeLayerState field. Row selection and eye clicks are
 * forwarded by row index to the callbacks passed to Initialize. The eye sprites are later
 * refreshed from a section's grids in the same order. Row indices are the only link between this
 * list and the grids, so the row order here has to match the order of the section's grids.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

using DevMenu;
using LevelDesigner.SceneElements;

/// <summary>
/// Called by the LevelDesignerRootLogic on creation to fill the layer list UI with
/// data.
/// </summary>
namespace LevelDesigner {
	public class LayerListLogic : MonoBehaviour {

		public ListBoxLogic     listBoxLogic;
        public ToggleGroup      activeLayerToggleGroup;

        private Dictionary<string, int> layerNameToIdx = new Dictionary<string, int>();
        private UnityEngine.Events.UnityAction<int> onSelectLayerCallback;
        private UnityEngine.Events.UnityAction<int> onLayerVisibilityToggle;

        /// <summary>
        /// Set only by the active-layer toggles wired in Awake; hidden from the inspector.
        /// </summary>
        [HideInInspector]
        public ActiveLayerState activeLayerState;

        public void Initialize(UnityEngine.Events.UnityAction<int> onSelectLayerCallback, UnityEngine.Events.UnityAction<int> onLayerVisibilityToggle) {
            this.onSelectLayerCallback = onSelectLayerCallback;
            this.onLayerVisibilityToggle = onLayerVisibilityToggle;
        }
        		
		void Awake () {
            Sprite eyeOpen = ResourcesUtility.Load<Sprite>("Textures/Level Designer/eye_open", false);
			listBoxLogic.Initialize (OnSelectLayer, null);

            // Each row's position is its layer index, paired with the grid at the same position in
            // AllGridsWithoutSelection by UpdateLayerVisibilityButtonSprites.
            AddListBoxEntry(eyeOpen,"Background");
            AddListBoxEntry(eyeOpen,"Slime");
            AddListBoxEntry(eyeOpen,"Modifiers");
            AddListBoxEntry(eyeOpen,"Items");
            AddListBoxEntry(eyeOpen,"Hiders");
            AddListBoxEntry(eyeOpen,"Treasures");
            AddListBoxEntry(eyeOpen,"Cages");
            AddListBoxEntry(eyeOpen,"Covers");
            AddListBoxEntry(eyeOpen,"Falling Tiles");
            AddListBoxEntry(eyeOpen,"Obscurity");
            AddListBoxEntry(eyeOpen,"Barriers");
            AddListBoxEntry(eyeOpen,"Louvers");

            AddListBoxEntry(eyeOpen,"TutorialHelpers1");
            AddListBoxEntry(eyeOpen,"TutorialHelpers2");
            AddListBoxEntry(eyeOpen,"TutorialHelpers3");
            AddListBoxEntry(eyeOpen, "TutorialHelpers4");
            AddListBoxEntry(eyeOpen, "TutorialFocus1");
            AddListBoxEntry(eyeOpen,"TutorialFocus2");
            AddListBoxEntry(eyeOpen, "TutorialFocus3");
            AddListBoxEntry(eyeOpen, "TutorialFocus4");

            int i = 0;
            // The n-th child toggle of the group sets activeLayerState to the enum value n, so the
            // order of the children must follow the order of the enum.
            foreach (Transform child in activeLayerToggleGroup.transform) {
                child.GetComponent<Toggle>().onValueChanged.AddListener( GetOnClickActiveLayerToggle(i) );
                i ++ ;
            }
        }

        UnityEngine.Events.UnityAction<bool> GetOnClickActiveLayerToggle (int idx) {
            return (value) => {
                // Only the toggle being switched on writes the state; the one the toggle group
                // switches off reports false and is ignored.
                if (value) {
                    activeLayerState = (ActiveLayerState) idx;
                }
            };
        }

        void AddListBoxEntry(Sprite buttonSprite, string name) {
            // The index is read before the row is added, so it is the position the new row will
            // take, and the closure below keeps that value.
            int idx = listBoxLogic.NumEntries;
            this.listBoxLogic.AddSelectableEntry (
                new ListBoxLogic.ButtonProperties(null, buttonSprite, GetOnClickVisibilityButtonCallback(idx)),
                new ListBoxLogic.TextProperties(name)
            );
        }

        UnityEngine.Events.UnityAction GetOnClickVisibilityButtonCallback(int idx) {
            return () => {
                OnClickVisibility(idx);
            };
        }

        void OnSelectLayer(int idx) {
            // -1 is not a row, so it is never forwarded; a click that arrives before Initialize is
            // dropped because the callbacks are still null.
            if (idx != -1) {
                if (onSelectLayerCallback != null) {
                    onSelectLayerCallback.Invoke (idx);
                }
            }
        }

        void OnClickVisibility(int idx) {
            if (idx != -1) {
                if (onLayerVisibilityToggle != null) {
                    onLayerVisibilityToggle.Invoke (idx);
                }
            }
        }

        int GetLayerIdx(string layerName) {
            int value;
            if( layerNameToIdx.TryGetValue( layerName, out value)) {
                return value;
            } 
            return -1;
        }

        public void UpdateLayerVisibilityButtonSprite (int idx, bool visible) {
            Sprite buttonSprite = ResourcesUtility.Load<Sprite>(visible ? "Textures/Level Designer/eye_open" : "Textures/Level Designer/eye_closed", false);
            // Element 0 of each row is the eye button. Both its stored properties and the live
            // Image, found two children below the row object, are updated so that they show the
            // same sprite.
            ListBoxLogic.ButtonProperties buttonProperties = (listBoxLogic.GetEntryElementProperties(idx, 0) as ListBoxLogic.ButtonProperties);
            buttonProperties.buttonSprite = buttonSprite;

            GameObject tileButtonElement = listBoxLogic.GetEntryGameObject (idx);
            var tileButtonImage = tileButtonElement.transform.GetChild (0).GetChild (0).GetComponent<Image> ();
            tileButtonImage.sprite = buttonSprite;
        }

        public void UpdateLayerVisibilityButtonSprites(SectionViewLogic section) {
            int i = 0;
            foreach(var grid in section.AllGridsWithoutSelection) {
                UpdateLayerVisibilityButtonSprite (i, grid.Visible);
                i++;
            }
        }
	}
}
