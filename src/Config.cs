/*
 * Holds application-wide settings as public static mutable fields: combobox colors as
 * System.Drawing colors, and pin, nail, part and board contour colors plus radii as SharpDX
 * colors. It also keeps visibility switches for contour, pins, nails and holes, a flag for net
 * highlighting, and a program identifier with a list of file extensions. No field is read-only, so
 * any code can change a value at run time.
 */
using System.Drawing;

using SharpDX;

namespace BoardViewer
{
    internal class Config
    {
        // Combobox colors 
        public static System.Drawing.Color ComboboxBackColor = SystemColors.InactiveCaption;
		public static System.Drawing.Color ComboboxHighlightedColor = System.Drawing.Color.Yellow;

        // All pin colors 
        public static int PinRadius = 8;

        /// <summary>
        /// Both System.Drawing and SharpDX define Color, so each color field names its type in full
        /// to stay unambiguous.
        /// </summary>
        public static SharpDX.Color PinContourColor = SharpDX.Color.Gray;

        public static SharpDX.Color SelectedPinContourColor = SharpDX.Color.Red;
        public static SharpDX.Color SelectedPinFillColor = SharpDX.Color.Red;
        
        public static SharpDX.Color HighlightedPinContourColor = SharpDX.Color.Yellow;
        public static SharpDX.Color HighlightedPinFillColor = SharpDX.Color.Yellow;

        // All nail colors 
        public static int NailRadius = 8;

        public static SharpDX.Color NailContourColor = SharpDX.Color.DarkCyan;
        
        public static SharpDX.Color SelectedNailContourColor = SharpDX.Color.Red;
        public static SharpDX.Color SelectedNailFillColor = SharpDX.Color.Red;
        
        public static SharpDX.Color HighlightedNailContourColor = SharpDX.Color.Yellow;
        public static SharpDX.Color HighlightedNailFillColor = SharpDX.Color.Yellow;
        
        // Other colors 
        public static SharpDX.Color PartContourColor = SharpDX.Color.White;
        public static SharpDX.Color SelectedPartContourColor = SharpDX.Color.Red;
        public static SharpDX.Color HighlightedPartContourColor = SharpDX.Color.Yellow;

        public static SharpDX.Color BoardviewContourColor = SharpDX.Color.DarkGreen;

        // Show contour, pins, nails, holes 
        public static bool ShowContour = true;
        public static bool ShowPins = true;
        public static bool ShowNails = true;
        public static bool ShowHoles = true;

        // Highlight all nails and pins of the selected net
        public static bool HighlightSelectedNet = true;

        public static string ProgId = "BoardViewer";
        /// <summary>
        /// Each extension keeps its leading dot and is lowercase.
        /// </summary>
        public static string[] ProgExtensions = new[] { ".bdv", ".brd", ".bv", ".cad", ".cst", ".f2b", ".fz" };
    }
}
