/*
 * Turns the sketch's meshed areas and any imported grid into one merged mesh by running an
 * external merge program, and saves or exports the sketch layers. MergeGrid gathers each area's
 * cells by block type and lets MergeConfirmForm decide whether the user must choose how imported
 * cells and structure are handled. It then hands coordinate lists to MergeGrid_Structure or
 * MergeGrid_Structureless. Both merge paths record an undo entry holding the merged layer's
 * features from before and after MergedGridLayer.DisplayGrids replaces them, and set the layer's
 * IsGridStructure flag to match the path taken. SaveSketch writes the feature sets as shapefiles
 * beside the project file, and ResetElevationFeatureSet rebuilds the elevation points and redraws
 * the map.
 */
using DotSpatial.Controls;
using DotSpatial.Data;
using DotSpatial.Serialization;
using DotSpatial.Symbology;
using GeoAPI.Geometries;
using GridLibrary;
using NetTopologySuite.Algorithm;
using NetTopologySuite.Geometries;
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Windows.Forms;
using UndoRedoManagementLibrary;

namespace SketchLibrary
{
    public partial class SketchMapGroup : MapGroup
    {
        /// <summary>
        /// Replaces the elevation points with one point feature per given coordinate, storing its Z
        /// as the Elevation attribute and ElementID.Instance.ElevationID as its ID. It then clears
        /// the shape index, recomputes the extent, resets drawn states and redraws both the map
        /// frame and its control.
        /// </summary>
        private void ResetElevationFeatureSet(List<Coordinate> points)
        {
            for (int i = 0; i < ElevationFeatureSet.Features.Count; i++)
            {

                ElevationFeatureSet.Features.RemoveAt(i);

                // Stepping i back after RemoveAt keeps i at 0, so each pass removes the current
                // first feature until the list is empty; the body therefore runs once per original
                // feature.
                i--;
                ElevationFeatureSet.ShapeIndices = null;
                ElevationFeatureSet.UpdateExtent();
                ElevationLayer.AssignFastDrawnStates();
                ElevationFeatureSet.InvalidateVertices();
            }

            foreach (Coordinate item in points)
            {
                Feature feature = new Feature(item);
                ElevationFeatureSet.Features.Add(feature);
                feature.DataRow["ID"] = ElementID.Instance.ElevationID;
                feature.DataRow["Elevation"] = item.Z;
            }
            // Shape indices are cleared and vertices invalidated so the feature set and layer
            // rebuild their cached geometry from the new Features list before the repaint below.
            ElevationFeatureSet.ShapeIndices = null;
            ElevationFeatureSet.UpdateExtent();
            ElevationLayer.AssignFastDrawnStates();
            ElevationFeatureSet.InvalidateVertices();
            ParentMapFrame.MapFrame.Invalidate();
            ParentMapFrame.Invalidate();
        }

