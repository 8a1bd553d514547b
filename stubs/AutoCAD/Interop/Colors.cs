// Stands in for AutoCAD's Autodesk.AutoCAD.Colors namespace: a colour is either a true colour
// (red, green, blue) or a colour index.
namespace Autodesk.AutoCAD.Colors
{
    public enum ColorMethod { ByColor = 0xC2, ByAci = 0xC3 }

    public sealed class Color
    {
        private Color(bool isIndex, byte red, byte green, byte blue, short index)
        {
            IsIndex = isIndex;
            Red = red;
            Green = green;
            Blue = blue;
            ColorIndex = index;
        }

        public static Color FromRgb(byte red, byte green, byte blue) { return new Color(false, red, green, blue, 0); }

        /// <summary>An index colour whatever the method; its red, green and blue stay 0.</summary>
        public static Color FromColorIndex(ColorMethod colorMethod, short colorIndex) { return new Color(true, 0, 0, 0, colorIndex); }

        public byte Red { get; }
        public byte Green { get; }
        public byte Blue { get; }
        /// <summary>0 for a true colour.</summary>
        public short ColorIndex { get; }
        internal bool IsIndex { get; }

        /// <summary>The drawing file's form: "R,G,B" or the index.</summary>
        public override string ToString() { return IsIndex ? ColorIndex.ToString() : Red + "," + Green + "," + Blue; }
    }
}
