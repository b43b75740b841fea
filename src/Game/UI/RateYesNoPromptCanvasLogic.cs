/*
 * Extends the yes/no prompt with a checkbox. Each toggle flips checkBoxChecked in the model and
 * swaps the sprite to match. Initialize only sets the label, so the starting sprite must already
 * agree with the model's starting flag. After disappearing, base cleanup runs first and then the
 * parent canvas is destroyed.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using System;
using App.UI;

using TMPro;

namespace Game.UI
{
    public class RateYesNoPromptCanvasLogic : YesNoPromptCanvasLogic
    {
        public class RateYesNoPromptModel : YesNoPromptModel {
            public String checkBoxMessage;
            public bool checkBoxChecked;
        }

        #region Public Members
        public Sprite checkboxUnchecked;
        public Sprite checkboxChecked;
        public SpriteRenderer checkbox;
        public TMP_Text checkboxText;
        #endregion

        #region getter/setters

        public RateYesNoPromptModel RateYesNoModel
        {
            get { return (RateYesNoPromptModel) model; }
        }
        #endregion

        #region systems functions

        public override void Initialize()
        {
            base.Initialize();
            checkboxText.text = RateYesNoModel.checkBoxMessage;
        }
        
        #endregion
        
        // Button callbacks
        #region button Members
        public void OnCheckboxToggle()
        {
            // The model's flag is the source of truth, and the sprite is derived from it.
            RateYesNoModel.checkBoxChecked = !RateYesNoModel.checkBoxChecked;
            if (RateYesNoModel.checkBoxChecked)
            {
                checkbox.sprite = checkboxChecked;
            }
            else
            {
                checkbox.sprite = checkboxUnchecked;
            }
        }
        #endregion

        #region concrete SpawnableCanvasLogic functions

        protected override void OnPostDissapear()
        {
            base.OnPostDissapear();
            // Runs after base cleanup and removes the enclosing canvas.
            UIManager.Instance.DestroyCanvas(transform.parent.GetComponent<CanvasLogic>());
        }
        #endregion



    }
}
