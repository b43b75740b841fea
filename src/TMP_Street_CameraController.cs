/*
 * Moves a Unity camera every frame from mouse or touch input. One-finger drags pan a look-at goal
 * across a plane, two-finger pinches scale the camera distance between a minimum and a maximum,
 * and quick horizontal flicks snap to neighbor positions that PopulateNeighborhood supplies.
 * Update calls ProcessInput, which feeds UpdateCameraPosition; that method keeps cameraLookAtGoal,
 * cameraGoal and currentRotation in step, and Update then eases the transform toward cameraGoal
 * inside the cameraBounds box. Orientation changes remap touch coordinates and tween an extra roll
 * into accelerometerRotation.
 */
using UnityEngine;
using Street;
using Util.Tweens;

public class TMP_Street_CameraController : MonoBehaviour
{
	public bool updateCamera = true;
	/// <summary>
	/// While this is below 0.8, Update copies the camera pose from camRefTransform instead of
	/// easing toward cameraGoal. Start resets it to zero.
	/// </summary>
	public float cameraLerp;

    public Transform camRefTransform;
    /// <summary>
    /// When set, ProcessInput treats every frame as a release. ProcessInput also sets it itself
    /// once the builder is up.
    /// </summary>
    public bool inputDisabled;
    public bool silenceSounds;

    public GameObject decorator;
    private bool lowerDecorator = false;
	
	public GameObject cameraPlane;
	public Camera mainCamera;

	/// <summary>
	/// The transform of this object defines a box spanning -0.5 to 0.5 on each local axis. The box
	/// clamps both the look-at goal and the camera position.
	/// </summary>
	public GameObject cameraBounds;
	
	/// <summary>
	/// Distance along cameraOffsetNormalized from the camera to its look-at point. A pinch scales
	/// it and clamps it to the min and max below.
	/// </summary>
	public float cameraDistance = 5.0f;
	public float cameraDistanceMin = 3.0f;
	public float cameraDistanceMax = 6.5f;
	/// <summary>
	/// Look-at point captured at startup, which ReturnHome restores.
	/// </summary>
	private Vector3 initialCameraLookAt;
	private Vector3 cameraLookAt = Vector3.zero;
	private Vector3 cameraLookAtGoal = Vector3.zero;
	/// <summary>
	/// The camera plane's forward, right and up axes, read once in InitializeCamera. Forward is the
	/// viewing offset, and right and up are the pan directions.
	/// </summary>
	private Vector3 cameraOffsetNormalized = Vector3.zero;
	private Vector3 cameraRightNormalized = Vector3.zero;
	private Vector3 cameraUpNormalized = Vector3.zero;
	
	/// <summary>
	/// One-shot request that the next UpdateCameraPosition call consumes. That call jumps the goals
	/// to cameraLookAt and clears the momentum.
	/// </summary>
	private bool bSnapCameraToAsset;
	private Vector3 cameraGoal = Vector3.zero;
	private Vector2 screenSize = new Vector2();
	private float camRotationInterpSpeed = 0.0f;
	private float camTranslationInterpSpeed = 0.0f;
	
	private Touch touch;
	private Touch touch1;
	private Touch touch2;
	/// <summary>
	/// Screen-pixel distance between the two fingers on the previous pinch frame.
	/// </summary>
	private float refPinchDistance = 0.0f;
	private bool bPinchZoom = false;
	
	private int cameraPlaneLayerMask = 0;
	private int UIPlaneLayerMask = 0;

	/// <summary>
	/// Viewport coordinates (0 to 1) after orientation remapping, not world positions.
	/// </summary>
	private Vector3 cameraPlaneTouchPoint = new Vector3(0.0f, 0.0f, 0.0f);
	private Vector3 previousCameraPlaneTouchPoint = new Vector3(0.0f, 0.0f, 0.0f);
	/// <summary>
	/// Momentum taken from the camera's last dragged movement. It is applied on the z axis only and
	/// decays by 5% each released frame.
	/// </summary>
	private Vector3 cameraDelta = new Vector3(0f, 0f, 0f);
	private Vector3 cameraMove = new Vector3(0f, 0f, 0f);
	private Vector3 cameraPreviousPosition = new Vector3(0f, 0f, 0f);
	/// <summary>
	/// Once two fingers are down, single-touch input is ignored until every finger is lifted.
	/// </summary>
	private bool bPinchZoomMode = false;
	
