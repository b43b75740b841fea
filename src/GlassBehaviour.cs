using UnityEngine;

/// <summary>
/// Shifts the glass texture by this piece's offsets, in units of the texture tiling, so that
/// neighbouring pieces (a cover at grid cell x, y, or ribbons in a row) show consecutive parts
/// of one pane instead of the same shine.
/// </summary>
public class GlassBehaviour : MonoBehaviour
{
    public float xoffset;
    public float yoffset;

    private Renderer glassRenderer;
    private Vector2 appliedOffset = new Vector2(float.NaN, float.NaN);

    void Awake()
    {
        glassRenderer = GetComponent<Renderer>();
    }

    void LateUpdate()
    {
        Vector2 offset = new Vector2(xoffset, yoffset);
        // Pooled pieces get new offsets when reused, so a change is applied whenever it happens.
        if (glassRenderer == null || offset == appliedOffset)
        {
            return;
        }

        Material material = glassRenderer.material;
        Vector2 tiling = material.mainTextureScale;
        material.mainTextureOffset = new Vector2(xoffset * tiling.x, yoffset * tiling.y);
        appliedOffset = offset;
    }
}
