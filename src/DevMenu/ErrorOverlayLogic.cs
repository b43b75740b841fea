/*
 * Fades a message in over 0.5s, holds it for 0.5s, fades it out over 0.3s, then destroys its own
 * GameObject. The animation is an iterator stepped once per Update instead of a started coroutine.
 * Calling ShowMessage again replaces any animation that is still running.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using Util.Tweens;

namespace DevMenu {

public class ErrorOverlayLogic : MonoBehaviour {

    public Text messageText;

	public CanvasGroup canvasGroupComponent;
	
	private IEnumerator anim;

    private void Awake() {
		canvasGroupComponent.alpha = 0f;
    }
    
    private void Start () {
	
	}
	
	private void Update () {
		if(anim != null && !anim.MoveNext()) {
			anim = null;
		}
	}

    public void ShowMessage(string message) {
		messageText.text = message;
        anim = AnimateMessage();
    }

	private IEnumerator AnimateMessage() {
		canvasGroupComponent.alpha = 0f;
		SequenceTweener tween = (new SequenceTweener(
			(new FloatTweener(0f, 1f, (value) => { canvasGroupComponent.alpha = value; } ))
				.SetDuration(0.5f),
			(new WaitTweener())
				.SetDuration(0.5f),
			(new FloatTweener(1f, 0f, (value) => { canvasGroupComponent.alpha = value; } ))
				.SetDuration(0.3f)
			));
		while(!tween.IsDone) {
			yield return null;
			tween.Update();
		}
		
		Destroy(this.gameObject);
	}

}

}