	/// <summary>
	/// initialRotation is the target rotation while released; currentRotation is slerped toward the
	/// target and composed into the final camera rotation.
	/// </summary>
	private Quaternion initialRotation;
	private Quaternion currentRotation;
	
	private Vector3 cameraParentTranslation;

    private float TotalAccelerationX = 0.0f;
    private float TotalAccelerationY = 0.0f;
    /// <summary>
    /// Euler angles multiplied last into the camera rotation, written by accelRotTweener through
    /// SetAccelRotation.
    /// </summary>
    public Vector3 accelerometerRotation;
    private Quaternion ambientCameraRotation;

    private Vector3Tweener accelRotTweener;


    private Quaternion targetRotation;
    private Vector2 touchDelta  = new Vector2(0.0f, 0.0f);
    private bool bReleased = true;
    private bool previousReleased = true;

    public Quaternion baseRotation;

    private Vector3 swipeStartPosition;
    private float swipeStartTime;
    /// <summary>
    /// The distance test compares against a squared magnitude in viewport units, so 0.02 means
    /// roughly 0.14 of the screen. A swipe must last under 0.25 s and drift vertically no more than
    /// 0.2.
    /// </summary>
    private float swipeMinDistance = 0.02f, swipeMaxTime = 0.25f, swipeVerticalThreshold = 0.2f;
    private bool swipePotential;

    public bool withinHomeBounds = true;
    /// <summary>
    /// Offset added to or subtracted from the camera z when asking for the next neighbor.
    /// </summary>
    private float swipePositionOffset = 0.5f;

    private static TMP_Street_CameraController instance;

    private Vector3 previousTransform;

    private Vector3 offset;

    private DecoratorLogic decoratorLogic;
    private float delta;
    private Vector3 cameraTouchTranslate;
	
	/// <summary>
	/// Assigned in Awake, so it is null before any Awake has run, and the most recently awakened
	/// controller wins.
	/// </summary>
	public static TMP_Street_CameraController Instance
	{
		get
		{
			return TMP_Street_CameraController.instance;
		}
	}

	private void Awake()
	{
		Debug.Log("TMP_Street_CameraController awake @" + Time.realtimeSinceStartup + "s");
		instance = this;
	}
    // Use this for initialization
    void Start()
	{
		Debug.Log("TMP_Street_CameraController start!");
			
		// Reads cameraPlane and mainCamera, so both must be assigned before Start.
		InitializeCamera();
		cameraLerp = 0.0f;
		
		cameraPlaneLayerMask = 1 << LayerMask.NameToLayer("CameraPlane");

		bPinchZoomMode = false;

        cameraParentTranslation = mainCamera.transform.position;

        // Zero-duration tween that the orientation handler replaces. Its callback writes
        // accelerometerRotation.
        accelRotTweener = new Vector3Tweener(accelerometerRotation, new Vector3(0f, 0f, 0f), SetAccelRotation);
        accelRotTweener.SetDuration(0f);

        // Calling the handler once after subscribing applies the current orientation immediately.
        // OnDestroy removes the subscription.
        App.UI.UIManager.Instance.OnOrientationChangeCallback += OnOrientationChange;
        OnOrientationChange();

        if (silenceSounds)
        {
            App.StaticGameData.FMODManager.SetMusicVolume(0f);
            App.StaticGameData.FMODManager.SetSFXVolume(0f);
        }
    }

    private void SetAccelRotation(Vector3 rotation)
    {
        accelerometerRotation = rotation;
    }
	
	private void OnDestroy()
    {
        App.UI.UIManager.Instance.OnOrientationChangeCallback -= OnOrientationChange;
    }

