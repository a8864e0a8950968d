// Stand-in for TextMeshPro (TMPro): a text component that keeps its text and settings; it counts
// the characters that would show, rich-text tags left out, and renders nothing.
using System.Text.RegularExpressions;
using UnityEngine;

namespace TMPro
{
    public enum TextAlignmentOptions { TopLeft, Left, Center, Right, MidlineLeft }
    public enum FontStyles { Normal, Bold }

    public class TMP_FontAsset : Object { }

    public class TMP_TextInfo
    {
        public int characterCount;
    }

    public class TextMeshProUGUI : UnityEngine.UI.Graphic
    {
        public string text { get; set; } = "";
        public TMP_FontAsset font { get; set; }
        public float fontSize { get; set; } = 36f;
        public float alpha { get => color.a; set => color = new Color(color.r, color.g, color.b, value); }
        public TextAlignmentOptions alignment { get; set; }
        public FontStyles fontStyle { get; set; }
        public bool enableAutoSizing { get; set; }
        public float fontSizeMin { get; set; }
        public float fontSizeMax { get; set; }
        public bool enableWordWrapping { get; set; } = true;
        public float characterSpacing { get; set; }
        public float lineSpacing { get; set; }
        public int maxVisibleCharacters { get; set; } = 99999;
        public TMP_TextInfo textInfo => new TMP_TextInfo { characterCount = Regex.Replace(text ?? "", "<[^>]*>", "").Length };
    }

    public class TMP_InputField : Behaviour { }
}
