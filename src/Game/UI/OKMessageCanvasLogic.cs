/*
 * Provides a one-button message pop-up. ShowMessage spawns it, translates its texts and sets a
 * close callback that turns interaction back on for an optional parent screen and then calls an
 * optional OnClose. Clicking OK, back or the background stages that callback to run after the
 * close animation, and the dialog then destroys its own canvas.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

using TMPro;

using App;
using App.UI;

using UnityEngine.Events;

namespace Game.UI {

	public class OKMessageCanvasLogic : PopUpDialogLogic
    {
        public class OKMessageModel : CanvasLogic.Model
        {
            public string message;
            public string title;
            public string OKButtonTitle;
            public string customEvent;

            public UnityAction onClickBackCallback;
            public UnityAction postTransitionCallback;
        }

        public OKMessageModel Model { get { return model as OKMessageModel; } }

		public Button bgButton;
		public Button backButton;

		public TMP_Text titleLabel;
		public TMP_Text messageLabel;
		public TMP_Text OKButtonLabel;

		private UninterruptibleAnimation anim = null;

		public override void Initialize()
		{
			base.Initialize();
			titleLabel.text = Model.title;
			messageLabel.text = Model.message;
			OKButtonLabel.text = Model.OKButtonTitle;
		}

		void Awake()
        {
			RegisterOnQuitTriggers (OnClickOK, backButton, bgButton);
		}

		/// <summary>
		/// Copying the callback instead of calling it delays it until OnPostDissapear, after the
		/// retract animation finishes.
		/// </summary>
		void OnClickOK()
        {
			// Callback triggered after animation is done
			Model.postTransitionCallback = Model.onClickBackCallback;
			CloseDialog(RetractBehaviour.All);
		}

		public static CanvasLogic ShowMessage(UnityEngine.Object errorMessageUIPrefab, string title, string message, string buttonCaption, GameObject parentUIScreen, string customEvent = "event:/UI/Prompt_Appear", UnityAction OnClose = null)
        {
			UIManager uimanager = UIManager.Instance;
			CanvasLogic canvasLogic = uimanager.SpawnCanvasLogic(errorMessageUIPrefab, null);

			// get translation
			string transMessage = StringUtility.Translate (message);

			// if we were able to fetch something other than an empty string from the translation, use it
			if (transMessage != null && transMessage != string.Empty)
				message = transMessage;
			
			// The title and button caption take the translated value directly, without the
			// fallback the message gets.
			canvasLogic.SetModelAndInitialize(new OKMessageModel
            {
				message = message,
				title = StringUtility.Translate (title), 
				OKButtonTitle = StringUtility.Translate (buttonCaption),
                customEvent = customEvent,
				onClickBackCallback = () =>
                {
					// re-enable screen
					if (parentUIScreen != null)
                    {
						// Both the canvas group and the raycaster are turned back on, so the
						// parent must have both components.
						parentUIScreen.GetComponent<CanvasGroup>().interactable = true;
						parentUIScreen.GetComponent<GraphicRaycaster>().enabled = true;
					}

                    if (OnClose != null)
                        OnClose();
				}
			});

			return canvasLogic;
		}

        protected override void OnPreAppear()
        {
            // customEvent defaults to the prompt sound in ShowMessage, so callers can pick a
            // different sound for each message.
            StaticGameData.FMODManager.TriggerEvent(Model.customEvent, false);
        }

        protected override void OnPostDissapear()
        {
            if (Model.postTransitionCallback != null)
                Model.postTransitionCallback();

            //kill itself
            var canvasCtrl = transform.parent.GetComponent<CanvasLogic>();
            UIManager.Instance.DestroyCanvas(canvasCtrl);
        }
	}
}
