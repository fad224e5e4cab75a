using DotSpatial.Controls;
using DotSpatial.Data;
using DotSpatial.Symbology;
using NetTopologySuite.Geometries;
using SketchLibrary;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using UndoRedoManagementLibrary;

namespace GridPartition
{
    /// <summary>
    /// Map tool that edits the features of Layer: a click selects a feature, dragging one of its
    /// vertices moves that coordinate in place, and a right click on a selected line offers
    /// adding and deleting vertices, splitting the line at a vertex, interpolation and increase
    /// density.
    /// </summary>
    public class MoveVertexFunction : SnappableMapFunction
    {
        #region Private Variables

        private IFeature _selectedFeature;
        private Coordinate _dragCoordinate;
        private int _dragIndex;
        private Coordinate[] _originalCoordinates;
        // Where the context menu was opened, in map units, with the pick tolerance around it.
        private Coordinate _menuCoordinate;
        private double _menuTolerance;
        private ContextMenu _context;
        private MenuItem _increaseDensityItem;

        #endregion

        #region Properties

        /// <summary>
        /// The layer whose features are edited.
        /// </summary>
        public IMapFeatureLayer Layer { get; set; }

        public LineCategory DefaultLineCategory { get; set; }

        public LineCategory LineCategory_I { get; set; }

        public LineCategory LineCategory_J { get; set; }

        #endregion

        #region Events

        /// <summary>
        /// A vertex was dragged; OriginalCoordinates holds the feature's coordinates from before.
        /// </summary>
        public event EventHandler<VertexMovedEventArgs> VertexMoved;

        /// <summary>
        /// A vertex was added to a line, after SaveCoordinatesBeforeAddRemovePoint.
        /// </summary>
        public event EventHandler<VertexMovedEventArgs> VertexAdded;

        /// <summary>
        /// A vertex was deleted from a line, after SaveCoordinatesBeforeAddRemovePoint.
        /// </summary>
        public event EventHandler<VertexMovedEventArgs> VertexRemoved;

        /// <summary>
        /// A line made by setting a terminal point is in the line set.
        /// </summary>
        public event EventHandler<VertexMovedEventArgs> FeatureAdded;

        /// <summary>
        /// A line was split at a vertex: its removal and the two new lines are done.
        /// </summary>
        public event EventHandler<VertexMovedEventArgs> TerminalPointSetted;

        /// <summary>
        /// A line got new interpolation settings; the item holds the line's state from before.
        /// </summary>
        public event Action<VertexMovedEventArgs, UndoRedoDataItem_LineInterpolated> LineInterpolated;

        #endregion

        public MoveVertexFunction(IMap map)
            : base(map)
        {
            _context = new ContextMenu();
            _context.MenuItems.Add("添加节点", AddVertex_Click);
            _context.MenuItems.Add("删除节点", RemoveVertex_Click);
            _context.MenuItems.Add("设置为端点", SetTerminalPoint_Click);
            _context.MenuItems.Add("插值设置", Interpolate_Click);
            _increaseDensityItem = _context.MenuItems.Add("加密", IncreaseDensity_Click);
        }

        /// <summary>
        /// Drops the selected feature and any drag in progress.
        /// </summary>
        public void ClearSelection()
        {
            _selectedFeature = null;
            _dragCoordinate = null;
            Layer?.ClearSelection();
            Map.Invalidate();
        }

        #region Mouse

        protected override void OnMouseDown(GeoMouseArgs e)
        {
            if (e.Button != MouseButtons.Left || Layer == null || Layer.DataSet == null)
            {
                base.OnMouseDown(e);
                return;
            }
            double tolerance = GetTolerance(e);
            int index = -1;
            Coordinate vertex = _selectedFeature == null ? null : FindVertex(_selectedFeature, e.GeographicLocation, tolerance, out index);
            if (vertex == null)
            {
                // The nearest feature within the tolerance becomes the selection.
                NetTopologySuite.Geometries.Point mouse = new NetTopologySuite.Geometries.Point(e.GeographicLocation);
                IFeature feature = Layer.DataSet.Features
                    .Where(item => item.Geometry != null && item.Geometry.Distance(mouse) <= tolerance)
                    .OrderBy(item => item.Geometry.Distance(mouse)).FirstOrDefault();
                Layer.ClearSelection();
                _selectedFeature = feature;
                if (feature != null)
                {
                    Layer.Select(feature);
                    vertex = FindVertex(feature, e.GeographicLocation, tolerance, out index);
                }
            }
            // A press on a vertex of the selected feature starts dragging it.
            if (vertex != null)
            {
                _dragCoordinate = vertex;
                _dragIndex = index;
                _originalCoordinates = _selectedFeature.Geometry.Coordinates.Select(item => new Coordinate(item.X, item.Y)).ToArray();
            }
            Map.Invalidate();
            base.OnMouseDown(e);
        }

