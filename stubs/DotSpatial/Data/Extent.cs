// Stand-in for DotSpatial.Data's Extent, IProgressHandler and the Envelope ToExtent extension
// (DotSpatial is not served): only the members this project calls.
using NetTopologySuite.Geometries;

namespace DotSpatial.Data
{
    /// <summary>
    /// A rectangle in map coordinates.
    /// </summary>
    public class Extent
    {
        public Extent(double minX, double minY, double maxX, double maxY)
        {
            MinX = minX;
            MinY = minY;
            MaxX = maxX;
            MaxY = maxY;
        }

        public double MinX { get; set; }

        public double MinY { get; set; }

        public double MaxX { get; set; }

        public double MaxY { get; set; }

        public double Width
        {
            get { return MaxX - MinX; }
        }

        public double Height
        {
            get { return MaxY - MinY; }
        }

        public Envelope ToEnvelope()
        {
            return new Envelope(MinX, MaxX, MinY, MaxY);
        }
    }

    public static class EnvelopeExt
    {
        /// <summary>
        /// The envelope as an Extent; a null envelope gives null.
        /// </summary>
        public static Extent ToExtent(this Envelope envelope)
        {
            if (envelope == null || envelope.IsNull)
            {
                return null;
            }
            return new Extent(envelope.MinX, envelope.MinY, envelope.MaxX, envelope.MaxY);
        }
    }

    /// <summary>
    /// Receives progress of long work; the callers only hand it on.
    /// </summary>
    public interface IProgressHandler
    {
    }
}
