/*
 * Turns a right-click over selected sketch lines into a new area block inside the SketchMapGroup
 * that owns the layer. Setting Layer caches that layer's feature set. A right mouse-up over a
 * non-empty selection opens a context menu, and its click handlers do the work. Each handler
 * chains the selected lines end to end into closed rings; the hole-aware handlers also pick a
 * shell and holes with covering tests. It then builds a SketchAreaFeature with an ID, name, block
 * type and joined line IDs, refreshes the area layer, clears the selection and pushes an add-area
 * step onto the shared UndoRedoManagement instance.
 */
using DotSpatial.Controls;
using DotSpatial.Data;
using DotSpatial.Symbology;
using GeoAPI.Geometries;
using ModelManagement;
using NetTopologySuite.Geometries;
using SketchLibrary;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using UndoRedoManagementLibrary;

namespace GridPartition {
    /// <summary>
    /// Map function bound to one line layer; every handler reads the current selection of _layer
    /// and writes into the AreaFeatureSet of its parent SketchMapGroup.
    /// </summary>
    public class SketchExtractionFunction : MapFunction {
        private IFeatureLayer _layer;
        public IFeatureLayer Layer {
            get { return _layer; }
            set {
                // Assigning the same layer again skips the refresh. A null layer leaves
                // _featureSet null through the null-conditional, and OnMouseUp then treats that as
                // having nothing to act on.
                if (_layer == value) return;
                _layer = value;
                _featureSet = _layer?.DataSet;
            }
        }
        private IFeatureSet _featureSet;
        /// <summary>
        /// Built once in Configure and reused for every right-click, so its entries and handlers
        /// stay fixed for the life of this function.
        /// </summary>
        private ContextMenu _context;

        public SketchExtractionFunction(IMap map) : base(map) {
            Configure();
        }

        /// <summary>
        /// Creates the three-entry context menu. The second and third entries go to the hole-aware
        /// handlers, which accept any number of selected lines; only the first entry demands
        /// exactly four.
        /// </summary>
        private void Configure() {
            YieldStyle = YieldStyles.RightButton;
            _context = new ContextMenu();
            _context.MenuItems.Add("设置为四边形区块", ExtractRectangle_Click);
            _context.MenuItems.Add("设置为无结构四边形区块", ExtractRectangle_Structureless_WithHole_Click);
            _context.MenuItems.Add("设置为三角形区块", ExtractTriangle_WithHole_Click);
        }

        protected override void OnMouseUp(GeoMouseArgs e) {
            // Left clicks are ignored, and so is any click with no layer, no feature set or an
            // empty selection. A non-empty selection here is also what lets CheckFeaturesIsClosed
            // and GetRings read the first selected line without an index error.
            if (e.Button == MouseButtons.Left || _layer == null || _layer.Selection == null || _layer.Selection.Count == 0 || _featureSet == null) return;
            // The map is cast to Control so the menu opens at the mouse position in the map's own
            // client coordinates; base.OnMouseUp only runs when the menu was shown.
            _context.Show((Control)Map, e.Location);
            base.OnMouseUp(e);
        }

        /// <summary>
        /// Quadrilateral block: the layer must sit in a SketchMapGroup, exactly four lines must be
        /// selected, and they must chain into one closed loop. Otherwise a message box explains the
        /// problem and nothing is changed.
        /// </summary>
        private void ExtractRectangle_Click(object sender, EventArgs e) {
            var parent = _layer.GetParentItem();
            if (parent == null || !(parent is SketchMapGroup)) return;
            if (_layer.Selection.Count != 4) {
                MessageBox.Show("请选择4条边！");
            } else if (!CheckFeaturesIsClosed(_layer.Selection.ToFeatureList(), out var orderedFeatures, out var orderedCoordinates)) {
                MessageBox.Show("请选择封闭的四边形！");
            } else {
                // orderedFeatures and orderedCoordinates arrive already in chain order, so the
                // area's outline and its Lines list follow the loop rather than the order in which
                // the lines were selected.
                var areaFeature = GenerateRectangleSketch(parent as SketchMapGroup, orderedFeatures, orderedCoordinates);
                // The used lines are deselected, so a further right-click shows no menu until new
                // lines are picked.
                _layer.ClearSelection();
                var action = new UndoRedoDataItem_AddArea() {
                    Item = areaFeature,
                    Operator = Operator.AddArea
                };
                // Recording the new area and then emptying RedoList means a fresh edit discards
                // any steps that could still be redone.
                UndoRedoManagement.Instance.Add(action);
                UndoRedoManagement.Instance.RedoList.Clear();
            }
        }

