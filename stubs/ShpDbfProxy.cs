// Stand-in for the ShpDbfProxy assembly, outside code that can't be had: shapefile (.shp, .shx)
// and dBASE (.dbf) access with the members MapData calls. The file formats are read and written
// by the NuGet package NetTopologySuite.IO.Esri.Shapefile. Records are kept in memory by index
// between Open and Close, and a file opened for writing is written back on Close.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using NetTopologySuite.Algorithm;
using NetTopologySuite.Geometries;
using NetTopologySuite.IO.Esri;
using NetTopologySuite.IO.Esri.Dbf;
using NetTopologySuite.IO.Esri.Dbf.Fields;
using NetTopologySuite.IO.Esri.Shp;
using NetTopologySuite.IO.Esri.Shp.Readers;
using NetTopologySuite.IO.Esri.Shp.Writers;

namespace ShpDbfProxy
{
    /// <summary>
    /// Shape type codes of the shapefile specification, under both sets of names the callers use.
    /// </summary>
    public enum ShapefileTypeEnum
    {
        NullShape = 0, NullShapeFile = 0,
        Point = 1, PointShapeFile = 1,
        PolyLine = 3, PolyLineShapeFile = 3,
        Polygon = 5, PolygonShapeFile = 5,
        MultiPointShapeFile = 8,
        PointH = 11, PointZ = 11,
        PolyLineH = 13, PolyLineZ = 13,
        PolygonH = 15, PolygonZ = 15,
        MultiPointZ = 18,
        PointM = 21, PointMShapeFile = 21,
        PolyLineM = 23, PolyLineMShapeFile = 23,
        PolygonM = 25, PolygonMShapeFile = 25,
        MultiPointMShapeFile = 28,
        MultiPatch = 31
    }

    /// <summary>
    /// dBASE code page; the values are ANSI code page numbers.
    /// </summary>
    public enum ECodePageEnum
    {
    }

    public class ERectangle
    {
        private double minX, maxX, minY, maxY;

        public ERectangle(double minX, double maxX, double minY, double maxY)
        {
            this.minX = minX;
            this.maxX = maxX;
            this.minY = minY;
            this.maxY = maxY;
        }

        public double GetMinX() { return minX; }
        public double GetMaxX() { return maxX; }
        public double GetMinY() { return minY; }
        public double GetMaxY() { return maxY; }
        public void SetMinX(double value) { minX = value; }
        public void SetMaxX(double value) { maxX = value; }
        public void SetMinY(double value) { minY = value; }
        public void SetMaxY(double value) { maxY = value; }
    }

    public struct PointXY { public double x, y; }
    public struct PointXYM { public double x, y, m; }
    public struct PointXYZ { public double x, y, z; }

    /// <summary>
    /// Point records; t is the shape type code of the record.
    /// </summary>
    public struct PointRecord { public int t; public PointXY coord; }
    public struct PointRecordM { public int t; public PointXYM coord; }
    public struct PointRecord3D { public int t; public PointXYZ coord; }

    /// <summary>
    /// A polyline or polygon record: its vertices and the index of the first vertex of each part.
    /// Points are added to the last part. Each vertex keeps the M value read, NaN when it has none.
    /// </summary>
    public class CPolyLine
    {
        internal static readonly GeometryFactory factory = new GeometryFactory();
        private ShapefileTypeEnum type;
        private List<CoordinateZM> points = new List<CoordinateZM>();
        private List<int> parts = new List<int>();

        public CPolyLine(int type)
        {
            this.type = (ShapefileTypeEnum)type;
        }

        private bool IsArea
        {
            get { return type == ShapefileTypeEnum.Polygon || type == ShapefileTypeEnum.PolygonZ || type == ShapefileTypeEnum.PolygonM; }
        }

