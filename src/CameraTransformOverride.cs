using UnityEngine;

/// <summary>
/// Pressing C copies this object's rotation onto cam. Only rotation is copied; position is kept.
/// </summary>
public class CameraTransformOverride : MonoBehaviour {

    public Camera cam;

	// Use this for initialization
	void Start () {

	}
	
	// Update is called once per frame
	void LateUpdate () {
        if ( Input.GetKeyDown(KeyCode.C)) {
            cam.transform.rotation = transform.rotation;
        }
	}
}