        /// <summary>
        /// Builds one polygon from the ordered edge coordinates, stores it in the group's area set
        /// and fills its attribute row. It then rebuilds the derived drawing state and labels so
        /// the new block appears at once.
        /// </summary>
        private SketchAreaFeature GenerateRectangleSketch(SketchMapGroup mapGroup, List<IFeature> features, List<List<Coordinate>> coordinates) {
            var coords = new List<Coordinate>();
            // The first edge is copied whole, and every later edge skips its index 0 because it
            // repeats the previous edge's end. For example, edges A-B, B-C, C-D, D-A give
            // A,B,C,D,A. The closing A matches exactly because CheckFeaturesIsClosed snapped it.
            coords.AddRange(coordinates[0]);
            for (int i = 1; i < coordinates.Count; i++) {
                for (int j = 1; j < coordinates[i].Count; j++) {
                    coords.Add(coordinates[i][j]);
                }
            }
            var areaFeature = new SketchAreaFeature(coords);
            // The feature joins the set before its DataRow fields are written.
            mapGroup.AreaFeatureSet.Features.Add(areaFeature);

            areaFeature.BlockType = BlockType.Rectangle;
            areaFeature.DataRow["ID"] = ElementID.Instance.AreaID;
            areaFeature.DataRow["Name"] = "四边形" + areaFeature.DataRow["ID"];
            // Non-SketchLineFeature entries are skipped; each kept line gets a type number of 0 in
            // LineTypeNumbers.
            foreach (var feature in features) {
                if (feature == null || !(feature is SketchLineFeature)) continue;
                var line = feature as SketchLineFeature;
                areaFeature.Lines.Add(line);
                areaFeature.LineTypeNumbers[line] = 0;
            }
            // Lines[0] is read unconditionally, so at least one SketchLineFeature must have been
            // passed. Line IDs 3, 7, 9 and 12 give the string "3,7,9,12".
            var lines = "" + areaFeature.Lines[0].DataRow["ID"];
            for (int i = 1; i < areaFeature.Lines.Count; i++) {
                lines += "," + areaFeature.Lines[i].DataRow["ID"];
            }
            areaFeature.DataRow["Lines"] = lines;
            areaFeature.DataRow["BlockType"] = (int)areaFeature.BlockType;

            // Clearing ShapeIndices drops the cached index of shapes so the next access rebuilds
            // it with the new feature; the extent, drawn states, vertices and labels are then
            // recomputed in turn.
            mapGroup.AreaFeatureSet.ShapeIndices = null;
            mapGroup.AreaFeatureSet.UpdateExtent();
            mapGroup.AreaLayer.AssignFastDrawnStates();
            mapGroup.AreaFeatureSet.InvalidateVertices();
            mapGroup.AreaLayer.LabelLayer.CreateLabels();

            // Both the map frame and the map control are invalidated so the new block is
            // repainted.
            Map.MapFrame.Invalidate();
            Map.Invalidate();
            return areaFeature;
        }

        private void ExtractRectangle_Structureless_Click(object sender, EventArgs e) {
            var parent = _layer.GetParentItem();
            if (parent == null || !(parent is SketchMapGroup)) return;
            if (!CheckFeaturesIsClosed(_layer.Selection.ToFeatureList(), out var orderedFeatures, out var orderedCoordinates)) {
                MessageBox.Show("请选择封闭的无结构四边形！");
            } else {
                var areaFeature = GenerateRectangleSketch_Structureless(parent as SketchMapGroup, orderedFeatures, orderedCoordinates);
                _layer.ClearSelection();
                var action = new UndoRedoDataItem_AddArea() {
                    Item = areaFeature,
                    Operator = Operator.AddArea
                };
                UndoRedoManagement.Instance.Add(action);
                UndoRedoManagement.Instance.RedoList.Clear();
            }
        }