        /// <summary>
        /// 0 is xmin, 1 is ymin, 2 is xmax, 3 is ymax; 0 for an empty line.
        /// </summary>
        public double GetBounds(int index)
        {
            if (points.Count == 0)
                return 0;
            Envelope envelope = new Envelope();
            foreach (CoordinateZM point in points)
                envelope.ExpandToInclude(point);
            switch (index)
            {
                case 0: return envelope.MinX;
                case 1: return envelope.MinY;
                case 2: return envelope.MaxX;
                default: return envelope.MaxY;
            }
        }

        public int GetPointCount() { return points.Count; }

        public int GetPartCount() { return parts.Count; }

        /// <summary>
        /// begin and end are the first and the last vertex index of the part.
        /// </summary>
        public void GetPartIndexes(int index, ref int begin, ref int end)
        {
            begin = parts[index];
            end = (index + 1 < parts.Count ? parts[index + 1] : points.Count) - 1;
        }

        public void GetPoint(int index, ref double x, ref double y)
        {
            x = points[index].X;
            y = points[index].Y;
        }

        public void GetPoint(int index, ref double x, ref double y, ref double z)
        {
            GetPoint(index, ref x, ref y);
            z = points[index].Z;
        }

        public void SetPoint(int index, double x, double y)
        {
            SetPoint(index, x, y, points[index].Z);
        }

        public void SetPoint(int index, double x, double y, double z)
        {
            points[index] = new CoordinateZM(x, y, z, points[index].M);
        }

        /// <summary>
        /// Returns the index of the added point.
        /// </summary>
        public int AddPoint(double x, double y)
        {
            return AddPoint(x, y, 0);
        }

        public int AddPoint(double x, double y, double z)
        {
            if (parts.Count == 0)
                parts.Add(0);
            points.Add(new CoordinateZM(x, y, z, double.NaN));
            return points.Count - 1;
        }

        /// <summary>
        /// Each part becomes a line, or for an area a ring, closed when its ends differ. As in a
        /// shapefile, a counter-clockwise ring inside an outer ring is a hole of it, and every
        /// other ring is an outer ring.
        /// </summary>
        internal Geometry ToGeometry()
        {
            int begin = 0, end = 0;
            LineString[] lines = new LineString[parts.Count];
            List<LinearRing> shells = new List<LinearRing>(), holes = new List<LinearRing>();
            for (int part = 0; part < parts.Count; part++)
            {
                GetPartIndexes(part, ref begin, ref end);
                List<Coordinate> coordinates = new List<Coordinate>(points.GetRange(begin, end - begin + 1));
                if (IsArea)
                {
                    if (!coordinates[0].Equals2D(coordinates[coordinates.Count - 1]))
                        coordinates.Add(coordinates[0].Copy());
                    LinearRing ring = factory.CreateLinearRing(coordinates.ToArray());
                    (Orientation.IsCCW(ring.CoordinateSequence) ? holes : shells).Add(ring);
                }
                else
                    lines[part] = factory.CreateLineString(coordinates.ToArray());
            }
            if (!IsArea)
                return factory.CreateMultiLineString(lines);
            List<List<LinearRing>> inner = shells.Select(shell => new List<LinearRing>()).ToList();
            foreach (LinearRing hole in holes)
            {
                int shell = shells.FindIndex(outer => PointLocation.IsInRing(hole.Coordinate, outer.Coordinates));
                if (shell < 0)
                {
                    shells.Add(hole);
                    inner.Add(new List<LinearRing>());
                }
                else
                    inner[shell].Add(hole);
            }
            return factory.CreateMultiPolygon(shells.Select((shell, i) => factory.CreatePolygon(shell, inner[i].ToArray())).ToArray());
        }

