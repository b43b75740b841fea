/*
 * Shows a yes/no prompt with a message, an optional extra-info panel and at most one optional
 * widget chosen by type. A button press only records which callback to run and starts the close
 * transition. OnPostDissapear then runs that recorded callback followed by onClosedCallback, so
 * both happen after the dialog has left the screen. With DontAutoCloseOnConfirm, the yes callback
 * runs at once and the dialog stays up until ManualClose, a no or a quit.
 */
using App;
using App.UI;
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using System.Collections.Generic;
using System;

namespace Game.UI
{
    /// <summary>
    /// Inspector entry linking an extra-info type to the transform shown for it.
    /// </summary>
    [System.Serializable]
    public class ExtraInfoTypeTransformPair
    {
        public YesNoExtraInfoType extraInfoType;
        public Transform transform;
    }

    public class YesNoPromptCanvasLogic : PopUpDialogLogic
    {
        public class YesNoPromptModel : CanvasLogic.Model
        {
            public string message;
            public UnityEngine.Events.UnityAction onClickYesCallback;
            public UnityEngine.Events.UnityAction onClickNoCallback;
            public UnityEngine.Events.UnityAction onClosedCallback;
            /// <summary>
            /// Set internally from the yes or no callback; when either button closes the dialog, it
            /// replaces any value a caller assigned.
            /// </summary>
            public UnityEngine.Events.UnityAction postTransitionCallback;
            public YesNoExtraInfoType extraInfoType = YesNoExtraInfoType.None;
            public bool DontAutoCloseOnConfirm = false;
            public MsgPromptWidgetType widgetToActivate = MsgPromptWidgetType.None;
        }

        public Button bgButton;
        public Button yesButton;
        public Button noButton;
        
        public TMP_Text promptText;

        public List<MsgPromptWidget> widgets;
        public GameObject extraInfoContainer;
        public List<ExtraInfoTypeTransformPair> extraInfoConfigs;

        public YesNoPromptModel Model
        {
            get
            {
                return model as YesNoPromptModel;
            }
        }

        public override void Initialize()
        {
            base.Initialize();

            promptText.text = Model.message;
            // Extra info is shown only when a config maps the type; a None type hides the whole
            // container if one is assigned.
            if (Model.extraInfoType != YesNoExtraInfoType.None)
            {
                ShowExtraInfo(Model.extraInfoType);
            }
            else if (extraInfoContainer != null)
            {
                extraInfoContainer.SetActive(false);
            }

            // disable all elements by default
            for (int i = 0; i < widgets.Count; ++i)
            {
                MsgPromptWidget widget = widgets[i];
                widget.gameObject.SetActive(false);
            }

            // then make what we need to show active
            if (Model.widgetToActivate != MsgPromptWidgetType.None && widgets != null)
            {
                for (int i = 0; i < widgets.Count; ++i)
                {
                    MsgPromptWidget widget = widgets[i];
                    if (widget.widgetType == Model.widgetToActivate)
                    {
                        widget.gameObject.SetActive(true);
                        break;
                    }
                }
            }
        }

        void Awake()
        {
            // Quit triggers are routed to OnClickNo, so dismissing the prompt behaves like
            // answering no.
            RegisterOnQuitTriggers(OnClickNo, /* dialogContainer: */ noButton);
            yesButton.onClick.AddListener(OnClickYes);
        }

        void OnClickYes()
        {
            // By default the yes callback is deferred until the close transition completes.
            if (!Model.DontAutoCloseOnConfirm)
            {
                Model.postTransitionCallback = Model.onClickYesCallback;
                CloseDialog(RetractBehaviour.All);
            }
            
            else if (Model.onClickYesCallback != null)
            {
                // With auto-close off, the dialog stays open and the callback runs immediately;
                // nothing is recorded for OnPostDissapear.
                Model.onClickYesCallback();
            }
        }

        void OnClickNo()
        {
            Model.postTransitionCallback = Model.onClickNoCallback;
            CloseDialog(RetractBehaviour.All);
        }

        /// <summary>
        /// Closes without setting postTransitionCallback, so afterwards only an earlier recorded
        /// callback and onClosedCallback run.
        /// </summary>
        public void ManualClose()
        {
            CloseDialog(RetractBehaviour.All);
        }

        /// <summary>
        /// Takes the first config matching the type; with no match, neither the child nor the
        /// container is changed.
        /// </summary>
        public void ShowExtraInfo(YesNoExtraInfoType extraInfoType)
        {
            Transform matchingChild = null;
            foreach (ExtraInfoTypeTransformPair pair in extraInfoConfigs)
            {
                if (pair.extraInfoType == extraInfoType)
                {
                    matchingChild = pair.transform;
                    break;
                }
            }

            if (matchingChild == null)
                return;
            
            matchingChild.gameObject.SetActive(true);
            extraInfoContainer.SetActive(true);
        }

        protected override void OnPreAppear()
        {
            App.StaticGameData.FMODManager.TriggerEvent("event:/UI/Prompt_Appear");
        }

        /// <summary>
        /// Hides every widget again as the prompt starts to leave.
        /// </summary>
        protected override void OnPreDissapear()
        {
            base.OnPreDissapear();

            // disable all elements by default
            for (int i = 0; i < widgets.Count; ++i)
            {
                MsgPromptWidget widget = widgets[i];
                widget.gameObject.SetActive(false);
            }
        }

        override protected void OnPostDissapear()
        {
            // Runs after the close transition: the recorded yes/no callback first, then
            // onClosedCallback, each only if set.
            if (Model.postTransitionCallback != null)
            {
                Model.postTransitionCallback();
            }
            if (Model.onClosedCallback != null)
            {
                Model.onClosedCallback();
            }
        }
    }
}
