/*
 * Supplies the tool-strip images of the plug-in: every property builds a new blank 16x16 bitmap on
 * each read, and drawline turns one into an Icon through its icon handle.
 */
using System.Drawing;

namespace GridPartition.Properties
{
    /// <summary>
    /// The tool-strip images of the plug-in: blank 16x16 placeholders made in code.
    /// </summary>
    internal static class Resources
    {
        /// <summary>
        /// Each call returns a fresh bitmap, so no two callers share an image object.
        /// </summary>
        private static Bitmap Blank()
        {
            return new Bitmap(16, 16);
        }

        internal static Bitmap sketch { get { return Blank(); } }
        /// <summary>
        /// Icon has no constructor that takes a Bitmap, so the icon is made from the bitmap's icon
        /// handle.
        /// </summary>
        internal static Icon drawline { get { return Icon.FromHandle(Blank().GetHicon()); } }
        internal static Bitmap move { get { return Blank(); } }
        internal static Bitmap fetchline { get { return Blank(); } }
        internal static Bitmap extraction { get { return Blank(); } }
        internal static Bitmap boundary { get { return Blank(); } }
        internal static Bitmap gridpartition { get { return Blank(); } }
        internal static Bitmap mergegrid { get { return Blank(); } }
        internal static Bitmap elevation { get { return Blank(); } }
        internal static Bitmap calculateelevation { get { return Blank(); } }
        internal static Bitmap setgridelevation { get { return Blank(); } }
        internal static Bitmap exportgrid { get { return Blank(); } }
        internal static Bitmap importgrid { get { return Blank(); } }
        internal static Bitmap clearimportedgrid { get { return Blank(); } }
        internal static Bitmap undo { get { return Blank(); } }
        internal static Bitmap redo { get { return Blank(); } }
    }
}