        protected override void OnMouseMove(GeoMouseArgs e)
        {
            if (_dragCoordinate != null)
            {
                Coordinate coord = e.GeographicLocation;
                if (DoSnapping)
                {
                    // The dragged vertex is set aside while snapping, so it cannot snap to itself.
                    double x = _dragCoordinate.X, y = _dragCoordinate.Y;
                    _dragCoordinate.X = double.NaN;
                    _dragCoordinate.Y = double.NaN;
                    if (!ComputeSnappedLocation(e, ref coord))
                    {
                        coord = e.GeographicLocation;
                    }
                    _dragCoordinate.X = x;
                    _dragCoordinate.Y = y;
                }
                _dragCoordinate.X = coord.X;
                _dragCoordinate.Y = coord.Y;
                _selectedFeature.Geometry.GeometryChanged();
                Layer.DataSet.InvalidateVertices();
                Map.Invalidate();
            }
            base.OnMouseMove(e);
        }

        protected override void OnMouseUp(GeoMouseArgs e)
        {
            if (e.Button == MouseButtons.Left && _dragCoordinate != null)
            {
                bool moved = !_originalCoordinates[_dragIndex].Equals2D(_dragCoordinate);
                _dragCoordinate = null;
                Layer.DataSet.UpdateExtent();
                Layer.DataSet.InvalidateVertices();
                // A press and release without moving leaves the feature as it was.
                if (moved)
                {
                    VertexMoved?.Invoke(this, new VertexMovedEventArgs { AffectedFeature = _selectedFeature, OriginalCoordinates = _originalCoordinates });
                }
                Map.MapFrame.Invalidate();
                Map.Invalidate();
            }
            else if (e.Button == MouseButtons.Right && _selectedFeature is SketchLineFeature)
            {
                _menuCoordinate = e.GeographicLocation;
                _menuTolerance = GetTolerance(e);
                _increaseDensityItem.Checked = (_selectedFeature as SketchLineFeature).IsIncreaseDensity;
                _context.Show((Control)Map, e.Location);
            }
            base.OnMouseUp(e);
        }

        protected override void OnDraw(MapDrawArgs e)
        {
            // The vertices of the selected feature are marked so they can be picked.
            if (_selectedFeature != null && _selectedFeature.Geometry != null)
            {
                foreach (Coordinate item in _selectedFeature.Geometry.Coordinates)
                {
                    System.Drawing.Point p = Map.ProjToPixel(item);
                    e.Graphics.FillRectangle(Brushes.Red, p.X - 3, p.Y - 3, 6, 6);
                }
            }
            base.OnDraw(e);
        }

        #endregion

        #region Context menu

        private void AddVertex_Click(object sender, EventArgs e)
        {
            SketchLineFeature line = _selectedFeature as SketchLineFeature;
            List<Coordinate> coords = line.Geometry.Coordinates.ToList();
            int segment = -1;
            double distance = _menuTolerance;
            for (int i = 0; i < coords.Count - 1; i++)
            {
                double d = new LineSegment(coords[i], coords[i + 1]).Distance(_menuCoordinate);
                if (d <= distance)
                {
                    segment = i;
                    distance = d;
                }
            }
            if (segment < 0)
            {
                MessageBox.Show("请在折线上点击右键添加节点！");
                return;
            }
            line.SaveCoordinatesBeforeAddRemovePoint();
            coords.Insert(segment + 1, new LineSegment(coords[segment], coords[segment + 1]).ClosestPoint(_menuCoordinate));
            UpdateLine(line, coords);
            VertexAdded?.Invoke(this, new VertexMovedEventArgs { AffectedFeature = line });
        }

        private void RemoveVertex_Click(object sender, EventArgs e)
        {
            SketchLineFeature line = _selectedFeature as SketchLineFeature;
            List<Coordinate> coords = line.Geometry.Coordinates.ToList();
            if (FindVertex(line, _menuCoordinate, _menuTolerance, out int index) == null)
            {
                MessageBox.Show("请在节点上点击右键删除节点！");
                return;
            }
            if (coords.Count <= 2)
            {
                MessageBox.Show("折线至少需要两个节点！");
                return;
            }
            line.SaveCoordinatesBeforeAddRemovePoint();
            coords.RemoveAt(index);
            UpdateLine(line, coords);
            VertexRemoved?.Invoke(this, new VertexMovedEventArgs { AffectedFeature = line });
        }

