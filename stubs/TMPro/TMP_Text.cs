// Stand-in for TMPro (TextMesh Pro, legacy with TextContainer): text components and their settings, kept as given; nothing is laid out or drawn.
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace TMPro
{
    public enum TextAlignmentOptions
    {
        TopLeft = 257, Top = 258, TopRight = 260, TopJustified = 264, TopFlush = 272, TopGeoAligned = 288,
        Left = 513, Center = 514, Right = 516, Justified = 520, Flush = 528, CenterGeoAligned = 544,
        BottomLeft = 1025, Bottom = 1026, BottomRight = 1028, BottomJustified = 1032, BottomFlush = 1040, BottomGeoAligned = 1056,
        BaselineLeft = 2049, Baseline = 2050, BaselineRight = 2052, BaselineJustified = 2056, BaselineFlush = 2064, BaselineGeoAligned = 2080,
        MidlineLeft = 4097, Midline = 4098, MidlineRight = 4100, MidlineJustified = 4104, MidlineFlush = 4112, MidlineGeoAligned = 4128,
        CaplineLeft = 8193, Capline = 8194, CaplineRight = 8196, CaplineJustified = 8200, CaplineFlush = 8208, CaplineGeoAligned = 8224
    }

    public enum TextOverflowModes { Overflow = 0, Ellipsis = 1, Masking = 2, Truncate = 3, ScrollRect = 4, Page = 5, Linked = 6 }

    [Flags]
    public enum FontStyles
    {
        Normal = 0, Bold = 1, Italic = 2, Underline = 4, LowerCase = 8, UpperCase = 16, SmallCaps = 32,
        Strikethrough = 64, Superscript = 128, Subscript = 256, Highlight = 512
    }

    public enum TextureMappingOptions { Character = 0, Line = 1, Paragraph = 2, MatchAspect = 3 }

    public class TMP_FontAsset : UnityEngine.Object
    {
        public Material material;
    }

    public abstract class TMP_Text : MaskableGraphic
    {
        protected string m_text = string.Empty;
        Material m_FontMaterial;

        public virtual string text { get { return m_text; } set { m_text = value ?? string.Empty; SetVerticesDirty(); } }
        public void SetText(string text) { this.text = text; }
        public float alpha
        {
            get { return color.a; }
            set { Color c = color; c.a = value; color = c; }
        }
        public TMP_FontAsset font { get; set; }
        public virtual Material fontSharedMaterial { get { return material; } set { material = value; } }
        public virtual Material fontMaterial
        {
            get { return m_FontMaterial != null ? m_FontMaterial : fontSharedMaterial; }
            set { m_FontMaterial = value; }
        }
        public FontStyles fontStyle { get; set; }
        public float fontSize { get; set; } = 36f;
        public float fontSizeMin { get; set; } = 18f;
        public float fontSizeMax { get; set; } = 72f;
        public bool enableAutoSizing { get; set; }
        public float characterSpacing { get; set; }
        public float wordSpacing { get; set; }
        public float lineSpacing { get; set; }
        public float paragraphSpacing { get; set; }
        public TextAlignmentOptions alignment { get; set; } = TextAlignmentOptions.TopLeft;
        public bool enableWordWrapping { get; set; } = true;
        public float wordWrappingRatios { get; set; } = 0.4f;
        public TextOverflowModes OverflowMode { get; set; }
        public TextOverflowModes overflowMode { get { return OverflowMode; } set { OverflowMode = value; } }
        public TextureMappingOptions horizontalMapping { get; set; }
        public TextureMappingOptions verticalMapping { get; set; }
        public bool richText { get; set; } = true;
        public Vector4 margin { get; set; }
        public Color32 faceColor { get; set; } = new Color32(255, 255, 255, 255);
        public Color32 outlineColor { get; set; } = new Color32(0, 0, 0, 255);
        public float outlineWidth { get; set; }
        public bool enableVertexGradient { get; set; }
        public bool isRightToLeftText { get; set; }
        public int maxVisibleCharacters { get; set; } = 99999;
        public int maxVisibleLines { get; set; } = 99999;
        public int pageToDisplay { get; set; } = 1;
        public bool havePropertiesChanged { get; set; }

        public virtual void ForceMeshUpdate() { }
    }

    public class TextMeshPro : TMP_Text { }

    public class TextMeshProUGUI : TMP_Text { }

    public class TextContainer : UIBehaviour
    {
        public float width { get; set; } = 20f;
        public float height { get; set; } = 5f;
        public Vector4 margins { get; set; }
        public Vector2 pivot { get; set; } = new Vector2(0.5f, 0.5f);
        public bool isDefaultWidth { get { return width == 20f; } }
        public bool isDefaultHeight { get { return height == 5f; } }
        public Rect rect { get { return new Rect(-pivot.x * width, -pivot.y * height, width, height); } }
        public Vector2 size { get { return new Vector2(width, height); } set { width = value.x; height = value.y; } }
    }
}
