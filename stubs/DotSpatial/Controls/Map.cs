// Stand-in for DotSpatial.Controls' Map, IMap, IMapFrame, IRenderable and FunctionMode (DotSpatial
// is not served): only the members this project calls. The map paints features plainly in their
// category colours with plain-text labels, selects and pans, and hands mouse events and drawing on
// to its active map functions.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;
using System.Windows.Forms;
using DotSpatial.Data;
using DotSpatial.Symbology;
using NetTopologySuite.Geometries;

namespace DotSpatial.Controls
{
    public enum FunctionMode
    {
        None,
        Select,
        Pan,
        Measure
    }

    public interface IRenderable
    {
        void Invalidate();
    }

    public interface IMapFrame : IRenderable
    {
        MapLayerCollection Layers { get; }

        /// <summary>
        /// The map area shown.
        /// </summary>
        Extent ViewExtents { get; set; }

        bool ExtendBuffer { get; set; }

        IMapFrame MapFrame { get; }
    }

    public interface IMap : IRenderable
    {
        MapLayerCollection Layers { get; }

        IMapFrame MapFrame { get; }

        List<MapFunction> MapFunctions { get; }

        FunctionMode FunctionMode { get; set; }

        Cursor Cursor { get; set; }

        IProgressHandler ProgressHandler { get; set; }

        ProjectionInfo Projection { get; set; }

        Extent PixelToProj(Rectangle rectangle);

        Coordinate PixelToProj(System.Drawing.Point position);

        System.Drawing.Point ProjToPixel(Coordinate location);
    }

    /// <summary>
    /// The layers a map draws and the area it shows.
    /// </summary>
    public class MapFrame : IMapFrame
    {
        private readonly Map map;

        internal MapFrame(Map map)
        {
            this.map = map;
            Layers = new MapLayerCollection(this, null);
        }

        /// <summary>
        /// Raised when a layer is added to or removed from any collection of the tree.
        /// </summary>
        public event EventHandler LayersChanged;

        public MapLayerCollection Layers { get; private set; }

        public bool ExtendBuffer { get; set; }

        public Extent ViewExtents
        {
            get { return map.ViewExtents; }
            set { map.ViewExtents = value; }
        }

        IMapFrame IMapFrame.MapFrame
        {
            get { return this; }
        }

        public void Invalidate()
        {
            map.Invalidate();
        }

        internal void OnLayersChanged()
        {
            LayersChanged?.Invoke(this, EventArgs.Empty);
            map.Invalidate();
        }
    }

    /// <summary>
    /// The map control.
    /// </summary>
    public class Map : Control, IMap
    {
        #region Fields

        private Extent view = new Extent(0, 0, 1000, 1000);
        private FunctionMode functionMode;
        private System.Drawing.Point? dragStart;
        private System.Drawing.Point dragNow;

        #endregion

        public Map()
        {
            DoubleBuffered = true;
            BackColor = Color.White;
            MapFrame = new MapFrame(this);
            MapFunctions = new List<MapFunction>();
        }

        #region Properties

        public MapFrame MapFrame { get; private set; }

        IMapFrame IMap.MapFrame
        {
            get { return MapFrame; }
        }

        /// <summary>
        /// The same collection as MapFrame.Layers.
        /// </summary>
        public MapLayerCollection Layers
        {
            get { return MapFrame.Layers; }
        }

        public List<MapFunction> MapFunctions { get; private set; }

        public IProgressHandler ProgressHandler { get; set; }

        public ProjectionInfo Projection { get; set; }

        /// <summary>
        /// Setting a mode deactivates the active map functions; in Select a click or drag selects
        /// features of the selected layer (Shift adds to the selection), in Pan a drag moves the view.
        /// </summary>
        public FunctionMode FunctionMode
        {
            get
            {
                return functionMode;
            }
            set
            {
                functionMode = value;
                foreach (MapFunction function in MapFunctions.Where(f => f.Enabled && (f.YieldStyle & YieldStyles.AlwaysOn) == 0).ToList())
                {
                    function.Deactivate();
                }
                Cursor = value == FunctionMode.Pan ? Cursors.SizeAll : value == FunctionMode.Select ? Cursors.Arrow : Cursors.Default;
            }
        }

