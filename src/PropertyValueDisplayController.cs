/*
 * Shows a house's property value as text and as a fill bar that marks how far the value sits
 * inside its price tier. Awake fills both from the player's own progress data, and
 * SetCurrentPropertyValue replaces them for any other house. The display's local position follows
 * the device orientation through a UIManager callback that Start subscribes and OnDestroy removes.
 */
using System.Globalization;
using UnityEngine;
using TMPro;

public class PropertyValueDisplayController : MonoBehaviour
{
    public Transform fillTransform = null;
    public Transform fillBar = null;
    public Vector3 portraitXform;
    public Vector3 landscapeXform;
    public TMP_Text propertyDisplay = null;
    public Transform propertyDisplayTransform = null;
    public Transform houseIcon = null;

    private int currentPropertyValue;

    /// <summary>
    /// A display that never receives SetCurrentPropertyValue keeps showing the player's own value.
    /// </summary>
    private void Awake()
    {
        currentPropertyValue = App.StaticGameData.CurrentProgressData.PropertyValue;
        propertyDisplay.text = FormatPropertyValue(currentPropertyValue);
        FormatFillBar(currentPropertyValue);
    }

    public int CurrentPropertyValue
    {
        get {return currentPropertyValue;}
    }

    private void Start()
    {
        App.UI.UIManager.Instance.OnOrientationChangeCallback += OnOrientationChange;
        OnOrientationChange();
    }

    private void OnDestroy()
    {
        App.UI.UIManager.Instance.OnOrientationChangeCallback -= OnOrientationChange;
    }

	/// <summary>
	/// Any orientation other than the four checked here, such as face up, leaves the position
	/// unchanged.
	/// </summary>
	private void OnOrientationChange()
	{
        if (gameObject != null)
        {
            if (App.UI.UIManager.Instance.CurrentOrientation == DeviceOrientation.Portrait)
            {
                gameObject.transform.localPosition = portraitXform;
            }
            else if (App.UI.UIManager.Instance.CurrentOrientation == DeviceOrientation.LandscapeLeft)
            {
                gameObject.transform.localPosition = landscapeXform;
            }
            else if (App.UI.UIManager.Instance.CurrentOrientation == DeviceOrientation.LandscapeRight)
            {
                gameObject.transform.localPosition = landscapeXform;
            }
            else if (App.UI.UIManager.Instance.CurrentOrientation == DeviceOrientation.PortraitUpsideDown)
            {
                gameObject.transform.localPosition = portraitXform;
            }
        }
	}
	
    public void DeactivateHouseIcon()
    {
        houseIcon.gameObject.active = false;
        fillBar.gameObject.active = false;
        // The text moves half a unit to the left on every call, so a second call moves it again.
        propertyDisplayTransform.transform.localPosition -= propertyDisplayTransform.transform.right * 0.5f;
    }

    public void SetCurrentPropertyValue(int value)
    {
        currentPropertyValue = value;
        propertyDisplay.text = FormatPropertyValue(currentPropertyValue);
        FormatFillBar(currentPropertyValue);
    }

    private string FormatPropertyValue(int propertyValue)
    {
        string formattedPropertyValue = "$ ";
        NumberFormatInfo n = new NumberFormatInfo();
        n.NumberGroupSeparator = " ";
        n.NumberDecimalDigits = 0;
        // The "n" format with a space separator and no decimals turns 1234567 into "1 234 567", so
        // the text reads "$ 1 234 567".
        formattedPropertyValue += propertyValue.ToString("n", n);
        return formattedPropertyValue;
    }

    private void FormatFillBar(int propertyValue)
    {
        int[] tierValues = {0, 300000, 1000000, 2500000, 4000000, 5000000};
        float ratio = 1.0f;
        // The first tier bound above the value decides the ratio: 650000 sits between 300000 and
        // 1000000, giving 350000 / 700000 = 0.5. A value of 5000000 or more matches no bound and
        // keeps a full bar of 1.0.
        for (int i = 1; i < 6; i ++)
        {
            if (propertyValue < tierValues[i])
            {
                ratio = ((float)(propertyValue - tierValues[i - 1])) / (tierValues[i] - tierValues[i - 1]);
                break;
            }
        }
        fillTransform.localScale = new Vector3(ratio, 1.2f, 1.0f);
    }
}
