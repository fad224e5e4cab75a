using DotSpatial.Data;
using System;

namespace GridPartition
{
    /// <summary>
    /// Event data of the drawing and editing tools: the feature that changed and, for a moved
    /// vertex, its coordinates as they were before the move.
    /// </summary>
    public class VertexMovedEventArgs : EventArgs
    {
        /// <summary>
        /// The feature that was added or edited.
        /// </summary>
        public IFeature AffectedFeature { get; set; }

        /// <summary>
        /// Copies of the feature's coordinates from before the move; null for other events.
        /// </summary>
        public Coordinate[] OriginalCoordinates { get; set; }
    }
}