        /// <summary>
        /// Quadrilateral block that may contain holes and may use any number of lines. The
        /// selection is split into closed rings. With several rings, one must cover all the others
        /// as a shell with valid holes; a single ring becomes the shell with no holes.
        /// </summary>
        private void ExtractRectangle_Structureless_WithHole_Click(object sender, EventArgs e) {
            var parent = _layer.GetParentItem();
            if (parent == null || !(parent is SketchMapGroup)) return;
            // GetRings fails if any selected line is left over that cannot be closed into a ring;
            // the message box is then the only effect.
            if (!GetRings(_layer.Selection.ToFeatureList(), out var rings, out var ringLines)) {
                MessageBox.Show("请选择封闭的无结构四边形！");
            } else {
                Polygon shell;
                List<Polygon> holes;
                if (rings.Count > 1) {
                    if (!CheckShellAndHoles(rings, out shell, out holes)) {
                        MessageBox.Show("封闭的无结构四边形挖的洞不正确！");
                        // A bad shell or hole arrangement returns before anything is added, so the
                        // map and the undo history stay unchanged.
                        return;
                    }
                } else {
                    shell = rings[0];
                    holes = new List<Polygon>();
                }
                // The same Polygon instances from GetRings are passed on, so the dictionary
                // lookups by shell and by hole in the generator find their line lists.
                var areaFeature = GenerateRectangleSketch_Structureless_WithHole(parent as SketchMapGroup, shell, holes, ringLines);
                _layer.ClearSelection();
                var action = new UndoRedoDataItem_AddArea() {
                    Item = areaFeature,
                    Operator = Operator.AddArea
                };
                UndoRedoManagement.Instance.Add(action);
                UndoRedoManagement.Instance.RedoList.Clear();
            }
        }

        private SketchAreaFeature GenerateRectangleSketch_Structureless(SketchMapGroup mapGroup, List<IFeature> features, List<List<Coordinate>> coordinates) {
            var coords = new List<Coordinate>();
            coords.AddRange(coordinates[0]);
            for (int i = 1; i < coordinates.Count; i++) {
                for (int j = 1; j < coordinates[i].Count; j++) {
                    coords.Add(coordinates[i][j]);
                }
            }
            var areaFeature = new SketchAreaFeature(coords);
            mapGroup.AreaFeatureSet.Features.Add(areaFeature);

            areaFeature.BlockType = BlockType.Rectangle_Structureless;
            areaFeature.DataRow["ID"] = ElementID.Instance.AreaID;
            areaFeature.DataRow["Name"] = "无结构四边形" + areaFeature.DataRow["ID"];
            foreach (var feature in features) {
                if (feature == null || !(feature is SketchLineFeature)) continue;
                var line = feature as SketchLineFeature;
                areaFeature.Lines.Add(line);
                areaFeature.LineTypeNumbers[line] = 0;
            }
            var lines = "" + areaFeature.Lines[0].DataRow["ID"];
            for (int i = 1; i < areaFeature.Lines.Count; i++) {
                lines += "," + areaFeature.Lines[i].DataRow["ID"];
            }
            areaFeature.DataRow["Lines"] = lines;
            areaFeature.DataRow["BlockType"] = (int)areaFeature.BlockType;

            mapGroup.AreaFeatureSet.ShapeIndices = null;
            mapGroup.AreaFeatureSet.UpdateExtent();
            mapGroup.AreaLayer.AssignFastDrawnStates();
            mapGroup.AreaFeatureSet.InvalidateVertices();
            mapGroup.AreaLayer.LabelLayer.CreateLabels();

            Map.MapFrame.Invalidate();
            Map.Invalidate();
            return areaFeature;
        }