        /// <summary>
        /// The area shown; a set area is fitted into the control keeping its centre.
        /// </summary>
        public Extent ViewExtents
        {
            get
            {
                double scale = UnitsPerPixel;
                double cx = (view.MinX + view.MaxX) / 2, cy = (view.MinY + view.MaxY) / 2;
                double w = Math.Max(1, ClientSize.Width) * scale / 2, h = Math.Max(1, ClientSize.Height) * scale / 2;
                return new Extent(cx - w, cy - h, cx + w, cy + h);
            }
            set
            {
                if (value == null || double.IsNaN(value.Width) || value.Width < 0 || value.Height < 0)
                {
                    return;
                }
                view = value;
                Invalidate();
            }
        }

        /// <summary>
        /// Map units a pixel.
        /// </summary>
        private double UnitsPerPixel
        {
            get
            {
                double scale = Math.Max(view.Width / Math.Max(1, ClientSize.Width), view.Height / Math.Max(1, ClientSize.Height));
                return scale > 0 ? scale : 1;
            }
        }

        #endregion

        #region Projection

        public Coordinate PixelToProj(System.Drawing.Point position)
        {
            double scale = UnitsPerPixel;
            return new Coordinate((view.MinX + view.MaxX) / 2 + (position.X - ClientSize.Width / 2.0) * scale,
                (view.MinY + view.MaxY) / 2 - (position.Y - ClientSize.Height / 2.0) * scale);
        }

        public Extent PixelToProj(Rectangle rectangle)
        {
            Coordinate topLeft = PixelToProj(rectangle.Location);
            Coordinate bottomRight = PixelToProj(new System.Drawing.Point(rectangle.Right, rectangle.Bottom));
            return new Extent(topLeft.X, bottomRight.Y, bottomRight.X, topLeft.Y);
        }

        public System.Drawing.Point ProjToPixel(Coordinate location)
        {
            PointF p = ToPixel(location);
            return new System.Drawing.Point((int)Math.Round(p.X), (int)Math.Round(p.Y));
        }

        private PointF ToPixel(Coordinate location)
        {
            double scale = UnitsPerPixel;
            return new PointF((float)((location.X - (view.MinX + view.MaxX) / 2) / scale + ClientSize.Width / 2.0),
                (float)(ClientSize.Height / 2.0 - (location.Y - (view.MinY + view.MaxY) / 2) / scale));
        }

        #endregion

        #region Mouse

        private IEnumerable<MapFunction> ActiveFunctions
        {
            get { return MapFunctions.Where(f => f.Enabled).ToList(); }
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);
            Focus();
            GeoMouseArgs args = new GeoMouseArgs(e, this);
            foreach (MapFunction function in ActiveFunctions)
            {
                function.DoMouseDown(args);
            }
            if (e.Button == MouseButtons.Left && (functionMode == FunctionMode.Select || functionMode == FunctionMode.Pan))
            {
                dragStart = e.Location;
                dragNow = e.Location;
            }
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            GeoMouseArgs args = new GeoMouseArgs(e, this);
            foreach (MapFunction function in ActiveFunctions)
            {
                function.DoMouseMove(args);
            }
            if (dragStart.HasValue)
            {
                if (functionMode == FunctionMode.Pan)
                {
                    double scale = UnitsPerPixel;
                    double dx = (e.X - dragNow.X) * scale, dy = (e.Y - dragNow.Y) * scale;
                    view = new Extent(view.MinX - dx, view.MinY + dy, view.MaxX - dx, view.MaxY + dy);
                }
                dragNow = e.Location;
                Invalidate();
            }
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            base.OnMouseUp(e);
            GeoMouseArgs args = new GeoMouseArgs(e, this);
            foreach (MapFunction function in ActiveFunctions)
            {
                function.DoMouseUp(args);
            }
            if (dragStart.HasValue && functionMode == FunctionMode.Select)
            {
                Rectangle box = Rectangle.FromLTRB(Math.Min(dragStart.Value.X, e.X), Math.Min(dragStart.Value.Y, e.Y),
                    Math.Max(dragStart.Value.X, e.X), Math.Max(dragStart.Value.Y, e.Y));
                if (box.Width < 4 && box.Height < 4)
                {
                    box = new Rectangle(e.X - 4, e.Y - 4, 8, 8);
                }
                Select(PixelToProj(box).ToEnvelope(), (ModifierKeys & Keys.Shift) != 0);
            }
            dragStart = null;
            Invalidate();
        }

