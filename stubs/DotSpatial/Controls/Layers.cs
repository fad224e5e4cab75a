// Stand-in for DotSpatial.Controls' map layers (DotSpatial is not served): IMapLayer, the feature
// layer interfaces, MapFeatureLayer, MapLabelLayer, the layer collection with its selected layer,
// and the feature selection, with only the members this project calls.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Linq;
using System.Text.RegularExpressions;
using DotSpatial.Data;
using DotSpatial.Symbology;

namespace DotSpatial.Controls
{
    #region Interfaces

    public interface IMapLayer : ILegendItem
    {
        IDataSet DataSet { get; }

        Extent Extent { get; }

        /// <summary>
        /// Called by the collection that takes the layer in; null at the map frame.
        /// </summary>
        void SetParentItem(ILegendItem parent);
    }

    public interface IFeatureLayer : IMapLayer
    {
        new IFeatureSet DataSet { get; set; }

        /// <summary>
        /// The default category's symbolizer.
        /// </summary>
        FeatureSymbolizer Symbolizer { get; }

        FeatureScheme Symbology { get; }

        FeatureSelection Selection { get; }

        bool ShowLabels { get; set; }

        void SetCategory(IFeature feature, FeatureCategory category);

        /// <summary>
        /// The category set for the feature, else the default one.
        /// </summary>
        FeatureCategory GetCategory(IFeature feature);

        void Select(IFeature feature);

        void ClearSelection();

        /// <summary>
        /// Removes the selected features from the data set.
        /// </summary>
        void RemoveSelectedFeatures();

        /// <summary>
        /// Drops categories and selection of features that have left the data set.
        /// </summary>
        void AssignFastDrawnStates();
    }

    public interface IMapFeatureLayer : IFeatureLayer
    {
        IMapLabelLayer LabelLayer { get; set; }
    }

    public interface IMapLabelLayer
    {
        LabelScheme Symbology { get; }

        /// <summary>
        /// Takes each feature's text from its row.
        /// </summary>
        void CreateLabels();
    }

    #endregion

    /// <summary>
    /// The selected features of a layer.
    /// </summary>
    public class FeatureSelection
    {
        internal readonly List<IFeature> Features = new List<IFeature>();

        public int Count
        {
            get { return Features.Count; }
        }

        public List<IFeature> ToFeatureList()
        {
            return new List<IFeature>(Features);
        }
    }

    /// <summary>
    /// A layer drawing a feature set with the categories of its scheme.
    /// </summary>
    public class MapFeatureLayer : IMapFeatureLayer
    {
        private readonly Dictionary<IFeature, FeatureCategory> categories = new Dictionary<IFeature, FeatureCategory>();
        private ILegendItem parent;
        private IMapLabelLayer labelLayer;

        public MapFeatureLayer(IFeatureSet featureSet)
        {
            DataSet = featureSet;
            switch (featureSet.FeatureType)
            {
                case FeatureType.Line:
                    Symbology = new LineScheme();
                    break;
                case FeatureType.Polygon:
                    Symbology = new PolygonScheme();
                    break;
                default:
                    Symbology = new PointScheme();
                    break;
            }
            LegendText = System.IO.Path.GetFileNameWithoutExtension(featureSet.Filename ?? string.Empty);
        }

        #region Properties

        public IFeatureSet DataSet { get; set; }

        IDataSet IMapLayer.DataSet
        {
            get { return DataSet; }
        }

        public Extent Extent
        {
            get { return DataSet?.Extent; }
        }

        public string LegendText { get; set; }

        public FeatureScheme Symbology { get; private set; }

        public FeatureSymbolizer Symbolizer
        {
            get { return Symbology.Categories[0].FeatureSymbolizer; }
        }

        public FeatureSelection Selection { get; } = new FeatureSelection();

        public bool ShowLabels { get; set; }

        /// <summary>
        /// Setting a label layer ties it to this layer and creates its labels.
        /// </summary>
        public IMapLabelLayer LabelLayer
        {
            get
            {
                return labelLayer;
            }
            set
            {
                labelLayer = value;
                if (labelLayer is MapLabelLayer mapLabelLayer)
                {
                    mapLabelLayer.FeatureLayer = this;
                    mapLabelLayer.CreateLabels();
                }
            }
        }

        #endregion

        #region Methods

        public ILegendItem GetParentItem()
        {
            return parent;
        }

        public void SetParentItem(ILegendItem parent)
        {
            this.parent = parent;
        }

