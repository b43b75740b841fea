/*
 * Steers a Rigidbody through the children of the waypoints parent in order, turning toward the
 * current child and driving forward at a fixed speed. After the last child it snaps back to child
 * 0 and heads for child 1. Each frame it also sends its heading to an FMOD emitter.
 */
using UnityEngine;

public class WaypointController : MonoBehaviour {

	public Transform waypoints;
	private Transform target;
	public float speed = 1.0f;
	private int curindex;
	private Vector3 dir;
	private float distnormal;
	public AnimationCurve animationCurve;
	public float distanceFactor;
	public float distance;
	// Use this for initialization
	void Start () {
	}
	
	// Update is called once per frame
	void Update () {
		target = waypoints.GetChild(curindex);
		MoveForward ();
		// distnormal is the distance left to the target divided by the length of the current leg.
		// On a 200-unit leg, the target switches once within 2 units.
		if (distnormal < 0.01f) {
			NextWayPoint();
		}

		GetComponent<FMODUnity.StudioEventEmitter>().SetParameter("Angle", (transform.eulerAngles.y / 360f));

		distance = (transform.position - waypoints.transform.position).magnitude;
		// Scales distance down by 1000 before the curve lookup, so 500 units samples the curve at
		// 0.5.
		distanceFactor = animationCurve.Evaluate (distance / 1000);

	}
	void MoveForward () {
		FindDistance();
		dir = target.position - transform.position;
		Quaternion targetDir = Quaternion.LookRotation (dir);
		transform.rotation = Quaternion.Slerp (this.transform.rotation, targetDir, speed * Time.deltaTime);
		GetComponent<Rigidbody> ().velocity = transform.forward * speed;
	}
	void NextWayPoint() {
		if (curindex + 1 < waypoints.childCount) {
			curindex ++;
		} else {
			curindex = 0;
		}
		// Child 0 is never a target; it is only the restart point when the index wraps.
		if (curindex == 0) {
			curindex = 1;
			target = waypoints.GetChild(1);
			transform.position = waypoints.GetChild(0).position;
			transform.LookAt(target);
		} else {
			target = waypoints.GetChild(curindex);
		}
	}
	void FindDistance () {
		int tindex = curindex;
		// Picks the previous waypoint, wrapping from index 0 to the last child, so the first leg
		// runs from the last child.
		if (tindex - 1 > -0.5f) {
			tindex -= 1;
		} else {
			tindex = waypoints.childCount - 1;
		}
		float tdist = Vector3.Distance(target.position, waypoints.GetChild(tindex).position);
		float cdist = Vector3.Distance(target.position, transform.position);
		distnormal = cdist / tdist;
	}
}