        /// <summary>
        /// Sorts each sketch area's cells into structured rectangles, structureless rectangles and
        /// triangles, stopping with a message at the first area that has no grid; areas of any
        /// other block type add nothing. The flags below describe what is present so
        /// MergeConfirmForm can decide whether the user must choose between structured and
        /// unstructured merging.
        /// </summary>
        public void MergeGrid()
        {
            List<SketchGridFeature> rectangleFeatures = new List<SketchGridFeature>();
            List<SketchGridFeature> rectangleFeatures_Structureless = new List<SketchGridFeature>();
            List<SketchGridFeature> triangleFeatures = new List<SketchGridFeature>();
            List<SketchImportedGridFeature> importedFeatures = new List<SketchImportedGridFeature>();

            foreach (SketchAreaFeature feature in AreaFeatureSet.Features)
            {
                string name = feature.DataRow["Name"].ToString();
                List<SketchGridFeature> features;
                bool hasGrid = GridLayer.GetAreaGridFeatures(feature, out features);
                if (!hasGrid)
                {
                    MessageBox.Show(name + "尚未划分网格！");
                    return;
                }
                if (feature.BlockType == BlockType.Rectangle)
                {
                    rectangleFeatures.AddRange(features);
                }
                else if (feature.BlockType == BlockType.Rectangle_Structureless)
                {
                    rectangleFeatures_Structureless.AddRange(features);
                }
                else if (feature.BlockType == BlockType.Triangle)
                {
                    triangleFeatures.AddRange(features);
                }
            }

            bool hasImportedGrid = false;
            bool isGridStructure = ImportedGridLayer.GridFeatureSet.IsGridStructure;
            bool hasGridStructure = false;
            bool hasUnGridStructure = false;
            if (ImportedGridLayer.G_N_Feature.Count > 0)
            {
                hasImportedGrid = true;
            }
            if (rectangleFeatures.Count > 0)
            {
                hasGridStructure = true;
            }
            if (rectangleFeatures_Structureless.Count > 0 || triangleFeatures.Count > 0)
            {
                hasUnGridStructure = true;
            }

            MergeConfirmForm mergeConfirmForm = new MergeConfirmForm(hasImportedGrid, isGridStructure, hasGridStructure, hasUnGridStructure);
            bool isNeedConfirmed = mergeConfirmForm.CheckIsNeedConfirmed();
            // When no choice is needed the structureless merge runs with an empty imported list,
            // so imported cells are left out of the merge.
            if (!isNeedConfirmed)
            {
                MergeGrid_Structureless(rectangleFeatures, rectangleFeatures_Structureless, triangleFeatures, importedFeatures);
            }
            else
            {
                DialogResult result = mergeConfirmForm.ShowDialog();
                // Cancelling the dialog ends here without touching the merged layer or the undo
                // history.
                if (result != DialogResult.OK)
                {
                    return;
                }

                // Choice 1 includes every imported cell (the keys of G_N_Feature); any other
                // choice leaves importedFeatures empty.
                if (mergeConfirmForm.ImportedGridConfigResult == 1)
                {
                    importedFeatures.AddRange(ImportedGridLayer.G_N_Feature.Keys);
                }

                // Both imported-grid choices dispatch the same way on StructureConfigResult, 1 for
                // structured and 2 for unstructured; they differ only in whether the imported
                // cells were added above. Any other value runs no merge.
                if (mergeConfirmForm.ImportedGridConfigResult == 1)
                {
                    //定结构
                    if (mergeConfirmForm.StructureConfigResult == 1)
                    {
                        MergeGrid_Structure(rectangleFeatures, importedFeatures);
                    }
                    //定非结构
                    else if (mergeConfirmForm.StructureConfigResult == 2)
                    {
                        MergeGrid_Structureless(rectangleFeatures, rectangleFeatures_Structureless, triangleFeatures, importedFeatures);
                    }
                }
                else if (mergeConfirmForm.ImportedGridConfigResult == 2)
                {
                    //定结构
                    if (mergeConfirmForm.StructureConfigResult == 1)
                    {
                        MergeGrid_Structure(rectangleFeatures, importedFeatures);
                    }
                    //定非结构
                    else if (mergeConfirmForm.StructureConfigResult == 2)
                    {
                        MergeGrid_Structureless(rectangleFeatures, rectangleFeatures_Structureless, triangleFeatures, importedFeatures);
                    }
                }
            }
       }

