/*
 * Cycles through a list of icons with two buttons, wrapping at both ends, and reports each new
 * index to an int settings component on the same object. Two image slots take turns: the shown one
 * fades and slides out while the spare, loaded with the next icon, fades and slides in. When that
 * sequence ends the references swap. Update steps the running tween, and Init reloads the index on
 * wake and every enable.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Util.Tweens;

public class SettingsCarousel: MonoBehaviour
{
	public List<Sprite> iconList;
	public Button incButton;
	public Button decButton;
	public Image imageSlot;
	public Image auxImageSlot;

	/// <summary>
	/// Indexes iconList directly in Init; it stays 0 when no settings component supplies a value,
	/// so it has to be within the list's range.
	/// </summary>
	int currentIndex;

	Tweener switchPanelAnim;

	public SettingsCarousel()
	{
	}

	void Awake()
	{
		incButton.onClick.AddListener(OnIncrease);
		decButton.onClick.AddListener(OnDecrease);

		Init();
	}

	void Init()
	{
		SettingsComponent<int> component = GetComponent<SettingsComponent<int>>();
		if(component != null)
		{
			currentIndex = component.GetInitialValue();
		}
		imageSlot.sprite = iconList[currentIndex];

		// Puts the spare slot under the same parent with the same size, position, rotation and
		// scale, so the incoming icon lands exactly over the shown one; alpha 0 keeps it hidden
		// until a swap.
		auxImageSlot.transform.SetParent(imageSlot.transform.parent);
		auxImageSlot.rectTransform.sizeDelta = imageSlot.rectTransform.sizeDelta;
		auxImageSlot.rectTransform.position = imageSlot.rectTransform.position;
		auxImageSlot.rectTransform.rotation = imageSlot.rectTransform.rotation;
		auxImageSlot.transform.localScale = imageSlot.transform.localScale;
		ImageUtility.SetAlpha(auxImageSlot, 0.0f);
	}

	void OnIncrease()
	{
		// Wraps past the last icon: with 5 icons, index 4 becomes 0.
		if(currentIndex >= iconList.Count - 1)
		{
			currentIndex = 0;
		}
		else
		{
			currentIndex++;
		}

		// A press during a running swap still changes the index and reports it, and the icon shown
		// catches up when the swap ends.
		if(switchPanelAnim == null)
		{
			auxImageSlot.sprite = iconList[currentIndex];
			switchPanelAnim = AnimateSwitchPanel(imageSlot, auxImageSlot, 1.0f).SetOnFinish(() =>
			{
				// The swap makes the faded-in slot the shown one and the faded-out slot the spare
				// for the next press.
				Image tempImg = imageSlot;

				imageSlot = auxImageSlot;
				auxImageSlot = tempImg;
				imageSlot.sprite = iconList[currentIndex];

				switchPanelAnim = null;
			});
		}

		SettingsComponent<int> component = GetComponent<SettingsComponent<int>>();
		if(component != null)
		{
			component.OnChange(currentIndex);
		}
	}

	void OnDecrease()
	{
		// Wraps below the first icon: with 5 icons, index 0 becomes 4.
		if(currentIndex <= 0)
		{
			currentIndex = iconList.Count - 1;
		}
		else
		{
			currentIndex--;
		}

		if(switchPanelAnim == null)
		{
			auxImageSlot.sprite = iconList[currentIndex];
			switchPanelAnim = AnimateSwitchPanel(imageSlot, auxImageSlot, -1.0f).SetOnFinish(() =>
			{
				Image tempImg = imageSlot;

				imageSlot = auxImageSlot;
				auxImageSlot = tempImg;
				imageSlot.sprite = iconList[currentIndex];

				switchPanelAnim = null;
			});
		}

		SettingsComponent<int> component = GetComponent<SettingsComponent<int>>();
		if(component != null)
		{
			component.OnChange(currentIndex);
		}
	}

	/// <summary>
	/// Builds two 0.15 s stages. First, canvasA fades to 0 while sliding a third of its rect x
	/// against direction. Then canvasB, placed a third of its rect x along direction, fades to 1
	/// while sliding to the centre. For a centred 300-wide rect, x is -150, so with direction 1
	/// canvasB starts at -50 and canvasA exits to +50.
	/// </summary>
	Tweener AnimateSwitchPanel(Image canvasA, Image canvasB, float direction)
	{
		var canvasARect = ((RectTransform)canvasA.transform).rect;
		var canvasBRect = ((RectTransform)canvasB.transform).rect;

		Vector3 canvasAInitialPosition = Vector3.zero;
		canvasA.transform.localPosition = canvasAInitialPosition;

		Vector3 canvasBInitialPosition = new Vector3(canvasBRect.x / 3.0f * direction, 0.0f, 0.0f);
		canvasB.transform.localPosition = canvasBInitialPosition;

		SequenceTweener result = new SequenceTweener(new Tweener[]
		{
			new MultiTweener(new Tweener[]
			{
				new FloatTweener(1.0f, 0.0f, value =>
				{
					ImageUtility.SetAlpha(canvasA, value);
				}).SetDuration(0.15f),
				new LocalPositionTweener(canvasA.transform, new Vector3(canvasARect.x / 3.0f * -direction, 0.0f, 0.0f)).SetDuration(0.15f),
			}),
			new MultiTweener(new Tweener[]
			{
				new FloatTweener(0.0f, 1.0f, value =>
				{
					ImageUtility.SetAlpha(canvasB, value);
				}).SetDuration(0.15f),
				new LocalPositionTweener(canvasB.transform, Vector3.zero).SetDuration(0.15f),
			}),
		});

		return result;
	}

	void Update()
	{
		if(switchPanelAnim != null)
		{
			switchPanelAnim.Update();
		}
	}

	void OnEnable()
	{
		Init();
	}
}
