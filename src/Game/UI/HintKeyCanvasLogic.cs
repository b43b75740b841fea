/*
 * Shows a modal hint whose prompt text is set from Model.message in Initialize. The back button
 * and the background close it, and once it has disappeared it runs the model's
 * postTransitionCallback, if one is set.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using App;
using App.UI;

using TMPro;

namespace Game.UI
{
    public class HintKeyCanvasLogic : PopUpDialogLogic
    {
        public class HintKeytModel : CanvasLogic.Model
        {
            public UnityAction postTransitionCallback;
            public string message;
        }

        public new HintKeytModel Model
        {
            get { return (HintKeytModel)model; }
        }

        public Button bgButton;

        public Button backButton;
        public TMP_Text promptText;

        public override void Initialize()
        {
            base.Initialize();
            promptText.text = Model.message;
        }

        private void Awake()
        {
            // Both the back button and a tap on the background close the dialog.
            RegisterOnQuitTriggers(backButton, bgButton);
        }

        protected override void OnPreAppear()
        {
            StaticGameData.FMODManager.TriggerEvent("event:/UI/Prompt_Appear");
        }

        protected override void OnPostDissapear()
        {
            if (Model.postTransitionCallback != null)
                Model.postTransitionCallback();
        }
    }
}