        internal void FromGeometry(Geometry geometry)
        {
            points.Clear();
            parts.Clear();
            for (int i = 0; i < geometry.NumGeometries; i++)
            {
                Geometry part = geometry.GetGeometryN(i);
                List<LineString> rings = new List<LineString>();
                if (part is Polygon)
                {
                    rings.Add(((Polygon)part).Shell);
                    rings.AddRange(((Polygon)part).Holes);
                }
                else
                    rings.Add((LineString)part);
                foreach (LineString ring in rings)
                {
                    parts.Add(points.Count);
                    foreach (Coordinate c in ring.Coordinates)
                        points.Add(new CoordinateZM(c.X, c.Y, double.IsNaN(c.Z) ? 0 : c.Z, c.M));
                }
            }
        }
    }

    public class CPolyLineM : CPolyLine
    {
        public CPolyLineM(int type) : base(type) { }
    }

    public class CPolyLineZ : CPolyLine
    {
        public CPolyLineZ(int type) : base(type) { }
    }

    public class ShpFile
    {
        private static readonly GeometryFactory factory = CPolyLine.factory;
        private string filePath;
        private ShapefileTypeEnum type = ShapefileTypeEnum.NullShape;
        private ERectangle extent = new ERectangle(0, 0, 0, 0);
        private List<Geometry> records = new List<Geometry>();
        private bool isOpen;
        private bool writable;

        public ShpFile(string filePath)
        {
            this.filePath = filePath;
        }

        public string GetFilePath() { return filePath; }

        public ShapefileTypeEnum GetShapefileType() { return type; }

        public ERectangle GetExtent() { return extent; }

        /// <summary>
        /// The file header keeps the extent of the shapes written, whatever is set here.
        /// </summary>
        public void SetExtent(ERectangle rect, bool recompute) { extent = rect; }

        public int GetNumRecords() { return records.Count; }

        /// <summary>
        /// Starts an empty file of the given type, written on Close.
        /// </summary>
        public bool Create(ShapefileTypeEnum type, ERectangle extent)
        {
            Close();
            this.type = type;
            this.extent = extent;
            records.Clear();
            isOpen = writable = true;
            return true;
        }

        public bool Open(bool readOnly)
        {
            Close();
            List<Geometry> read = new List<Geometry>();
            try
            {
                byte[] bytes = File.ReadAllBytes(filePath);
                List<bool> measured = ReadMeasured(bytes);
                using (Stream stream = new MemoryStream(bytes))
                using (ShpReader reader = Shp.OpenRead(stream))
                {
                    type = (ShapefileTypeEnum)reader.ShapeType;
                    Envelope box = reader.BoundingBox;
                    extent = new ERectangle(box.MinX, box.MaxX, box.MinY, box.MaxY);
                    while (reader.Read())
                    {
                        if (!measured[read.Count])
                            reader.Geometry.Apply(new NoMeasures());
                        read.Add(reader.Geometry);
                    }
                }
            }
            catch
            {
                return false;
            }
            records = read;
            isOpen = true;
            writable = !readOnly;
            return true;
        }

        /// <summary>
        /// Whether each record of the file's bytes holds M values. Z and M records may leave them
        /// out, and NetTopologySuite then gives the record M values from the bytes before them.
        /// </summary>
        private static List<bool> ReadMeasured(byte[] bytes)
        {
            List<bool> measured = new List<bool>();
            for (int at = 100; at + 12 <= bytes.Length; )
            {
                int length = 2 * ((bytes[at + 4] << 24) | (bytes[at + 5] << 16) | (bytes[at + 6] << 8) | bytes[at + 7]);
                int shape = BitConverter.ToInt32(bytes, at + 8);
                int withoutM = 4;
                if (shape % 10 == 1)
                    withoutM = shape / 10 == 1 ? 28 : 20;
                else if (shape % 10 == 3 || shape % 10 == 5)
                {
                    int count = BitConverter.ToInt32(bytes, at + 48);
                    withoutM = 44 + 4 * BitConverter.ToInt32(bytes, at + 44) + 16 * count + (shape / 10 == 1 ? 16 + 8 * count : 0);
                }
                measured.Add(length > withoutM);
                at += 8 + length;
            }
            return measured;
        }