        /// <summary>
        /// Builds a polygon with holes from NTS rings. It turns them into a DotSpatial Shape whose
        /// first part is the shell and whose later parts are the holes, then writes the attribute
        /// row with the ring structure encoded in the Lines field.
        /// </summary>
        private SketchAreaFeature GenerateRectangleSketch_Structureless_WithHole(SketchMapGroup mapGroup, Polygon shell, List<Polygon> holes, Dictionary<Polygon, List<IFeature>> ringLines) {
            var coords = new List<Coordinate>(shell.Coordinates);
            // The shell is made clockwise and each hole counter-clockwise, the shapefile ring
            // convention, so DotSpatial reads the later parts as holes rather than as separate
            // islands.
            if (shell.Shell.IsCCW) {
                coords.Reverse();
            }
            var shape = new Shape(FeatureType.Polygon);
            shape.AddPart(coords, CoordinateType.Regular);
            foreach (var hole in holes) {
                coords = new List<Coordinate>(hole.Coordinates);
                if (!hole.Shell.IsCCW) {
                    coords.Reverse();
                }
                shape.AddPart(coords, CoordinateType.Regular);
            }
            // This constructor takes the multi-part Shape, unlike the coordinate-list constructor
            // used for single-ring blocks.
            var areaFeature = new SketchAreaFeature(shape);
            mapGroup.AreaFeatureSet.Features.Add(areaFeature);

            areaFeature.BlockType = BlockType.Rectangle_Structureless;
            areaFeature.DataRow["ID"] = ElementID.Instance.AreaID;
            areaFeature.DataRow["Name"] = "无结构四边形" + areaFeature.DataRow["ID"];

            // Every line of every ring is attached to the area, shell and holes alike. The order
            // follows dictionary enumeration, and no LineTypeNumbers entries are set on this path.
            foreach (var kv in ringLines) {
                foreach (var feature in kv.Value) {
                    var line = feature as SketchLineFeature;
                    if (line == null) continue;
                    areaFeature.Lines.Add(line);
                }
            }
            var shellLines = ringLines[shell];
            var lines = "" + shellLines[0].DataRow["ID"];
            for (int i = 1; i < shellLines.Count; i++) {
                lines += "," + shellLines[i].DataRow["ID"];
            }
            foreach (var hole in holes) {
                var holeLines = ringLines[hole];
                lines += "|" + holeLines[0].DataRow["ID"];
                for (int i = 1; i < holeLines.Count; i++) {
                    lines += "," + holeLines[i].DataRow["ID"];
                }
            }
            areaFeature.DataRow["Lines"] = lines;
            areaFeature.DataRow["BlockType"] = (int)areaFeature.BlockType;

            mapGroup.AreaFeatureSet.ShapeIndices = null;
            mapGroup.AreaFeatureSet.UpdateExtent();
            mapGroup.AreaLayer.AssignFastDrawnStates();
            mapGroup.AreaFeatureSet.InvalidateVertices();
            mapGroup.AreaLayer.LabelLayer.CreateLabels();

            Map.MapFrame.Invalidate();
            Map.Invalidate();
            return areaFeature;
        }

        private void ExtractTriangle_Click(object sender, EventArgs e) {
            var parent = _layer.GetParentItem();
            if (parent == null || !(parent is SketchMapGroup)) return;
            if (!CheckFeaturesIsClosed(_layer.Selection.ToFeatureList(), out var orderedFeatures, out var orderedCoordinates)) {
                MessageBox.Show("请选择封闭的三角形！");
            } else {
                var areaFeature = GenerateTriangleSketch(parent as SketchMapGroup, orderedFeatures, orderedCoordinates);
                _layer.ClearSelection();
                var action = new UndoRedoDataItem_AddArea() {
                    Item = areaFeature,
                    Operator = Operator.AddArea
                };
                UndoRedoManagement.Instance.Add(action);
                UndoRedoManagement.Instance.RedoList.Clear();
            }
        }

        /// <summary>
        /// Triangle block with optional holes: the same flow as the structureless quadrilateral
        /// handler, with the same ring and shell checks and no limit on the number of lines.
        /// </summary>
        private void ExtractTriangle_WithHole_Click(object sender, EventArgs e) {
            var parent = _layer.GetParentItem();
            if (parent == null || !(parent is SketchMapGroup)) return;
            if (!GetRings(_layer.Selection.ToFeatureList(), out var rings, out var ringLines)) {
                MessageBox.Show("请选择封闭的三角形！");
            } else {
                Polygon shell;
                List<Polygon> holes;
                if (rings.Count > 1) {
                    if (!CheckShellAndHoles(rings, out shell, out holes)) {
                        MessageBox.Show("封闭的三角形挖的洞不正确！");
                        return;
                    }
                } else {
                    shell = rings[0];
                    holes = new List<Polygon>();
                }
                var areaFeature = GenerateTriangleSketch_WithHole(parent as SketchMapGroup, shell, holes, ringLines);
                _layer.ClearSelection();
                var action = new UndoRedoDataItem_AddArea() {
                    Item = areaFeature,
                    Operator = Operator.AddArea
                };
                UndoRedoManagement.Instance.Add(action);
                UndoRedoManagement.Instance.RedoList.Clear();
            }
        }

