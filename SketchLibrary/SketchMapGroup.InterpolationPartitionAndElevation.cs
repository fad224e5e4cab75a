/*
 * Builds point sets along sketch lines, turns the bounding lines of an area into a grid, and loads
 * elevation points from a text file. A line's point list is made either by copying its own
 * vertices or by running an external interpolation program. These lists are stored on the line and
 * shown as MultiPoint features, with a dictionary from each line to its point features. The
 * partition methods read these stored lists. They turn each side so it starts at a shared corner,
 * then pass the points to an external meshing program and hand the nodes and cells it returns to
 * GridLayer for display. Elevation loading asks for a file, copies it into the program folder,
 * parses unique XYZ rows, fills the elevation layer and zooms to it.
 */
using DotSpatial.Controls;
using DotSpatial.Data;
using DotSpatial.NTSExtension;
using DotSpatial.Serialization;
using DotSpatial.Symbology;
using GeoAPI.Geometries;
using GridLibrary;
using ModelManagement;
using NetTopologySuite.Geometries;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;

namespace SketchLibrary
{
    public partial class SketchMapGroup : MapGroup
    {
        /// <summary>
        /// 为草图线图层添加的IFeature插值
        /// </summary>
        /// <param name="affectedFeature"></param>
        /// <param name="start">为了保证插值起点一致</param>
        private void DealSingleLineInterpolated(IFeature affectedFeature, Coordinate start)
        {
            // Only sketch lines that belong to the line feature set are processed; anything else
            // leaves the existing point features unchanged.
            if (affectedFeature == null || !(affectedFeature is SketchLineFeature) || !LineFeatureSet.Features.Contains(affectedFeature))
                return;

            SketchLineFeature sketchLine = affectedFeature as SketchLineFeature;
            //如果当前已经有插值的点，更改插值飞机类型的话需要更改
            IFeature existFeature;
            // Any point features already made for this line are removed from both the layer and
            // the mappings first. Without this, running the method again would leave stale point
            // sets drawn beside the new ones.
            if (interpolateFeatureMapping.TryGetValue(affectedFeature, out existFeature))
            {
                InterpolatePointFeatureSet.Features.Remove(existFeature);
                interpolateFeatureMapping.Remove(affectedFeature);
            }
            if (interpolateFeatureMapping_IncreaseDensity.TryGetValue(affectedFeature, out existFeature))
            {
                InterpolatePointFeatureSet.Features.Remove(existFeature);
                interpolateFeatureMapping_IncreaseDensity.Remove(affectedFeature);
            }
            //获取当前选中线的点
            List<Coordinate> originalPoints = new List<Coordinate>();
            // Vertices from every part of a multi-part geometry are joined in order into one list.
            // Parts with fewer than two coordinates are skipped, because they cannot form a
            // segment.
            for (int i = 0; i < affectedFeature.Geometry.NumGeometries; i++)
            {
                IGeometry geometry = affectedFeature.Geometry.GetGeometryN(i);
                if (geometry.Coordinates == null || geometry.Coordinates.Length < 2)
                    continue;
                else
                    originalPoints.AddRange(geometry.Coordinates);
            }

            //处理插值不一致的
            if (start != null && originalPoints[originalPoints.Count - 1].Equals2D(start))
            {
                // If the line's last vertex equals start, the list is reversed so interpolation
                // begins at start. This lets neighbouring lines number their points from the same
                // shared end.
                originalPoints.Reverse();
            }
            // In this mode the line's own vertices are used as its point list. The denser list
            // also gets each segment's midpoint. Example: vertices (0,0),(2,0),(2,4) give
            // InterpolatedPoints (0,0),(2,0),(2,4) and the denser list
            // (0,0),(1,0),(2,0),(2,2),(2,4).
            if (sketchLine.IsInterpolateUserOriginalPoints)
            {
                if (sketchLine.InterpolatedPoints == null)
                    sketchLine.InterpolatedPoints = new List<Coordinate>();
                if (sketchLine.InterpolatedPoints_IncreaseDensity == null)
                    sketchLine.InterpolatedPoints_IncreaseDensity = new List<Coordinate>();
                sketchLine.InterpolatedPoints.Clear();
                sketchLine.InterpolatedPoints_IncreaseDensity.Clear();
                // New Coordinate objects are built from X and Y alone. The stored lists therefore
                // share no instances with the geometry and carry no Z.
                Coordinate pnt = new Coordinate(originalPoints[0].X, originalPoints[0].Y);
                sketchLine.InterpolatedPoints.Add(pnt);
                pnt = new Coordinate(originalPoints[0].X, originalPoints[0].Y);
                sketchLine.InterpolatedPoints_IncreaseDensity.Add(pnt);
                for (int i = 1; i < originalPoints.Count; i++)
                {
                    pnt = new Coordinate(originalPoints[i].X, originalPoints[i].Y);
                    sketchLine.InterpolatedPoints.Add(pnt);
                    pnt = new Coordinate((originalPoints[i - 1].X + originalPoints[i].X) / 2, (originalPoints[i - 1].Y + originalPoints[i].Y) / 2);
                    sketchLine.InterpolatedPoints_IncreaseDensity.Add(pnt);
                    pnt = new Coordinate(originalPoints[i].X, originalPoints[i].Y);
                    sketchLine.InterpolatedPoints_IncreaseDensity.Add(pnt);
                }
                // The interval count is recorded as points minus one. With the three vertices
                // above, InterpolateValue becomes 2.
                sketchLine.InterpolateValue = sketchLine.InterpolatedPoints.Count - 1;
            }
            else
            {
                // The interpolation program is expected in the ModelProgram folder under the
                // application base directory. The two names passed with it are the file names the
                // model uses for input and output.
                string modelDir = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ModelProgram");
                string fullName = Path.Combine(modelDir, "interpolate.exe");
                InterpolationModel interpolateModel = new InterpolationModel(fullName, "A3.txt", "A3-out.txt")
                {
                    CalType = sketchLine.InterpolateType,
                    SourcePoints = originalPoints
                };
                // For the count and the distance types, the same InterpolateValue is passed as
                // ResultLineCounts. For any other type, ResultLineCounts is not set here.
                if (sketchLine.InterpolateType == InterpolateType.InterpolateCountApplyEveryLine)
                {
                    interpolateModel.ResultLineCounts = sketchLine.InterpolateValue;
                }
                else if (sketchLine.InterpolateType == InterpolateType.InterpolateDistance)
                {
                    interpolateModel.ResultLineCounts = sketchLine.InterpolateValue;
                }
                try
                {
                    // Both result lists are read only after Run returns. If anything throws, the
                    // message is shown and the method returns before new point features are added.
                    // Since the old ones were already removed, the line then shows no interpolated
                    // points.
                    interpolateModel.Run();
                    sketchLine.InterpolatedPoints = interpolateModel.GetResult();
                    sketchLine.InterpolatedPoints_IncreaseDensity = interpolateModel.GetResult_IncreaseDensity();
                }
                catch (Exception ex)
                {
                    MessageBox.Show("插值出错：" + ex.Message);
                    return;
                }
            }            

            // The owning line's ID is copied into each point feature's LineID column, which links
            // the points back to their line in the attribute table.
            int lineID = Convert.ToInt32(sketchLine.DataRow["ID"]);
            if (sketchLine.InterpolatedPoints != null && sketchLine.InterpolatedPoints.Count > 0)
            {
                // The whole list becomes one MultiPoint feature. Each line therefore contributes
                // at most one default feature and one densified feature.
                IFeature pointsFeature = new Feature(new MultiPoint(sketchLine.InterpolatedPoints.CastToPointArray()));
                InterpolatePointFeatureSet.Features.Add(pointsFeature);
                pointsFeature.DataRow["ID"] = ElementID.Instance.InterpolatedPointID;
                pointsFeature.DataRow["PointType"] = (int)EInterpolatePointType.Default;
                pointsFeature.DataRow["LineID"] = lineID;
                // After the feature is added, the cached shape indices, extent and vertex data are
                // reset. This makes the set and the layer's draw states include the new feature
                // before its category is assigned.
                InterpolatePointFeatureSet.ShapeIndices = null;
                InterpolatePointFeatureSet.UpdateExtent();
                interpolateLayer.AssignFastDrawnStates();
                InterpolatePointFeatureSet.InvalidateVertices();
                interpolateLayer.SetCategory(pointsFeature, InterpolatedPointCategory);
                interpolateFeatureMapping[affectedFeature] = pointsFeature;
            }

            // The densified feature is built from IncreaseDensityPoints, not from
            // InterpolatedPoints_IncreaseDensity. It is added only when that list is non-empty,
            // and it gets its own point type and category.
            List<Coordinate> increaseDensityPoints = sketchLine.IncreaseDensityPoints;
            if (increaseDensityPoints != null && increaseDensityPoints.Count > 0)
            {
                IFeature pointsFeature = new Feature(new MultiPoint(increaseDensityPoints.CastToPointArray()));
                InterpolatePointFeatureSet.Features.Add(pointsFeature);
                pointsFeature.DataRow["ID"] = ElementID.Instance.InterpolatedPointID;
                pointsFeature.DataRow["PointType"] = (int)EInterpolatePointType.IncreaseDensity;
                pointsFeature.DataRow["LineID"] = lineID;
                InterpolatePointFeatureSet.ShapeIndices = null;
                InterpolatePointFeatureSet.UpdateExtent();
                interpolateLayer.AssignFastDrawnStates();
                InterpolatePointFeatureSet.InvalidateVertices();
                interpolateLayer.SetCategory(pointsFeature, InterpolatedPointCategory_IncreaseDensity);
                interpolateFeatureMapping_IncreaseDensity[affectedFeature] = pointsFeature;
            }
            ResetIncreaseDensityCategory();

            // Both the inner map frame and the parent are invalidated so the changed point layer
            // is redrawn.
            ParentMapFrame.MapFrame.Invalidate();
            ParentMapFrame.Invalidate();
        }

