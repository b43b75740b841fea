/*
 * Drives Camera.main with drag-to-pan and pinch-to-zoom. Input moves a look-at goal and a
 * distance. UpdateCameraPosition eases the look-at toward that goal and places cameraGoal behind
 * it along the camera's starting forward axis, and Update eases the camera toward cameraGoal. A
 * drag is measured by raycasting onto colliders on the "CameraPlane" layer. Past levelMin/levelMax
 * the pan is damped, and on release the goal and distance are pulled back inside their limits.
 * Mouse input is used only in the Windows Editor; every other platform reads touches.
 */
using UnityEngine;

using Util;

public class StreetUI_CameraController : MonoBehaviour 
{
	public Vector3 levelMax;
	public Vector3 levelMin;

	private Vector3 cameraLookAt;
	private Vector3 cameraLookAtGoal;
	/// <summary>
	/// Forward, right and up are captured once at start, so panning and zooming always follow the
	/// starting orientation even while the camera rotates.
	/// </summary>
	private Vector3 cameraOffsetNormalized;
	private Vector3 cameraRightNormalized;
	private Vector3 cameraUpNormalized;
	
	private bool bSnapCameraToAsset;
	public float cameraDistance = 5.0f;
	public float cameraDistanceMin = 3.0f;
	public float cameraDistanceMax = 6.5f;
	private Vector3 cameraGoal;
	
	private Vector2 screenSize;
	private float camRotationInterpSpeed;
	private float camTranslationInterpSpeed;
	
	
	private float touchDelta = 0.0f;
	private float previousDelta = 0.0f;
	
	private Touch touch;
	private Touch touch1;
	private Touch touch2;
	private float refPinchDistance;
	private bool bPinchZoom;
	
	private int cameraPlaneLayerMask;
	private int colliderPlaneLayerMask;
	
	private Vector3 cameraPlaneTouchPoint;
	private Vector3 previousCameraPlaneTouchPoint;
	
	/// <summary>
	/// Set by a two-finger gesture and cleared only when the touch count is neither one nor two.
	/// This stops the finger left over after a pinch from panning.
	/// </summary>
	private bool bPinchZoomMode;
	
	private Quaternion initialRotation;
	
	private Vector3 cameraParentTranslation;
	
	//
	// MonoBehavior Methods
	//
	// Use this for initialization
	void Start () 
	{
		// Must run before anything else reads the camera, because it samples Camera.main's
		// starting pose.
		InitializeCamera ();
		
		// Converts each layer name into a single-bit mask for Physics.Raycast.
		cameraPlaneLayerMask = 1 << LayerMask.NameToLayer("CameraPlane");
		colliderPlaneLayerMask = 1 << LayerMask.NameToLayer("LevelCollider");
		
		bPinchZoomMode = false;
		
		
		initialRotation = Camera.main.transform.rotation;
		
		cameraParentTranslation = Camera.main.transform.position;
	}
	
	private void InitializeCamera()
	{
		cameraGoal = Camera.main.transform.position;
		cameraOffsetNormalized = Camera.main.transform.forward;
		cameraRightNormalized = Camera.main.transform.right;
		cameraUpNormalized = Camera.main.transform.up;
		
		// The look-at point starts cameraDistance ahead of the camera, and only its x and y are
		// pulled inside the level bounds.
		cameraLookAt = Camera.main.transform.position + cameraOffsetNormalized * cameraDistance;
		
		if (cameraLookAt.x > levelMax.x) 
		{
			cameraLookAt.x = levelMax.x;
		}
		else if (cameraLookAt.x < levelMin.x) 
		{
			cameraLookAt.x = levelMin.x;
		}
		
		if (cameraLookAt.y > levelMax.y) 
		{
			cameraLookAt.y = levelMax.y;
		}
		else if (cameraLookAt.y < levelMin.y) 
		{
			cameraLookAt.y = levelMin.y;
		}
		
		cameraLookAtGoal = cameraLookAt;
		
		bPinchZoom = false;
		
		bSnapCameraToAsset = false;
		
		camRotationInterpSpeed = 2.0f;
		camTranslationInterpSpeed = 4.0f;
	}
	
