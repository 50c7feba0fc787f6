// Stand-in for TextMeshPro's text components (TMPro.TMP_Text, TextMeshPro): they keep their text, colour, alpha and size and draw nothing.
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    public enum TextAlignmentOptions
    {
        TopLeft = 257,
        Top = 258,
        TopRight = 260,
        Left = 513,
        Center = 514,
        Right = 516,
        BottomLeft = 1025,
        Bottom = 1026,
        BottomRight = 1028
    }

    public enum TextOverflowModes
    {
        Overflow = 0,
        Ellipsis = 1,
        Masking = 2,
        Truncate = 3,
        ScrollRect = 4,
        Page = 5,
        Linked = 6
    }

    public abstract class TMP_Text : MaskableGraphic
    {
        [SerializeField] protected string m_text = string.Empty;
        [SerializeField] protected float m_fontSize = 36f;

        public virtual string text
        {
            get { return m_text; }
            set { m_text = value ?? string.Empty; }
        }

        public float fontSize
        {
            get { return m_fontSize; }
            set { m_fontSize = value; }
        }

        public TextAlignmentOptions alignment = TextAlignmentOptions.TopLeft;
        public TextOverflowModes overflowMode = TextOverflowModes.Overflow;
        public bool enableWordWrapping = true;
        public bool richText = true;

        /// <summary>The alpha of <see cref="Graphic.color"/>.</summary>
        public float alpha
        {
            get { return color.a; }
            set
            {
                Color c = color;
                c.a = value;
                color = c;
            }
        }

        public void SetText(string sourceText)
        {
            text = sourceText;
        }
    }

    /// <summary>The world-space TextMeshPro component.</summary>
    public class TextMeshPro : TMP_Text
    {
        [SerializeField] private float m_parentAlpha = 1f;

        /// <summary>An alpha that multiplies the text's own (set by the game's AlphaEnforcerTMP from the parent NGUI widgets).</summary>
        public float parentAlpha
        {
            get { return m_parentAlpha; }
            set { m_parentAlpha = value; }
        }
    }
}
