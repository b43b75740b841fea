/*
 * Shows a star-rating popup. Before it appears, OnPreAppear clears all stars and hides submit, and
 * a star press lights that many stars and reveals submit. Submit passes the stored count to
 * onSubmit. After the popup disappears, onClose runs, then postTransitionCallback, and then the
 * parent canvas is destroyed.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using System;
using App;
using App.UI;

using TMPro;
using System.Collections.Generic;

namespace Game.UI
{
    public class RateCanvasLogic : PopUpDialogLogic
    {
        public class RateCanvasModel : CanvasLogic.Model {
            public String titleText;
            public String submitText;
            public UnityAction<int> onSubmit;
            public UnityAction onClose;
            public UnityAction postTransitionCallback;
            public int starsSelected;
        }

        #region public member variables
        public Button bgButton;
        public Button submitButton;
        public TMP_Text titleText;
        public TMP_Text submitText;
        public List<GameObject> fullStars;

        #endregion

        #region getter/setters

        public RateCanvasModel Model
        {
            get { return (RateCanvasModel) model; }
        }
        #endregion

        #region systems functions

        public override void Initialize()
        {
            base.Initialize();
            titleText.text = Model.titleText;

        }

        private void Awake()
        {
            // Both submit and the background are handed to the base class as quit triggers.
            RegisterOnQuitTriggers(new Button[] {submitButton, bgButton});

        }
        #endregion
        
        #region concrete SpawnableCanvasLogic functions

        protected override void OnPreAppear()
        {
            StaticGameData.FMODManager.TriggerEvent("event:/UI/Prompt_Appear");
            // Starting empty means submit can't be pressed until a star is chosen.
            for (int i = 0; i < fullStars.Count; i++)
            {
                fullStars[i].gameObject.SetActive(false);
            }
            submitButton.gameObject.SetActive(false);
        }
        
        protected override void OnPostDissapear()
        {
            if(Model.onClose!=null) {Model.onClose();}
            if(Model.postTransitionCallback != null) {Model.postTransitionCallback();}

            // Destroys the CanvasLogic on the parent object, not on this component.
            UIManager.Instance.DestroyCanvas(transform.parent.GetComponent<CanvasLogic>());
        }
        #endregion

        #region public functions

        /// <summary>
        /// Lights the first starID stars. With 5 stars and starID 3, indices 0–2 turn on and 3–4
        /// turn off, and the value 3 is stored for submit.
        /// </summary>
        public void OnStarPressed(int starID)
        {
            submitButton.gameObject.SetActive(true);
            Model.starsSelected = starID;
            for (int i = 0; i < fullStars.Count; i++)
            {
                if (i < starID)
                {
                    fullStars[i].gameObject.SetActive(true);
                }
                else
                {
                   fullStars[i].gameObject.SetActive(false);
                }
            }
        }

        public void OnSubmitPressed()
        {
            if (Model.onSubmit != null) {Model.onSubmit(Model.starsSelected);}
        }
        #endregion


    }
}