	// Update is called once per frame
	void Update () 
	{	
		ProcessInput ();
		
		// Runs after ProcessInput has turned the camera toward the look-at point. Each frame it
		// also pulls the rotation back toward the starting orientation.
		Camera.main.transform.rotation = Quaternion.Slerp(Camera.main.transform.rotation, initialRotation, Time.deltaTime * 3.0f);
		
		Camera.main.transform.position = GameMath.VInterpTo(Camera.main.transform.position, cameraGoal, Time.deltaTime, camTranslationInterpSpeed);
	}
	
	//
	// Single Touch Methods
	//
	private void ProcessSingleTouch(Vector3 touchPosition, bool bMoving)
	{
		Ray ray = Camera.main.ScreenPointToRay(touchPosition);
		RaycastHit hit;
		
		// On a press that hits the level collider, it recurses with bMoving true to sample the
		// camera plane, then copies that sample as the baseline so the first drag delta is zero.
		if (!bMoving && Physics.Raycast(ray, out hit, 400.0f, colliderPlaneLayerMask))
		{
			ProcessSingleTouch(touchPosition, true);
			previousCameraPlaneTouchPoint = cameraPlaneTouchPoint;
		}
		else if (Physics.Raycast(ray, out hit,  400.0f, cameraPlaneLayerMask))
		{
			cameraPlaneTouchPoint = hit.point;
			
			// The plane point's x and y are the hit's local coordinates multiplied by the plane's
			// scale, while z stays the world hit z. If the ray misses, the old point is kept and
			// the delta becomes zero.
			cameraPlaneTouchPoint.x = hit.transform.InverseTransformPoint(hit.point).x * hit.transform.localScale.x;
			cameraPlaneTouchPoint.y = hit.transform.InverseTransformPoint(hit.point).y * hit.transform.localScale.y;
			
			if (!bMoving)
			{
				previousCameraPlaneTouchPoint = cameraPlaneTouchPoint;
			}
		}
	}
	
