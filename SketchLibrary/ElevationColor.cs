/*
 * Maps a numeric value to a colour on a fixed six-stop ramp scaled between MinValue and MaxValue,
 * and also builds evenly spaced colours between two given colours. Both paths put the stops in a
 * WPF GradientStopCollection and let GetRelativeColor interpolate, then convert the result to a
 * System.Drawing colour for WinForms drawing. MinValue and MaxValue must be set before GetColor is
 * called.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using System.Windows.Media;

namespace SketchLibrary
{
    public class ElevationColor
    {
        /// <summary>
        /// Ramp built once by the constructor. Its offsets run 0, 0.2, 0.4, 0.6, 0.8 and 1, ending
        /// in red.
        /// </summary>
        GradientStopCollection gsc;

        public double MinValue
        {
            get;
            set;
        }

        public double MaxValue
        {
            get;
            set;
        }

        public ElevationColor()
        {
            InitGradientStopCollection();
        }

        /// <summary>
        /// Scales value into 0..1. For example, Min 100, Max 200 and value 125 give 0.25, which
        /// GetRelativeColor square-roots to 0.5, halfway between the 0.4 and 0.6 stops. Values
        /// outside Min..Max give an offset outside 0..1, and the lookup throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        public System.Drawing.Color GetColor(double value)
        {
            // An empty range would divide by zero, so a fixed middle offset is used instead.
            if (MinValue == MaxValue)
                return gsc.GetRelativeSystemDrawingColor(0.5);
            else
                return gsc.GetRelativeSystemDrawingColor((value - MinValue) / (MaxValue - MinValue)); 
        }

        private void InitGradientStopCollection()
        {
            gsc = new GradientStopCollection();
            GradientStop g = new GradientStop();
            g.Offset = 0;
            g.Color = new System.Windows.Media.Color() { A = 255, R = 128, G = 0, B = 128 };
            gsc.Add(g);

            g = new GradientStop();
            g.Offset = 0.2;
            g.Color = System.Windows.Media.Colors.Blue;
            gsc.Add(g);

            g = new GradientStop();
            g.Offset = 0.4;
            g.Color = new System.Windows.Media.Color() { A = 255, R = 0, G = 166, B = 166 };
            gsc.Add(g);

            g = new GradientStop();
            g.Offset = 0.6;
            g.Color = System.Windows.Media.Colors.Green;
            gsc.Add(g);

            g = new GradientStop();
            g.Offset = 0.8;
            g.Color = new System.Windows.Media.Color() { A = 255, R = 255, G = 255, B = 0 };
            gsc.Add(g);

            g = new GradientStop();
            g.Offset = 1;
            g.Color = System.Windows.Media.Colors.Red;
            gsc.Add(g);
        }

        /// <summary>
        /// Returns only the in-between colours, never begin or end themselves. For a count of 3 the
        /// step is 0.25, so offsets 0.25, 0.5 and 0.75 are requested. After the square root in
        /// GetRelativeColor these become about 0.5, 0.71 and 0.87, so the colours lean toward end.
        /// </summary>
        public static System.Drawing.Color[] GetColorsFromStartAndEndColor(System.Drawing.Color begin, System.Drawing.Color end, int emptyColorCount)
        {
            GradientStopCollection gsc = new GradientStopCollection();

            GradientStop s = new GradientStop() { Offset = 0, Color = new System.Windows.Media.Color() { A = begin.A, R = begin.R, G = begin.G, B = begin.B } };
            gsc.Add(s);
            s = new GradientStop() { Offset = 1, Color = new System.Windows.Media.Color() { A = end.A, R = end.R, G = end.G, B = end.B } };
            gsc.Add(s);

            // A zero or negative count yields an empty array, even though the two stops were
            // already built.
            if (emptyColorCount <= 0)
                return new System.Drawing.Color[0];

            List<System.Windows.Media.Color> colors = new List<System.Windows.Media.Color>();
            double offsetstep = 1.0 / (emptyColorCount + 1);
            for (int i = 1; i <= emptyColorCount; i++)
            {
                colors.Add(gsc.GetRelativeColor(offsetstep * i));
            }

            List<System.Drawing.Color> returnColors = new List<System.Drawing.Color>();
            for (int i = 0; i < colors.Count; i++)
            {
                returnColors.Add(System.Drawing.Color.FromArgb(colors[i].A, colors[i].R, colors[i].G, colors[i].B));
            }

            return returnColors.ToArray();
        }
    }
}
