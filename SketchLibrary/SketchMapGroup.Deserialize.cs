/*
 * Rebuilds a sketch map group's working state after its layers have been loaded. A scan over the
 * child layers binds each recognised shapefile or grid group to its field. It then puts stored
 * elevations into point Z values, reattaches interpolated point lists to lines and relinks areas
 * to their boundary lines and line type numbers. After that it deserializes the grid groups,
 * rebuilds symbol categories, sets each element ID counter to the highest stored ID, empties
 * undo/redo and reapplies label layers. Every step after the scan uses the scanned fields without
 * null checks, so each kind of layer is expected to be present.
 */
using DotSpatial.Controls;
using DotSpatial.Data;
using DotSpatial.NTSExtension;
using DotSpatial.Symbology;
using GeoAPI.Geometries;
using GridLibrary;
using ModelManagement;
using NetTopologySuite.Geometries;
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Linq;
using UndoRedoManagementLibrary;

namespace SketchLibrary
{
    public partial class SketchMapGroup : MapGroup
    {
        /// <summary>
        /// Restores the group from the already-loaded layers and reports grid loading through the
        /// given progress handler.
        /// </summary>
        public void Deserialize(IProgressHandler progressHandler)
        {
            ProgressHandler = progressHandler;

            foreach (IMapLayer layer in Layers)
            {
                // The type tests are exclusive and checked in order; a layer matching none is
                // ignored, and a second layer of the same kind overwrites the field set by the
                // first.
                if (layer.DataSet is SketchElevationPointShapefile)
                {
                    ElevationLayer = layer as IMapFeatureLayer;
                    ElevationFeatureSet = layer.DataSet as SketchElevationPointShapefile;
                    ElevationFeatureSet.IndexMode = true;
                    foreach (var feature in ElevationFeatureSet.Features)
                    {
                        string elevation = feature.DataRow["Elevation"].ToString();
                        if (string.IsNullOrEmpty(elevation))
                            continue;
                        // Only the first coordinate of each point receives the elevation.
                        Coordinate coordinate = feature.Geometry.Coordinates[0];
                        coordinate.Z = Convert.ToDouble(elevation);
                    }
                }
                else if (layer.DataSet is SketchLineShapefile)
                {
                    lineLayer = layer as IMapFeatureLayer;
                    LineFeatureSet = layer.DataSet as SketchLineShapefile;
                    LineFeatureSet.IndexMode = true;
                    LineFeatureSet.FeatureRemoved += LineFeatureSet_FeatureRemoved;
                }
                else if (layer.DataSet is SketchOriginalPointShapefile)
                {
                    // The stored original points are not read: the layer's dataset is replaced
                    // with a new empty set that has integer ID, LineID and PointType columns.
                    OriginalPointFeatureSet = new SketchOriginalPointShapefile() { IndexMode = true };
                    OriginalPointFeatureSet.Attributes.Table.Columns.Add(new DataColumn("ID", typeof(int)));
                    OriginalPointFeatureSet.Attributes.Table.Columns.Add(new DataColumn("LineID", typeof(int)));
                    OriginalPointFeatureSet.Attributes.Table.Columns.Add(new DataColumn("PointType", typeof(int)));
                    // Marked as populated so the hand-built attribute table is treated as already
                    // loaded.
                    OriginalPointFeatureSet.AttributesPopulated = true;
                    originalLayer = layer as IMapFeatureLayer;
                    originalLayer.DataSet = OriginalPointFeatureSet;
                }
                else if(layer.DataSet is SketchInterpolatePointShapefile)
                {
                    interpolateLayer = layer as IMapFeatureLayer;
                    InterpolatePointFeatureSet = layer.DataSet as SketchInterpolatePointShapefile;
                    InterpolatePointFeatureSet.IndexMode = true;
                }
                else if (layer.DataSet is SketchAreaShapefile)
                {
                    areaLayer = layer as IMapFeatureLayer;
                    AreaFeatureSet = layer.DataSet as SketchAreaShapefile;
                    AreaFeatureSet.IndexMode = true;
                    AreaFeatureSet.FeatureRemoved += AreaFeatureSet_FeatureRemoved;
                }
                else if (layer is SketchGridMapGroup)
                {
                    GridLayer = layer as SketchGridMapGroup;
                }
                else if(layer is SketchMergedGridMapGroup)
                {
                    MergedGridLayer = layer as SketchMergedGridMapGroup;
                    MergedGridLayer.SketchMapGroup = this;
                }
                else if (layer is SketchImportedGridMapGroup)
                {
                    ImportedGridLayer = layer as SketchImportedGridMapGroup;
                }
            }

            // Each line is paired with at most one Default and one IncreaseDensity interpolated
            // feature whose LineID equals its ID. FirstOrDefault takes the first match, and each
            // lookup scans all interpolated features.
            foreach (var lineFeature in LineFeatureSet.Features)
            {
                DealLinePoints(lineFeature);

                int lineID = Convert.ToInt32(lineFeature.DataRow["ID"]);
                var interpolate = InterpolatePointFeatureSet.Features.FirstOrDefault(
                    first => Convert.ToInt32(first.DataRow["LineID"]) == lineID && Convert.ToInt32(first.DataRow["PointType"]) == (int)EInterpolatePointType.Default);
                if (interpolate != null)
                {
                    // The mapping and the line's own list both keep the Default feature; the list
                    // is a copy of its coordinates.
                    interpolateFeatureMapping[lineFeature] = interpolate;
                    var p = new List<Coordinate>(interpolate.Geometry.Coordinates);
                    (lineFeature as SketchLineFeature).InterpolatedPoints = p;
                }
                interpolate = InterpolatePointFeatureSet.Features.FirstOrDefault(
                    first => Convert.ToInt32(first.DataRow["LineID"]) == lineID && Convert.ToInt32(first.DataRow["PointType"]) == (int)EInterpolatePointType.IncreaseDensity);
                if (interpolate != null)
                {
                    interpolateFeatureMapping_IncreaseDensity[lineFeature] = interpolate;
                    var feature = lineFeature as SketchLineFeature;
                    // Interleaves the Default points with the dense feature's coordinates. Default
                    // points A,B,C with dense coordinates d0,d1 give A,d0,B,d1,C. This relies on
                    // InterpolatedPoints being non-empty and on the dense feature having at least
                    // one coordinate fewer.
                    var p = new List<Coordinate>();
                    p.Add(feature.InterpolatedPoints[0]);
                    for (int i = 1; i < feature.InterpolatedPoints.Count; i++)
                    {
                        p.Add(interpolate.Geometry.Coordinates[i - 1]);
                        p.Add(feature.InterpolatedPoints[i]);
                    }
                    feature.InterpolatedPoints_IncreaseDensity = p;
                }
            }
            // The original point set was filled while lines were processed, so cached shape
            // indices, extent, draw states and vertices are reset to match the new features.
            OriginalPointFeatureSet.ShapeIndices = null;
            OriginalPointFeatureSet.UpdateExtent();
            originalLayer.AssignFastDrawnStates();
            OriginalPointFeatureSet.InvalidateVertices();

#region 处理面特征
            foreach (SketchAreaFeature areaFeature in AreaFeatureSet.Features)
            {
                var strs = areaFeature.DataRow["Lines"].ToString().Split(new string[] { "|", "," }, StringSplitOptions.RemoveEmptyEntries);
                foreach (var str in strs)
                {
                    int id;
                    try { id = Convert.ToInt32(str); }
                    catch { continue; }
                    var lineFeature = LineFeatureSet.Features.FirstOrDefault(first => Convert.ToInt32(first.DataRow["ID"]) == id) as SketchLineFeature;
                    if (lineFeature != null && !areaFeature.Lines.Contains(lineFeature))
                    {
                        areaFeature.Lines.Add(lineFeature);                        
                    }
                }


                // Line type numbers are restored only for Rectangle areas whose F4 field is not
                // DBNull, has exactly one integer per linked line and has no invalid entry.
                // Otherwise LineTypeNumbers is left untouched.
                if (areaFeature.BlockType != BlockType.Rectangle)
                {
                    continue;
                }
                if(areaFeature.DataRow["F4"] is DBNull)
                {
                    continue;
                }
                strs = areaFeature.DataRow["F4"].ToString().Split(new string[] { "," }, StringSplitOptions.RemoveEmptyEntries);
                if(strs.Length != areaFeature.Lines.Count)
                {
                    continue;
                }
                bool hasInvalidNumber = false;
                List<int> lineTypeNumbers = new List<int>();
                foreach (var str in strs)
                {
                    try
                    {
                        lineTypeNumbers.Add(Convert.ToInt32(str));
                    }
                    catch
                    {
                        hasInvalidNumber = true;
                        break;
                    }
                }
                if(hasInvalidNumber)
                {
                    continue;
                }
                // The i-th number pairs with the i-th linked line, so F4 "1,2,1,2" on four lines
                // gives them types 1, 2, 1 and 2 in Lines order. Dropped repeats or unknown IDs
                // shift this count and cause the skip above.
                for (int i = 0; i < areaFeature.Lines.Count; i++)
                {
                    areaFeature.LineTypeNumbers[areaFeature.Lines[i]] = lineTypeNumbers[i];
                }
            }
#endregion


            // The grid group needs the area set before its own Deserialize runs, so this comes
            // after the areas are relinked.
            GridLayer.AreaFeatureSet = AreaFeatureSet;
            GridLayer.Deserialize(progressHandler);
            MergedGridLayer.Deserialize(progressHandler);
            ImportedGridLayer.Deserialize(progressHandler);

#region 初始化内插点类别
            // The saved point scheme is expected to hold the Default category at index 0 and the
            // IncreaseDensity category at index 1.
            var interpolateScheme = interpolateLayer.Symbology as PointScheme;
            InterpolatedPointCategory = interpolateScheme.Categories[0] as PointCategory;
            InterpolatedPointCategory_IncreaseDensity = interpolateScheme.Categories[1] as PointCategory;
#endregion

#region 初始化原始点类别
            var originalScheme = originalLayer.Symbology as PointScheme;
            // Index 0 is taken as the terminal point category and index 1 as the internal one.
            terminalPointCategory = originalScheme.Categories[0] as PointCategory;
            internalPointCategory = originalScheme.Categories[1] as PointCategory;
#endregion

#region 初始化线的类别
            var lineScheme = lineLayer.Symbology as LineScheme;
            for (int i = lineScheme.Categories.Count - 1; i > 0; i--)
                lineScheme.Categories.RemoveAt(i);

            var symbolizer = lineLayer.Symbolizer as LineSymbolizer;
            symbolizer.Strokes[0].SetColor(Color.Blue);
            symbolizer.SetWidth(2);
            defaultLineCategory = lineScheme.Categories[0] as LineCategory;
            defaultLineCategory.LegendItemVisible = true;

            LineCategory_I = new LineCategory(Color.Green, 2);
            LineCategory_I.LegendItemVisible = false;
            lineScheme.Categories.Add(LineCategory_I);

            LineCategory_J = new LineCategory(Color.Orange, 2);
            LineCategory_J.LegendItemVisible = false;
            lineScheme.Categories.Add(LineCategory_J);

            ResetLineCategory();
            ResetOriginalPointCategory();
            ResetIncreaseDensityCategory();
#endregion

#region 重启元素ID
            // Each counter is set to the largest stored ID. The view is sorted by ID descending
            // and only its first row is read, so IDs 4, 9, 7 set the counter to 9. This sort stays
            // on the table's default view.
            if(LineFeatureSet.Features.Count > 0)
            {
                DataView dataView = LineFeatureSet.Attributes.Table.DefaultView;
                dataView.Sort = "ID desc";
                foreach(DataRowView dr in dataView)
                {
                    ElementID.Instance.LineID = Convert.ToInt32(dr["ID"]);
                    break;
                }
            }

            // Reads the original points rebuilt during line processing, not the discarded stored
            // set.
            if (OriginalPointFeatureSet.Features.Count > 0)
            {
                DataView dataView = OriginalPointFeatureSet.Attributes.Table.DefaultView;
                dataView.Sort = "ID desc";
                foreach (DataRowView dr in dataView)
                {
                    ElementID.Instance.OriginalPointID = Convert.ToInt32(dr["ID"]);
                    break;
                }
            }

            if (InterpolatePointFeatureSet.Features.Count > 0)
            {
                DataView dataView = InterpolatePointFeatureSet.Attributes.Table.DefaultView;
                dataView.Sort = "ID desc";
                foreach (DataRowView dr in dataView)
                {
                    ElementID.Instance.InterpolatedPointID = Convert.ToInt32(dr["ID"]);
                    break;
                }
            }

            if (AreaFeatureSet.Features.Count > 0)
            {
                DataView dataView = AreaFeatureSet.Attributes.Table.DefaultView;
                dataView.Sort = "ID desc";
                foreach (DataRowView dr in dataView)
                {
                    ElementID.Instance.AreaID = Convert.ToInt32(dr["ID"]);
                    break;
                }
            }

            if (ElevationFeatureSet.Features.Count > 0)
            {
                DataView dataView = ElevationFeatureSet.Attributes.Table.DefaultView;
                dataView.Sort = "ID desc";
                foreach (DataRowView dr in dataView)
                {
                    ElementID.Instance.ElevationID = Convert.ToInt32(dr["ID"]);
                    break;
                }
            }
#endregion

#region 清空反撤销缓存
            // Undo and redo history from before the load is discarded so it cannot act on the
            // freshly loaded features.
            UndoRedoManagement.Instance.UndoList.Clear(); 
            UndoRedoManagement.Instance.RedoList.Clear();
#endregion

#region 重新刷新标签
            // Assigning a throwaway label layer and then the saved one makes the setter run with a
            // changed value, so the saved labels are applied again to the restored features. This
            // is repeated for each sketch layer that has labels.
            if (ElevationLayer.LabelLayer != null)
            {
                var labelLayer = ElevationLayer.LabelLayer;
                ElevationLayer.LabelLayer = new MapLabelLayer();
                ElevationLayer.LabelLayer = labelLayer;
            }
            if (lineLayer.LabelLayer != null)
            {
                var labelLayer = lineLayer.LabelLayer;
                lineLayer.LabelLayer = new MapLabelLayer();
                lineLayer.LabelLayer = labelLayer;
            }
            if (originalLayer.LabelLayer != null)
            {
                var labelLayer = originalLayer.LabelLayer;
                originalLayer.LabelLayer = new MapLabelLayer();
                originalLayer.LabelLayer = labelLayer;
            }
            if(interpolateLayer.LabelLayer != null)
            {
                var labelLayer = interpolateLayer.LabelLayer;
                interpolateLayer.LabelLayer = new MapLabelLayer();
                interpolateLayer.LabelLayer = labelLayer;
            }
            if(areaLayer.LabelLayer != null)
            {
                var labelLayer = areaLayer.LabelLayer;
                areaLayer.LabelLayer = new MapLabelLayer();
                areaLayer.LabelLayer = labelLayer;
            }
#endregion
        }



    }

}
