/*
 * Switches on the shadow projectors under a root object only while one chosen camera renders.
 * Awake looks for that camera by tag, then among the root's parents, then through an
 * FSPCameraFinder on this object. It then adds a configured copy of this component to the camera
 * and disables itself. On the copy, Start gathers the projectors, sets GlobalProjectorManager to
 * manual rendering and turns them off. Each OnPreCull turns them on and renders, and OnPostRender
 * turns them off again.
 */
using UnityEngine;
using System.Collections.Generic;

public class FSPShadowROController : MonoBehaviour
{
	Camera gameCamera = null;
	public GameObject shadowRootObject = null;
	public bool findCameraByTag = false;
	public string cameraTag = null;
	public bool lookForCameraInParent = false;
	public bool clearShadowTexture;
	public string id;

	List<ShadowProjector> projectors;
	Vector3 lightDirection;
	GlobalProjectorManager.ProjectionCulling cullingMode;

	FSPShadowROController roOnCamera = null;

	/// <summary>
	/// The search runs only while gameCamera is unset, and each step runs only if the earlier ones
	/// found nothing; with no camera found, this component stays enabled where it is.
	/// </summary>
	void Awake()
	{
		if (shadowRootObject == null)
		{
			return;
		}

		// ReattachROController destroys any controller on the camera whose id equals this value.
		id = this.gameObject.name + shadowRootObject.name;

		roOnCamera = null;
		if (gameCamera == null)
		{
			if (findCameraByTag)
			{
				// Search the scene for the camera by tag, since parent-child links may be missing.
				GameObject objWithTag = GameObject.FindGameObjectWithTag(cameraTag);
				if (objWithTag != null)
				{
					gameCamera = objWithTag.GetComponent<Camera>();
				}
			}
			if (gameCamera == null && lookForCameraInParent)
			{
				gameCamera = shadowRootObject.GetComponentInParent<Camera>();
			}
			if (gameCamera == null)
			{
				FSPCameraFinder finder = GetComponent<FSPCameraFinder>();
				if (finder != null)
				{
					gameCamera = finder.FindCameraForObject(shadowRootObject);
				}
			}
			if (gameCamera != null)
			{
				ReattachROController(gameCamera.gameObject);
			}
		}
	}

	void Start()
	{
		if (shadowRootObject == null)
		{
			return;
		}

		projectors = new List<ShadowProjector>();
		GatherProjectors(shadowRootObject, projectors);

		gameCamera = GetComponent<Camera>();

		GlobalProjectorManager.Get().SetRenderMode(GlobalProjectorManager.FSPRenderMode.Manual);
		// Make sure projectors are off.
		foreach (ShadowProjector proj in projectors)
		{
			proj.enabled = false;
		}
	}

	/// <summary>
	/// The copy lives on the camera's object, so it is removed explicitly together with this
	/// original.
	/// </summary>
	void OnDestroy()
	{
		if (roOnCamera != null)
		{
			Destroy(roOnCamera);
		}
	}

	void ReattachROController(GameObject newTarget)
	{
		FSPShadowROController[] comps = newTarget.GetComponents<FSPShadowROController>();
		if (comps != null)
		{
			foreach (FSPShadowROController comp in comps)
			{
				if (string.Equals(comp.id, id))
				{
					DestroyImmediate(comp);
				}
			}
		}
		// When the camera object is active, AddComponent runs the copy's Awake at once, while its
		// shadowRootObject is still null, so the copy returns early and never searches itself.
		FSPShadowROController roc = newTarget.gameObject.AddComponent<FSPShadowROController>();
		roc.shadowRootObject = shadowRootObject;
		roc.findCameraByTag = false;
		roc.lookForCameraInParent = false;
		roc.enabled = true;
		roc.clearShadowTexture = clearShadowTexture;
		this.roOnCamera = roc;

		enabled = false;
	}

	/// <summary>
	/// An empty list leaves lightDirection and cullingMode at their default values.
	/// </summary>
	void GatherProjectors(GameObject rootObject, List<ShadowProjector> projectorList)
	{
		ShadowProjector rootProjector = rootObject.GetComponent<ShadowProjector>();
		if (rootProjector != null)
		{
			projectorList.Add(rootProjector);
		}

		List<ShadowProjector> childProjectors = new List<ShadowProjector>(rootObject.GetComponentsInChildren<ShadowProjector>());
		projectorList.AddRange(childProjectors);

		// Get the light direction and cull mode on any one of the projectors, they should    
		// generally be all the same.
		if (projectorList.Count > 0)
		{
			lightDirection = projectorList[0].GlobalProjectionDir;
			cullingMode = projectorList[0].GlobalShadowCullingMode;
		}
	}

	void EnableProjectors(bool enable)
	{
		if (!shadowRootObject.gameObject.activeInHierarchy)
		{
			return;
		}
		// Enable/Disable all projectors
		foreach (ShadowProjector proj in projectors)
		{
			proj.enabled = enable;
			// The root is never deactivated here, which keeps activeInHierarchy true for the
			// early-return checks in this class.
			if (proj.gameObject != shadowRootObject)
			{
				proj.gameObject.SetActive(enable);
			}
		}
	}

	void OnPreCull()
	{
		if (!shadowRootObject.gameObject.activeInHierarchy)
		{
			return;
		}
		EnableProjectors(true);
		Vector3 lightDir = lightDirection;
		// These settings are static and shared, so they are written from this controller's stored
		// values right before each Render.
		GlobalProjectorManager.GlobalProjectionDir = lightDir;
		GlobalProjectorManager.GlobalShadowCullingMode = cullingMode;

		GlobalProjectorManager.Get().SetActiveGameCamera(gameCamera);
		GlobalProjectorManager.Get().Render(clearShadowTexture, false);
	}

	void OnPostRender()
	{
		if (!shadowRootObject.gameObject.activeInHierarchy)
		{
			return;
		}
		// Reset projectors
		EnableProjectors(false);
	}
}
