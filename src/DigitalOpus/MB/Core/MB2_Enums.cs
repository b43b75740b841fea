/*
 * Declares option enumerations and a progress callback for the DigitalOpus.MB.Core code; none sets
 * explicit values, so each member equals its declaration index from zero.
 */
using UnityEngine;

namespace DigitalOpus.MB.Core
{
    public enum MB2_LightmapOptions
    {
        preserve_current_lightmapping,
        ignore_UV2,
        copy_UV2_unchanged,
        generate_new_UV2_layout,
        copy_UV2_unchanged_to_separate_rects
    }

    /// <summary>
    /// Ordinals rise from none at 0 to trace at 5, so numeric comparisons between levels follow
    /// this declaration order.
    /// </summary>
    public enum MB2_LogLevel
    {
        none,
        error,
        warn,
        info,
        debug,
        trace
    }

    /// <summary>
    /// bakeIntoPrefab is 2 here but 0 in MB_OutputOptions, so an integer cast between the two enums
    /// changes the meaning.
    /// </summary>
    public enum MB2_OutputOptions
    {
        bakeIntoSceneObject,
        bakeMeshAssetsInPlace,
        bakeIntoPrefab
    }

    public enum MB2_PackingAlgorithmEnum
    {
        UnitysPackTextures,
        MeshBakerTexturePacker,
        MeshBakerTexturePacker_Fast
    }

    public enum MB2_ValidationLevel
    {
        none,
        quick,
        robust
    }

    public enum MB_ObjsToCombineTypes
    {
        prefabOnly,
        sceneObjOnly,
        dontCare
    }

    public enum MB_OutputOptions
    {
        bakeIntoPrefab,
        bakeMeshsInPlace,
        bakeTextureAtlasesOnly,
        bakeIntoSceneObject
    }

    public enum MB_RenderType
    {
        meshRenderer,
        skinnedMeshRenderer
    }

    /// <summary>
    /// Callback that takes a message string and a float progress value.
    /// </summary>
    public delegate void ProgressUpdateDelegate(string msg, float progress);
}
