using DotSpatial.Controls;
using DotSpatial.Data;
using DotSpatial.Symbology;
using SketchLibrary;
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace GridPartition
{
    /// <summary>
    /// Map tool that opens the boundary dialog from a right-click on a selected grid block and then
    /// restyles its sides.
    /// </summary>
    public class BoundaryFunction : MapFunction
    {
        private IMapFeatureLayer _layer;
        private IFeatureSet _featureSet;
        private ContextMenu _context;

        public IMapFeatureLayer Layer
        {
            get { return _layer; }
            set
            {
                if (_layer == value)
                    return;
                _layer = value;
                // The feature set is cached with the layer and set to null when the layer is
                // cleared.
                _featureSet = _layer?.DataSet;
            }
        }

        public BoundaryFunction(IMap map)
            : base(map)
        {
            Configure();
        }

        protected override void OnMouseUp(GeoMouseArgs e)
        {
            //没有选中图层
            if (e.Button == MouseButtons.Left || _layer == null || _layer.Selection == null || _layer.Selection.Count == 0 || _featureSet == null)
                return;
            _context.Show((Control)Map, e.Location);
            base.OnMouseUp(e);
        }

        private void Configure()
        {
            // The tool gives way to other tools on a right-button press.
            YieldStyle = YieldStyles.RightButton;

            _context = new ContextMenu();
            _context.MenuItems.Add("边界设置", Config_Click);
        }

        private void Config_Click(object sender, EventArgs e)
        {
            ILegendItem parent = _layer.GetParentItem();
            // The layer must belong to a SketchMapGroup, which supplies the area layer, the line
            // layer and the line categories.
            if (parent == null || !(parent is SketchMapGroup))
                return;
            List<IFeature> features = _layer.Selection.ToFeatureList();
            if (features.Count <= 0 || !(features[0] is SketchAreaFeature))
                return;
            SketchAreaFeature areaFeature = features[0] as SketchAreaFeature;

            // The selection is cleared before the dialog opens, whether or not the block
            // qualifies.
            _layer.ClearSelection();

            if (areaFeature.BlockType != BlockType.Rectangle)
            {
                System.Windows.Forms.MessageBox.Show("只有有结构四边形才能设置边界！");
                return;
            }

            SketchMapGroup sketchGroup = parent as SketchMapGroup;
            BoundaryForm form = new BoundaryForm() { AreaFeature = areaFeature, AreaLayer = sketchGroup.AreaLayer, LineLayer = sketchGroup.LineLayer };
            if (form.ShowDialog() == DialogResult.OK)
            {
                // Line categories and labels change only after OK, once the dialog has written the
                // new types.
                for (int i = 0; i < areaFeature.Lines.Count; ++i)
                {
                    if (areaFeature.Lines[i].LineType == "I")
                    {
                        sketchGroup.LineLayer.SetCategory(areaFeature.Lines[i], sketchGroup.LineCategory_I);
                    }
                    else if (areaFeature.Lines[i].LineType == "J")
                    {
                        sketchGroup.LineLayer.SetCategory(areaFeature.Lines[i], sketchGroup.LineCategory_J);
                    }
                }

                sketchGroup.LineLayer.LabelLayer.CreateLabels();
                sketchGroup.LineLayer.ClearSelection();
                Map.MapFrame.Invalidate();
                Map.Invalidate();
            }
            form.Dispose();
        }
    }
}