        /// <summary>
        /// Splits the line at the inner vertex under the mouse: the line leaves its set, then each
        /// half is added and raised through FeatureAdded, then TerminalPointSetted, so one undo
        /// reverses the three steps.
        /// </summary>
        private void SetTerminalPoint_Click(object sender, EventArgs e)
        {
            SketchLineFeature line = _selectedFeature as SketchLineFeature;
            Coordinate[] coords = line.Geometry.Coordinates;
            if (FindVertex(line, _menuCoordinate, _menuTolerance, out int index) == null || index == 0 || index == coords.Length - 1)
            {
                MessageBox.Show("请在折线的中间节点上点击右键！");
                return;
            }
            IFeatureSet featureSet = Layer.DataSet;
            ClearSelection();
            featureSet.Features.Remove(line);
            foreach (IEnumerable<Coordinate> part in new[] { coords.Take(index + 1), coords.Skip(index) })
            {
                Shape shape = new Shape(FeatureType.Line);
                shape.AddPart(part.Select(item => new Coordinate(item.X, item.Y)), featureSet.CoordinateType);
                SketchLineFeature newLine = new SketchLineFeature(shape);
                featureSet.Features.Add(newLine);
                if (DefaultLineCategory != null)
                {
                    Layer.SetCategory(newLine, DefaultLineCategory);
                }
                RefreshLayer();
                FeatureAdded?.Invoke(this, new VertexMovedEventArgs { AffectedFeature = newLine });
            }
            TerminalPointSetted?.Invoke(this, new VertexMovedEventArgs { AffectedFeature = line });
        }

        private void Interpolate_Click(object sender, EventArgs e)
        {
            SketchLineFeature line = _selectedFeature as SketchLineFeature;
            InterpolateForm form = new InterpolateForm(line.IsInterpolateUserOriginalPoints, line.InterpolateType, line.InterpolateValue, line.IsIncreaseDensity);
            if (form.ShowDialog() != DialogResult.OK)
            {
                return;
            }

            // The line's state from before is kept for undo.
            UndoRedoDataItem_LineInterpolated di = new UndoRedoDataItem_LineInterpolated
            {
                Item = line,
                Operator = Operator.Interpolate,
                IsRegenerated = line.IsRegenerated,
                IsInterpolateUserOriginalPoints = line.IsInterpolateUserOriginalPoints,
                InterpolateType = (int)line.InterpolateType,
                InterpolateValue = line.InterpolateValue,
                IsIncreaseDensity = line.IsIncreaseDensity,
            };
            if (line.InterpolatedPoints != null && line.InterpolatedPoints.Count > 0)
            {
                di.InterpolatedPoints = new List<Coordinate>(line.InterpolatedPoints);
            }
            if (line.InterpolatedPoints_IncreaseDensity != null && line.InterpolatedPoints_IncreaseDensity.Count > 0)
            {
                di.InterpolatedPoints_IncreaseDensity = new List<Coordinate>(line.InterpolatedPoints_IncreaseDensity);
            }

            line.IsInterpolateUserOriginalPoints = form.IsInterpolateUserOriginalPoints;
            line.InterpolateType = form.InterpolateType;
            line.InterpolateValue = form.InterpolateValue;
            line.IsIncreaseDensity = form.IsIncreaseDensity;

            LineInterpolated?.Invoke(new VertexMovedEventArgs { AffectedFeature = line }, di);

            UndoRedoManagement.Instance.Add(di);
            UndoRedoManagement.Instance.RedoList.Clear();
            Map.Invalidate();
        }

        private void IncreaseDensity_Click(object sender, EventArgs e)
        {
            SketchLineFeature line = _selectedFeature as SketchLineFeature;
            // The item keeps the flag from before; undo and redo swap it with the line's.
            UndoRedoManagement.Instance.Add(new UndoRedoDataItem_LineInterpolated_IncreaseDensity
            {
                Item = line,
                Operator = Operator.Interpolate,
                IsIncreaseDensity = line.IsIncreaseDensity
            });
            UndoRedoManagement.Instance.RedoList.Clear();
            line.IsIncreaseDensity = !line.IsIncreaseDensity;
        }

        #endregion

        #region Help

        /// <summary>
        /// Half the side of a SnapTol pixel square around the mouse, in map units.
        /// </summary>
        private double GetTolerance(GeoMouseArgs e)
        {
            Envelope box = Map.PixelToProj(new Rectangle(e.X - SnapTol, e.Y - SnapTol, SnapTol * 2, SnapTol * 2)).ToEnvelope();
            return Math.Max(box.Width, box.Height) / 2;
        }

        /// <summary>
        /// The feature's own vertex nearest to the location within the tolerance, or null.
        /// </summary>
        private static Coordinate FindVertex(IFeature feature, Coordinate location, double tolerance, out int index)
        {
            index = -1;
            Coordinate[] coords = feature.Geometry.Coordinates;
            for (int i = 0; i < coords.Length; i++)
            {
                double d = coords[i].Distance(location);
                if (d <= tolerance)
                {
                    tolerance = d;
                    index = i;
                }
            }
            return index < 0 ? null : coords[index];
        }

        private void UpdateLine(SketchLineFeature line, List<Coordinate> coords)
        {
            Shape shape = new Shape(FeatureType.Line);
            shape.AddPart(coords, Layer.DataSet.CoordinateType);
            line.UpdateFromShape(shape);
            RefreshLayer();
        }

        private void RefreshLayer()
        {
            Layer.DataSet.ShapeIndices = null;
            Layer.DataSet.UpdateExtent();
            Layer.AssignFastDrawnStates();
            Layer.DataSet.InvalidateVertices();
            Map.MapFrame.Invalidate();
            Map.Invalidate();
        }

        #endregion
    }
}