        private SketchAreaFeature GenerateTriangleSketch(SketchMapGroup mapGroup, List<IFeature> features, List<List<Coordinate>> coordinates) {
            var coords = new List<Coordinate>();
            coords.AddRange(coordinates[0]);
            for (int i = 1; i < coordinates.Count; i++) {
                for (int j = 1; j < coordinates[i].Count; j++) {
                    coords.Add(coordinates[i][j]);
                }
            }
            var areaFeature = new SketchAreaFeature(coords);
            mapGroup.AreaFeatureSet.Features.Add(areaFeature);

            areaFeature.BlockType = BlockType.Triangle;
            areaFeature.DataRow["ID"] = ElementID.Instance.AreaID;
            areaFeature.DataRow["Name"] = "三角形" + areaFeature.DataRow["ID"];
            foreach (var feature in features) {
                if (feature == null || !(feature is SketchLineFeature)) continue;
                var line = feature as SketchLineFeature;
                areaFeature.Lines.Add(line);
                areaFeature.LineTypeNumbers[line] = 0;
            }
            var lines = "" + areaFeature.Lines[0].DataRow["ID"];
            for (int i = 1; i < areaFeature.Lines.Count; i++) {
                lines += "," + areaFeature.Lines[i].DataRow["ID"];
            }
            areaFeature.DataRow["Lines"] = lines;
            areaFeature.DataRow["BlockType"] = (int)areaFeature.BlockType;

            mapGroup.AreaFeatureSet.ShapeIndices = null;
            mapGroup.AreaFeatureSet.UpdateExtent();
            mapGroup.AreaLayer.AssignFastDrawnStates();
            mapGroup.AreaFeatureSet.InvalidateVertices();
            mapGroup.AreaLayer.LabelLayer.CreateLabels();

            Map.MapFrame.Invalidate();
            Map.Invalidate();
            return areaFeature;
        }

        /// <summary>
        /// Identical to GenerateRectangleSketch_Structureless_WithHole apart from the Triangle
        /// block type and the name prefix; the orientation, part order and Lines encoding match it.
        /// </summary>
        private SketchAreaFeature GenerateTriangleSketch_WithHole(SketchMapGroup mapGroup, Polygon shell, List<Polygon> holes, Dictionary<Polygon, List<IFeature>> ringLines) {
            var coords = new List<Coordinate>(shell.Coordinates);
            if (shell.Shell.IsCCW) {
                coords.Reverse();
            }
            var shape = new Shape(FeatureType.Polygon);
            shape.AddPart(coords, CoordinateType.Regular);
            foreach (var hole in holes) {
                coords = new List<Coordinate>(hole.Coordinates);
                if (!hole.Shell.IsCCW) {
                    coords.Reverse();
                }
                shape.AddPart(coords, CoordinateType.Regular);
            }
            var areaFeature = new SketchAreaFeature(shape);
            mapGroup.AreaFeatureSet.Features.Add(areaFeature);

            areaFeature.BlockType = BlockType.Triangle;
            areaFeature.DataRow["ID"] = ElementID.Instance.AreaID;
            areaFeature.DataRow["Name"] = "三角形" + areaFeature.DataRow["ID"];

            foreach (var kv in ringLines) {
                foreach (var feature in kv.Value) {
                    var line = feature as SketchLineFeature;
                    if (line == null) continue;
                    areaFeature.Lines.Add(line);
                }
            }
            var shellLines = ringLines[shell];
            var lines = "" + shellLines[0].DataRow["ID"];
            for (int i = 1; i < shellLines.Count; i++) {
                lines += "," + shellLines[i].DataRow["ID"];
            }
            foreach (var hole in holes) {
                var holeLines = ringLines[hole];
                lines += "|" + holeLines[0].DataRow["ID"];
                for (int i = 1; i < holeLines.Count; i++) {
                    lines += "," + holeLines[i].DataRow["ID"];
                }
            }
            areaFeature.DataRow["Lines"] = lines;
            areaFeature.DataRow["BlockType"] = (int)areaFeature.BlockType;

            mapGroup.AreaFeatureSet.ShapeIndices = null;
            mapGroup.AreaFeatureSet.UpdateExtent();
            mapGroup.AreaLayer.AssignFastDrawnStates();
            mapGroup.AreaFeatureSet.InvalidateVertices();
            mapGroup.AreaLayer.LabelLayer.CreateLabels();

            Map.MapFrame.Invalidate();
            Map.Invalidate();
            return areaFeature;
        }