	/// <summary>
	/// Tells the decorator first, then builds a new 0.5 s exponential tween from the current
	/// rotation to a roll of 0, -90, 90 or 180 degrees for Portrait, LandscapeRight, LandscapeLeft
	/// or PortraitUpsideDown. Any other orientation keeps the existing tweener.
	/// </summary>
	private void OnOrientationChange()
    {
        decorator.GetComponent<DecoratorLogic>().OnOrientationChange();

        if (App.UI.UIManager.Instance.CurrentOrientation == DeviceOrientation.Portrait)
        {
            accelRotTweener = new Vector3Tweener(accelerometerRotation, new Vector3(0f, 0f, 0f), SetAccelRotation);
            accelRotTweener.SetEasingCurve(Tweener.EasingCurve.IN_OUT_EXPONENTIAL);
            accelRotTweener.SetDuration(0.5f);
        }
        else if (App.UI.UIManager.Instance.CurrentOrientation == DeviceOrientation.LandscapeRight)
        {
            accelRotTweener = new Vector3Tweener(accelerometerRotation, new Vector3(0f, 0f, -90f), SetAccelRotation);
            accelRotTweener.SetEasingCurve(Tweener.EasingCurve.IN_OUT_EXPONENTIAL);
            accelRotTweener.SetDuration(0.5f);
        }
        else if (App.UI.UIManager.Instance.CurrentOrientation == DeviceOrientation.LandscapeLeft)
        {
            accelRotTweener = new Vector3Tweener(accelerometerRotation, new Vector3(0f, 0f, 90f), SetAccelRotation);
            accelRotTweener.SetEasingCurve(Tweener.EasingCurve.IN_OUT_EXPONENTIAL);
            accelRotTweener.SetDuration(0.5f);
        }
        else if (App.UI.UIManager.Instance.CurrentOrientation == DeviceOrientation.PortraitUpsideDown)
        {
            accelRotTweener = new Vector3Tweener(accelerometerRotation, new Vector3(0f, 0f, 180f), SetAccelRotation);
            accelRotTweener.SetEasingCurve(Tweener.EasingCurve.IN_OUT_EXPONENTIAL);
            accelRotTweener.SetDuration(0.5f);
        }
    }

    /// <summary>
    /// The look-at point lies cameraDistance ahead of the camera. For example, a camera at
    /// (0,2,-10) with forward (0,0,1) and a distance of 5 looks at (0,2,-5). The
    /// UpdateCameraPosition call runs with bReleased true, and currentRotation is then overwritten
    /// from the transform.
    /// </summary>
    private void InitializeCamera()
	{
        cameraOffsetNormalized = cameraPlane.transform.forward;
        cameraRightNormalized = cameraPlane.transform.right;
        cameraUpNormalized = cameraPlane.transform.up;

        cameraGoal = mainCamera.transform.position;
		cameraLookAt = mainCamera.transform.position + (cameraOffsetNormalized * cameraDistance);
		cameraLookAtGoal = cameraLookAt;
        initialCameraLookAt = mainCamera.transform.position + (cameraOffsetNormalized * cameraDistance);
        
		bPinchZoom = false;
		bSnapCameraToAsset = false;
		camRotationInterpSpeed = 2.4f;
		camTranslationInterpSpeed = 10.0f;
        bReleased = true;
        
        UpdateCameraPosition(Vector2.zero);
		
		initialRotation = mainCamera.transform.rotation;
		currentRotation = mainCamera.transform.rotation;
	}

	public void Update ()
	{
        ProcessInput();

        if (accelRotTweener != null)
            accelRotTweener.Update();

        // Composes the camera rotation from the slerped rotation, baseRotation and the orientation
        // roll. The following branch replaces it while cameraLerp is below 0.8.
        mainCamera.transform.rotation = currentRotation * baseRotation * Quaternion.Euler(accelerometerRotation);

		if(cameraLerp < 0.8f)
		{
			// Keeps the goal cameraDistance ahead of where the camera was before it snaps to the
			// reference pose this frame.
			cameraLookAtGoal = mainCamera.transform.position + cameraDistance * cameraOffsetNormalized;
			mainCamera.transform.position = camRefTransform.position;
			mainCamera.transform.rotation = camRefTransform.rotation * Quaternion.Euler(accelerometerRotation);
		}
		else
		{
			// Moves toward cameraGoal at camTranslationInterpSpeed scaled by the frame time, then
			// keeps the result inside cameraBounds.
			mainCamera.transform.position = Util.GameMath.VInterpTo(mainCamera.transform.position, cameraGoal, Time.deltaTime, camTranslationInterpSpeed);
			mainCamera.transform.position = ClampWithinCameraBounds(mainCamera.transform.position);
		}

        CheckHomeBounds();
	}