        /// <summary>
        /// 平行四边形
        /// </summary>
        /// <param name="feature"></param>
        public void GridPartition_Rectangle(SketchAreaFeature feature, bool optimization)
        {
            // Only Rectangle blocks are partitioned here. Any missing side, missing point list,
            // unfound corner or mismatched count ends the method without output.
            if (feature == null || feature.BlockType != BlockType.Rectangle)
                return;

            // Sides are found by line type and number within the area. Type "I" number 1 is used
            // as the top and number 2 as the bottom; type "J" number 1 is the left and number 2
            // the right. If several lines match, FirstOrDefault takes the first.
            SketchLineFeature topLine = feature.Lines.FirstOrDefault(item => item.LineType == "I" && feature.LineTypeNumbers.ContainsKey(item) && feature.LineTypeNumbers[item] == 1);
            if (topLine == null || topLine.InterpolatedPoints == null || topLine.InterpolatedPoints_IncreaseDensity == null)
                return;
            SketchLineFeature bottomLine = feature.Lines.FirstOrDefault(item => item.LineType == "I" && feature.LineTypeNumbers.ContainsKey(item) && feature.LineTypeNumbers[item] == 2);
            if (bottomLine == null || bottomLine.InterpolatedPoints == null || bottomLine.InterpolatedPoints_IncreaseDensity == null)
                return;
            SketchLineFeature leftLine = feature.Lines.FirstOrDefault(item => item.LineType == "J" && feature.LineTypeNumbers.ContainsKey(item) && feature.LineTypeNumbers[item] == 1);
            if (leftLine == null || leftLine.InterpolatedPoints == null || leftLine.InterpolatedPoints_IncreaseDensity == null)
                return;
            SketchLineFeature rightLine = feature.Lines.FirstOrDefault(item => item.LineType == "J" && feature.LineTypeNumbers.ContainsKey(item) && feature.LineTypeNumbers[item] == 2);
            if (rightLine == null || rightLine.InterpolatedPoints == null || rightLine.InterpolatedPoints_IncreaseDensity == null)
                return;

            // Three corners are enough to orient all four sides, so the right-top corner is never
            // computed. A null corner means the two sides share no endpoint within Tolerance.
            Coordinate leftBottomPoint = GetCrossPoint(bottomLine, leftLine);
            if (leftBottomPoint == null)
                return;
            Coordinate rightBottomPoint = GetCrossPoint(bottomLine, rightLine);
            if (rightBottomPoint == null)
                return;
            Coordinate leftTopPoint = GetCrossPoint(topLine, leftLine);
            if (leftTopPoint == null)
                return;

            // Each side uses its denser list when IsIncreaseDensity is set. Copies are taken so
            // that the Reverse calls below do not change the lists stored on the lines.
            List<Coordinate> topPoints;
            if (topLine.IsIncreaseDensity)
            {
                topPoints = new List<Coordinate>(topLine.InterpolatedPoints_IncreaseDensity);
            }
            else
            {
                topPoints = new List<Coordinate>(topLine.InterpolatedPoints);
            }

            List<Coordinate> bottomPoints;
            if (bottomLine.IsIncreaseDensity)
            {
                bottomPoints = new List<Coordinate>(bottomLine.InterpolatedPoints_IncreaseDensity);
            }
            else
            {
                bottomPoints = new List<Coordinate>(bottomLine.InterpolatedPoints);
            }

            List<Coordinate> leftPoints;
            if (leftLine.IsIncreaseDensity)
            {
                leftPoints = new List<Coordinate>(leftLine.InterpolatedPoints_IncreaseDensity);
            }
            else
            {
                leftPoints = new List<Coordinate>(leftLine.InterpolatedPoints);
            }

            List<Coordinate> rightPoints;
            if (rightLine.IsIncreaseDensity)
            {
                rightPoints = new List<Coordinate>(rightLine.InterpolatedPoints_IncreaseDensity);
            }
            else
            {
                rightPoints = new List<Coordinate>(rightLine.InterpolatedPoints);
            }

            // Opposite sides must have equal point counts. Example: top and bottom with 6 points
            // each and left and right with 4 each pass this check; 6 against 7 returns with no
            // grid.
            if (topPoints.Count != bottomPoints.Count || leftPoints.Count != rightPoints.Count)
                return;

            // Each side is turned so it runs from a fixed corner: the top from the left-top
            // corner, the bottom and right from the right-bottom corner, and the left from the
            // left-bottom corner. The solver depends on the four point lists having consistent
            // directions.
            if (!topPoints[0].Equals2D(leftTopPoint, Tolerance))
            {
                topPoints.Reverse();
            }
            if (!bottomPoints[0].Equals2D(rightBottomPoint, Tolerance))
            {
                bottomPoints.Reverse();
            }
            if (!leftPoints[0].Equals2D(leftBottomPoint, Tolerance))
            {
                leftPoints.Reverse();
            }
            if (!rightPoints[0].Equals2D(rightBottomPoint, Tolerance))
            {
                rightPoints.Reverse();
            }
            string modelDir = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ModelProgram");
            string fullName = Path.Combine(modelDir, "rect.exe");
            // rect.exe is run with the four oriented sides and the optimization flag. GetResult is
            // called only after Run, and its nodes and cells are shown for this area through
            // GridLayer.
            RectangleModel rectModel = new RectangleModel(fullName, "AB1.txt", "G100.TXT")
            {
                TopPoints = topPoints,
                RightPoints = rightPoints,
                BottomPoints = bottomPoints,
                LeftPoints = leftPoints,
                Optimization = optimization,
            };
            rectModel.Run();
            List<GridNode> nodes;
            List<Grid> grids;
            rectModel.GetResult(out nodes, out grids);
            GridLayer.DisplayGrids(feature, nodes, grids);
        }

