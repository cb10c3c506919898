// A plain stand-in for the engine's text, written from the scripts' calls. Text is measured
// plainly: a fixed glyph width and line height from fontSize, words wrapped to the width.
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    public enum TextWrappingModes { NoWrap, Normal }

    public enum TextOverflowModes { Overflow }

    public class TextMeshProUGUI : Graphic
    {
        public string text { get; set; } = "";
        public float fontSize { get; set; } = 36f;
        public TextWrappingModes textWrappingMode { get; set; }
        public TextOverflowModes overflowMode { get; set; }

        public void ForceMeshUpdate() { }

        public Vector2 GetPreferredValues(string text, float width, float height)
        {
            float glyphWidth = fontSize * 0.5f;
            int perLine = Mathf.Clamp((int)(width / glyphWidth), 1, int.MaxValue);
            int lines = 1, column = 0, widest = 0;

            foreach (string word in (text ?? "").Split(' '))
            {
                if (column > 0 && column + 1 + word.Length > perLine)
                {
                    widest = column > widest ? column : widest;
                    lines++;
                    column = 0;
                }

                column += (column > 0 ? 1 : 0) + word.Length;
                // A word longer than a line is broken.
                for (; column > perLine; column -= perLine, lines++)
                    widest = perLine;
            }

            widest = column > widest ? column : widest;
            return new Vector2(widest * glyphWidth, lines * fontSize * 1.2f);
        }
    }

    public class TMP_Dropdown : Component
    {
        public int value { get; set; }
    }
}