        protected override void OnMouseDoubleClick(MouseEventArgs e)
        {
            base.OnMouseDoubleClick(e);
            GeoMouseArgs args = new GeoMouseArgs(e, this);
            foreach (MapFunction function in ActiveFunctions)
            {
                function.DoMouseDoubleClick(args);
            }
        }

        /// <summary>
        /// Zooms in or out around the mouse.
        /// </summary>
        protected override void OnMouseWheel(MouseEventArgs e)
        {
            base.OnMouseWheel(e);
            Coordinate at = PixelToProj(e.Location);
            double factor = e.Delta > 0 ? 1 / 1.25 : 1.25;
            view = new Extent(at.X - (at.X - view.MinX) * factor, at.Y - (at.Y - view.MinY) * factor,
                at.X + (view.MaxX - at.X) * factor, at.Y + (view.MaxY - at.Y) * factor);
            Invalidate();
        }

        /// <summary>
        /// Selects the features of the selected layer that touch the box.
        /// </summary>
        private void Select(Envelope box, bool add)
        {
            IFeatureLayer layer = Layers.SelectedLayer as IFeatureLayer;
            if (layer == null || layer.DataSet == null)
            {
                return;
            }
            if (!add)
            {
                layer.ClearSelection();
            }
            IGeometry area = GeometryFactory.Default.ToGeometry(box);
            foreach (IFeature feature in layer.DataSet.Features.Where(f => f.Geometry != null && f.Geometry.Intersects(area)))
            {
                layer.Select(feature);
            }
        }

        #endregion