        /// <summary>
        /// 获取两条线的交点，为了保证每个线的插值起点位置一致
        /// </summary>
        /// <param name="line1"></param>
        /// <param name="line2"></param>
        /// <returns></returns>
        private Coordinate GetCrossPoint(SketchLineFeature line1, SketchLineFeature line2)
        {
            // Only the endpoints of InterpolatedPoints are compared, whichever list the caller
            // goes on to use.
            Coordinate start1 = line1.InterpolatedPoints[0];
            Coordinate end1 = line1.InterpolatedPoints[line1.InterpolatedPoints.Count - 1];
            Coordinate start2 = line2.InterpolatedPoints[0];
            Coordinate end2 = line2.InterpolatedPoints[line2.InterpolatedPoints.Count - 1];
            // The shared endpoint is found within Tolerance, with line1's end checked before its
            // start. Example: line1 runs (0,0)→(5,0) and line2 runs (5,0)→(5,3). end1 matches
            // start2, so (5,0) is returned. If neither end of line1 touches line2, the result is
            // null.
            if (end1.Equals2D(start2, Tolerance) || end1.Equals2D(end2, Tolerance))
            {
                return end1;
            }
            else if (start1.Equals2D(start2, Tolerance) || start1.Equals2D(end2, Tolerance))
            {
                return start1;
            }
            else
                return null;
        }

