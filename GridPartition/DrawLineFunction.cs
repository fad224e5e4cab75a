using DotSpatial.Controls;
using DotSpatial.Data;
using DotSpatial.Symbology;
using SketchLibrary;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace GridPartition
{
    /// <summary>
    /// Map tool that draws on Layer: each left click adds a vertex (snapped when DoSnapping), the
    /// line follows the mouse, and a double click or a right click finishes. On the sketch line
    /// layer two or more points make a line; on the merged-grid layer three or four points make a
    /// closed merged cell.
    /// </summary>
    public class DrawLineFunction : SnappableMapFunction
    {
        #region Private Variables

        private readonly List<Coordinate> _coordinates = new List<Coordinate>();
        private System.Drawing.Point _mousePosition;
        // The mouse up that ends a double click comes after the double click itself, so it must
        // not start a new line.
        private bool _ignoreNextMouseUp;

        #endregion

        #region Properties

        /// <summary>
        /// The layer the new features are added to.
        /// </summary>
        public IMapFeatureLayer Layer { get; set; }

        public LineCategory DefaultLineCategory { get; set; }

        public LineCategory LineCategory_I { get; set; }

        public LineCategory LineCategory_J { get; set; }

        #endregion

        /// <summary>
        /// Raised with the new feature once it is in the layer's feature set.
        /// </summary>
        public event EventHandler<VertexMovedEventArgs> FeatureAdded;

        public DrawLineFunction(IMap map)
            : base(map)
        {
        }

        #region Mouse

        protected override void OnMouseDown(GeoMouseArgs e)
        {
            this._ignoreNextMouseUp = false;
            base.OnMouseDown(e);
        }

        protected override void OnMouseMove(GeoMouseArgs e)
        {
            Coordinate snappedCoord = e.GeographicLocation;
            bool lastSnappedFlag = IsSnapped;
            this.IsSnapped = DoSnapping && this.ComputeSnappedLocation(e, ref snappedCoord);
            this._mousePosition = this.IsSnapped ? Map.ProjToPixel(snappedCoord) : e.Location;
            DoMouseMoveForSnapDrawing(lastSnappedFlag, this._mousePosition);
            // The segment from the last vertex follows the mouse.
            if (this._coordinates.Count > 0)
            {
                Map.Invalidate();
            }
            base.OnMouseMove(e);
        }

        protected override void OnMouseUp(GeoMouseArgs e)
        {
            if (this._ignoreNextMouseUp || this.Layer == null)
            {
                this._ignoreNextMouseUp = false;
                return;
            }
            if (e.Button == MouseButtons.Right)
            {
                FinishFeature();
            }
            else if (e.Button == MouseButtons.Left)
            {
                Coordinate coord = e.GeographicLocation;
                if (DoSnapping)
                {
                    this.ComputeSnappedLocation(e, ref coord);
                }
                // A copy is kept, so the new feature never shares a vertex with the feature it
                // snapped to.
                this._coordinates.Add(new Coordinate(coord.X, coord.Y));
                Map.Invalidate();
            }
            base.OnMouseUp(e);
        }

        protected override void OnMouseDoubleClick(GeoMouseArgs e)
        {
            FinishFeature();
            this._ignoreNextMouseUp = true;
            base.OnMouseDoubleClick(e);
        }

        protected override void OnDraw(MapDrawArgs e)
        {
            if (this._coordinates.Count > 0)
            {
                List<System.Drawing.Point> points = this._coordinates.Select(item => Map.ProjToPixel(item)).ToList();
                points.Add(this._mousePosition);
                using (Pen pen = new Pen(Color.Blue, 2))
                {
                    e.Graphics.DrawLines(pen, points.ToArray());
                }
            }
            DoSnapDrawing(e.Graphics, this._mousePosition);
            base.OnDraw(e);
        }

        #endregion

        /// <summary>
        /// Turns the clicked points into a feature of Layer and raises FeatureAdded. Too few (or,
        /// for a merged cell, too many) points are dropped without a feature.
        /// </summary>
        private void FinishFeature()
        {
            // A double click repeats its last point; repeated points are dropped.
            List<Coordinate> coords = new List<Coordinate>();
            foreach (Coordinate item in this._coordinates)
            {
                if (coords.Count == 0 || !coords[coords.Count - 1].Equals2D(item))
                {
                    coords.Add(item);
                }
            }
            this._coordinates.Clear();
            Map.Invalidate();

            IFeatureSet featureSet = this.Layer?.DataSet;
            IFeature feature = null;
            if (featureSet is SketchMergedGridShapefile)
            {
                if (coords.Count < 3 || coords.Count > 4)
                {
                    return;
                }
                coords.Add(new Coordinate(coords[0].X, coords[0].Y));
                feature = new SketchMergedGridFeature(coords);
                featureSet.Features.Add(feature);
            }
            else if (featureSet is SketchLineShapefile)
            {
                if (coords.Count < 2)
                {
                    return;
                }
                Shape shape = new Shape(FeatureType.Line);
                shape.AddPart(coords, featureSet.CoordinateType);
                feature = new SketchLineFeature(shape);
                featureSet.Features.Add(feature);
                if (this.DefaultLineCategory != null)
                {
                    this.Layer.SetCategory(feature, this.DefaultLineCategory);
                }
            }
            else
            {
                return;
            }

            featureSet.ShapeIndices = null;
            featureSet.UpdateExtent();
            this.Layer.AssignFastDrawnStates();
            featureSet.InvalidateVertices();

            FeatureAdded?.Invoke(this, new VertexMovedEventArgs { AffectedFeature = feature });

            Map.MapFrame.Invalidate();
            Map.Invalidate();
        }
    }
}
