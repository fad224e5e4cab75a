// Stand-in for DotSpatial.Controls' SerializationManager and SerializingEventArgs (DotSpatial is
// not served): the project file and the events raised around saving and opening a project. The
// project file is XML of its own: the map's view and layer tree, a node a group or layer.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml;
using System.Xml.Linq;
using DotSpatial.Data;
using DotSpatial.Serialization;
using DotSpatial.Symbology;

namespace DotSpatial.Controls
{
    public class SerializingEventArgs : EventArgs
    {
    }

    public class SerializationManager
    {
        private readonly AppManager app;

        public SerializationManager(AppManager app)
        {
            this.app = app;
        }

        /// <summary>
        /// Raised while a project is saved.
        /// </summary>
        public event EventHandler<SerializingEventArgs> Serializing;

        /// <summary>
        /// Raised after a project's layers are opened.
        /// </summary>
        public event EventHandler<SerializingEventArgs> Deserializing;

        public string CurrentProjectFile { get; set; }

        public string CurrentProjectDirectory
        {
            get { return string.IsNullOrEmpty(CurrentProjectFile) ? null : Path.GetDirectoryName(Path.GetFullPath(CurrentProjectFile)); }
        }

        #region Methods

        /// <summary>
        /// Empties the map and forgets the project file.
        /// </summary>
        public void New()
        {
            ClearMap();
            CurrentProjectFile = null;
        }

        /// <summary>
        /// Raises Serializing (the extensions save their data sets), then writes the view and the
        /// layer tree: each group with its layers, each layer with its data set's type and file
        /// (relative to the project), its scheme's categories, its labels and the data set's
        /// [Serialize] properties.
        /// </summary>
        public void SaveProject(string fileName)
        {
            CurrentProjectFile = Path.GetFullPath(fileName);
            Serializing?.Invoke(this, new SerializingEventArgs());
            Extent view = app.Map.MapFrame.ViewExtents;
            // In this stub the file holds only the view, the layer tree, the categories, the
            // labels and the data sets' [Serialize] properties, unlike DotSpatial, whose
            // SaveProject writes the map's whole object graph through its own XmlSerializer.
            new XElement("Project", new XAttribute("View", string.Join(" ", new[] { view.MinX, view.MinY, view.MaxX, view.MaxY }.Select(XmlConvert.ToString))),
                app.Map.Layers.Select(WriteLayer)).Save(CurrentProjectFile);
        }

        /// <summary>
        /// Empties the map, rebuilds the saved layer tree (groups by their parameterless
        /// constructors, data sets by their constructors that open a file), then raises
        /// Deserializing and shows the saved view.
        /// </summary>
        public void OpenProject(string fileName)
        {
            XElement project = XElement.Load(fileName);
            ClearMap();
            CurrentProjectFile = Path.GetFullPath(fileName);
            foreach (XElement node in project.Elements("Layer"))
            {
                ReadLayer(node, app.Map.Layers);
            }
            Deserializing?.Invoke(this, new SerializingEventArgs());
            double[] view = ((string)project.Attribute("View")).Split(' ').Select(XmlConvert.ToDouble).ToArray();
            app.Map.MapFrame.ViewExtents = new Extent(view[0], view[1], view[2], view[3]);
        }

        private void ClearMap()
        {
            app.Map.Layers.SelectedLayer = null;
            while (app.Map.Layers.Count > 0)
            {
                app.Map.Layers.RemoveAt(app.Map.Layers.Count - 1);
            }
        }

        private XElement WriteLayer(IMapLayer layer)
        {
            XElement node = new XElement("Layer", new XAttribute("Type", TypeName(layer.GetType())), new XAttribute("LegendText", layer.LegendText ?? string.Empty));
            IMapFeatureLayer featureLayer = layer as IMapFeatureLayer;
            if (layer is MapGroup group)
            {
                node.Add(group.Layers.Select(WriteLayer));
            }
            else if (featureLayer != null)
            {
                IFeatureSet dataSet = featureLayer.DataSet;
                node.Add(new XAttribute("DataSet", TypeName(dataSet.GetType())), new XAttribute("ShowLabels", featureLayer.ShowLabels),
                    featureLayer.Symbology.Categories.Select(WriteCategory));
                if (dataSet.Filename != null)
                {
                    string file = Path.GetFullPath(dataSet.Filename);
                    string directory = CurrentProjectDirectory + Path.DirectorySeparatorChar;
                    node.Add(new XAttribute("File", file.StartsWith(directory) ? file.Substring(directory.Length) : file));
                }
                if (featureLayer.LabelLayer != null)
                {
                    node.Add(new XAttribute("Labels", featureLayer.LabelLayer.Symbology.Categories[0].Expression ?? string.Empty));
                }
                foreach (PropertyInfo property in SerializedProperties(dataSet.GetType()))
                {
                    node.Add(new XElement("Property", new XAttribute("Name", property.GetCustomAttribute<SerializeAttribute>().Name), new XAttribute("Value", property.GetValue(dataSet))));
                }
            }
            return node;
        }