        /// <summary>
        /// 结构无关块体平行四边形划分
        /// </summary>
        /// <param name="feature"></param>
        public void GridPartition_Rectangle_Structureless(SketchAreaFeature feature, bool optimization)
        {
            // This handles a Rectangle_Structureless block as a single boundary. The lines are
            // joined in the order of feature.Lines, each line reading its plain
            // InterpolatedPoints.
            if (feature == null || feature.BlockType != BlockType.Rectangle_Structureless)
                return;


            SketchLineFeature firstLine = feature.Lines[0];
            List<Coordinate> points = new List<Coordinate>(firstLine.InterpolatedPoints);
            // Each next line is turned to begin at the corner it shares with the line before, and
            // a repeated corner point is dropped. Example: points (0,0),(2,0),(4,0) followed by a
            // line stored as (4,3),(4,0). The cross point is (4,0), so the line is reversed to
            // (4,0),(4,3), and its first point is dropped as a duplicate.
            for (int i = 1; i < feature.Lines.Count; i++)
            {
                Coordinate coord = GetCrossPoint(feature.Lines[i - 1], feature.Lines[i]);
                List<Coordinate> curNodes = new List<Coordinate>(feature.Lines[i].InterpolatedPoints);
                if (!curNodes[0].Equals2D(coord, Tolerance))
                {
                    curNodes.Reverse();
                }
                if (points[points.Count - 1].Equals2D(curNodes[0], Tolerance))
                {
                    curNodes.RemoveAt(0);
                }
                points.AddRange(curNodes);
            }
            // A closed loop ends on its start point, so the repeated last point is removed. Each
            // boundary vertex then appears once in the list sent to the mesher.
            if (points[0].Equals2D(points[points.Count - 1], Tolerance))
            {
                points.RemoveAt(points.Count - 1);
            }
            string modelDir = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ModelProgram");
            string fullName = Path.Combine(modelDir, "alltritofeb.exe");
            // The closed boundary goes to alltritofeb.exe, and the grid it returns is displayed
            // for this area.
            RectangleModel_Structureless rectModel = new RectangleModel_Structureless(fullName, "APTA2.DAT", "febgrid.txt")
            {
                Points = points,
                Optimization = optimization,
            };
            rectModel.Run();
            List<GridNode> nodes;
            List<Grid> grids;
            rectModel.GetResult(out nodes, out grids);
            GridLayer.DisplayGrids(feature, nodes, grids);
        }