        /// <summary>
        /// Sets every M value to NaN, which is written as no data.
        /// </summary>
        private class NoMeasures : ICoordinateSequenceFilter
        {
            public bool Done { get { return false; } }
            public bool GeometryChanged { get { return true; } }
            public void Filter(CoordinateSequence sequence, int index) { sequence.SetM(index, double.NaN); }
        }

        public void Close()
        {
            if (isOpen && writable)
            {
                using (Stream shp = File.Create(filePath))
                using (Stream shx = File.Create(Path.ChangeExtension(filePath, ".shx")))
                {
                    ShapeType shapeType = (ShapeType)type;
                    switch (type)
                    {
                        case ShapefileTypeEnum.Point:
                        case ShapefileTypeEnum.PointM:
                        case ShapefileTypeEnum.PointZ:
                            WriteRecords(new ShpPointWriter(shp, shx, shapeType));
                            break;
                        case ShapefileTypeEnum.Polygon:
                        case ShapefileTypeEnum.PolygonM:
                        case ShapefileTypeEnum.PolygonZ:
                            WriteRecords(new ShpPolygonWriter(shp, shx, shapeType));
                            break;
                        default:
                            WriteRecords(new ShpPolyLineWriter(shp, shx, shapeType));
                            break;
                    }
                }
            }
            isOpen = false;
        }

        private void WriteRecords<T>(ShpWriter<T> writer) where T : Geometry
        {
            using (writer)
            {
                foreach (Geometry geometry in records)
                    writer.Write((T)geometry);
            }
        }

        private bool CanRead(int index)
        {
            return isOpen && index >= 0 && index < records.Count;
        }

        private bool CanWrite(int index)
        {
            return writable && CanRead(index);
        }

        public bool ReadPoint(int index, ref PointRecord point)
        {
            PointRecord3D read = new PointRecord3D();
            if (!ReadPoint(index, ref read))
                return false;
            point.t = read.t;
            point.coord.x = read.coord.x;
            point.coord.y = read.coord.y;
            return true;
        }

        public bool ReadPoint(int index, ref PointRecord3D point)
        {
            Point read = CanRead(index) ? records[index] as Point : null;
            if (read == null)
                return false;
            point.t = (int)type;
            point.coord.x = read.X;
            point.coord.y = read.Y;
            point.coord.z = double.IsNaN(read.Z) ? 0 : read.Z;
            return true;
        }

        public bool WritePoint(int index, ref PointRecord point)
        {
            return SetRecord(index, factory.CreatePoint(new Coordinate(point.coord.x, point.coord.y)));
        }

        public bool WritePoint(int index, ref PointRecordM point)
        {
            return SetRecord(index, factory.CreatePoint(new CoordinateM(point.coord.x, point.coord.y, point.coord.m)));
        }

        public bool WritePoint(int index, ref PointRecord3D point)
        {
            return SetRecord(index, factory.CreatePoint(new CoordinateZM(point.coord.x, point.coord.y, point.coord.z, double.NaN)));
        }

        public bool InsertPoint(ref PointRecord point)
        {
            return AddRecord(factory.CreatePoint(new Coordinate(point.coord.x, point.coord.y)));
        }

        public bool InsertPoint(ref PointRecordM point)
        {
            return AddRecord(factory.CreatePoint(new CoordinateM(point.coord.x, point.coord.y, point.coord.m)));
        }

        public bool InsertPoint(ref PointRecord3D point)
        {
            return AddRecord(factory.CreatePoint(new CoordinateZM(point.coord.x, point.coord.y, point.coord.z, double.NaN)));
        }

        public bool ReadLine(int index, CPolyLine line)
        {
            if (!CanRead(index) || records[index] is Point)
                return false;
            line.FromGeometry(records[index]);
            return true;
        }