    /// <summary>
    /// Checks this GameObject's z, not the camera's: |z| below 0.8 counts as home. The decorator
    /// button texture changes only on a crossing, so a z of 1.0 switches it off once and leaves it
    /// off while z stays out.
    /// </summary>
    private void CheckHomeBounds()
    {
        if (this.gameObject.transform.position.z >= 0.8f || this.gameObject.transform.position.z <= -0.8f)
        {
            if (withinHomeBounds)
            {

                if (DecoratorLogic.Instance.DecoratorOptionsButton != null)
                    DecoratorLogic.Instance.DecoratorOptionsButton.SetDecoratorButtonTexture(false);
            }
            withinHomeBounds = false;
        }

        else if (!withinHomeBounds)
        {
            if (DecoratorLogic.Instance.DecoratorOptionsButton != null)
                DecoratorLogic.Instance.DecoratorOptionsButton.SetDecoratorButtonTexture(true);
            withinHomeBounds = true;
        }
    }
	
	/// <summary>
	/// Takes effect on the next UpdateCameraPosition call, which moves the look-at goal and then
	/// the camera goal.
	/// </summary>
	public void ReturnHome()
	{
        bSnapCameraToAsset = true;
        cameraLookAt = initialCameraLookAt;
    }
	
	public void SnapCameraToTarget(Vector3 target)
	{
		bSnapCameraToAsset = true;
		// The target is a look-at point; the camera itself settles cameraDistance behind it.
		cameraLookAt = target;
	}

	public Quaternion GetStreetCameraControllerRotation()
	{
		return currentRotation;
	}

    private bool WithinDecoratorBounds(Vector3 touchPosition)
    {
        if (App.UI.UIManager.Instance.CurrentOrientation == DeviceOrientation.Portrait)
        {
        }
        else if (App.UI.UIManager.Instance.CurrentOrientation == DeviceOrientation.LandscapeRight)
        {
        }
        else if (App.UI.UIManager.Instance.CurrentOrientation == DeviceOrientation.LandscapeLeft)
        {
        }
        else if (App.UI.UIManager.Instance.CurrentOrientation == DeviceOrientation.PortraitUpsideDown)
        {
        }
        return false;
    }

    /// <summary>
    /// Converts screen pixels to viewport 0..1 and rotates the axes to match the upright device.
    /// For example, in LandscapeRight (0.2,0.7) becomes (0.7,0.8). Portrait and unlisted
    /// orientations pass through unchanged.
    /// </summary>
    private Vector3 ProcessSingleTouch(Vector3 touchPosition)
    {
        Vector3 processedTouch = mainCamera.ScreenToViewportPoint(touchPosition);

        switch(App.UI.UIManager.Instance.CurrentOrientation)
        {
            case DeviceOrientation.PortraitUpsideDown:
                processedTouch.x = 1.0f - processedTouch.x;
                processedTouch.y = 1.0f - processedTouch.y;
                break;
            case DeviceOrientation.LandscapeRight:
                float tempStorage = processedTouch.x;
                processedTouch.x = processedTouch.y;
                processedTouch.y = 1.0f - tempStorage;
                break;
            case DeviceOrientation.LandscapeLeft:
                tempStorage = processedTouch.x;
                processedTouch.x = 1.0f - processedTouch.y;
                processedTouch.y = tempStorage;
                break;
        }

        return processedTouch;
    }
	
