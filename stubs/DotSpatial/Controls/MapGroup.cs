// Stand-in for DotSpatial.Controls' MapGroup (DotSpatial is not served): a layer of layers, with
// only the members this project calls.
using System.Collections.Generic;
using System.Linq;
using DotSpatial.Data;
using DotSpatial.Symbology;

namespace DotSpatial.Controls
{
    /// <summary>
    /// A group of layers in the layer tree.
    /// </summary>
    public class MapGroup : IMapLayer
    {
        private ILegendItem parent;
        private IMapFrame frame;

        public MapGroup()
        {
            Layers = new MapLayerCollection(null, this);
        }

        /// <summary>
        /// A group named name at the top of the map's layers.
        /// </summary>
        public MapGroup(IMap map, string name)
            : this()
        {
            LegendText = name;
            map.Layers.Add(this);
        }

        /// <summary>
        /// A group added to container, drawn in frame.
        /// </summary>
        public MapGroup(ICollection<IMapLayer> container, IMapFrame frame, IProgressHandler progressHandler)
            : this()
        {
            ProgressHandler = progressHandler;
            container.Add(this);
            ParentMapFrame = frame;
        }

        #region Properties

        public MapLayerCollection Layers { get; private set; }

        public string LegendText { get; set; }

        public IProgressHandler ProgressHandler { get; set; }

        /// <summary>
        /// The frame the group is drawn in: its own, else its parent group's.
        /// </summary>
        public IMapFrame ParentMapFrame
        {
            get { return frame ?? (parent as MapGroup)?.ParentMapFrame; }
            set { frame = value; }
        }

        public IDataSet DataSet
        {
            get { return null; }
        }

        /// <summary>
        /// The extent of every layer inside.
        /// </summary>
        public Extent Extent
        {
            get
            {
                Envelope envelope = new Envelope();
                foreach (Extent extent in Layers.Select(l => l.Extent).Where(e => e != null))
                {
                    envelope.ExpandToInclude(extent.ToEnvelope());
                }
                return envelope.IsNull ? null : envelope.ToExtent();
            }
        }

        #endregion

        public ILegendItem GetParentItem()
        {
            return parent;
        }

        public void SetParentItem(ILegendItem parent)
        {
            this.parent = parent;
        }
    }
}