        public bool WriteLine(int index, CPolyLine line)
        {
            return SetRecord(index, line.ToGeometry());
        }

        public bool InsertLine(CPolyLine line)
        {
            return AddRecord(line.ToGeometry());
        }

        public bool DeleteRecord(int index)
        {
            if (!CanWrite(index))
                return false;
            records.RemoveAt(index);
            return true;
        }

        private bool SetRecord(int index, Geometry geometry)
        {
            if (!CanWrite(index))
                return false;
            records[index] = geometry;
            return true;
        }

        private bool AddRecord(Geometry geometry)
        {
            if (!isOpen || !writable)
                return false;
            records.Add(geometry);
            return true;
        }
    }

    public class DBase
    {
        public enum DataType : byte
        {
            CharType = (byte)'C',
            NumericType = (byte)'N',
            LogicalType = (byte)'L',
            DateType = (byte)'D'
        }

        /// <summary>
        /// A date as its YYYYMMDD characters.
        /// </summary>
        public struct DateRec
        {
            public char[] year;
            public char[] month;
            public char[] day;
        }

        private string filePath;
        private Encoding encoding = Encoding.UTF8;
        private List<DbfField> fields = new List<DbfField>();
        private List<object[]> records = new List<object[]>();
        private int current = -1;
        private bool isOpen;
        private bool writable;

        public DBase(string filePath)
        {
            this.filePath = filePath;
        }

        public static ECodePageEnum FromAnsiCodePage(int codePage)
        {
            return (ECodePageEnum)codePage;
        }

        public ECodePageEnum GetCodePage()
        {
            return (ECodePageEnum)encoding.CodePage;
        }

        /// <summary>
        /// Starts an empty table, written on Close.
        /// </summary>
        public bool Create(ECodePageEnum codePage)
        {
            Close();
            try
            {
                encoding = Encoding.GetEncoding((int)codePage);
            }
            catch
            {
                return false;
            }
            fields.Clear();
            records.Clear();
            current = -1;
            isOpen = writable = true;
            return true;
        }

        public bool Open(bool readOnly)
        {
            Close();
            try
            {
                using (DbfReader reader = new DbfReader(filePath, null))
                {
                    encoding = reader.Encoding;
                    fields.Clear();
                    foreach (DbfField field in reader.Fields)
                        fields.Add(NewField(field.Name, field.FieldType == DbfType.Float ? DataType.NumericType : (DataType)field.FieldType, field.Length, field.NumericScale));
                    records.Clear();
                    while (reader.Read())
                    {
                        object[] record = new object[fields.Count];
                        for (int i = 0; i < fields.Count; i++)
                        {
                            object value = reader.Fields[i].Value;
                            record[i] = (value != null && GetFieldType(i) == DataType.NumericType) ? Convert.ToDouble(value) : value;
                        }
                        records.Add(record);
                    }
                }
            }
            catch
            {
                return false;
            }
            current = -1;
            isOpen = true;
            writable = !readOnly;
            return true;
        }

        public void Close()
        {
            if (isOpen && writable)
                Save();
            isOpen = false;
        }

        private void Save()
        {
            if (fields.Count == 0)
            {
                SaveWithoutFields();
                return;
            }
            using (DbfWriter writer = new DbfWriter(filePath, fields, encoding))
            {
                foreach (object[] record in records)
                {
                    for (int i = 0; i < fields.Count; i++)
                        fields[i].Value = record[i];
                    writer.Write();
                }
            }
        }

