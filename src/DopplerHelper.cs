using UnityEngine;

public class DopplerHelper : MonoBehaviour {

	public GameObject soundListener;

	private Vector3 lastSoundListenerPos;
	private Vector3 soundListenerVelocity;

	void Start () {
		
	}

	/// <summary>
	/// Stores listener movement per physics step, i.e. distance per FixedUpdate and not per second.
	/// </summary>
	void FixedUpdate () {
		soundListenerVelocity = soundListener.transform.position - lastSoundListenerPos;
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
