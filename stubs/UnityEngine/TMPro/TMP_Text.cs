// Stands in for TextMesh Pro: text components and font assets; they keep their state and draw nothing.
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    public class TMP_FontAsset : ScriptableObject
    {
    }

    public class TMP_TextInfo
    {
        public int lineCount;
    }

    public abstract class TMP_Text : MaskableGraphic
    {
        public string text = string.Empty;
        public TMP_FontAsset font;
        public float fontSizeMax = 72f;

        // No layout: a line per line break.
        public TMP_TextInfo textInfo
        {
            get { return new TMP_TextInfo { lineCount = string.IsNullOrEmpty(text) ? 0 : text.Split('\n').Length }; }
        }
    }

    public class TextMeshProUGUI : TMP_Text
    {
    }
}
