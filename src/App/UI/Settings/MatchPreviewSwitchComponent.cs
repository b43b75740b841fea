/*
 * Toggles the match path previewer from the settings screen. If a match grid exists in the scene,
 * it also redraws the current section's path dots so the change shows at once.
 */
using UnityEngine;

namespace App.UI.Settings {
        public class MatchPreviewSwitchComponent : MonoBehaviour, SettingsComponent<bool> {

                public bool GetInitialValue() {
                        return Game.TrainMatchPreviewer.PreviewerEnabled();
                }

                public void OnChange(bool state) {
                        Game.TrainMatchPreviewer.EnablePreviewer(state);
                        // The grid is found by the name of its spawned clone. With no grid or no
                        // MatchLogic on it, only the previewer flag changes.
                        GameObject matchGrid = GameObject.Find("MatchGrid(Clone)");
                        if (matchGrid != null) {
                                Game.MatchLogic matchLogic = matchGrid.GetComponent<Game.MatchLogic>();
                                if (matchLogic != null) {
                                        // Refresh redraws the current section's dots using the
                                        // previewer state that was just set.
                                        Game.PathDotDisplayModule pathDotDisplay = matchLogic.sectionController.currentSection.PathDotDisplayModule;
                                        pathDotDisplay.Refresh();
                                }
                        }
                }
        }
}
