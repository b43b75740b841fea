/*
 * Shows a pop-up telling the player their streak was lost, using the model's text or a translated
 * default. Tapping the background runs OnQuit, which starts the character's Finish trigger, the
 * outgoing info animation and a sound, then closes the dialog one second later. Once the dialog
 * has disappeared, the model's onFinishCallback is invoked.
 */
using UnityEngine;
using System.Collections;

using UnityEngine.SceneManagement;
using UnityEngine.Events;
using UnityEngine.UI;
using System.Collections.Generic;
using Util.Tweens;
using App;
using Game.Rewards;
using Game.UI;
using UnityEngine.EventSystems;
using System.Collections.Concurrent;
using Util;
using TMPro;
using App.UI;

namespace Game.UI {
    public class StreakLoseCanvasLogic : PopUpDialogLogic {

        public class StreakLoseModel : CanvasLogic.Model
        {
            public string dialogInfo;
            public bool waitForPlayerInput;
            public UnityAction onFinishCallback;
        }

        public StreakLoseModel Model
        {
            get { return (StreakLoseModel)model; }
        }

        public GameObject characterRoot;
        public Animator rootAnimator;
        public Button bgButton;
        public TMP_Text infoText;
        public bool clicked;

        void Awake()
        {
            // Registered in Awake rather than Initialize, so the background button is wired to
            // OnQuit once per instance.
            RegisterOnQuitTriggers(new UnityAction(OnQuit), this.bgButton);
        }
        
        public override void Initialize() {
            base.Initialize();
            clicked = false;
            // Only a null dialogInfo falls back to the translated "StreakLose" text; an empty
            // string is shown as given.
            if (Model.dialogInfo != null)
            {
                this.infoText.text = Model.dialogInfo;
            } else {
                this.infoText.text = StringUtility.Translate("StreakLose");
            }
        }

        private IEnumerator LateDissapear(float delay)
        {
            yield return new WaitForSeconds(delay);
            CloseDialog(PopUpDialogLogic.RetractBehaviour.FinishHim);
        }

        void OnQuit()
        {
            // The close waits one second so the Finish trigger and Info_Outgoing, which is
            // restarted from normalized time 0, can play before the dialog retracts.
            StartCoroutine(LateDissapear(1f));
            this.characterRoot.GetComponent<Animator>().SetTrigger("Finish");
            rootAnimator.Play("Info_Outgoing", 0, 0f);

            StaticGameData.FMODManager.TriggerEvent("event:/Tutorial/Streak_Lose_Disappear");
        }

        protected override void OnPostDissapear()
        {
            // Invoked without a null check, so the model must set onFinishCallback.
            Model.onFinishCallback();
        }

        protected override void OnPreAppear() {
			StaticGameData.FMODManager.TriggerEvent("event:/Tutorial/Streak_Lose_Appear");
        }
    }
}