	/// <summary>
	/// Takes one of three input paths: the editor mouse, one touch, or two touches. Any other state
	/// counts as a release. A release ends a drag, and a fast, mostly horizontal drag becomes a
	/// swipe.
	/// </summary>
	private void ProcessInput()
	{
        if (inputDisabled)
        {
            bReleased = true;
            UpdateCameraPosition(Vector2.zero);
            return;
        }

        // Once the builder is up, StreetCameraLogic is deactivated and inputDisabled is set, so
        // the disabled branch runs from the next frame.
        if (DecoratorLogic.Instance.bBuilderUp)
        {
            cameraPlaneTouchPoint = ProcessSingleTouch(Input.mousePosition);

            previousCameraPlaneTouchPoint = cameraPlaneTouchPoint;
            inputDisabled = true;
            StreetCameraLogic.Instance.gameObject.SetActive(false);
            return;
        }

        if (Application.platform == RuntimePlatform.WindowsEditor || Application.platform == RuntimePlatform.OSXEditor)
        {
            // EDITOR WORK AROUND FOR NO SUPPORT FOR SIMULATING MULTIPLE TOUCHES.
            if (Input.GetMouseButton(0))
            {
                cameraPlaneTouchPoint = ProcessSingleTouch(Input.mousePosition);
                // On the first frame of a press, previous equals current, so the delta is zero and
                // swipe timing starts here.
                if (bReleased)
                {
                    previousCameraPlaneTouchPoint = cameraPlaneTouchPoint;
                    swipeStartPosition = cameraPlaneTouchPoint;

                    swipePotential = true;
                    swipeStartTime = Time.time;
                }

                bReleased = false;
                // Deltas are in viewport units. UpdateCameraPosition subtracts them from the
                // look-at goal.
                touchDelta.x = (cameraPlaneTouchPoint.x - previousCameraPlaneTouchPoint.x);
                touchDelta.y = (cameraPlaneTouchPoint.y - previousCameraPlaneTouchPoint.y);

                if (Mathf.Abs(cameraPlaneTouchPoint.y - swipeStartPosition.y) > swipeVerticalThreshold)
                    swipePotential = false;

                UpdateCameraPosition(touchDelta);
                previousCameraPlaneTouchPoint = cameraPlaneTouchPoint;
            }
            else
            {
                if (!bReleased)
                {
                    // Example: a drag of 0.3 to the right in 0.1 s gives 0.09, which is above
                    // 0.02, so a positive x change calls SwipeLeft.
                    float deltaMag = (previousCameraPlaneTouchPoint - swipeStartPosition).sqrMagnitude;
                    float dt = Time.time - swipeStartTime;
                    if (dt < swipeMaxTime && swipePotential && deltaMag > swipeMinDistance)
                    {
                        float sign = Mathf.Sign(previousCameraPlaneTouchPoint.x - swipeStartPosition.x);
                        if (sign > 0)
                        {
                            // SWIPE LEFT
                            SwipeLeft();
                        }
                        else
                        {
                            // SWIPE RIGHT
                            SwipeRight();
                        }
                    }
                }

                bReleased = true;
                UpdateCameraPosition(Vector2.zero);
            }
        }
        else
        {
            if (Input.touchCount == 1)
            {
                if (bPinchZoomMode)
                    return;

                touch = Input.GetTouch(0);

                // Began, Stationary and Moved count as holding. Ended and Canceled fall through to
                // the release logic.
                if (touch.phase == TouchPhase.Began || touch.phase == TouchPhase.Stationary || touch.phase == TouchPhase.Moved)
                {
                    cameraPlaneTouchPoint = ProcessSingleTouch(touch.position);
                    if (bReleased)
                    {
                        previousCameraPlaneTouchPoint = cameraPlaneTouchPoint;
                        swipeStartPosition = cameraPlaneTouchPoint;

                        swipePotential = true;
                        swipeStartTime = Time.time;
                    }

                    bReleased = false;
                    touchDelta.x = (cameraPlaneTouchPoint.x - previousCameraPlaneTouchPoint.x);
                    touchDelta.y = (cameraPlaneTouchPoint.y - previousCameraPlaneTouchPoint.y);

                    if (Mathf.Abs(cameraPlaneTouchPoint.y - swipeStartPosition.y) > swipeVerticalThreshold)
                        swipePotential = false;

                    UpdateCameraPosition(touchDelta);
                    previousCameraPlaneTouchPoint = cameraPlaneTouchPoint;
                }

                else
                {
                    if (!bReleased)
                    {
                        float deltaMag = (previousCameraPlaneTouchPoint - swipeStartPosition).sqrMagnitude;
                        float dt = Time.time - swipeStartTime;
                        if (dt < swipeMaxTime && swipePotential && deltaMag > swipeMinDistance)
                        {
                            float sign = Mathf.Sign(previousCameraPlaneTouchPoint.x - swipeStartPosition.x);
                            if (sign > 0)
                            {
                                // SWIPE LEFT
                                SwipeLeft();
                            }
                            else
                            {
                                // SWIPE RIGHT
                                SwipeRight();
                            }
                        }
                    }

                    bReleased = true;
                    UpdateCameraPosition(Vector2.zero);
                }
            }

            else if (Input.touchCount == 2)
            {
                //First time pinchzooming
                bPinchZoomMode = true;

                touch1 = Input.GetTouch(0);
                touch2 = Input.GetTouch(1);

                if (touch1.phase == TouchPhase.Began || touch2.phase == TouchPhase.Began)
                {
                    // A new finger resets the reference so the first Moved frame scales from this
                    // spacing.
                    refPinchDistance = (touch1.position - touch2.position).magnitude;
                    bReleased = false;
                    bPinchZoom = true;
                }

                else if (touch1.phase == TouchPhase.Moved || touch2.phase == TouchPhase.Moved)
                {
                    // Re-bases if a release happened while both fingers stayed down.
                    if (bReleased)
                        refPinchDistance = (touch1.position - touch2.position).magnitude;

                    bReleased = false;
                    float pinchDistance = (touch1.position - touch2.position).magnitude;

                    // The ratio is old spacing over new spacing. Spreading from 100 to 125 px
                    // gives 0.8, so a distance of 5 becomes 4; the result is then clamped to
                    // 3..6.5.
                    float delta = (refPinchDistance / pinchDistance);

                    cameraDistance = (cameraDistance * delta);

                    if (cameraDistance > cameraDistanceMax)
                        cameraDistance = cameraDistanceMax;
                    else if (cameraDistance < cameraDistanceMin)
                        cameraDistance = cameraDistanceMin;

                    UpdateCameraPosition(Vector2.zero);

                    // Re-basing makes each frame scale only by that frame's change in spacing.
                    refPinchDistance = pinchDistance;
                }

                else
                {
                    // Clearing the flag before the call means a pending snap is dropped rather
                    // than applied.
                    bSnapCameraToAsset = false;
                    bReleased = true;
                    UpdateCameraPosition(Vector2.zero);
                }
            }
            else
            {
                // Zero fingers, or three or more, end the gesture and leave pinch mode.
                if (!bReleased)
                {
                    float deltaMag = (previousCameraPlaneTouchPoint - swipeStartPosition).sqrMagnitude;
                    float dt = Time.time - swipeStartTime;
                    if (dt < swipeMaxTime && swipePotential && deltaMag > swipeMinDistance)
                    {
                        float sign = Mathf.Sign(previousCameraPlaneTouchPoint.x - swipeStartPosition.x);
                        if (sign > 0)
                        {
                            // SWIPE LEFT
                            SwipeLeft();
                        }
                        else
                        {
                            // SWIPE RIGHT
                            SwipeRight();
                        }
                    }
                }
                bReleased = true;
                UpdateCameraPosition(Vector2.zero);
                bPinchZoomMode = false;
            }
        }
    }

