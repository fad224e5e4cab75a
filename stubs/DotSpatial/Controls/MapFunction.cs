// Stand-in for DotSpatial.Controls' MapFunction, SnappableMapFunction, GeoMouseArgs, MapDrawArgs
// and YieldStyles (DotSpatial is not served): only the members this project calls.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using DotSpatial.Data;

namespace DotSpatial.Controls
{
    /// <summary>
    /// What a map function gives way on: activating a function deactivates the other active
    /// functions that share one of its styles, unless they are AlwaysOn.
    /// </summary>
    [Flags]
    public enum YieldStyles
    {
        None = 0,
        LeftButton = 1,
        RightButton = 2,
        Scroll = 4,
        Keyboard = 8,
        AlwaysOn = 16
    }

    /// <summary>
    /// A mouse event with the map location under the mouse.
    /// </summary>
    public class GeoMouseArgs : MouseEventArgs
    {
        public GeoMouseArgs(MouseEventArgs e, IMap map)
            : base(e.Button, e.Clicks, e.X, e.Y, e.Delta)
        {
            Map = map;
            GeographicLocation = map.PixelToProj(e.Location);
        }

        public IMap Map { get; private set; }

        public Coordinate GeographicLocation { get; private set; }
    }

    public class MapDrawArgs : EventArgs
    {
        public MapDrawArgs(Graphics graphics)
        {
            Graphics = graphics;
        }

        public Graphics Graphics { get; private set; }
    }

    /// <summary>
    /// A tool of the map: while it is active and in Map.MapFunctions, the map hands it mouse
    /// events and lets it draw.
    /// </summary>
    public class MapFunction
    {
        public MapFunction(IMap map)
        {
            Map = map;
            YieldStyle = YieldStyles.LeftButton | YieldStyles.RightButton;
        }

        #region Properties

        public IMap Map { get; set; }

        public string Name { get; set; }

        public YieldStyles YieldStyle { get; set; }

        /// <summary>
        /// True while the function is active.
        /// </summary>
        public bool Enabled { get; private set; }

        #endregion

        #region Methods

        public void Activate()
        {
            if (Map != null)
            {
                foreach (MapFunction other in Map.MapFunctions.Where(f => f != this && f.Enabled && (f.YieldStyle & YieldStyles.AlwaysOn) == 0 && (f.YieldStyle & YieldStyle) != 0).ToList())
                {
                    other.Deactivate();
                }
            }
            Enabled = true;
            OnActivate();
        }

        public void Deactivate()
        {
            Enabled = false;
            OnDeactivate();
        }

        protected virtual void OnActivate()
        {
        }

        protected virtual void OnDeactivate()
        {
        }

        protected virtual void OnMouseDown(GeoMouseArgs e)
        {
        }

        protected virtual void OnMouseUp(GeoMouseArgs e)
        {
        }

        protected virtual void OnMouseMove(GeoMouseArgs e)
        {
        }

        protected virtual void OnMouseDoubleClick(GeoMouseArgs e)
        {
        }

        protected virtual void OnDraw(MapDrawArgs e)
        {
        }

        internal void DoMouseDown(GeoMouseArgs e)
        {
            OnMouseDown(e);
        }

        internal void DoMouseUp(GeoMouseArgs e)
        {
            OnMouseUp(e);
        }

        internal void DoMouseMove(GeoMouseArgs e)
        {
            OnMouseMove(e);
        }

        internal void DoMouseDoubleClick(GeoMouseArgs e)
        {
            OnMouseDoubleClick(e);
        }

        internal void DoDraw(MapDrawArgs e)
        {
            OnDraw(e);
        }

        #endregion
    }

    /// <summary>
    /// A map function that snaps the mouse to vertices of its snap layers.
    /// </summary>
    public class SnappableMapFunction : MapFunction
    {
        private readonly List<IFeatureLayer> snapLayers = new List<IFeatureLayer>();

        public SnappableMapFunction(IMap map)
            : base(map)
        {
        }

        public bool DoSnapping { get; set; }

        /// <summary>
        /// Snapping distance in pixels.
        /// </summary>
        public int SnapTol { get; set; } = 9;

        public bool IsSnapped { get; protected set; }

        public void AddLayerToSnap(IFeatureLayer layer)
        {
            if (layer != null && !snapLayers.Contains(layer))
            {
                snapLayers.Add(layer);
            }
        }

        public void ClearSnapLayers()
        {
            snapLayers.Clear();
        }

        /// <summary>
        /// Sets snappedCoord to the nearest vertex of the snap layers within SnapTol pixels of the
        /// mouse (the vertex's own Coordinate object) and returns true, or returns false.
        /// </summary>
        protected virtual bool ComputeSnappedLocation(GeoMouseArgs e, ref Coordinate snappedCoord)
        {
            if (!DoSnapping)
            {
                return false;
            }
            Envelope box = Map.PixelToProj(new Rectangle(e.X - SnapTol, e.Y - SnapTol, SnapTol * 2, SnapTol * 2)).ToEnvelope();
            Coordinate nearest = snapLayers.Where(l => l.DataSet != null).SelectMany(l => l.DataSet.Features)
                .Where(f => f.Geometry != null).SelectMany(f => f.Geometry.Coordinates)
                .Where(c => box.Contains(c)).OrderBy(c => c.Distance(e.GeographicLocation)).FirstOrDefault();
            if (nearest == null)
            {
                return false;
            }
            snappedCoord = nearest;
            return true;
        }

        /// <summary>
        /// Draws the snap mark at the position while snapped.
        /// </summary>
        protected void DoSnapDrawing(Graphics graphics, System.Drawing.Point position)
        {
            if (IsSnapped)
            {
                graphics.DrawRectangle(Pens.Red, position.X - SnapTol / 2, position.Y - SnapTol / 2, SnapTol, SnapTol);
            }
        }

        /// <summary>
        /// Redraws the map when the snap mark appears, moves or goes.
        /// </summary>
        protected void DoMouseMoveForSnapDrawing(bool prevWasSnapped, System.Drawing.Point snapPoint)
        {
            if (IsSnapped || prevWasSnapped)
            {
                Map.Invalidate();
            }
        }
    }
}
