/*
 * Relays the camera's OnPreCull and OnPostRender messages to optional System.Action callbacks,
 * skipping null ones.
 */
using UnityEngine;
using System;

public class GlobalProjectorLightCamera : MonoBehaviour
{
	public Action PreCullCallback = null;
	public Action PostRenderCallback = null;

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