        public void SetCategory(IFeature feature, FeatureCategory category)
        {
            categories[feature] = category;
        }

        public FeatureCategory GetCategory(IFeature feature)
        {
            FeatureCategory category;
            if (categories.TryGetValue(feature, out category))
            {
                return category;
            }
            return Symbology.Categories[0];
        }

        public void Select(IFeature feature)
        {
            if (!Selection.Features.Contains(feature))
            {
                Selection.Features.Add(feature);
            }
            (parent as MapGroup)?.ParentMapFrame?.Invalidate();
        }

        public void ClearSelection()
        {
            Selection.Features.Clear();
            (parent as MapGroup)?.ParentMapFrame?.Invalidate();
        }

        public void RemoveSelectedFeatures()
        {
            foreach (IFeature feature in Selection.ToFeatureList())
            {
                DataSet.Features.Remove(feature);
            }
            ClearSelection();
            AssignFastDrawnStates();
        }

        public void AssignFastDrawnStates()
        {
            HashSet<IFeature> features = new HashSet<IFeature>(DataSet.Features);
            foreach (IFeature feature in categories.Keys.Where(f => !features.Contains(f)).ToList())
            {
                categories.Remove(feature);
            }
            Selection.Features.RemoveAll(f => !features.Contains(f));
        }

        #endregion
    }

    /// <summary>
    /// Plain-text labels of a feature layer.
    /// </summary>
    public class MapLabelLayer : IMapLabelLayer
    {
        public LabelScheme Symbology { get; } = new LabelScheme();

        public IFeatureLayer FeatureLayer { get; set; }

        /// <summary>
        /// The text of each labelled feature, as of the last CreateLabels.
        /// </summary>
        public Dictionary<IFeature, string> Labels { get; } = new Dictionary<IFeature, string>();

        public void CreateLabels()
        {
            Labels.Clear();
            string expression = Symbology.Categories[0].Expression;
            if (FeatureLayer?.DataSet == null || string.IsNullOrEmpty(expression))
            {
                return;
            }
            foreach (IFeature feature in FeatureLayer.DataSet.Features)
            {
                DataRow row = feature.DataRow;
                Labels[feature] = Regex.Replace(expression, @"\[([^\]]+)\]", m =>
                    row != null && row.Table.Columns.Contains(m.Groups[1].Value) ? row[m.Groups[1].Value].ToString() : m.Value);
            }
        }
    }

    public class LayerSelectedEventArgs : EventArgs
    {
        public LayerSelectedEventArgs(IMapLayer layer)
        {
            Layer = layer;
        }

        public IMapLayer Layer { get; private set; }
    }

    /// <summary>
    /// The layers of a map frame or a group. Adding one sets its parent item (the group; null at
    /// the frame). SelectedLayer may be any layer of the tree; setting it raises LayerSelected.
    /// </summary>
    public class MapLayerCollection : Collection<IMapLayer>
    {
        private readonly MapFrame frame;
        private readonly MapGroup owner;
        private IMapLayer selectedLayer;

        public MapLayerCollection(MapFrame frame, MapGroup owner)
        {
            this.frame = frame;
            this.owner = owner;
        }

        public event EventHandler<LayerSelectedEventArgs> LayerSelected;

        public IMapLayer SelectedLayer
        {
            get
            {
                return selectedLayer;
            }
            set
            {
                selectedLayer = value;
                LayerSelected?.Invoke(this, new LayerSelectedEventArgs(value));
            }
        }

        /// <summary>
        /// Adds a map feature layer for the set and returns it.
        /// </summary>
        public IMapFeatureLayer Add(IFeatureSet featureSet)
        {
            MapFeatureLayer layer = new MapFeatureLayer(featureSet);
            Add(layer);
            return layer;
        }

        private MapFrame Frame
        {
            get { return frame ?? owner?.ParentMapFrame as MapFrame; }
        }

        protected override void InsertItem(int index, IMapLayer item)
        {
            base.InsertItem(index, item);
            item.SetParentItem(owner);
            if (frame != null && item is MapGroup group)
            {
                group.ParentMapFrame = frame;
            }
            Frame?.OnLayersChanged();
        }

        protected override void RemoveItem(int index)
        {
            IMapLayer item = this[index];
            base.RemoveItem(index);
            item.SetParentItem(null);
            if (frame != null && item is MapGroup group)
            {
                group.ParentMapFrame = null;
            }
            Frame?.OnLayersChanged();
        }
    }
}
