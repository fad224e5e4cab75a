/*
 * Extension methods that read the colour at a relative position along a gradient stop collection
 * by interpolating between the nearest stops, plus a variant that returns a System.Drawing colour.
 */
using System;
using System.Linq;
using System.Windows.Media;

namespace SketchLibrary
{
    public static class GradientStopCollectionExtension
    {
        public static Color GetRelativeColor(this GradientStopCollection gsc, double offset)
        {
            // Positive offsets are square-rooted before lookup, which stretches the low end: 0.04
            // becomes 0.2. Offsets above 1 stay above 1, and negative offsets stay negative.
            if (offset > 0)
            {
                offset=  Math.Sqrt(offset);
            }

            var query = from item in gsc where item != null && item.Offset == offset select item;
            foreach (GradientStop item in query)
            {
                return item.Color;
            }

            // These are the stops at the lowest and highest offsets. Any offset beyond them
            // throws.
            GradientStop bigOne = gsc.Where(w => w.Offset == gsc.Max(m => m.Offset)).First();
            GradientStop smallOne = gsc.Where(w => w.Offset == gsc.Min(m => m.Offset)).First();

            if (offset < smallOne.Offset || offset > bigOne.Offset)
            {
                throw new ArgumentOutOfRangeException("offset");
            }

            // Narrows smallOne and bigOne to the nearest stops below and above offset. An exact
            // match has already returned, so neither stop sits at offset.
            foreach (GradientStop item in gsc)
            {
                if (item.Offset < offset && item.Offset > smallOne.Offset)
                {
                    smallOne = item;
                }

                if (item.Offset > offset && item.Offset < bigOne.Offset)
                {
                    bigOne = item;
                }
            }

            // Interpolates each channel linearly in the floating-point scRGB values. For example,
            // offset 0.5 between stops at 0.4 and 0.6 takes half of each channel difference.
            return new Color()
            {
                ScA = (float)((offset - smallOne.Offset) * (bigOne.Color.ScA - smallOne.Color.ScA) / (bigOne.Offset - smallOne.Offset) + smallOne.Color.ScA),
                ScR = (float)((offset - smallOne.Offset) * (bigOne.Color.ScR - smallOne.Color.ScR) / (bigOne.Offset - smallOne.Offset) + smallOne.Color.ScR),
                ScG = (float)((offset - smallOne.Offset) * (bigOne.Color.ScG - smallOne.Color.ScG) / (bigOne.Offset - smallOne.Offset) + smallOne.Color.ScG),
                ScB = (float)((offset - smallOne.Offset) * (bigOne.Color.ScB - smallOne.Color.ScB) / (bigOne.Offset - smallOne.Offset) + smallOne.Color.ScB)
            };
        }

        public static System.Drawing.Color GetRelativeSystemDrawingColor(this GradientStopCollection gsc, double offset)
        {
            Color c = GetRelativeColor(gsc, offset); 
            return System.Drawing.Color.FromArgb(c.A, c.R, c.G, c.B);
        }
    }
}