        /// <summary>
        /// 结构无关平行四边形划分(含孔)
        /// </summary>
        /// <param name="feature"></param>
        /// <param name="optimization"></param>
        public void GridPartition_Rectangle_Structureless_WithHole(SketchAreaFeature feature, bool optimization)
        {
            if (feature == null || feature.BlockType != BlockType.Rectangle_Structureless)
                return;
            List<List<Coordinate>> coordinates = new List<List<Coordinate>> ();
            // The Lines column holds the rings. They are separated by "|", and each ring lists its
            // line IDs separated by ",". Empty entries are dropped by the split. Rings that
            // produce no points are skipped, so the list passed on holds only non-empty rings, in
            // column order.
            string[] ringStrs = feature.DataRow["Lines"].ToString().Split(new string[] { "|" }, StringSplitOptions.RemoveEmptyEntries);
            foreach (var str in ringStrs)
            {
                string[] lineIDs = str.Split(new string[] { "," }, StringSplitOptions.RemoveEmptyEntries);
                List<Coordinate> ringPoints = GetRingPoints(feature, lineIDs);
                if (ringPoints == null || ringPoints.Count == 0)
                    continue;
                coordinates.Add(ringPoints);
            }
            string modelDir = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ModelProgram");
            string fullName = Path.Combine(modelDir, "alltritofeb.exe");
            RectangleModel_Structureless_WithHole rectModel = new RectangleModel_Structureless_WithHole(fullName, "APTA2.DAT", "febgrid.txt")
            {
                Points = coordinates,
                Optimization = optimization,
            };
            rectModel.Run();
            // Success is judged by whether error.txt exists in the program folder after the run.
            // If it does, its first line is shown, read as GB2312 text, or a generic message if
            // the file is empty. If it does not, the grid is read and displayed.
            string errorPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ModelProgram", "error.txt");
            if (File.Exists(errorPath))
            {
                List<string> errors = File.ReadLines(errorPath, Encoding.GetEncoding("gb2312")).ToList();
                if (errors.Count > 0)
                {
                    MessageBox.Show(errors[0]);
                }
                else
                {
                    MessageBox.Show("出错了！");
                }
            }
            else
            {
                List<GridNode> nodes;
                List<Grid> grids;
                rectModel.GetResult(out nodes, out grids);
                GridLayer.DisplayGrids(feature, nodes, grids);
            }
            
        }

