/*
 * Spins this transform about Y each frame, in local or world space. PENDULUM swings between -angle
 * and +angle following sin(timer), while CONSTANT turns 50 degrees per unit of timer. timer grows
 * by deltaTime*speed after the rotation is applied. With speed 1, CONSTANT turns 50 degrees per
 * second and PENDULUM repeats every 2π seconds.
 */
using UnityEngine;

public class PeriodicalRotationBehaviour : MonoBehaviour 
{
	public enum RotationType
	{
		PENDULUM,
		CONSTANT
	}
	
	
	public RotationType rotationType;
	public float angle;//For pendulum rotation
	public float speed;
	public bool local;
	private float timer;

	// Use this for initialization
	void Start () 
	{
	}

	public void Update ()
	{
		switch (rotationType) 
		{
		case RotationType.PENDULUM:
			if(local)
				transform.localRotation = Quaternion.Euler(0f, angle * Mathf.Sin (timer), 0f);
			else
				transform.rotation = Quaternion.Euler(0f, angle * Mathf.Sin (timer), 0f);
			break;
		case RotationType.CONSTANT:
			if(local)
				transform.localRotation = Quaternion.Euler(0f, 50f * timer, 0f);
			else
				transform.rotation = Quaternion.Euler(0f, 50f * timer, 0f);
			break;
		default:
			break;
		}
		timer += Time.deltaTime * speed;
	}
}
