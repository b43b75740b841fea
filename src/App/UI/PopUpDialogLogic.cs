/*
 * Base for pop-up dialogs whose appear and disappear sequences run as coroutines wrapped in an
 * UninterruptibleAnimation, advanced by Update. Initialize disables interaction and starts
 * AppearAnimation. That coroutine plays the tweeners, registers OnQuit as a go-back listener and
 * enables interaction when done. Buttons and go-back both route to OnQuit, which runs the custom
 * onQuit or CloseDialog once, guarded by quitExecuted. CloseDialog translates RetractBehaviour
 * flags into DisappearAnimation arguments. Subclasses must supply OnPreAppear and OnPostDissapear.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using App.UI;
using Debug = UnityEngine.Debug;
using Util;
using Util.Tweens;

#pragma warning disable 0414

namespace App.UI
{
public abstract class PopUpDialogLogic : BaseDialogLogic
{
    /// <summary>
    /// Bit flags: All is 15, covering the four single bits. WaitForIt is 5 (Transform and Sound),
    /// FinishHim is 10 (Fade and Terminate), and AllButFade is 13.
    /// </summary>
    public enum RetractBehaviour : uint
    {
		None = 0,
		Transform = 1 << 0,
		Fade = 1 << 1,
		Sound = 1 << 2,
		Terminate = 1 << 3,
		All = (1 << 4) - 1,
        WaitForIt = Transform | Sound,
        FinishHim = Fade | Terminate,
        AllButFade = All & ~Fade
    }

    public GameObject dimPlane;
	public GameObject mainPanel;
    public Animator animatorComponent;
    public bool dontDim;

	/// <summary>
	/// CloseDialog replaces this, so a disappear sequence supersedes any appear sequence still
	/// running.
	/// </summary>
	UninterruptibleAnimation anim;

    // For customizing the time taken for dialogs to dissappear
    Tweener disappearTweener;

    UnityAction onQuit = null;  // Delegate to be called onQuit. By default triggers a closeDialog animation. Should be overwritten in the OnLoad
    /// <summary>
    /// Stops OnQuit from acting twice. Both Init methods reset it for reuse.
    /// </summary>
    bool quitExecuted = false;
    /// <summary>
    /// When true, AppearAnimation registers the go-back listener. When false,
    /// RegisterOnQuitTriggers registers it at once.
    /// </summary>
    public bool registerOnAppear = true;

    public UnityAction OnClosed = null;

	protected PopUpDialogLogic()
	{
	}

	public override void Initialize()
	{
		base.Initialize();
		InitWithAnimation (new UninterruptibleAnimation(this, AppearAnimation()));
	}

	protected void InitWithAnimation(UninterruptibleAnimation animation)
	{
		GetComponent<GraphicRaycaster> ().enabled = true;
		// Input stays disabled until AppearAnimation finishes.
		GetComponent<CanvasGroup>().interactable = false;

		anim = animation;
        quitExecuted = false;
        registerOnAppear = true;
	}

    /// <summary>
    /// A disappear tweener given here is used by DisappearAnimation in place of the one built from
    /// UIManager.
    /// </summary>
    protected void InitWithAnimations(UninterruptibleAnimation appearAnimation, Tweener disapperTweener)
    {
        GetComponent<GraphicRaycaster>().enabled = true;
        GetComponent<CanvasGroup>().interactable = false;

        anim = appearAnimation;
        disappearTweener = disapperTweener;
        quitExecuted = false;
        registerOnAppear = true;
    }


    public override void Update()
	{
		base.Update();
		if (anim != null)
			anim.Update ();
	}

	IEnumerator AppearAnimation()
	{
		OnPreAppear ();
		// Brings canvas layout up to date before the panel is shown and the tweeners are built.
		Canvas.ForceUpdateCanvases();

		if (mainPanel != null)
		{
			mainPanel.gameObject.SetActive (true);
		}
		
		Tweener waitTweener = UIManager.Instance.GetInputUnlockTweener(GetComponent<CanvasGroup>(), animatorComponent);

		Tweener appearTweener;
		
		// Without dimming, only the input-unlock tweener runs, and neither the panel nor the dim
		// plane is animated in.
		if (dontDim)
		{
		    appearTweener = waitTweener;
		}
		else
		{
		    Tweener appearDialogTweener = (mainPanel != null) ? UIManager.Instance.GetAppearTweener(mainPanel, dimPlane) : UIManager.Instance.GetAppearTweener(dimPlane);
		    appearTweener = new MultiTweener(waitTweener, appearDialogTweener);
		}

	    if (registerOnAppear)
	    {
	        UIManager.Instance.RegisterGoBackListener(OnQuit);
	    }

		// Yielding first means the tweener's first Update happens on the frame after the coroutine
		// starts.
		while (!appearTweener.IsDone)
		{
			yield return null;
			appearTweener.Update();
		}

        GetComponent<CanvasGroup>().interactable = true;
        GetComponent<GraphicRaycaster>().enabled = true;

        OnPostAppear();
	}

    IEnumerator DisappearAnimation(bool isMain = true, bool isDim = true, bool isSound = true, bool isTerminal = true)
    {
        OnPreDissapear();
        // Only a terminating close marks the quit as done and drops the go-back listener. A
        // partial retract keeps the dialog answerable.
        if (isTerminal)
        {
            quitExecuted = true;
            GetComponent<CanvasGroup>().interactable = false;
            UIManager.Instance.UnregisterGoBackListener(OnQuit);
        }

        Tweener dialogTween = disappearTweener; 
        // The raycaster-disabling finish callback is attached only to this generated tween, not to
        // a custom disappearTweener.
        if (dialogTween == null)
            dialogTween = UIManager.Instance.GetDisappearTweener(isMain ? mainPanel : null, (isDim && !dontDim) ? dimPlane : null, isSound).SetOnFinish( ()=>
            {
				if (isDim)
				{
					GetComponent<GraphicRaycaster>().enabled = false;
				}
			});
        
        while (!dialogTween.IsDone)
        {
            yield return null;
            dialogTween.Update();
        }

        if (isTerminal)
        {
            OnPostDissapear();
        }

        if (mainPanel)  // Dialog is still initializing, thus being destroyed
            mainPanel.gameObject.SetActive(false);

        if (OnClosed != null)
            OnClosed();
    }

	protected void CloseDialog(RetractBehaviour flags = RetractBehaviour.All)
	{
		// For example, WaitForIt (5) gives isMain and isSound true, but isDim and isTerminate
		// false. The panel retracts with sound, the dim plane stays, and OnPostDissapear is
		// skipped.
		bool isMain = (flags & RetractBehaviour.Transform) == RetractBehaviour.Transform;
		bool isDim = (flags & RetractBehaviour.Fade) == RetractBehaviour.Fade;
		bool isSound = (flags & RetractBehaviour.Sound) == RetractBehaviour.Sound;
        bool isTerminate = (flags & RetractBehaviour.Terminate) == RetractBehaviour.Terminate;

		anim = new UninterruptibleAnimation(this, DisappearAnimation(isMain, isDim, isSound, isTerminate));
	}
	
	protected void RegisterOnQuitTriggers(UnityAction onQuit, params Button[] buttons)
	{
        this.onQuit = onQuit;  // OnQuitListeners
        if (onQuit != null)
        {
            RegisterOnQuitTriggers(buttons);
        }
	}

    protected void RegisterOnQuitTriggers(params Button[] buttons)
    {
	    foreach (Button button in buttons)
		{
            // Existing listeners are cleared, so OnQuit ends up as the only click handler on each
            // button.
            button.onClick.RemoveAllListeners();
            button.onClick.AddListener(OnQuit);
		}

        if (!registerOnAppear)
        {
            UIManager.Instance.RegisterGoBackListener(OnQuit);
        }
    }

    public void BlockGoBack()
    {
        UIManager.Instance.GoBackBlocked = true;
    }

    public void UnblockGoBack()
    {
        UIManager.Instance.GoBackBlocked = false;
    }

    protected void OnQuit()
    {
        // A quit request while GoBackBlocked is set is dropped entirely rather than deferred.
        if (!quitExecuted && !UIManager.Instance.GoBackBlocked)
        {
            if (onQuit != null)
            {
                onQuit();
            }
            else
            {
                CloseDialog();
            }
            // These run after onQuit or CloseDialog. That blocks further quits, disables input and
            // removes the go-back listener.
            quitExecuted = true;
            GetComponent<CanvasGroup>().interactable = false;
            UIManager.Instance.UnregisterGoBackListener(OnQuit);
        }
    }

    protected virtual void OnPostAppear() { }
    protected abstract void OnPreAppear();
    protected virtual void OnPreDissapear() { }
    protected abstract void OnPostDissapear();
}
}