        #region Painting

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            Graphics g = e.Graphics;
            g.SmoothingMode = SmoothingMode.AntiAlias;
            foreach (IMapLayer layer in Layers.ToList())
            {
                DrawLayer(g, layer);
            }
            if (dragStart.HasValue && functionMode == FunctionMode.Select)
            {
                using (Pen pen = new Pen(Color.Black) { DashStyle = DashStyle.Dash })
                {
                    g.DrawRectangle(pen, Rectangle.FromLTRB(Math.Min(dragStart.Value.X, dragNow.X), Math.Min(dragStart.Value.Y, dragNow.Y),
                        Math.Max(dragStart.Value.X, dragNow.X), Math.Max(dragStart.Value.Y, dragNow.Y)));
                }
            }
            MapDrawArgs args = new MapDrawArgs(g);
            foreach (MapFunction function in ActiveFunctions)
            {
                function.DoDraw(args);
            }
        }

        private void DrawLayer(Graphics g, IMapLayer layer)
        {
            if (layer is MapGroup group)
            {
                foreach (IMapLayer child in group.Layers.ToList())
                {
                    DrawLayer(g, child);
                }
                return;
            }
            IFeatureLayer featureLayer = layer as IFeatureLayer;
            if (featureLayer?.DataSet == null)
            {
                return;
            }
            HashSet<IFeature> selected = new HashSet<IFeature>(featureLayer.Selection.ToFeatureList());
            HashSet<IFeature> features = new HashSet<IFeature>(featureLayer.DataSet.Features);
            foreach (IFeature feature in featureLayer.DataSet.Features.ToList())
            {
                if (feature.Geometry != null && !feature.Geometry.IsEmpty)
                {
                    DrawFeature(g, feature.Geometry, featureLayer.GetCategory(feature).FeatureSymbolizer, selected.Contains(feature));
                }
            }
            MapLabelLayer labels = (featureLayer as IMapFeatureLayer)?.LabelLayer as MapLabelLayer;
            if (featureLayer.ShowLabels && labels != null)
            {
                foreach (KeyValuePair<IFeature, string> label in labels.Labels.Where(l => features.Contains(l.Key) && l.Key.Geometry != null && !l.Key.Geometry.IsEmpty))
                {
                    // Labels are drawn in the control's own font, in black, at the feature's
                    // interior point. The label scheme's symbolizer is not read, unlike
                    // DotSpatial, which takes font, colour and placement from it.
                    g.DrawString(label.Value, Font, Brushes.Black, ToPixel(label.Key.Geometry.InteriorPoint.Coordinate));
                }
            }
        }

        private void DrawFeature(Graphics g, IGeometry geometry, FeatureSymbolizer symbolizer, bool selected)
        {
            if (symbolizer is PointSymbolizer pointSymbolizer)
            {
                foreach (Coordinate c in geometry.Coordinates)
                {
                    // Only the first symbol of the point symbolizer is drawn here, unlike
                    // DotSpatial, which draws every symbol in the symbolizer's list, stacked at
                    // the point.
                    DrawSymbol(g, pointSymbolizer.Symbols[0], ToPixel(c), selected);
                }
            }
            else if (symbolizer is LineSymbolizer lineSymbolizer)
            {
                // Only the first stroke of the line symbolizer is used here, unlike DotSpatial,
                // which draws each stroke of the symbolizer in turn.
                SimpleStroke stroke = lineSymbolizer.Strokes[0];
                using (Pen pen = new Pen(selected ? Color.Cyan : stroke.Color, (float)Math.Max(1, stroke.Width)))
                {
                    for (int i = 0; i < geometry.NumGeometries; i++)
                    {
                        PointF[] points = geometry.GetGeometryN(i).Coordinates.Select(ToPixel).ToArray();
                        if (points.Length > 1)
                        {
                            g.DrawLines(pen, points);
                        }
                    }
                }
            }
            else if (symbolizer is PolygonSymbolizer polygonSymbolizer)
            {
                using (GraphicsPath path = new GraphicsPath(FillMode.Alternate))
                {
                    for (int i = 0; i < geometry.NumGeometries; i++)
                    {
                        if (geometry.GetGeometryN(i) is Polygon polygon)
                        {
                            foreach (LineString ring in new[] { polygon.ExteriorRing }.Concat(polygon.InteriorRings).Where(r => r.NumPoints > 2))
                            {
                                path.AddPolygon(ring.Coordinates.Select(ToPixel).ToArray());
                            }
                        }
                    }
                    // Only the first pattern of the polygon symbolizer fills the shape here,
                    // unlike DotSpatial, which paints every pattern in the symbolizer's list.
                    SimplePattern pattern = polygonSymbolizer.Patterns[0];
                    Color fill = selected ? Color.Cyan : pattern.FillColor;
                    using (Brush brush = new SolidBrush(Color.FromArgb((int)(fill.A * Math.Max(0, Math.Min(1, pattern.Opacity))), fill)))
                    {
                        g.FillPath(brush, path);
                    }
                    SimpleStroke stroke = polygonSymbolizer.OutlineSymbolizer.Strokes[0];
                    if (stroke.Width > 0)
                    {
                        using (Pen pen = new Pen(stroke.Color, (float)stroke.Width))
                        {
                            g.DrawPath(pen, path);
                        }
                    }
                }
            }
        }

        private static void DrawSymbol(Graphics g, SimpleSymbol symbol, PointF at, bool selected)
        {
            float w = (float)symbol.Size.Width, h = (float)symbol.Size.Height;
            using (GraphicsPath path = new GraphicsPath())
            {
                if (symbol.PointShape == PointShape.Ellipse)
                {
                    path.AddEllipse(at.X - w / 2, at.Y - h / 2, w, h);
                }
                else if (symbol.PointShape == PointShape.Rectangle)
                {
                    path.AddRectangle(new RectangleF(at.X - w / 2, at.Y - h / 2, w, h));
                }
                else
                {
                    int corners = symbol.PointShape == PointShape.Triangle ? 3 : symbol.PointShape == PointShape.Diamond ? 4 : symbol.PointShape == PointShape.Hexagon ? 6 : 10;
                    path.AddPolygon(Enumerable.Range(0, corners).Select(i =>
                    {
                        double r = symbol.PointShape == PointShape.Star && i % 2 == 1 ? 0.4 : 1;
                        double a = -Math.PI / 2 + 2 * Math.PI * i / corners;
                        return new PointF((float)(at.X + r * w / 2 * Math.Cos(a)), (float)(at.Y + r * h / 2 * Math.Sin(a)));
                    }).ToArray());
                }
                using (Brush brush = new SolidBrush(selected ? Color.Cyan : symbol.Color))
                {
                    g.FillPath(brush, path);
                }
                if (symbol.UseOutline)
                {
                    using (Pen pen = new Pen(symbol.OutlineColor, (float)symbol.OutlineWidth))
                    {
                        g.DrawPath(pen, path);
                    }
                }
            }
        }

        #endregion
    }
}
