/*
 * Interface for shader-specific texture handling: implementers report which shader names they
 * match, adjust pixels per texture property, and compare, copy or substitute non-texture material
 * values.
 */
using UnityEngine;

namespace DigitalOpus.MB.Core
{
    public interface TextureBlender
    {
        bool DoesShaderNameMatch(string shaderName);
        void OnBeforeTintTexture(Material sourceMat, string shaderTexturePropertyName);
        Color OnBlendTexturePixel(string shaderPropertyName, Color pixelColor);
        bool NonTexturePropertiesAreEqual(Material a, Material b);
        void SetNonTexturePropertyValuesOnResultMaterial(Material resultMaterial);
        Color GetColorIfNoTexture(Material m, ShaderTextureProperty texPropertyName);
    }
}
