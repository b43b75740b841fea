using UnityEngine;

public class DopplerHelper : MonoBehaviour {

	public GameObject soundListener;

	private Vector3 lastSoundListenerPos;
	private Vector3 soundListenerVelocity;

	void Start () {
		lastSoundListenerPos = soundListener.transform.position;
		
	}

	/// <summary>
	/// Stores listener velocity in distance per second, measured over each physics step.
	/// </summary>
	void FixedUpdate () {
		soundListenerVelocity = (soundListener.transform.position - lastSoundListenerPos) / Time.fixedDeltaTime;
		Debug.Log (soundListenerVelocity);
		lastSoundListenerPos = soundListener.transform.position;
	}

	// Update is called once per frame
	void Update () {
		// Moves this body opposite to the listener, so relative motion for Doppler comes from this
		// body while the listener stays still.
		GetComponent<Rigidbody> ().velocity = -soundListenerVelocity;
	}
}
