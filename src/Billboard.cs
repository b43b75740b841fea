using UnityEngine;

public class Billboard : MonoBehaviour
{

	// Update is called once per frame
	void Update ()
	{
		transform.LookAt(Camera.main.transform.position, Vector3.up);
		// LookAt points +Z at the camera. Rotating 180° turns the visible face toward the camera,
		// so text does not read mirrored.
		transform.Rotate(new Vector3(0, 180, 0));
	}
}