        /// <summary>
        /// One ring is built by chaining its lines in ID order. Each line is found by comparing its
        /// ID column as a string, and its denser list is used when IsIncreaseDensity is set.
        /// </summary>
        private List<Coordinate> GetRingPoints(SketchAreaFeature feature, string[] lineIDs)
        {
            string lineID = lineIDs[0];
            SketchLineFeature curLine = feature.Lines.FirstOrDefault(item => item.DataRow["ID"].ToString() == lineID);
            List<Coordinate> points;
            if (curLine.IsIncreaseDensity)
            {
                points = new List<Coordinate>(curLine.InterpolatedPoints_IncreaseDensity);
            }
            else
            {
                points = new List<Coordinate>(curLine.InterpolatedPoints);
            }
            for (int i = 1; i < lineIDs.Length; i++)
            {
                lineID = lineIDs[i];
                SketchLineFeature nextLine = feature.Lines.FirstOrDefault(item => item.DataRow["ID"].ToString() == lineID);
                // curLine is carried forward at the end of each pass, so every cross point is
                // taken between two consecutive lines of the ring. The next line is then reversed,
                // if needed, to start at that corner.
                Coordinate coord = GetCrossPoint(curLine, nextLine);
                List<Coordinate> curNodes;
                if (nextLine.IsIncreaseDensity)
                {
                    curNodes = new List<Coordinate>(nextLine.InterpolatedPoints_IncreaseDensity);
                }
                else
                {
                    curNodes = new List<Coordinate>(nextLine.InterpolatedPoints);
                }
                if (!curNodes[0].Equals2D(coord, Tolerance))
                {
                    curNodes.Reverse();
                }
                // When the ring's last point matches the next line's first point, that point is
                // dropped so each shared corner is stored once. The closing duplicate is removed
                // after the loop in the same way.
                if (points[points.Count - 1].Equals2D(curNodes[0], Tolerance))
                {
                    curNodes.RemoveAt(0);
                }
                points.AddRange(curNodes);
                curLine = nextLine;
            }
            if (points[0].Equals2D(points[points.Count - 1], Tolerance))
            {
                points.RemoveAt(points.Count - 1);
            }
            return points;
        }