    /// <summary>
    /// True when the camera z plus 0.5 exceeds the far-left neighbor's z. For example, a far-left z
    /// of 10 and a camera z of 9.6 gives 10.1, which is above 10, so it returns true.
    /// </summary>
    public bool AtNeighborhoodLeft()
    {
        Vector3 farLeftPosition = PopulateNeighborhood.Instance.GetFarLeftNeighborPosition();

        if (mainCamera.transform.position.z + swipePositionOffset > farLeftPosition.z)
        {
            return true;
        }
        else
            return false;
    }

    /// <summary>
    /// Mirror of AtNeighborhoodLeft: true when the camera z minus 0.5 is below the far-right
    /// neighbor's z.
    /// </summary>
    public bool AtNeighborhoodRight()
    {
        Vector3 farRightPosition = PopulateNeighborhood.Instance.GetFarRightNeighborPosition();

        if (mainCamera.transform.position.z - swipePositionOffset < farRightPosition.z)
        {
            return true;
        }
        else
            return false;
    }

    /// <summary>
    /// Snaps only if the returned neighbor lies at a greater z. The target keeps the camera's x and
    /// y, takes the neighbor's z, and is pushed forward by cameraDistance so it becomes a look-at
    /// point.
    /// </summary>
    public void SwipeLeft()
    {
        Vector3 cameraTarget = PopulateNeighborhood.Instance.GetLeftNeighborPosition(mainCamera.transform.position.z + swipePositionOffset);
        
        if (cameraTarget.z > mainCamera.transform.position.z)
        {
            cameraTarget = new Vector3(mainCamera.transform.position.x, mainCamera.transform.position.y, cameraTarget.z) + (cameraOffsetNormalized * cameraDistance);
            SnapCameraToTarget(cameraTarget);
        }
    }

    public void SwipeRight()
    {
        Vector3 cameraTarget = PopulateNeighborhood.Instance.GetRightNeighborPosition(mainCamera.transform.position.z - swipePositionOffset);
       
        if (cameraTarget.z < mainCamera.transform.position.z)
        {
            cameraTarget = new Vector3(mainCamera.transform.position.x, mainCamera.transform.position.y, cameraTarget.z) + (cameraOffsetNormalized * cameraDistance);
            SnapCameraToTarget(cameraTarget);
        }
    }

