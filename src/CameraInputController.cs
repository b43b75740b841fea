/*
 * Drives a free-flying camera from keyboard and mouse each LateUpdate, and can pause the game
 * while camera control is on. Awake picks the camera and Start sets the initial flags and the
 * mobile scaling. LateUpdate then polls rotation, movement and FOV input, in that order. Mouse
 * input is gathered into a shared accumulated delta, which HandleCameraRotation drains over
 * several frames. ChangeControl and SetGamePause share controlOn and controlsPauseGame to decide
 * Time.timeScale. Movement and rotation use unscaled time, so they keep working while timeScale is
 * zero.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class CameraInputController : MonoBehaviour {

	public Camera targetCamera;
	/// <summary>
	/// Set by SetMouseLook and the Tab key; while it is false, CheckCameraRotationInput returns
	/// before reading the mouse.
	/// </summary>
	private bool mouseLookOn = false;
    /// <summary>
    /// Whether turning control on should also freeze Time.timeScale; Start forces it to true,
    /// overriding this initializer.
    /// </summary>
    private bool controlsPauseGame = false;
	private bool controlOn = true;
	private Button controlToggleButton;
	private Text camPosLabel;
	private Text camRotLabel;
	private Text helpTextLabel;
	private bool helpOn = false;
	
	/// <summary>
	/// Units per second for a normalized move direction, since HandleCameraMovement scales by
	/// unscaled frame time.
	/// </summary>
	private float movementSpeed = 1.0f;
	/// <summary>
	/// Multiplied by frame time to give the share of accMouseDelta applied each frame; at 40 and 60
	/// fps, about two thirds is applied per frame.
	/// </summary>
	private float rotationSpeed = 40.0f;
	private float mouseSensitivity = 1.0f;

    private CameraOnScreenControls onScreenControls;
	void Awake () {        
		// Falls back first to a Camera on this GameObject, then to Camera.main, so an unset field
		// still resolves when either exists.
		if (targetCamera == null) {
			targetCamera = GetComponent<Camera>();
			if (targetCamera == null) {
				targetCamera = Camera.main;
			}
		}

		GameObject debugMenuPrefab = null;
		if (debugMenuPrefab != null) {
			GameObject debugMenuGo = Instantiate(debugMenuPrefab) as GameObject;
			controlToggleButton = debugMenuGo.transform.Find("ControlToggle").GetComponent<Button>();
			controlToggleButton.onClick.AddListener(OnControlToggle);

			camPosLabel = debugMenuGo.transform.Find("CamPosLabel").GetComponent<Text>();
			camPosLabel.gameObject.SetActive(false);
			camRotLabel = debugMenuGo.transform.Find("CamRotLabel").GetComponent<Text>();
			camRotLabel.gameObject.SetActive(false);
			helpTextLabel = debugMenuGo.transform.Find("HelpLabel").GetComponent<Text>();
			helpTextLabel.gameObject.SetActive(false);
		}

        GameObject oscPrefab = null;
        if ( oscPrefab != null) {
            onScreenControls = Instantiate( oscPrefab).GetComponent<CameraOnScreenControls>();
            onScreenControls.OnChangePos += OnChangePos;
            onScreenControls.OnChangeFOV += OnChangeFOV;
            onScreenControls.OnChangeMouseLook += OnChangeMouseLook;
            onScreenControls.OnChangeGamePause += OnChangeGamePause;

            if (Application.isMobilePlatform) {
                Transform mouseLookXform = onScreenControls.transform.Find("MouseLookToggle");
                if (mouseLookXform != null) {
                    mouseLookXform.gameObject.SetActive(false);
                }
            }

            onScreenControls.gameObject.SetActive(false);
        }
    }

    public bool ControlOn { get { return controlOn; } }

	// Use this for initialization
	void Start () {
		// Control starts off and pause-on-control starts on, so the first ChangeControl(true)
		// freezes time at 0.
		controlOn = false;
		helpOn = false;
        controlsPauseGame = true;

		// mobile tweaks
		if (Application.isMobilePlatform) {
			mouseSensitivity *= 0.3f;
			rotationSpeed *= 0.5f;
		}
	}

    void SetMouseLook(bool mouseLookOn) {
        this.mouseLookOn = mouseLookOn;
    }

    /// <summary>
    /// The flag is always stored, but Time.timeScale is only touched while control is on; when
    /// control is off, the stored value takes effect at the next ChangeControl that turns control
    /// on.
    /// </summary>
    void SetGamePause(bool controlsPauseGame) {
        this.controlsPauseGame = controlsPauseGame;
        if (controlOn) {
            if (controlsPauseGame && Time.timeScale > 0) {
                Time.timeScale = 0;
            }
            if (!controlsPauseGame && Time.timeScale < 1) {
                Time.timeScale = 1;
            }
        }
    }

	void OnControlToggle() {
		ChangeControl(!controlOn);
	}

	void OnChangePos(Vector3 changeDir) {
		HandleCameraMovement(changeDir);
	}

	void OnChangeFOV(float FOV) {
		targetCamera.fieldOfView = FOV;
	}

    void OnChangeMouseLook(bool on) {
        SetMouseLook(on);
    }

    void OnChangeGamePause(bool controlsPauseGame) {
        SetGamePause(controlsPauseGame);
    }

	public void ChangeControl(bool controlOn) {
		// The work below runs only on an actual change, so repeated calls with the same value
		// leave the UI and Time.timeScale untouched.
		bool toggled = (this.controlOn != controlOn);
		this.controlOn = controlOn;

		if (toggled) {
			// The position, rotation and help labels are switched under the button check; the help
			// label stays hidden on mobile.
			if (controlToggleButton != null) {
				string strToggle = "Cam control: " + (this.controlOn ? "On" : "Off");
				controlToggleButton.GetComponentInChildren<Text>().text = strToggle;
				camPosLabel.gameObject.SetActive(this.controlOn);
				camRotLabel.gameObject.SetActive(this.controlOn);
	            if (!Application.isMobilePlatform) {
	                helpTextLabel.gameObject.SetActive(this.controlOn);
	            }
			}

			ShowOnScreenControls(this.controlOn);

            // Time is frozen only when control turns on with pausing enabled; turning control off
            // always restores timeScale to 1.
            if (this.controlOn && controlsPauseGame) {
                Time.timeScale = 0;
            }
            else {
                Time.timeScale = 1;
            }
		}
	}

    void ShowOnScreenControls(bool show) {
        if (onScreenControls != null) {
            onScreenControls.gameObject.SetActive(show);
        }
    }

	/// <summary>
	/// Runs after every Update of this frame, so camera changes made here are the last ones for the
	/// frame.
	/// </summary>
	void LateUpdate () {
		CheckCameraRotationInput();
		CheckCameraMovementInput();
		CheckFOVInput();

        // Tab is polled on release, so mouse look flips once per key press.
        if (Input.GetKeyUp(KeyCode.Tab)) {
            SetMouseLook(!mouseLookOn);
        }
	}

	/// <summary>
	/// True while a left press that began over UI is held; it suppresses rotation until the button
	/// is released.
	/// </summary>
	bool holdingUIElement;
	void CheckCameraRotationInput() {
        if (!mouseLookOn) {
            return;
        }

		// A press counts as over UI when IsScreenTouched returns false; on mobile, the press frame
		// itself never rotates.
		if (Input.GetMouseButtonDown(0)) {
			if (IsScreenTouched())
				holdingUIElement = false;
			else
				holdingUIElement = true;

            if (Application.isMobilePlatform) {
                return;
            }
		}

		if (Input.GetMouseButtonUp(0)) {
			holdingUIElement = false;
		}
		if (holdingUIElement == true)
			return;

		Vector2 mouseDelta = new Vector2(Input.GetAxis("Mouse X"), Input.GetAxis("Mouse Y"));
		// Scaled input is added to accMouseDelta rather than applied directly;
		// HandleCameraRotation then applies part of it each frame, which smooths the motion.
		accMouseDelta += mouseDelta * mouseSensitivity;

		HandleCameraRotation(mouseDelta);
	}

	/// <summary>
	/// Returns true only when neither the pointer nor any touch is over a UI object and the
	/// EventSystem has no current or first selected object; false means UI is in the way.
	/// </summary>
	bool IsScreenTouched() {
		EventSystem eventSystem = EventSystem.current;

		if (eventSystem.IsPointerOverGameObject()) {
			return false;
		}

		if (Application.isMobilePlatform) {
			foreach (var touch in Input.touches) {
				if (eventSystem.IsPointerOverGameObject(touch.fingerId)) {
					return false;
				}
			}
		}

		if (eventSystem.currentSelectedGameObject == null && eventSystem.firstSelectedGameObject == null) {
			return true;
		}

		return false;
	}

	Vector2 accMouseDelta;

	/// <summary>
	/// Computes finalDelta = accMouseDelta * rotationSpeed * unscaled frame time. For example, an
	/// accumulated (10, 0) at 40 and 0.01 s gives a 4 degree yaw and leaves (6, 0) for later
	/// frames. Pitch turns around the camera's right axis, and is kept only if the new forward
	/// stays more than about 8 degrees from straight up or down (|dot with up| &lt; 0.99). Yaw then
	/// turns around world up.
	/// </summary>
	void HandleCameraRotation(Vector2 mouseDelta) {
		Vector3 finalDir = targetCamera.transform.forward;

		Vector2 finalDelta = accMouseDelta * rotationSpeed * Time.unscaledDeltaTime;

		finalDir = Quaternion.AngleAxis(-finalDelta.y, targetCamera.transform.right) * targetCamera.transform.forward;

		float clamp = Vector3.Dot(finalDir, new Vector3(0.0f, 1.0f, 0.0f));
		if (Mathf.Abs(clamp) < 0.99f) {
			targetCamera.transform.forward = finalDir;
		}

		// Subtracted even when the clamp rejected the pitch, so the blocked part is dropped rather
		// than retried.
		accMouseDelta -= finalDelta;

		targetCamera.transform.forward = Quaternion.AngleAxis(finalDelta.x, new Vector3(0, 1, 0)) * targetCamera.transform.forward;
	}
	
	/// <summary>
	/// Later keys in each pair override earlier ones, so W with S moves back and A with D moves
	/// right. The vector is normalized so diagonals move at the same speed; for example, W+D gives
	/// (0.707, 0, 0.707).
	/// </summary>
	void CheckCameraMovementInput() {
		Vector3 changeDir = Vector3.zero;

		bool keyDown = false;

		if (Input.GetKey (KeyCode.W)) {
			changeDir.z = 1;
			keyDown = true;
		}
		
		if (Input.GetKey (KeyCode.S)) {			
			changeDir.z = -1;
			keyDown = true;
		}
		
		if (Input.GetKey (KeyCode.A)) {
			changeDir.x = -1;
			keyDown = true;
		}

		if (Input.GetKey (KeyCode.D)) {
			changeDir.x = 1;
			keyDown = true;
		}

		if (Input.GetKey (KeyCode.Q)) {
			changeDir.y = 1;
			keyDown = true;
		}
		
		if (Input.GetKey (KeyCode.E)) {
			changeDir.y = -1;
			keyDown = true;
		}

		if (keyDown) {
			HandleCameraMovement(changeDir.normalized);
		}
	}

	/// <summary>
	/// x and z follow the camera's right and forward vectors, so forward movement follows pitch,
	/// while y uses world up; unscaled time keeps movement working while timeScale is 0.
	/// </summary>
	void HandleCameraMovement(Vector3 changeDir) {
		Vector3 finalChange = Vector3.zero;
		Vector3 up = new Vector3 (0, 1, 0);
		Vector3 forward = targetCamera.transform.forward;
		finalChange = targetCamera.transform.right * changeDir.x + up * changeDir.y + forward * changeDir.z;
		targetCamera.transform.position = targetCamera.transform.position + finalChange * movementSpeed * Time.unscaledDeltaTime;
	}

	public void CheckFOVInput() {
		// -1 marks that no FOV key is held; when both keys are held, minus wins because it is
		// checked last. The result is clamped to 1..179 (179 plus one stays 179) and then passed
		// to the on-screen slider if one exists.
		float newFOV = -1;
		
		if (Input.GetKey(KeyCode.Plus) || Input.GetKey(KeyCode.KeypadPlus)) {
			newFOV = targetCamera.fieldOfView + 1;
		}
		if (Input.GetKey(KeyCode.Minus) || Input.GetKey(KeyCode.KeypadMinus)) {
			newFOV = targetCamera.fieldOfView - 1;
		}

		if (newFOV != -1) {
			newFOV = Mathf.Clamp(newFOV, 1, 179);
			if (onScreenControls != null) {
				onScreenControls.UpdateFOVSlider(newFOV);
			}
		}
	}

	public void CheckHelpInput() {
		if (Input.GetKeyUp(KeyCode.H)) {
			helpOn = !helpOn;

			if (!helpOn) {
				helpTextLabel.text = "Press H for help.";
			}
			else {					
				helpTextLabel.text = "F1/ESC : toggle camera control on/off\n";
				helpTextLabel.text += "W/A/S/D : move camera forward/back/left/right.\n";
				helpTextLabel.text += "Q/E : move camera up/down.\n";
				helpTextLabel.text += "+/- : increase/decrease camera's FOV.\n";
				helpTextLabel.text += "TAB : toggle mouse look on/off.\n";
				helpTextLabel.text += "H : toggle help on/off.\n";
			}
		}
	}
}
