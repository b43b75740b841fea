// Stand-in for the Fast Shadow Projector asset, customised copy (global ShadowProjector, ShadowReceiver, GlobalProjectorManager, FSPRenderController): components keep their values; rendering does nothing.
using System.Collections.Generic;
using UnityEngine;

public class GlobalProjectorManager : MonoBehaviour
{
    public enum ProjectionCulling { None = 0 }
    public enum FSPRenderMode { Automatic, Manual }

    static GlobalProjectorManager instance;

    /// <summary>The scene's manager, made on a new GameObject when there is none.</summary>
    public static GlobalProjectorManager Get()
    {
        if (instance == null) instance = FindObjectOfType<GlobalProjectorManager>();
        if (instance == null) instance = new GameObject("GlobalProjectorManager").AddComponent<GlobalProjectorManager>();
        return instance;
    }

    public static Vector3 GlobalProjectionDir { get; set; } = new Vector3(0f, -1f, 0f);
    public static ProjectionCulling GlobalShadowCullingMode { get; set; }

    public List<float> projectionZoomLevels = new List<float>();
    public bool _fixedProjectionCameraSize;
    public float _projectionCameraSize;
    public bool _skipEveryOtherFrame;

    public bool ShadowsOn { get; set; } = true;

    public void SetRenderMode(FSPRenderMode mode) { }
    public void SetActiveGameCamera(Camera camera) { }

    /// <summary>Drops cached receiver materials; the stand-in caches none.</summary>
    public void ClearRendererMaterialCache() { }

    /// <summary>Would draw the shadow texture for the active camera; nothing is drawn here.</summary>
    public void Render(bool clearShadowTexture = true, bool renderAll = false) { }
}

public class ShadowProjector : MonoBehaviour
{
    public Rect UVRect = new Rect(0f, 0f, 1f, 1f);
    public float ShadowSize { get; set; } = 1f;

    /// <summary>Shared by all projectors: it is the manager's global setting.</summary>
    public Vector3 GlobalProjectionDir
    {
        get { return GlobalProjectorManager.GlobalProjectionDir; }
        set { GlobalProjectorManager.GlobalProjectionDir = value; }
    }

    public GlobalProjectorManager.ProjectionCulling GlobalShadowCullingMode
    {
        get { return GlobalProjectorManager.GlobalShadowCullingMode; }
    }
}

public class ShadowReceiver : MonoBehaviour
{
    public Material _customMaterial;
    public bool _ignoreBatching;
    public bool _partOfDynamicBatch;
    public bool _useCustomMaterial;
    public bool _useInitialShadowTex;
    public int _projectorFilterId;
}

/// <summary>Drives the projector rendering from the camera it sits on; nothing to drive here.</summary>
public class FSPRenderController : MonoBehaviour { }
