/*
 * Makes the object sway as if in wind by adding a small, time-varying tilt to the rotation it had
 * at start. Each frame, four wave phases are built from the starting x and z position plus time.
 * Each phase is wrapped into one period and its squared sine is taken. The four values are
 * weighted into a single angle, scaled by a slowly pulsing gust factor and windScale, and applied
 * around X or Z.
 */
using UnityEngine;

public class CalculateFoliage : MonoBehaviour {

	Vector3 vertex;
	Vector3 eulerRotation;

	public bool XRotation;

	public float windScale = 10f;

	// Use this for initialization
	void Start () {
		// The pose is captured once, so each frame's offset replaces the last one instead of
		// adding up.
		vertex = gameObject.transform.position;
		eulerRotation = gameObject.transform.eulerAngles;
	}
	
	// Update is called once per frame
	void Update () {
		Vector4 _waveXSize = new Vector4(0.048f, 0.06f, 0.24f, 0.096f) * 0.05f;
		Vector4 _waveZSize = new Vector4(0.024f, 0.08f, 0.08f, 0.2f) * 0.05f;
		Vector4 _wavesIn = new Vector4(1.2f, 2, 1.6f, 4.8f);


		Vector4 waves = 5f * vertex.x * _waveXSize;
		waves += vertex.z * _waveZSize;

		float _BillboardFrequency = 0.65f;

		// Add in time to model them over time
		float fracVal = Time.time * (_BillboardFrequency * 0.05f);
		waves += fracVal * _wavesIn;

		waves = 3 * waves;
		// Keeps only the fractional part, so 2.3 becomes 0.3 and the sine below sweeps one full
		// cycle.
		waves.x = waves.x - Mathf.Floor(waves.x);
		waves.y = waves.y - Mathf.Floor(waves.y);
		waves.z = waves.z - Mathf.Floor(waves.z);
		waves.w = waves.w - Mathf.Floor(waves.w);

		Vector4 sins;

		sins.x = Mathf.Sin(waves.x * Mathf.PI * 2);
		sins.y = Mathf.Sin(waves.y * Mathf.PI * 2);
		sins.z = Mathf.Sin(waves.z * Mathf.PI * 2);
		sins.w = Mathf.Sin(waves.w * Mathf.PI * 2);

		sins.x = sins.x * sins.x;
		sins.y = sins.y * sins.y;
		sins.z = sins.z * sins.z;
		sins.w = sins.w * sins.w;

		_waveXSize = new Vector4(0.024f, 0.04f, -0.12f, 0.096f);


		// Each squared sine lies in [0,1], so result lies in [-0.12, 0.16].
		float result = Vector4.Dot(sins, _waveXSize);
		float _performance = 1;
		float _BillboardWavingScaleNormals = 4;

		// Ranges over [0.125, 1.125]. After halving and multiplying by 4, the squash factor lies
		// in [0.25, 2.25], so with windScale 10 the tilt reaches at most 0.16 × 2.25 × 10 = 3.6
		// degrees.
		float _BillboardFrequencyScale = (1.25f + Mathf.Sin(Time.time * _BillboardFrequency)* Mathf.Sin(Time.time  * 0.193f)) * 0.5F;
		float _BillboardFrequencyScaleSqr = _BillboardFrequencyScale / 2;

		float _SquashFactorNormals = _BillboardFrequencyScaleSqr * _performance * _BillboardWavingScaleNormals;
		float blendVal = result * _SquashFactorNormals * (windScale);


		if (XRotation) {
			gameObject.transform.eulerAngles = eulerRotation + new Vector3 (-blendVal, 0, 0);
		} else {
			gameObject.transform.eulerAngles = eulerRotation + new Vector3 (0, 0, blendVal);
		}
	}

}
