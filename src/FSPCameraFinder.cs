/*
 * Override point that returns a camera for an object; the base returns null.
 */
using UnityEngine;

public class FSPCameraFinder : MonoBehaviour
{
	public virtual Camera FindCameraForObject(GameObject obj)
	{
		return null;
	}
}
