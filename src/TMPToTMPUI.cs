/*
 * Converts a world-space TextMeshPro text on this object into a UI TextMeshProUGUI in place.
 * SwapComponents removes the old text component together with its MeshRenderer and TextContainer
 * and adds the UI component. It then copies the text, font, material, sizing, spacing, alignment,
 * wrapping, overflow, mapping and rich-text settings across. Nothing happens when the object has
 * no TextMeshPro.
 */
using UnityEngine;
using TMPro;

/// <summary>
/// Transform a TextMeshPro component into a TextMeshProUI.
/// </summary>
public class TMPToTMPUI : MonoBehaviour 
{
    public void SwapComponents()
    {
        TMPro.TextMeshPro textMesh = GetComponent<TMPro.TextMeshPro>();
        if (textMesh != null) 
        {
            MeshRenderer mr = textMesh.GetComponent<MeshRenderer>();
            TextContainer textContainer = textMesh.GetComponent<TextContainer>();
            // The material comes through the renderer, so it is read before that is destroyed.
            Material material = textMesh.material;

            // DestroyImmediate removes the components at once rather than at the end of the frame,
            // so they are already gone when the UI component is added below.
            DestroyImmediate(textMesh);

            if (mr != null) 
            {
                DestroyImmediate(mr);    
            }

            if (textContainer != null) 
            {
                DestroyImmediate(textContainer);
            }
			
            TextMeshProUGUI textMeshUI = gameObject.AddComponent<TextMeshProUGUI>();
			
            // The other settings are fields that the destroyed component still returns.
            textMeshUI.text = textMesh.text;
            textMeshUI.font = textMesh.font;
            // The material captured before destruction is applied as fontMaterial, in place of
            // whatever material the font would supply by default.
            textMeshUI.fontMaterial = material;
            textMeshUI.fontStyle = textMesh.fontStyle;
            textMeshUI.color = textMesh.color;
            textMeshUI.fontSize = textMesh.fontSize;
            textMeshUI.enableAutoSizing = textMesh.enableAutoSizing;
            textMeshUI.fontSizeMin = textMesh.fontSizeMin;
            textMeshUI.fontSizeMax = textMesh.fontSizeMax;
            textMeshUI.characterSpacing = textMesh.characterSpacing;
            textMeshUI.lineSpacing = textMesh.lineSpacing;
            textMeshUI.alignment = textMesh.alignment;
            textMeshUI.enableWordWrapping = textMesh.enableWordWrapping;
            textMeshUI.wordWrappingRatios = textMesh.wordWrappingRatios;
            textMeshUI.OverflowMode = textMesh.OverflowMode;
            textMeshUI.horizontalMapping = textMesh.horizontalMapping;
            textMeshUI.verticalMapping = textMesh.verticalMapping;
            textMeshUI.richText = textMesh.richText;
        }
    }
}
