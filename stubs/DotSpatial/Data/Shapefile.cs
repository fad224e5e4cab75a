// Stand-in for DotSpatial.Data's shapefile classes (DotSpatial is not served): LineShapefile,
// PolygonShapefile, PointShapefile, MultiPointShapefile, and FeatureSet's SaveAs and file opening,
// handed on to NetTopologySuite.IO.Esri.Shapefile.
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using NetTopologySuite.Geometries;
using NetTopologySuite.IO.Esri;
using NetTopologySuite.IO.Esri.Dbf.Fields;
using NetTopologySuite.IO.Esri.Shapefiles.Readers;
using NetTopologySuite.IO.Esri.Shapefiles.Writers;

namespace DotSpatial.Data
{
    public partial class FeatureSet
    {
        /// <summary>
        /// Writes the .shp, .shx and .dbf (and .prj with a projection) with every attribute
        /// column, creating the folder, and keeps the file name.
        /// </summary>
        public void SaveAs(string fileName, bool overwrite)
        {
            string path = Path.GetFullPath(fileName);
            if (!overwrite && File.Exists(path))
            {
                throw new IOException(path + " exists.");
            }
            Directory.CreateDirectory(Path.GetDirectoryName(path));

            ShapefileWriterOptions options = new ShapefileWriterOptions((NetTopologySuite.IO.Esri.ShapeType)ShapeTypeOf(FeatureType));
            foreach (DataColumn column in DataTable.Columns)
            {
                Type type = column.DataType;
                if (type == typeof(int) || type == typeof(short) || type == typeof(byte))
                {
                    options.AddNumericInt32Field(column.ColumnName);
                }
                else if (type == typeof(long))
                {
                    options.AddNumericInt64Field(column.ColumnName);
                }
                else if (type == typeof(double) || type == typeof(float) || type == typeof(decimal))
                {
                    options.AddNumericDoubleField(column.ColumnName);
                }
                else if (type == typeof(bool))
                {
                    options.AddLogicalField(column.ColumnName);
                }
                else if (type == typeof(DateTime))
                {
                    options.AddDateField(column.ColumnName);
                }
                else
                {
                    options.AddCharacterField(column.ColumnName, 254);
                }
            }
            options.Projection = Projection?.EsriString;

            using (ShapefileWriter writer = Shapefile.OpenWrite(path, options))
            {
                foreach (IFeature feature in Features)
                {
                    writer.Geometry = (Geometry)feature.Geometry;
                    foreach (DataColumn column in DataTable.Columns)
                    {
                        object value = feature.DataRow[column];
                        writer.Fields[column.ColumnName].Value = value is DBNull ? null : Convert.ChangeType(value, FieldType(column.DataType));
                    }
                    writer.Write();
                }
            }
            Filename = fileName;
        }

        private static Type FieldType(Type columnType)
        {
            if (columnType == typeof(short) || columnType == typeof(byte))
            {
                return typeof(int);
            }
            if (columnType == typeof(float) || columnType == typeof(decimal))
            {
                return typeof(double);
            }
            return columnType;
        }

        /// <summary>
        /// Reads the shapes into Vertex and ShapeIndices and the attributes into the table, then
        /// fills Features through GetFeature in index mode.
        /// </summary>
        protected void Open(string fileName)
        {
            List<IGeometry> geometries = new List<IGeometry>();
            List<Coordinate> coordinates = new List<Coordinate>();
            using (ShapefileReader reader = Shapefile.OpenRead(fileName))
            {
                foreach (DbfField field in reader.Fields)
                {
                    DataTable.Columns.Add(field.Name, ColumnType(field));
                }
                while (reader.Read(out bool deleted))
                {
                    if (deleted)
                    {
                        continue;
                    }
                    geometries.Add(reader.Geometry);
                    DataRow row = DataTable.NewRow();
                    foreach (DbfField field in reader.Fields)
                    {
                        row[field.Name] = field.Value ?? DBNull.Value;
                    }
                    DataTable.Rows.Add(row);
                }
                if (!string.IsNullOrEmpty(reader.Projection))
                {
                    Projection = new ProjectionInfo { EsriString = reader.Projection };
                }
            }
            DataTable.AcceptChanges();

            BuildVertices(geometries);
            List<Coordinate> all = geometries.SelectMany(g => Parts(g)).SelectMany(p => p).ToList();
            Z = all.Any(c => !double.IsNaN(c.Z)) ? all.Select(c => c.Z).ToArray() : new double[0];
            M = all.Any(c => !double.IsNaN(c.M)) ? all.Select(c => c.M).ToArray() : new double[0];

            Filename = fileName;
            IndexMode = true;
            AttributesPopulated = true;
            for (int i = 0; i < geometries.Count; i++)
            {
                Features.AddLoaded(GetFeature(i));
            }
        }

        private static Type ColumnType(DbfField field)
        {
            if (field is DbfNumericInt32Field)
            {
                return typeof(int);
            }
            if (field is DbfNumericInt64Field)
            {
                return typeof(long);
            }
            if (field is DbfNumericDoubleField || field is DbfFloatField || field is DbfNumericDecimalField)
            {
                return typeof(double);
            }
            if (field is DbfLogicalField)
            {
                return typeof(bool);
            }
            if (field is DbfDateField)
            {
                return typeof(DateTime);
            }
            return typeof(string);
        }
    }

    public class LineShapefile : FeatureSet
    {
        public LineShapefile()
            : base(FeatureType.Line)
        {
        }

        public LineShapefile(string fileName)
            : this()
        {
            Open(fileName);
        }
    }

    public class PolygonShapefile : FeatureSet
    {
        public PolygonShapefile()
            : base(FeatureType.Polygon)
        {
        }

        public PolygonShapefile(string fileName)
            : this()
        {
            Open(fileName);
        }
    }

    public class PointShapefile : FeatureSet
    {
        public PointShapefile()
            : base(FeatureType.Point)
        {
        }

        public PointShapefile(string fileName)
            : this()
        {
            Open(fileName);
        }
    }

    public class MultiPointShapefile : FeatureSet
    {
        public MultiPointShapefile()
            : base(FeatureType.MultiPoint)
        {
        }

        public MultiPointShapefile(string fileName)
            : this()
        {
            Open(fileName);
        }
    }
}
