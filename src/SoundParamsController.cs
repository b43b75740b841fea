/*
 * Pushes three named parameter values to the StudioEventEmitter on the same GameObject every
 * frame, so Inspector edits take effect while the game runs.
 */
using UnityEngine;

public class SoundParamsController : MonoBehaviour {

	private FMODUnity.StudioEventEmitter studioEventEmitter;

	public string ambient = "level";
	public string crickets = "crickets";
	public string birds = "birds";

	public float ambientVal = 0.5f;
	public float cricketsVal = 0.4f;
	public float birdsVal = 0.95f; 
	public float timeout = 0.45f;
	
	void Start () {
		// Update relies on this emitter being present on the GameObject.
		studioEventEmitter = GetComponent<FMODUnity.StudioEventEmitter>();
	}
	
	void Update () {
		studioEventEmitter.SetParameter(ambient, ambientVal);
		studioEventEmitter.SetParameter(crickets, cricketsVal);
		studioEventEmitter.SetParameter(birds, birdsVal);
	}
}
