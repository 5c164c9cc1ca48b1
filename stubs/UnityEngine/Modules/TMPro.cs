// Stand-in for Unity's TextMeshPro (TMPro): written for this project, only the members its scripts call.
// No glyphs are laid out: a line of text is taken to be 1.2 × the font's scaled size high.
using UnityEngine;

namespace TMPro
{
    public abstract class TMP_Text : MonoBehaviour
    {
        public string text { get; set; } = "";
        public Color color { get; set; } = Color.white;
        public float fontSize { get; set; } = 36;

        // World units (TextMeshPro) or canvas units (TextMeshProUGUI) per point of font size.
        protected abstract float unitsPerPoint { get; }

        // Height of the text as laid out: its lines (none when empty) times the line height.
        public float renderedHeight => (string.IsNullOrEmpty(text) ? 0 : text.Split('\n').Length) * fontSize * unitsPerPoint * 1.2f;
    }

    // Text in the world, on a mesh: 10 points of font size make one world unit.
    public class TextMeshPro : TMP_Text
    {
        protected override float unitsPerPoint => 0.1f;
    }

    // Text on a canvas: one point of font size is one canvas unit.
    public class TextMeshProUGUI : TMP_Text
    {
        protected override float unitsPerPoint => 1f;
    }
}