        /// <summary>
        /// Structured merge: only the structured rectangle cells and the chosen imported cells go
        /// to merge_q.exe; structureless rectangles and triangles are not passed. Each cell becomes
        /// its list of corner coordinates.
        /// </summary>
        private void MergeGrid_Structure(List<SketchGridFeature> rectangleFeatures, List<SketchImportedGridFeature> importedFeatures)
        {
            List<List<Coordinate>> gridsCoordinates = new List<List<Coordinate>>();
            foreach (SketchGridFeature feature in rectangleFeatures)
            {
                List<Coordinate> coordinates = GetFeaturePoints(feature);
                //去掉尾部重复顶点
                coordinates.RemoveAt(coordinates.Count - 1);
                // After the drop, a closed five-point quadrilateral ring leaves its four corners.
                gridsCoordinates.Add(coordinates);
            }

            foreach (SketchImportedGridFeature feature in importedFeatures)
            {
                List<Coordinate> coordinates = GetFeaturePoints(feature);
                //去掉尾部重复顶点
                coordinates.RemoveAt(coordinates.Count - 1);
                gridsCoordinates.Add(coordinates);
            }
            string appRoot = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ModelProgram");
            string programFileName = Path.Combine(appRoot, "merge_q.exe");
            // The model is given the program path, the two file names mergegrid.txt and
            // allgrid.txt, and the corner lists; Run executes the merge and GetResult below reads
            // back its nodes and cells.
            ModelManagement.MergeGridModel mergeModel = new ModelManagement.MergeGridModel(programFileName, "mergegrid.txt", "allgrid.txt", gridsCoordinates);
            mergeModel.Run();

            // The undo entry is registered and the redo list cleared before the result is shown.
            // The current merged features are copied into OriginalNodes and OriginalGrids first
            // because DisplayGrids replaces them, and ToList takes a snapshot of Features at this
            // moment.
            UndoRedoDataItem_MergeGrid undoRedoDataItem = new UndoRedoDataItem_MergeGrid();
            undoRedoDataItem.Operator = Operator.MergeGrid;
            UndoRedoManagement.Instance.Add(undoRedoDataItem);
            UndoRedoManagement.Instance.RedoList.Clear();
            undoRedoDataItem.OriginalNodes.AddRange(MergedGridLayer.NodeFeatureSet.Features.ToList());
            undoRedoDataItem.OriginalGrids.AddRange(MergedGridLayer.GridFeatureSet.Features.ToList());

            List<GridNode> nodes;
            List<Grid> grids;
            mergeModel.GetResult(out nodes, out grids);
            //刷新显示
            MergedGridLayer.DisplayGrids(nodes, grids);
            // Captured after DisplayGrids so the entry holds both the replaced and the new merged
            // features.
            undoRedoDataItem.Nodes.AddRange(MergedGridLayer.NodeFeatureSet.Features.ToList());
            undoRedoDataItem.Grids.AddRange(MergedGridLayer.GridFeatureSet.Features.ToList());
            // Marks the merged mesh as structured; the shapefile serializes this flag under
            // IsGridStructure.
            MergedGridLayer.GridFeatureSet.IsGridStructure = true;

        }

        /// <summary>
        /// Unstructured merge: every rectangle cell, structured or not, goes into one quadrilateral
        /// list and triangle cells into another, with imported cells split by node count. Both
        /// lists are passed to merge.exe, and the result replaces the merged layer in the same way
        /// as in MergeGrid_Structure.
        /// </summary>
        private void MergeGrid_Structureless(List<SketchGridFeature> rectangleFeatures, List<SketchGridFeature> rectangleFeatures_Structureless, List<SketchGridFeature> triangleFeatures, List<SketchImportedGridFeature> importedFeatures)
        {
            List<List<Coordinate>> rectanglesCoordinates = new List<List<Coordinate>>();
            List<List<Coordinate>> trianglesCoordinates;

            foreach (SketchGridFeature feature in rectangleFeatures)
            {
                List<Coordinate> coordinates = GetFeaturePoints(feature);
                //去掉尾部重复顶点
                coordinates.RemoveAt(coordinates.Count - 1);
                rectanglesCoordinates.Add(coordinates);
            }
            foreach (SketchGridFeature feature in rectangleFeatures_Structureless)
            {
                List<Coordinate> coordinates = GetFeaturePoints(feature);
                //去掉尾部重复顶点
                coordinates.RemoveAt(coordinates.Count - 1);
                rectanglesCoordinates.Add(coordinates);
            }

            trianglesCoordinates = new List<List<Coordinate>>();
            foreach (var feature in triangleFeatures)
            {
                List<Coordinate> coordinates = GetFeaturePoints(feature);
                //去掉尾部重复顶点
                coordinates.RemoveAt(coordinates.Count - 1);
                trianglesCoordinates.Add(coordinates);
            }

            // Imported cells with four node numbers join the rectangles and those with three join
            // the triangles; cells with any other node count are not passed to the merge program.
            IEnumerable<SketchImportedGridFeature> features = importedFeatures.Where(item => item.Grid.NodeNOs.Count == 4);
            foreach (SketchImportedGridFeature feature in features)
            {
                List<Coordinate> coordinates = GetFeaturePoints(feature);
                //去掉尾部重复顶点
                coordinates.RemoveAt(coordinates.Count - 1);
                rectanglesCoordinates.Add(coordinates);
            }

            features = importedFeatures.Where(item => item.Grid.NodeNOs.Count == 3);
            foreach (SketchImportedGridFeature feature in features)
            {
                List<Coordinate> coordinates = GetFeaturePoints(feature);
                //去掉尾部重复顶点
                coordinates.RemoveAt(coordinates.Count - 1);
                trianglesCoordinates.Add(coordinates);
            }

            string appRoot = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ModelProgram");
            string programFileName = Path.Combine(appRoot, "merge.exe");
            ModelManagement.MergeGridModel_Structureless mergeModel = new ModelManagement.MergeGridModel_Structureless(programFileName, "mergegrid.txt", "mergeout.dat", rectanglesCoordinates, trianglesCoordinates);
            mergeModel.Run();

            UndoRedoDataItem_MergeGrid undoRedoDataItem = new UndoRedoDataItem_MergeGrid();
            undoRedoDataItem.Operator = Operator.MergeGrid;
            UndoRedoManagement.Instance.Add(undoRedoDataItem);
            UndoRedoManagement.Instance.RedoList.Clear();
            undoRedoDataItem.OriginalNodes.AddRange(MergedGridLayer.NodeFeatureSet.Features.ToList());
            undoRedoDataItem.OriginalGrids.AddRange(MergedGridLayer.GridFeatureSet.Features.ToList());

            List<GridNode> nodes;
            List<Grid> grids;
            mergeModel.GetResult(out nodes, out grids);
            //刷新显示
            MergedGridLayer.DisplayGrids(nodes, grids);
            undoRedoDataItem.Nodes.AddRange(MergedGridLayer.NodeFeatureSet.Features.ToList());
            undoRedoDataItem.Grids.AddRange(MergedGridLayer.GridFeatureSet.Features.ToList());
            // Marks the merged mesh as unstructured, the counterpart of MergeGrid_Structure
            // setting it true.
            MergedGridLayer.GridFeatureSet.IsGridStructure = false;
        }

