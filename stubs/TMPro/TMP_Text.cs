// Stand-in for TMPro (TextMesh Pro, legacy with TextContainer): text components and their settings, kept as given; nothing is laid out or drawn.
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace TMPro
{
    public enum TextAlignmentOptions
    {
        TopLeft = 257
    }

    public enum TextOverflowModes { Overflow = 0 }

    [Flags]
    public enum FontStyles
    {
        Normal = 0
    }

    public enum TextureMappingOptions { Character = 0 }

    public class TMP_FontAsset : UnityEngine.Object
    {
    }

    public abstract class TMP_Text : MaskableGraphic
    {
        protected string m_text = string.Empty;

        public virtual string text { get { return m_text; } set { m_text = value ?? string.Empty; SetVerticesDirty(); } }
        /// <summary>
        /// Alpha can only be set here, unlike TextMesh Pro, where it can also be read.
        /// </summary>
        public float alpha
        {
            set { Color c = color; c.a = value; color = c; }
        }
        public TMP_FontAsset font { get; set; }
        /// <summary>
        /// An assigned material is dropped and cannot be read back, while TextMesh Pro applies it
        /// to the text.
        /// </summary>
        public virtual Material fontMaterial { set { } }
        public FontStyles fontStyle { get; set; }
        public float fontSize { get; set; } = 36f;
        public float fontSizeMin { get; set; } = 18f;
        public float fontSizeMax { get; set; } = 72f;
        public bool enableAutoSizing { get; set; }
        public float characterSpacing { get; set; }
        public float lineSpacing { get; set; }
        public TextAlignmentOptions alignment { get; set; } = TextAlignmentOptions.TopLeft;
        public bool enableWordWrapping { get; set; } = true;
        public float wordWrappingRatios { get; set; } = 0.4f;
        public TextOverflowModes OverflowMode { get; set; }
        public TextureMappingOptions horizontalMapping { get; set; }
        public TextureMappingOptions verticalMapping { get; set; }
        public bool richText { get; set; } = true;
        public Vector4 margin;
    }

    public class TextMeshPro : TMP_Text { }

    public class TextMeshProUGUI : TMP_Text { }

    public class TextContainer : UIBehaviour
    {
    }
}