    public void CenterOnTarget(Vector3 cameraTarget)
    {
        // Same conversion as the swipes, but with no direction check.
        cameraTarget = new Vector3(mainCamera.transform.position.x, mainCamera.transform.position.y, cameraTarget.z) + (cameraOffsetNormalized * cameraDistance);
        SnapCameraToTarget(cameraTarget);
    }
	
	/// <summary>
	/// Branches in priority order: a pending snap, disabled input, released (momentum and distance
	/// easing), then dragging (pan). All branches then clamp the goal, derive cameraGoal and step
	/// the rotation.
	/// </summary>
	private void UpdateCameraPosition(Vector2 deltaPosition)
	{
		if(bSnapCameraToAsset)
		{
			cameraLookAtGoal = cameraLookAt;
			cameraGoal = cameraLookAtGoal - (cameraDistance * cameraOffsetNormalized);
			bSnapCameraToAsset = false;
			// Zeroing the momentum keeps the camera from drifting after a snap.
			cameraDelta = Vector3.zero;
		}
		else if(inputDisabled)
		{
			// input disabled!
		}
		else if(bReleased)
		{
			if(previousReleased == false)
			{
				// On the first released frame, the momentum becomes the camera's movement since
				// the last dragged frame.
				cameraDelta = (mainCamera.transform.position - cameraPreviousPosition);
			}
			
			// A distance at or beyond a limit eases to that limit at rate 8.
			if(cameraDistance <= cameraDistanceMin)
			{
				cameraDistance = Util.GameMath.FInterpTo(cameraDistance, cameraDistanceMin, Time.deltaTime, 8.0f);
			}
			else if(cameraDistance >= cameraDistanceMax)
			{
				cameraDistance = Util.GameMath.FInterpTo(cameraDistance, cameraDistanceMax, Time.deltaTime, 8.0f);
			}
			
			cameraLookAtGoal.z += cameraDelta.z;
			// Decay example: 0.1, then 0.095, then 0.09025 over the following frames.
			cameraDelta *= 0.95f;
		}
		else
		{
			// The drag maps to movement along the plane's right and up axes.
			cameraTouchTranslate = deltaPosition.x * cameraRightNormalized;
			cameraTouchTranslate =  cameraTouchTranslate + (deltaPosition.y * cameraUpNormalized);
            cameraLookAtGoal -= cameraTouchTranslate;
		}

        cameraLookAtGoal = ClampWithinCameraBounds(cameraLookAtGoal);
        
		cameraLookAt = cameraLookAtGoal;
		cameraGoal = cameraLookAt - (cameraDistance * cameraOffsetNormalized);
        
		// The x and y components come from the viewing offset; z is the goal's lead over the
		// camera times 2.2, so panning turns the view toward the motion. A lead of 1 gives 2.2.
		Vector3 lookAtVector = new Vector3((cameraDistance * cameraOffsetNormalized.x), (cameraDistance * cameraOffsetNormalized.y), (cameraLookAtGoal.z - mainCamera.transform.position.z)*2.2f);
		
		if(bReleased)
		{
			targetRotation = initialRotation;
		}
		else
		{
			targetRotation = Quaternion.LookRotation(lookAtVector, cameraUpNormalized);
			// Recorded each dragged frame so the release frame can measure momentum.
			cameraPreviousPosition = mainCamera.transform.position;
		}
		
		previousReleased = bReleased;
        // The slerp factor is deltaTime times 2.4, about 0.04 per frame at 60 fps.
        currentRotation = Quaternion.Slerp(currentRotation, targetRotation, Time.deltaTime * camRotationInterpSpeed);
    }


	
	/// <summary>
	/// Moves the point into cameraBounds' local space, clamps each axis to ±0.5, and maps it back.
	/// For example, local (0.8,0,-0.2) becomes (0.5,0,-0.2).
	/// </summary>
	private Vector3 ClampWithinCameraBounds(Vector3 inputPosition)
    {
		Vector3 localSpacePosition = cameraBounds.transform.InverseTransformPoint(inputPosition);
			
		localSpacePosition = new Vector3(Mathf.Clamp(localSpacePosition.x, -0.5f, 0.5f), 
		                                 Mathf.Clamp(localSpacePosition.y, -0.5f, 0.5f), 
		                                 Mathf.Clamp(localSpacePosition.z, -0.5f, 0.5f));
		
		inputPosition = cameraBounds.transform.TransformPoint(localSpacePosition);
		return inputPosition;
	}
}