        /// <summary>
        /// Delegates the write to MergedGridLayer, with the flags choosing which node and cell
        /// records are included, then reports success; the message appears only if that call
        /// returns without throwing.
        /// </summary>
        public void ExportGrid(string outputFile, bool isSelectedNode, bool isSelectedUnit, bool isSelectedUnit_I, bool isSelectedUnit_J, bool isSelectedUnit_Eve)
        {
            MergedGridLayer.ExportGrid(outputFile, isSelectedNode, isSelectedUnit, isSelectedUnit_I, isSelectedUnit_J, isSelectedUnit_Eve);
            MessageBox.Show("导出成功！");
        }

        /// <summary>
        /// Serialization handler that writes each sketch feature set to a fixed shapefile name in a
        /// folder named after the project file; for example, project demo.dspx gives the folder
        /// ShapeFiles-demo in the project directory. Each SaveAs passes true to overwrite an
        /// existing file.
        /// </summary>
        public void SaveSketch(object sender, SerializingEventArgs e)
        {
            SerializationManager manager = sender as SerializationManager;
            string shpDir = Path.Combine(manager.CurrentProjectDirectory, "ShapeFiles-" + Path.GetFileNameWithoutExtension(manager.CurrentProjectFile));
            string fileName = Path.Combine(shpDir, "line.shp");
            LineFeatureSet.SaveAs(fileName, true);
            fileName = Path.Combine(shpDir, "original_node.shp");
            OriginalPointFeatureSet.SaveAs(fileName, true);
            fileName = Path.Combine(shpDir, "interplated_node.shp");
            InterpolatePointFeatureSet.SaveAs(fileName, true);
            fileName = Path.Combine(shpDir, "area.shp");
            AreaFeatureSet.SaveAs(fileName, true);

            // The area grid, merged grid and imported grid layers each save their node points and
            // their cells as separate files.
            fileName = Path.Combine(shpDir, "areagrid_node.shp");
            GridLayer.NodeFeatureSet.SaveAs(fileName, true);
            fileName = Path.Combine(shpDir, "areagrid_grid.shp");
            GridLayer.GridFeatureSet.SaveAs(fileName, true);
            fileName = Path.Combine(shpDir, "mergedgrid_node.shp");
            MergedGridLayer.NodeFeatureSet.SaveAs(fileName, true);
            fileName = Path.Combine(shpDir, "mergedgrid_grid.shp");
            MergedGridLayer.GridFeatureSet.SaveAs(fileName, true);
            fileName = Path.Combine(shpDir, "importedgrid_node.shp");
            ImportedGridLayer.NodeFeatureSet.SaveAs(fileName, true);
            fileName = Path.Combine(shpDir, "importedgrid_grid.shp");
            ImportedGridLayer.GridFeatureSet.SaveAs(fileName, true);

            fileName = Path.Combine(shpDir, "elevation.shp");
            ElevationFeatureSet.SaveAs(fileName, true);
            MessageBox.Show("保存成功！");
        }
    }
}
