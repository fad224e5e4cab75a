// Stand-in for WPF's System.Windows.Media colour types (Color, Colors, GradientStop,
// GradientStopCollection), which Mono lacks: only the members this project calls.
using System;
using System.Collections.Generic;

namespace System.Windows.Media
{
    /// <summary>
    /// A colour held both as sRGB bytes (A, R, G, B) and as scRGB floats (ScA, ScR, ScG, ScB: alpha
    /// linear, colour channels through the sRGB transfer); setting one side sets the other.
    /// </summary>
    public struct Color
    {
        private byte a, r, g, b;
        private float scA, scR, scG, scB;

        #region sRGB bytes

        public byte A
        {
            get { return a; }
            set { a = value; scA = value / 255f; }
        }

        public byte R
        {
            get { return r; }
            set { r = value; scR = ToLinear(value); }
        }

        public byte G
        {
            get { return g; }
            set { g = value; scG = ToLinear(value); }
        }

        public byte B
        {
            get { return b; }
            set { b = value; scB = ToLinear(value); }
        }

        #endregion

        #region scRGB floats

        public float ScA
        {
            get { return scA; }
            set { scA = value; a = (byte)Math.Round(Math.Max(0f, Math.Min(1f, value)) * 255f); }
        }

        public float ScR
        {
            get { return scR; }
            set { scR = value; r = ToByte(value); }
        }

        public float ScG
        {
            get { return scG; }
            set { scG = value; g = ToByte(value); }
        }

        public float ScB
        {
            get { return scB; }
            set { scB = value; b = ToByte(value); }
        }

        #endregion

        internal static Color FromArgb(byte a, byte r, byte g, byte b)
        {
            return new Color { A = a, R = r, G = g, B = b };
        }

        /// <summary>
        /// sRGB byte to linear light.
        /// </summary>
        private static float ToLinear(byte value)
        {
            double v = value / 255.0;
            return (float)(v <= 0.04045 ? v / 12.92 : Math.Pow((v + 0.055) / 1.055, 2.4));
        }

        /// <summary>
        /// Linear light to sRGB byte, clamped to 0..255.
        /// </summary>
        private static byte ToByte(float value)
        {
            double v = Math.Max(0.0, Math.Min(1.0, value));
            v = v <= 0.0031308 ? v * 12.92 : 1.055 * Math.Pow(v, 1 / 2.4) - 0.055;
            return (byte)Math.Round(v * 255);
        }
    }

    public static class Colors
    {
        public static Color Blue
        {
            get { return Color.FromArgb(255, 0, 0, 255); }
        }

        public static Color Green
        {
            get { return Color.FromArgb(255, 0, 128, 0); }
        }

        public static Color Red
        {
            get { return Color.FromArgb(255, 255, 0, 0); }
        }
    }

    /// <summary>
    /// A colour at an offset of a gradient.
    /// </summary>
    public class GradientStop
    {
        public double Offset { get; set; }

        public Color Color { get; set; }
    }

    /// <summary>
    /// The stops of a gradient.
    /// </summary>
    public class GradientStopCollection : List<GradientStop>
    {
    }
}