	//
	// Input Processing
	//
	private void ProcessInput()
	{
		//-- Windows Editor
		if (Application.platform == RuntimePlatform.WindowsEditor) 
		{
			// This branch returns early, so the touch handling below never runs in the Windows
			// Editor.
			if (Input.GetMouseButtonDown(0))
			{
				ProcessSingleTouch(Input.mousePosition, false);
			}
			else if (Input.GetMouseButton(0))
			{
				camRotationInterpSpeed = 2.0f;
				// Faster interpolation while dragging keeps the camera close behind the pointer.
				// Release switches back to the slower 1 and 4.
				camTranslationInterpSpeed = 16.0f;
				
				ProcessSingleTouch (Input.mousePosition, true);
				
				Vector2 deltaPos = new Vector2(0.0f, 0.0f);
				// The delta is the change in plane coordinates since the last frame, and the
				// baseline is then moved forward so deltas do not add up.
				deltaPos.x = cameraPlaneTouchPoint.x - previousCameraPlaneTouchPoint.x;
				deltaPos.y = cameraPlaneTouchPoint.y - previousCameraPlaneTouchPoint.y;
				
				UpdateCameraPosition(deltaPos, false);
				
				previousCameraPlaneTouchPoint = cameraPlaneTouchPoint;
			}
			else if (Input.GetMouseButtonUp(0))
			{
				bSnapCameraToAsset = false;
				camRotationInterpSpeed = 1.0f;
				camTranslationInterpSpeed = 4.0f;
				
				UpdateCameraPosition(Vector2.zero, true);
				
				bPinchZoomMode = false;
			}
			
			return;
		}

		if (Input.touchCount == 1)
		{
			if (bPinchZoomMode)
			{
				return;
			}
			
			touch = Input.GetTouch(0);

			if (touch.phase == TouchPhase.Began)
			{
				ProcessSingleTouch(touch.position, false);
			}
			else if (touch.phase == TouchPhase.Moved || touch.phase == TouchPhase.Stationary)
			{
				camRotationInterpSpeed = 2.0f;
				camTranslationInterpSpeed = 16.0f;
				
				ProcessSingleTouch(touch.position, true);
				
				Vector2 deltaPos = new Vector2(0.0f, 0.0f);
				deltaPos.x = cameraPlaneTouchPoint.x - previousCameraPlaneTouchPoint.x;
				deltaPos.y = cameraPlaneTouchPoint.y - previousCameraPlaneTouchPoint.y;
				
				UpdateCameraPosition(deltaPos, false);
				
				previousCameraPlaneTouchPoint = cameraPlaneTouchPoint;
			}
			else if (touch.phase == TouchPhase.Ended || touch.phase == TouchPhase.Canceled)
			{	
				UpdateCameraPosition(Vector2.zero, true);
			}
		}
		else if (Input.touchCount == 2) 
		{
			bPinchZoomMode = true;
			
			camRotationInterpSpeed = 2.0f;
			camTranslationInterpSpeed = 16.0f;
			
			touch1 = Input.GetTouch(0);
			touch2 = Input.GetTouch(1);
			
			if (touch1.phase == TouchPhase.Began || touch2.phase == TouchPhase.Began)
			{
				refPinchDistance = (touch1.position - touch2.position).magnitude;
				
				bPinchZoom = true;
			}
			else if (touch1.phase == TouchPhase.Moved || touch2.phase == TouchPhase.Moved)
			{	
				float currentPinchDistance = (touch1.position - touch2.position).magnitude;
				
				// The ratio is the reference distance over the current distance, so spreading the
				// fingers from 200 to 250 pixels gives 0.8 and the camera moves closer.
				float zoomValue = refPinchDistance / currentPinchDistance;
				
				float zoomHelp = 0.0f;
				if (cameraDistance < cameraDistanceMin)
				{
					// Past a limit, zoomHelp pulls zoomValue toward 1 to resist further zoom. At 1
					// unit under the minimum, zoomHelp is about 0.47, so 0.8 becomes about 0.89.
					// From 3 units past the limit, zoom stops completely because Mathf.Lerp clamps
					// t.
					zoomHelp = Mathf.Lerp(0.2f, 1.0f, (cameraDistanceMin - cameraDistance)/3.0f);
				}
				else if (cameraDistance > cameraDistanceMax)
				{
					zoomHelp = Mathf.Lerp(0.2f, 1.0f, (cameraDistance - cameraDistanceMax)/3.0f);
				}
				
				zoomValue = Mathf.Lerp(zoomValue, 1.0f, zoomHelp);
			
				cameraDistance = cameraDistance * zoomValue;
				
				UpdateCameraPosition(Vector2.zero, false);
				
				// Resetting the reference each frame makes every zoom step relative to the
				// previous frame.
				refPinchDistance = currentPinchDistance;
			}
			else
			{
				// With both fingers still or lifting, this is treated as a release and the camera
				// springs back inside its limits.
				bSnapCameraToAsset = false;
				camRotationInterpSpeed = 1.0f;
				camTranslationInterpSpeed = 4.0f;
				
				UpdateCameraPosition(Vector2.zero, true);
			}
		}
		else
		{
			// Any other touch count, including zero, counts as released. This runs every idle
			// frame, so the spring-back to the limits continues over time.
			bSnapCameraToAsset = false;
			camRotationInterpSpeed = 1.0f;
			camTranslationInterpSpeed = 4.0f;
			
			UpdateCameraPosition(Vector2.zero, true);
			
			bPinchZoomMode = false;
		}
	}
	
