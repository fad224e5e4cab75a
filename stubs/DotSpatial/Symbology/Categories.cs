// Stand-in for DotSpatial.Symbology's categories, schemes, label scheme and ILegendItem
// (DotSpatial is not served): only the members this project calls.
using System.Collections.Generic;
using System.Drawing;

namespace DotSpatial.Symbology
{
    /// <summary>
    /// An item of the layer tree.
    /// </summary>
    public interface ILegendItem
    {
        string LegendText { get; set; }

        /// <summary>
        /// The group the item sits in; null at the map frame.
        /// </summary>
        ILegendItem GetParentItem();
    }

    /// <summary>
    /// A named drawing style that features of a layer are given.
    /// </summary>
    public abstract class FeatureCategory
    {
        public string LegendText { get; set; }

        public bool LegendItemVisible { get; set; } = true;

        public abstract FeatureSymbolizer FeatureSymbolizer { get; }
    }

    public class PointCategory : FeatureCategory
    {
        public PointSymbolizer Symbolizer { get; set; } = new PointSymbolizer();

        public override FeatureSymbolizer FeatureSymbolizer
        {
            get { return Symbolizer; }
        }
    }

    public class LineCategory : FeatureCategory
    {
        public LineCategory()
        {
        }

        public LineCategory(Color color, double width)
        {
            Symbolizer = new LineSymbolizer(color, width);
        }

        public LineSymbolizer Symbolizer { get; set; } = new LineSymbolizer();

        public override FeatureSymbolizer FeatureSymbolizer
        {
            get { return Symbolizer; }
        }
    }

    public class PolygonCategory : FeatureCategory
    {
        public PolygonCategory()
        {
        }

        /// <summary>
        /// Filled in fillColor, outlined in outlineColor.
        /// </summary>
        public PolygonCategory(Color fillColor, Color outlineColor, double outlineWidth)
        {
            Symbolizer.Patterns[0].SetFillColor(fillColor);
            Symbolizer.OutlineSymbolizer.Strokes[0].SetColor(outlineColor);
            Symbolizer.OutlineSymbolizer.SetWidth(outlineWidth);
        }

        public PolygonSymbolizer Symbolizer { get; set; } = new PolygonSymbolizer();

        public override FeatureSymbolizer FeatureSymbolizer
        {
            get { return Symbolizer; }
        }
    }

    /// <summary>
    /// The categories of a feature layer; a new scheme holds one default category.
    /// </summary>
    public abstract class FeatureScheme
    {
        public List<FeatureCategory> Categories { get; } = new List<FeatureCategory>();
    }

    public class PointScheme : FeatureScheme
    {
        public PointScheme()
        {
            Categories.Add(new PointCategory());
        }
    }

    public class LineScheme : FeatureScheme
    {
        public LineScheme()
        {
            Categories.Add(new LineCategory());
        }
    }

    public class PolygonScheme : FeatureScheme
    {
        public PolygonScheme()
        {
            Categories.Add(new PolygonCategory());
        }
    }

    /// <summary>
    /// Label text of a feature: the expression with each [Column] replaced by the row's value.
    /// </summary>
    public class LabelCategory
    {
        public string Expression { get; set; }
    }

    public class LabelScheme
    {
        public List<LabelCategory> Categories { get; } = new List<LabelCategory> { new LabelCategory() };
    }
}
