/*
 * Links or unlinks Facebook from one button. While unlinked it connects, reloading level select
 * afterwards if that scene is active. While linked it logs out and then loads the title screen.
 * Update redraws the label, logo and button state every frame from the backend's link flag, and
 * pulses only while unlinked.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using TMPro;

public class SettingsFBLoginButton: MonoBehaviour
{
	public Button connectButton;
	public Util.Pulsation animation;
	public GameObject fbLogo;
	public TMP_Text loginText;

	//Keep the disconnect button usable while the account is linked
	public bool showDisconnectButton = true;

	bool currentState;

	public SettingsFBLoginButton()
	{
	}

	void Awake()
	{
		connectButton.onClick.AddListener(OnClick);

		Init();
	}

	void Init()
	{
		SettingsComponent<bool> component = GetComponent<SettingsComponent<bool>>();
		if(component != null)
		{
			currentState = component.GetInitialValue();
		}
		else
		{
			currentState = false;
		}
	}

	void OnClick()
	{
		if(!Backend.BackEndController.IsFacebookLinked)
		{
			if(SceneManager.GetActiveScene().name.Equals("LevelSelectMain"))
			{
				ADConnectionManager.Connect(() =>
				{
					LevelSelect.LevelSelectLogic.Get().ForceReloadLevelSelect();
				});
			}
			else
			{
				ADConnectionManager.Connect(null);
			}
		}
		else
		{
			ADConnectionManager.LogoutFromFacebook(() =>
			{
				Street.TitleScreen.initialTitleScreenAccess = true;
				ADConnectionManager.LoadTitleScreen();
			});
		}
	}

	void Update()
	{
		// When showDisconnectButton is off and the account is linked, the label is cleared, the
		// logo is hidden and the button component is disabled, so no logout is offered.
		if(!showDisconnectButton && Backend.BackEndController.IsFacebookLinked)
		{
			if(loginText != null)
			{
				loginText.text = string.Empty;
			}

			connectButton.enabled = false;

			if(fbLogo != null)
			{
				fbLogo.SetActive(false);
			}
		}
		else
		{
			if(loginText != null)
			{
				loginText.text = Backend.BackEndController.IsFacebookLinked ? StringUtility.Translate("SettingsDisconnectFacebook") : StringUtility.Translate("SettingsConnectFacebook");
			}
			connectButton.enabled = true;

			if(fbLogo != null)
			{
				fbLogo.SetActive(true);
			}
		}

		animation.play = !Backend.BackEndController.IsFacebookLinked;
	}

	void OnEnable()
	{
		Init();
	}
}