	//
	// Camera Positioning
	//
	private void UpdateCameraPosition(Vector2 deltaPosition, bool bReleased)
	{	
		if (bSnapCameraToAsset)
		{
			cameraLookAtGoal = cameraLookAt;
		}
		
		if (bReleased) 
		{
			// Only x and y of the goal are clamped on release; z and the distance are eased back
			// separately.
			cameraLookAtGoal.x = Mathf.Clamp(cameraLookAtGoal.x, levelMin.x, levelMax.x);
			cameraLookAtGoal.y = Mathf.Clamp(cameraLookAtGoal.y, levelMin.y, levelMax.y);
			
			if (cameraDistance < cameraDistanceMin)
			{
				cameraDistance = GameMath.FInterpTo(cameraDistance, cameraDistanceMin, Time.deltaTime, 8.0f);
			}
			else if (cameraDistance > cameraDistanceMax) 
			{
				cameraDistance = GameMath.FInterpTo(cameraDistance, cameraDistanceMax, Time.deltaTime, 8.0f);
			}
		}
		else if (deltaPosition != Vector2.zero) 
		{			
			Vector3 wTranslation;
			
			float totalOverX = 0.0f;
			float totalOverY = 0.0f;
			float totalOverZ = 0.0f;

			float maximumOverX = 0.8f;
			float maximumOverY = 0.5f;
			float maximumOverZ = 0.8f;
			
			//-x
			if (cameraLookAt.x > levelMax.x)
			{
				// When the look-at point is past a bound, the goal on that axis is pinned to the
				// bound and the overshoot is recorded for damping below.
				totalOverX = (cameraLookAt.x - levelMax.x);
				cameraLookAtGoal.x = levelMax.x;
			}
			//+x
			else if (cameraLookAt.x < levelMin.x)
			{
				totalOverX = (levelMin.x - cameraLookAt.x);
				cameraLookAtGoal.x = levelMin.x;
			}

			//-y
			if (cameraLookAt.y > levelMax.y) 
			{
				totalOverY = (cameraLookAt.y - levelMax.y);
				cameraLookAtGoal.y = levelMax.y;
			}
			//+y
			else if (cameraLookAt.y < levelMin.y) 
			{
				totalOverY = (levelMin.y - cameraLookAt.y);
				cameraLookAtGoal.y = levelMin.y;
			}
			
			//-z
			if (cameraLookAt.z > levelMax.z) 
			{
				totalOverZ = (cameraLookAt.z - levelMax.z);
				cameraLookAtGoal.z = levelMax.z;
			}
			//+z
			else if (cameraLookAt.z < levelMin.z) 
			{
				totalOverZ = (levelMin.z - cameraLookAt.z);
				cameraLookAtGoal.z = levelMin.z;
			}
			
			// Panning speed shrinks linearly with overshoot. For example, 0.4 past levelMax.x
			// gives 0.4/0.8 = 0.5, so xScale is 1.1 instead of 2.2; at 0.8 or more the scale is 0.
			float percentageOfPossiableOverX = Mathf.Lerp(1.0f, 0.0f, (totalOverX / maximumOverX));
			float percentageOfPossiableOverY = Mathf.Lerp(1.0f, 0.0f, (totalOverY / maximumOverY));
			float percentageOfPossiableOverZ = Mathf.Lerp(1.0f, 0.0f, (totalOverZ / maximumOverZ));
			
			float xScale = Mathf.Lerp(0.0f, 2.2f, percentageOfPossiableOverX);
			float yScale = Mathf.Lerp(0.0f, 2.2f, percentageOfPossiableOverY);
			float zScale = Mathf.Lerp(0.0f, 2.2f, percentageOfPossiableOverZ);
			
			wTranslation = (deltaPosition.x * cameraRightNormalized) + (deltaPosition.y * cameraUpNormalized);
			
			wTranslation.x *= xScale;
			wTranslation.y *= yScale;
			wTranslation.z *= zScale;
			
			// Subtracting the delta moves the view opposite to the pointer, so the scene appears
			// to follow the finger.
			cameraLookAtGoal -= wTranslation;
		}
		
		cameraLookAt = GameMath.VInterpTo(cameraLookAt, cameraLookAtGoal, Time.deltaTime, 6.0f);
		// The camera goal always sits cameraDistance behind the look-at point along the fixed
		// forward axis.
		cameraGoal = cameraLookAt - (cameraDistance * cameraOffsetNormalized);
		
		// The camera turns toward the eased look-at point, using the starting up axis so it does
		// not roll.
		Quaternion newRot = Quaternion.LookRotation(cameraLookAt - Camera.main.transform.position, cameraUpNormalized);
		Camera.main.transform.rotation = Quaternion.Slerp(Camera.main.transform.rotation, newRot, Time.deltaTime * camRotationInterpSpeed);
	}
}