        /// <summary>
        /// 结构无关三角形划分
        /// </summary>
        /// <param name="feature"></param>
        public void GridPartition_Triangle(SketchAreaFeature feature, bool optimization)
        {
            // This builds one closed boundary for a Triangle block from feature.Lines in list
            // order. Unlike the structureless rectangle, each line here may use its denser list.
            if (feature == null || feature.BlockType != BlockType.Triangle)
                return;


            SketchLineFeature firstLine = feature.Lines[0];
            List<Coordinate> points;
            if (firstLine.IsIncreaseDensity)
            {
                points = new List<Coordinate>(firstLine.InterpolatedPoints_IncreaseDensity);
            }
            else
            {
                points = new List<Coordinate>(firstLine.InterpolatedPoints);
            }
            for (int i = 1; i < feature.Lines.Count; i++)
            {
                // The corner is found between each line and the one before it, and the line is
                // turned to start there, so the boundary runs the same way round throughout.
                Coordinate coord = GetCrossPoint(feature.Lines[i - 1], feature.Lines[i]);
                List<Coordinate> curLineNodes;
                if (feature.Lines[i].IsIncreaseDensity)
                    curLineNodes = new List<Coordinate>(feature.Lines[i].InterpolatedPoints_IncreaseDensity);
                else
                    curLineNodes = new List<Coordinate>(feature.Lines[i].InterpolatedPoints);
                if (!curLineNodes[0].Equals2D(coord, Tolerance))
                {
                    curLineNodes.Reverse();
                }
                if (points[points.Count - 1].Equals2D(curLineNodes[0], Tolerance))
                {
                    curLineNodes.RemoveAt(0);
                }
                points.AddRange(curLineNodes);
            }
            if (points[0].Equals2D(points[points.Count - 1], Tolerance))
            {
                points.RemoveAt(points.Count - 1);
            }
            string modelDir = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ModelProgram");
            string fullName = Path.Combine(modelDir, "tri.exe");
            // The boundary goes to tri.exe with the optimization flag, and the resulting nodes and
            // cells are shown through GridLayer.
            TriangleModel triangleModel = new TriangleModel(fullName, "APTA2.DAT", "tri.txt")
            {
                Points = points,
                Optimization = optimization,
            };
            triangleModel.Run();
            List<GridNode> nodes;
            List<Grid> grids;
            triangleModel.GetResult(out nodes, out grids);
            GridLayer.DisplayGrids(feature, nodes, grids);
        }

        /// <summary>
        /// This is the ring version of the triangle partition. It splits the Lines column into
        /// rings with GetRingPoints, runs tri.exe on all non-empty rings, and uses the presence of
        /// error.txt to decide whether to report an error or display the grid.
        /// </summary>
        public void GridPartition_Triangle_WithHole(SketchAreaFeature feature, bool optimization)
        {
            if (feature == null || feature.BlockType != BlockType.Triangle)
                return;
            List<List<Coordinate>> coordinates = new List<List<Coordinate>>();
            string[] ringStrs = feature.DataRow["Lines"].ToString().Split(new string[] { "|" }, StringSplitOptions.RemoveEmptyEntries);
            foreach (var str in ringStrs)
            {
                string[] lineIDs = str.Split(new string[] { "," }, StringSplitOptions.RemoveEmptyEntries);
                List<Coordinate> ringPoints = GetRingPoints(feature, lineIDs);
                if (ringPoints == null || ringPoints.Count == 0)
                    continue;
                coordinates.Add(ringPoints);
            }
            string modelDir = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ModelProgram");
            string fullName = Path.Combine(modelDir, "tri.exe");
            TriangleModel_WithHole triangleModel = new TriangleModel_WithHole(fullName, "APTA2.DAT", "tri.txt")
            {
                Points = coordinates,
                Optimization = optimization,
            };
            triangleModel.Run();
            string errorPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ModelProgram", "error.txt");
            // After the run, error.txt decides the outcome: its first line, read as GB2312, is
            // shown if present. Otherwise the grid is read from the model and displayed.
            if (File.Exists(errorPath))
            {
                List<string> errors = File.ReadLines(errorPath, Encoding.GetEncoding("gb2312")).ToList();
                if (errors.Count > 0)
                {
                    MessageBox.Show(errors[0]);
                }
                else
                {
                    MessageBox.Show("出错了！");
                }
            }
            else
            {
                List<GridNode> nodes;
                List<Grid> grids;
                triangleModel.GetResult(out nodes, out grids);
                GridLayer.DisplayGrids(feature, nodes, grids);
            }
        }

        public void LoadElevation()
        {
            // A cancelled dialog gives null, and a failed copy gives an empty list. In both cases
            // the layer is left as it was.
            List<Coordinate> points = GetElevationPoints();
            if (points == null || points.Count == 0)
                return;
            ResetElevationFeatureSet(points);
            // The elevation layer is selected before zooming. ZoomToLayer works from that layer's
            // extent.
            ParentMapFrame.Layers.SelectedLayer = ElevationLayer;
            ZoomToLayer(ElevationLayer);
        }