        private void ReadLayer(XElement node, ICollection<IMapLayer> container)
        {
            Type type = FindType((string)node.Attribute("Type"));
            string dataSetType = (string)node.Attribute("DataSet");
            IMapLayer layer;
            if (dataSetType == null)
            {
                MapGroup group = (MapGroup)Activator.CreateInstance(type);
                container.Add(group);
                foreach (XElement child in node.Elements("Layer"))
                {
                    ReadLayer(child, group.Layers);
                }
                layer = group;
            }
            else
            {
                Type setType = FindType(dataSetType);
                string file = (string)node.Attribute("File");
                IFeatureSet dataSet = (IFeatureSet)(file == null ? Activator.CreateInstance(setType) : Activator.CreateInstance(setType, Path.Combine(CurrentProjectDirectory, file)));
                foreach (XElement value in node.Elements("Property"))
                {
                    PropertyInfo property = SerializedProperties(setType).First(p => p.GetCustomAttribute<SerializeAttribute>().Name == (string)value.Attribute("Name"));
                    property.SetValue(dataSet, Convert.ChangeType((string)value.Attribute("Value"), property.PropertyType, CultureInfo.InvariantCulture));
                }
                IMapFeatureLayer featureLayer = (IMapFeatureLayer)Activator.CreateInstance(type, dataSet);
                List<FeatureCategory> categories = featureLayer.Symbology.Categories;
                int index = 0;
                foreach (XElement category in node.Elements("Category"))
                {
                    if (index == categories.Count)
                    {
                        categories.Add((FeatureCategory)Activator.CreateInstance(categories[0].GetType()));
                    }
                    ReadCategory(category, categories[index++]);
                }
                featureLayer.ShowLabels = (bool)node.Attribute("ShowLabels");
                container.Add(featureLayer);
                if (node.Attribute("Labels") != null)
                {
                    MapLabelLayer labels = new MapLabelLayer();
                    labels.Symbology.Categories[0].Expression = (string)node.Attribute("Labels");
                    featureLayer.LabelLayer = labels;
                }
                layer = featureLayer;
            }
            layer.LegendText = (string)node.Attribute("LegendText");
        }

        /// <summary>
        /// A category's legend text and look: a point symbol's colour, size, shape and outline; a
        /// line's stroke; a polygon's fill and outline stroke.
        /// </summary>
        private static XElement WriteCategory(FeatureCategory category)
        {
            XElement node = new XElement("Category", category.LegendText == null ? null : new XAttribute("LegendText", category.LegendText), new XAttribute("Visible", category.LegendItemVisible));
            if (category.FeatureSymbolizer is PointSymbolizer point)
            {
                SimpleSymbol symbol = point.Symbols[0];
                node.Add(new XAttribute("Color", symbol.Color.ToArgb()), new XAttribute("Width", symbol.Size.Width), new XAttribute("Height", symbol.Size.Height),
                    new XAttribute("Shape", symbol.PointShape), new XAttribute("Outline", symbol.UseOutline), new XAttribute("Stroke", symbol.OutlineColor.ToArgb()), new XAttribute("StrokeWidth", symbol.OutlineWidth));
                return node;
            }
            PolygonSymbolizer polygon = category.FeatureSymbolizer as PolygonSymbolizer;
            SimpleStroke stroke = (polygon?.OutlineSymbolizer ?? (LineSymbolizer)category.FeatureSymbolizer).Strokes[0];
            node.Add(new XAttribute("Stroke", stroke.Color.ToArgb()), new XAttribute("StrokeWidth", stroke.Width));
            if (polygon != null)
            {
                node.Add(new XAttribute("Color", polygon.Patterns[0].FillColor.ToArgb()), new XAttribute("Opacity", polygon.Patterns[0].Opacity));
            }
            return node;
        }

        private static void ReadCategory(XElement node, FeatureCategory category)
        {
            category.LegendText = (string)node.Attribute("LegendText");
            category.LegendItemVisible = (bool)node.Attribute("Visible");
            if (category.FeatureSymbolizer is PointSymbolizer point)
            {
                SimpleSymbol symbol = point.Symbols[0];
                symbol.SetColor(Color.FromArgb((int)node.Attribute("Color")));
                symbol.Size = new Size2D((double)node.Attribute("Width"), (double)node.Attribute("Height"));
                symbol.PointShape = (PointShape)Enum.Parse(typeof(PointShape), (string)node.Attribute("Shape"));
                symbol.UseOutline = (bool)node.Attribute("Outline");
                symbol.OutlineColor = Color.FromArgb((int)node.Attribute("Stroke"));
                symbol.OutlineWidth = (double)node.Attribute("StrokeWidth");
                return;
            }
            PolygonSymbolizer polygon = category.FeatureSymbolizer as PolygonSymbolizer;
            LineSymbolizer line = polygon?.OutlineSymbolizer ?? (LineSymbolizer)category.FeatureSymbolizer;
            line.Strokes[0].SetColor(Color.FromArgb((int)node.Attribute("Stroke")));
            line.SetWidth((double)node.Attribute("StrokeWidth"));
            if (polygon != null)
            {
                polygon.Patterns[0].SetFillColor(Color.FromArgb((int)node.Attribute("Color")));
                polygon.Patterns[0].Opacity = (float)node.Attribute("Opacity");
            }
        }

        private static IEnumerable<PropertyInfo> SerializedProperties(Type type)
        {
            return type.GetProperties().Where(p => p.GetCustomAttribute<SerializeAttribute>() != null);
        }

        private static string TypeName(Type type)
        {
            return type.FullName + ", " + type.Assembly.GetName().Name;
        }

        /// <summary>
        /// The type by its name, from the assemblies already loaded (the extensions') first.
        /// </summary>
        private static Type FindType(string name)
        {
            return Type.GetType(name, n => AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(a => a.GetName().Name == n.Name) ?? Assembly.Load(n), null, true);
        }

        #endregion
    }
}