        /// <summary>
        /// Greedily chains the features into one closed loop starting from the first feature in its
        /// stored direction. Each step appends the first remaining feature that starts at the
        /// current tail, or, failing that, one that ends there (then reversed). Both tests use a 2D
        /// tolerance of 0.000001. There is no backtracking, so if two lines touch the tail the
        /// first match is taken.
        /// </summary>
        private bool CheckFeaturesIsClosed(List<IFeature> features, out List<IFeature> orderedFeatures, out List<List<Coordinate>> orderedCoordinates) {
            orderedFeatures = new List<IFeature>();
            orderedCoordinates = new List<List<Coordinate>>();
            var tempFeatures = new List<IFeature>(features);
            // The list must be non-empty; OnMouseUp ensures a selection exists before the menu can
            // run this.
            var firstLine = tempFeatures[0];
            tempFeatures.Remove(firstLine);
            orderedFeatures.Add(firstLine);
            var coords = new List<Coordinate>(firstLine.Geometry.Coordinates);
            orderedCoordinates.Add(coords);
            while (tempFeatures.Count > 0) {
                // Example: with first line A-B the tail is B, so a line B-C is taken as is.
                var nextLine = tempFeatures.FirstOrDefault(item => item.Geometry.Coordinates[0].Equals2D(coords[coords.Count - 1], 0.000001));
                if (nextLine != null) {
                    orderedFeatures.Add(nextLine);
                    coords = new List<Coordinate>(nextLine.Geometry.Coordinates);
                    orderedCoordinates.Add(coords);
                    tempFeatures.Remove(nextLine);
                    continue;
                }
                // If no line starts at the tail, a line ending there, such as C-B, is appended
                // reversed as B,C so the chain keeps running forward.
                nextLine = tempFeatures.FirstOrDefault(item => item.Geometry.Coordinates[item.Geometry.Coordinates.Length - 1].Equals2D(coords[coords.Count - 1], 0.000001));
                if (nextLine != null) {
                    orderedFeatures.Add(nextLine);
                    coords = new List<Coordinate>(nextLine.Geometry.Coordinates);
                    coords.Reverse();
                    orderedCoordinates.Add(coords);
                    tempFeatures.Remove(nextLine);
                    continue;
                }
                // No remaining feature touches the tail, so the selection is not one connected
                // chain.
                return false;
            }
            // All features are used; the loop is closed only if the last tail returns to the first
            // line's start within the tolerance.
            if (!firstLine.Geometry.Coordinates[0].Equals2D(coords[coords.Count - 1], 0.000001)) {
                return false;
            }
            // The tail is snapped to the exact start point so the joined ring closes exactly, even
            // when the ends only matched within the tolerance.
            coords[coords.Count - 1].X = firstLine.Geometry.Coordinates[0].X;
            coords[coords.Count - 1].Y = firstLine.Geometry.Coordinates[0].Y;
            return true;
        }
        /// <summary>
        /// Splits the lines into closed rings and records which lines form each ring. Lines already
        /// closed on their own become single-line rings first; the rest are consumed by repeated
        /// GetRings_Single calls until none are left. It returns false as soon as one chain cannot
        /// close.
        /// </summary>
        private bool GetRings(List<IFeature> lines, out List<Polygon> rings, out Dictionary<Polygon, List<IFeature>> ringLines) {
            rings = new List<Polygon>();
            ringLines = new Dictionary<Polygon, List<IFeature>>();
            var tempLines = new List<IFeature>(lines);
            for (int i = 0; i < tempLines.Count; i++) {
                var line = tempLines[i];
                Coordinate[] coords = line.Geometry.Coordinates;
                Coordinate start = coords[0];
                Coordinate end = coords[coords.Length - 1];
                // This test and those in GetRings_Single use exact 2D equality, with no tolerance,
                // unlike CheckFeaturesIsClosed.
                if (start.Equals2D(end)) {
                    var ring = new Polygon(new LinearRing(coords));
                    rings.Add(ring);
                    ringLines[ring] = new List<IFeature> { line };
                    // Stepping i back after RemoveAt keeps the loop from skipping the element that
                    // slid into this index.
                    tempLines.RemoveAt(i);
                    i--;
                }
            }
            // If every line was closed by itself, the ring list is complete.
            if (tempLines.Count == 0) {
                return true;
            }
            while (tempLines.Count > 0) {
                if (!GetRings_Single(tempLines, out var ring, out var newRingLines)) {
                    return false;
                } else {
                    rings.Add(ring);
                    ringLines[ring] = newRingLines;
                    foreach (var l in newRingLines) {
                        // The lines used by the new ring are removed so the next call starts from
                        // a line not yet used.
                        tempLines.Remove(l);
                    }
                }
            }
            return true;
        }
        /// <summary>
        /// Grows one ring from the first remaining line, appending each touching line forward or
        /// reversed until the point list returns to its first point. Lines not needed for that ring
        /// are left for later calls.
        /// </summary>
        private bool GetRings_Single(List<IFeature> lines, out Polygon ring, out List<IFeature> ringLines) {
            ring = null;
            ringLines = new List<IFeature>();
            var tempLines = new List<IFeature>(lines);
            var firstLine = tempLines[0];
            tempLines.RemoveAt(0);
            var pnts = new List<Coordinate>(firstLine.Geometry.Coordinates);
            ringLines.Add(firstLine);
            while (true) {
                var nextLine = tempLines.FirstOrDefault(item => item.Geometry.Coordinates[0].Equals2D(pnts[pnts.Count - 1]));
                if (nextLine != null) {
                    tempLines.Remove(nextLine);
                    ringLines.Add(nextLine);
                    // The last point is dropped before appending because the next line begins with
                    // it. For example, A,B followed by B,C gives A,B,C instead of A,B,B,C.
                    pnts.RemoveAt(pnts.Count - 1);
                    pnts.AddRange(nextLine.Geometry.Coordinates);
                    // Closure is checked after every added line, so the ring ends at the first
                    // line that brings the chain back to its start.
                    if (pnts[0].Equals2D(pnts[pnts.Count - 1])) {
                        ring = new Polygon(new LinearRing(pnts.ToArray()));
                        return true;
                    }
                    continue;
                }
                nextLine = tempLines.FirstOrDefault(item => item.Geometry.Coordinates[item.Geometry.Coordinates.Length - 1].Equals2D(
                        pnts[pnts.Count - 1]));
                if (nextLine != null) {
                    tempLines.Remove(nextLine);
                    ringLines.Add(nextLine);
                    var pts = new List<Coordinate>(nextLine.Geometry.Coordinates);
                    pts.Reverse();
                    pnts.RemoveAt(pnts.Count - 1);
                    pnts.AddRange(pts);
                    if (pnts[0].Equals2D(pnts[pnts.Count - 1])) {
                        ring = new Polygon(new LinearRing(pnts.ToArray()));
                        return true;
                    }
                    continue;
                }
                // The tail touches no remaining line, so this chain can never close.
                return false;
            }
        }
        /// <summary>
        /// Tries each ring in turn as the shell. A candidate qualifies when it covers every other
        /// ring, and those rings then become its holes. The holes must then be pairwise disjoint in
        /// the sense checked below.
        /// </summary>
        private bool CheckShellAndHoles(List<Polygon> rings, out Polygon shell, out List<Polygon> holes) {
            shell = null;
            holes = new List<Polygon>();
            foreach (var polygon_Ring in rings) {
                // The holes list is rebuilt for each candidate, so the out value always reflects
                // the last candidate examined.
                holes.Clear();
                holes.AddRange(rings);
                holes.Remove(polygon_Ring);
                // Covers allows a hole to touch the shell's boundary, but every point of the hole
                // must lie in the shell.
                if (holes.Count(item => polygon_Ring.Covers(item)) == holes.Count) {
                    for (int i = 0; i < holes.Count - 1; i++) {
                        for (int j = i + 1; j < holes.Count; j++) {
                            // Two holes fail if either covers the other or if their boundaries
                            // cross. The first candidate that covers all the others decides the
                            // result; no other shell is tried after its holes fail.
                            if (holes[i].Covers(holes[j]) || holes[i].CoveredBy(holes[j]) || holes[i].Boundary.Crosses(holes[j].Boundary)) {
                                return false;
                            }
                        }
                    }
                    shell = polygon_Ring;
                    return true;
                }
            }
            return false;
        }
    }
}
