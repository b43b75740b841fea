/*
 * Forwards the camera's OnPreCull and OnPostRender messages to assignable callbacks, skipping any
 * callback left null.
 */
using UnityEngine;
using UnityEngine.Events;

public class AuxilaryShadowCamera : MonoBehaviour
{
	public UnityAction PreCullCallback = null;
	public UnityAction PostRenderCallback = null;
	
	void OnPreCull()
	{
		if (PreCullCallback != null)
		{
			PreCullCallback();
		}
	}

	void OnPostRender()
	{
		if (PostRenderCallback != null)
		{
			PostRenderCallback();
		}
	}
}