        private void ZoomToLayer(IMapLayer layerToZoom)
        {
            // The layer extent is copied into an Envelope, which is grown and then written back as
            // the view extent.
            Envelope zoomTo = layerToZoom.Extent.ToEnvelope();
            if (ParentMapFrame.ExtendBuffer)
            {
                // ExpandBy adds the given amounts on each side. A full buffer therefore triples
                // the size: 100 by 50 becomes 300 by 150.
                zoomTo.ExpandBy(zoomTo.Width, zoomTo.Height);
            }
            // A box with real area gets a 10% margin on each side, so 300 by 150 becomes 360 by
            // 180. A single point or a straight row of points has no usable width or height, so 5%
            // of the current view is added instead.
            if (zoomTo.Width > 0.0000001 && zoomTo.Height > 0.0000001)
            {
                zoomTo.ExpandBy(zoomTo.Width / 10, zoomTo.Height / 10);
            }
            else
            {
                double tol = 0.05;
                double dx = ParentMapFrame.ViewExtents.Width * tol;
                double dy = ParentMapFrame.ViewExtents.Height * tol;
                zoomTo.ExpandBy(dx, dy);
            }

            ParentMapFrame.ViewExtents = zoomTo.ToExtent();
        }
        /// <summary>
        /// 返回的点是源高程文件中的所有点
        /// </summary>
        /// <returns></returns>
        private List<Coordinate> GetElevationPoints()
        {
            // Only .txt files can be chosen, and the file must exist.
            OpenFileDialog openFileDialog = new OpenFileDialog();
            openFileDialog.Filter = "文件文件|*.txt";
            openFileDialog.CheckFileExists = true;
            if (openFileDialog.ShowDialog() != DialogResult.OK)
                return null;
            string fileName = openFileDialog.FileName;
            var points = new List<Coordinate>();
            string appDir = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ModelProgram");
            // The chosen file is copied over ModelProgram/Z.txt, replacing any earlier copy. If
            // the copy fails, the message is shown and nothing is parsed.
            string des = Path.Combine(appDir, "Z.txt");
            try
            {
                File.Copy(fileName, des, true);
            }
            catch (Exception ex)
            {
                MessageBox.Show("保存高程文件出错：" + ex.Message);
                return points;
            }
            // The file is opened with FileShare.ReadWrite, so it can still be read while another
            // process has it open for writing.
            using (FileStream fs = new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                using (StreamReader st = new StreamReader(fs))
                {
                    string line = st.ReadLine();
                    while (line != null)
                    {
                        line = line.Trim();
                        if (string.IsNullOrEmpty(line))
                        {
                            line = st.ReadLine();
                            continue;
                        }
                        // Fields are split on spaces and tabs. Lines with fewer than three fields
                        // are skipped, and fields after the third are ignored.
                        string[] splitStr = line.Split(new string[] { " ", "\t" }, StringSplitOptions.RemoveEmptyEntries);
                        if (splitStr.Length < 3)
                        {
                            line = st.ReadLine();
                            continue;
                        }
                        double x, y, z;
                        try
                        {
                            x = Convert.ToDouble(splitStr[0]);
                            y = Convert.ToDouble(splitStr[1]);
                            z = Convert.ToDouble(splitStr[2]);
                        }
                        catch
                        {
                            line = st.ReadLine();
                            continue;
                        }
                        // A point with the same X and Y as one already loaded is skipped, even if
                        // its Z differs, so the first row wins. Example: "10 20 5.5" followed by
                        // "10 20 7" keeps Z 5.5. Each check scans the whole list.
                        if (points.Count(pnt => pnt.X == x && pnt.Y == y) > 0)
                        {
                            line = st.ReadLine();
                            continue;
                        }
                        // The coordinate is stored as a CoordinateZ so the elevation value travels
                        // with the point.
                        Coordinate pnt1 = new CoordinateZ(x, y, z);
                        points.Add(pnt1);
                        line = st.ReadLine();
                    }
                }
            }
            return points;
        }
    }
}
