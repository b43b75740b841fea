/*
 * Gives buttons press feedback. A pointer going down, or coming back in while held, starts a 0.2 s
 * tween that scales the roots up or offsets them in z, and plays the FMOD click with UpDown set to
 * 1. Release inside, or leaving while held, plays the reverse with UpDown 0. isDown records
 * whether the down pose was played, which keeps down and up tweens paired. LateUpdate steps the
 * tween.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using Util.Tweens;

public class UIButtonFeedback: MonoBehaviour, IPointerDownHandler, IPointerUpHandler, IPointerEnterHandler, IPointerExitHandler
{
	[System.Serializable]
	public enum AnimationType { Scale, Depth, Tilt }

	public List<Transform> rootTransforms;
	/// <summary>
	/// These are filled in Awake in the same order as rootTransforms. Scale tweens multiply the
	/// stored x and y, and depth tweens add to the stored z.
	/// </summary>
	List<Vector3> initialScales;
	List<Vector3> initialPositions;

	public float maginification = 1.2f;
	Tweener clickTween;
	public bool forceInitPosition = false;

	bool pressed;
	bool inside;
	bool isDown;

	[FMODUnity.EventRef]
	public string soundEventName = "event:/UI/Generic_Button_Click";
	public App.FMODManager.ParamEventInstance fmodEvent;
	[SerializeField]
	public AnimationType animationType;

	public UnityAction OnLateUpdate;
	public float releaseValue = 0;

	void Awake()
	{
		// With no roots assigned, the button animates its own transform.
		if(rootTransforms.Count == 0)
		{
			rootTransforms = new List<Transform>();
			rootTransforms.Add(transform);
		}

		initialScales = new List<Vector3>();
		initialPositions = new List<Vector3>();
		for(int i = 0; i < rootTransforms.Count; ++i)
		{
			initialScales.Add(rootTransforms[i].localScale);
			initialPositions.Add(rootTransforms[i].localPosition);
		}
	}

	void LaterStart()
	{
	}

	public void OnPointerDown(PointerEventData eventData)
	{
		if(!pressed && !isDown)
		{
			clickTween = GetDownTweener();
		}
		pressed = true;
	}

	public void OnPointerUp(PointerEventData eventData)
	{
		// Plays the release only if the pointer is still over the button; a release outside leaves
		// isDown false, because OnPointerExit already played the up tween.
		if(inside && isDown)
		{
			clickTween = GetUpTweener();
		}
		pressed = false;
	}

	public void OnPointerEnter(PointerEventData eventData)
	{
		if(pressed && !isDown)
		{
			clickTween = GetDownTweener();
		}
		inside = true;
	}

	public void OnPointerExit(PointerEventData eventData)
	{
		if(pressed && isDown)
		{
			clickTween = GetUpTweener();
		}
		inside = false;
	}

	void SetRootTransformsScale(float s)
	{
		for(int i = 0; i < rootTransforms.Count; ++i)
		{
			var t = rootTransforms[i];
			var scal = initialScales[i];
			t.localScale = new Vector3(scal.x * s, scal.y * s, t.localScale.z);
		}
	}

	void SetRootTransformsPosition(float s)
	{
		for(int i = 0; i < rootTransforms.Count; ++i)
		{
			var t = rootTransforms[i];
			var scal = initialPositions[i];
			t.localPosition = new Vector3(t.localPosition.x, t.localPosition.y, scal.z + s);
		}
	}

	Tweener GetDownTweener()
	{
		releaseValue = 0.5f;
		fmodEvent = App.StaticGameData.FMODManager.GetEvent(soundEventName);
        if(fmodEvent != null)
		{
			var p = fmodEvent.SetParameter("UpDown", 1);
			if(p != null)
				p.Start();
		}

		// With forceInitPosition, the baseline is read again at each press, so the tween scales or
		// offsets from wherever the transforms are now.
		if(forceInitPosition)
		{
			for(int i = 0; i < rootTransforms.Count; ++i)
			{
				initialScales[i] = rootTransforms[i].localScale;
				initialPositions[i] = rootTransforms[i].localPosition;
			}
		}
		isDown = true;
		switch(animationType)
		{
			// Tilt has no case of its own and falls through to the scale animation.
			default:
			case AnimationType.Scale:
				return new FloatTweener(1.0f, maginification, s =>
				{
					SetRootTransformsScale(s);
				}).SetDuration(0.2f);
			case AnimationType.Depth:
				return new FloatTweener(0.0f, maginification, s =>
				{
					SetRootTransformsPosition(s);
				}).SetDuration(0.2f);
		}
	}

	Tweener GetUpTweener()
	{
        if (fmodEvent != null)
        {
			var p = fmodEvent.SetParameter("UpDown", 0);
			if(p != null)
				p.Start();
		}
		isDown = false;
		switch(animationType)
		{
			default:
			case AnimationType.Scale:
				return new FloatTweener(maginification, 1.0f, s =>
				{
					SetRootTransformsScale(s);
				}).SetDuration(0.2f).SetEasingCurve(Tweener.EasingCurve.OUT_BACK);
			case AnimationType.Depth:
				return new FloatTweener(maginification, 0.0f, s =>
				{
					SetRootTransformsPosition(s);
				}).SetDuration(0.2f);
		}
	}

	void LateUpdate()
	{
		if(clickTween != null)
		{
			clickTween.Update();
			if(clickTween.IsDone)
			{
				clickTween = null;
			}
		}

        // With forceInitPosition, the full pressed pose is set again every frame after the down
        // tween ends, until release clears isDown.
        if (isDown && clickTween == null && forceInitPosition)
		{
			switch(animationType)
			{
				default:
				case AnimationType.Scale:
					SetRootTransformsScale(maginification);
					break;
				case AnimationType.Depth:
					SetRootTransformsPosition(maginification);
					break;
			}
		}

		if(OnLateUpdate != null)
		{
			OnLateUpdate();
		}
		// Each press sets releaseValue to 0.5, and it decays by frame time to a floor of 0, so it
		// stays above 0 for about half a second after a press.
		releaseValue -= Time.deltaTime;
		if(releaseValue < 0.0f)
			releaseValue = 0.0f;
	}

	public bool IsPressed()
	{
		return pressed;
	}
}