        /// <summary>
        /// NetTopologySuite gives a table without columns an Id column, so such a table is written
        /// here: the dBASE header, with the language driver byte NetTopologySuite gives the
        /// encoding, and one deletion flag a record.
        /// </summary>
        private void SaveWithoutFields()
        {
            MemoryStream probe = new MemoryStream();
            using (new DbfWriter(probe, new DbfField[] { new DbfLogicalField("X") }, encoding)) { }
            DateTime today = DateTime.Today;
            using (BinaryWriter writer = new BinaryWriter(File.Create(filePath)))
            {
                writer.Write(new byte[] { 3, (byte)(today.Year - 1900), (byte)today.Month, (byte)today.Day });
                writer.Write(records.Count);
                writer.Write((short)33);
                writer.Write((short)1);
                writer.Write(new byte[17]);
                writer.Write(probe.ToArray()[29]);
                writer.Write(new byte[2]);
                writer.Write((byte)0x0D);
                for (int i = 0; i < records.Count; i++)
                    writer.Write((byte)' ');
                writer.Write((byte)0x1A);
            }
        }

        private static DbfField NewField(string name, DataType type, int width, int precision)
        {
            switch (type)
            {
                case DataType.CharType: return new DbfCharacterField(name, width);
                case DataType.NumericType: return new DbfNumericDoubleField(name, width, precision);
                case DataType.LogicalType: return new DbfLogicalField(name);
                case DataType.DateType: return new DbfDateField(name);
                default: throw new NotSupportedException(type.ToString());
            }
        }

        /// <summary>
        /// The new column is empty in every record; the file is written at once.
        /// </summary>
        public bool AddColumn(string name, DataType type, int width, int precision)
        {
            try
            {
                fields.Add(NewField(name, type, width, precision));
                for (int i = 0; i < records.Count; i++)
                {
                    object[] record = records[i];
                    Array.Resize(ref record, fields.Count);
                    records[i] = record;
                }
                Save();
                return true;
            }
            catch
            {
                return false;
            }
        }

        public int GetNumFields() { return fields.Count; }
        public DataType GetFieldType(int index) { return (DataType)fields[index].FieldType; }
        public string GetFieldName(int index) { return fields[index].Name; }
        public int GetFieldWidth(int index) { return fields[index].Length; }
        public int GetFieldDecimals(int index) { return fields[index].NumericScale; }

        public bool MoveTo(int index)
        {
            if (!isOpen || index < 0 || index >= records.Count)
                return false;
            current = index;
            return true;
        }

        public bool AddRecord()
        {
            if (!isOpen || !writable)
                return false;
            records.Add(new object[fields.Count]);
            current = records.Count - 1;
            return true;
        }

        public bool DeleteRecord(int index)
        {
            if (!isOpen || !writable || index < 0 || index >= records.Count)
                return false;
            records.RemoveAt(index);
            current = -1;
            return true;
        }

        /// <summary>
        /// The values set on the current record are written on Close.
        /// </summary>
        public bool CommitChanges()
        {
            return isOpen && writable && current >= 0;
        }

        public string GetFieldString(int index)
        {
            return records[current][index] as string ?? "";
        }

        public double GetFieldDouble(int index)
        {
            return records[current][index] == null ? 0 : (double)records[current][index];
        }

        public bool GetFieldLogical(int index)
        {
            return true.Equals(records[current][index]);
        }

        /// <summary>
        /// An empty date gives blank characters.
        /// </summary>
        public DateRec GetFieldDate(int index)
        {
            object value = records[current][index];
            string text = value == null ? "        " : ((DateTime)value).ToString("yyyyMMdd");
            DateRec rec = new DateRec();
            rec.year = text.ToCharArray(0, 4);
            rec.month = text.ToCharArray(4, 2);
            rec.day = text.ToCharArray(6, 2);
            return rec;
        }

        public void SetFieldString(int index, string value)
        {
            records[current][index] = value;
        }

        public void SetFieldDouble(int index, double value)
        {
            records[current][index] = value;
        }

        public void SetFieldLogical(int index, bool value)
        {
            records[current][index] = value;
        }

        public void SetFieldDate(int index, DateRec value)
        {
            records[current][index] = new DateTime(int.Parse(new string(value.year)),
                int.Parse(new string(value.month)), int.Parse(new string(value.day)));
        }
    }
}
