// Stand-in for DotSpatial.Symbology's symbolizers (DotSpatial is not served): point symbols, line
// strokes and polygon fill patterns, with only the members this project calls; the map paints
// with them.
using System.Collections.Generic;
using System.Drawing;

namespace DotSpatial.Symbology
{
    public enum PointShape
    {
        Rectangle,
        Ellipse,
        Triangle,
        Diamond,
        Hexagon,
        Star
    }

    /// <summary>
    /// A width and height in pixels.
    /// </summary>
    public class Size2D
    {
        public Size2D(double width, double height)
        {
            Width = width;
            Height = height;
        }

        public double Width { get; set; }

        public double Height { get; set; }
    }

    /// <summary>
    /// The drawing style of a category's features.
    /// </summary>
    public abstract class FeatureSymbolizer
    {
    }

    /// <summary>
    /// A filled point shape with an optional outline.
    /// </summary>
    public class SimpleSymbol
    {
        public Color Color { get; private set; } = Color.Blue;

        public Size2D Size { get; set; } = new Size2D(4, 4);

        public PointShape PointShape { get; set; } = PointShape.Ellipse;

        public bool UseOutline { get; set; }

        public Color OutlineColor { get; set; } = Color.Black;

        public double OutlineWidth { get; set; } = 1;

        public void SetColor(Color color)
        {
            Color = color;
        }
    }

    public class PointSymbolizer : FeatureSymbolizer
    {
        public List<SimpleSymbol> Symbols { get; } = new List<SimpleSymbol> { new SimpleSymbol() };
    }

    /// <summary>
    /// One line of a line symbolizer.
    /// </summary>
    public class SimpleStroke
    {
        public Color Color { get; private set; } = Color.Black;

        public double Width { get; set; } = 1;

        public void SetColor(Color color)
        {
            Color = color;
        }
    }

    public class LineSymbolizer : FeatureSymbolizer
    {
        public LineSymbolizer()
        {
        }

        public LineSymbolizer(Color color, double width)
        {
            Strokes[0].SetColor(color);
            SetWidth(width);
        }

        public List<SimpleStroke> Strokes { get; } = new List<SimpleStroke> { new SimpleStroke() };

        /// <summary>
        /// Sets the width of every stroke.
        /// </summary>
        public void SetWidth(double width)
        {
            foreach (SimpleStroke stroke in Strokes)
            {
                stroke.Width = width;
            }
        }
    }

    /// <summary>
    /// A solid fill; Opacity scales the fill colour's alpha.
    /// </summary>
    public class SimplePattern
    {
        public Color FillColor { get; private set; } = Color.LightGray;

        public float Opacity { get; set; } = 1f;

        public void SetFillColor(Color color)
        {
            FillColor = color;
        }
    }

    public class PolygonSymbolizer : FeatureSymbolizer
    {
        public LineSymbolizer OutlineSymbolizer { get; set; } = new LineSymbolizer();

        public List<SimplePattern> Patterns { get; } = new List<SimplePattern> { new SimplePattern() };
    }
}
