using System;
using System.IO;
using System.Text;
using System.Threading;
using ShpDbfProxy;
using TransfoProxy;

namespace MapData
{
    /// <summary>
    /// A class for shape files.
    /// </summary>
    public class ShapeStorage : VectorStorage
    {
        // data members
        protected ShpFile shpFile;
        protected DBase dBase;

        protected string fileName = "";
        protected string prjFilePath = "";

        // PRJ stuff
        protected string wkt = "";
        protected double[] bounds = new double[4];

        // reusable record structures
        PointRecord pointRecord = new PointRecord();
        PointRecord3D pointRecord3D = new PointRecord3D();

        /// <summary>
        /// Instantiate.
        /// </summary>
        /// <param name="filePath">Path to existing or to be created file.</param>
        public ShapeStorage(string filePath)
        {
            // parse path
            string dir = Path.GetDirectoryName(filePath);
            // The sibling .dbf and .prj paths are built from the directory and base name of the
            // given path.
            fileName = Path.GetFileNameWithoutExtension(filePath);
            string dbfPath = Path.Combine(dir, fileName + ".dbf");
            prjFilePath = Path.Combine(dir, fileName + ".prj");

            // instantiate files
            shpFile = new ShpFile(filePath);
            dBase = new DBase(dbfPath);
            // LoadPrj runs last so that prjFilePath is already set. Its failure is ignored, and in
            // that case the storage simply has no projection.
            LoadPrj();
        }

        /// <summary>
        /// Returns the name of the file without extension or path.
        /// </summary>
        /// <returns>File name.</returns>
        public string GetFileName()
        {
            return fileName;
        }

        /// <summary>
        /// Returns the (unique) file path.
        /// </summary>
        /// <returns>Full path with extension.</returns>
        public string GetFilePath()
        {
            return shpFile.GetFilePath();
        }

        /// <summary>
        /// Create the file.
        /// </summary>
        /// <returns>True on success,</returns>
        public bool Create(GeometryType type, Dimension dm)
        {
            // create shp file
            ShapefileTypeEnum shpType = TypeTrait.GetShpFileType(type, dm, false);
            if (shpType == ShapefileTypeEnum.NullShapeFile)
                return false;

            // The extent starts inverted, with min at double.MaxValue and max at double.MinValue,
            // so that the first added feature replaces every side in the "ensure extent" checks.
            // Until a feature is added, the stored bounds are not a valid rectangle.
            ERectangle extent = new ERectangle(double.MaxValue, double.MinValue,
                double.MaxValue, double.MinValue);

            if (shpFile.Create(shpType, extent) == false)
                return false;

            // create dbf file
            ECodePageEnum cp = DBase.FromAnsiCodePage(
                Thread.CurrentThread.CurrentUICulture.TextInfo.ANSICodePage);

            if (dBase.Create(cp) == false)
                return false;

            // close
            shpFile.Close();
            dBase.Close();

            // open now
            return Open();
        }

        /// <summary>
        /// Open the file. Uses the paths set in constructor.
        /// </summary>
        public bool Open()
        {
            // The shape file is closed again when its type is not supported. If the dbf open
            // fails, however, the shape file is left open.
            if (shpFile.Open(true) == false)
                return false;

            if (TypeTrait.IsSupported(shpFile.GetShapefileType()) == false)
            {
                shpFile.Close();
                return false;
            }

            if (dBase.Open(true) == false)
                return false;

            return true;
        }

        /// <summary>
        /// Retrieves the wkt stored in the accompanying PRJ file, or an empty string.
        /// </summary>
        /// <returns>WKT.</returns>
        public string GetWkt()
        {
            return wkt;
        }

        /// <summary>
        /// Sets the WKT.
        /// </summary>
        /// <param name="w">WKT.</param>
        /// <returns>False if projection is not recognized</returns>
        public bool SetWkt(string w)
        {
            wkt = w;

            // check projection type, write PRJ file
            if (MCoordSystem.NormalizeWkt(ref wkt) == false)
                return false;

            return SavePrj();
        }

        /// <summary>
        /// Loads the PRJ file into memory.
        /// </summary>
        /// <returns>True if succeeds.</returns>
        bool LoadPrj()
        {
            try
            {
                // A missing or unreadable PRJ file is not treated as an error. The exception is
                // swallowed, and wkt keeps its previous value, which is empty at construction.
                StreamReader sr = new StreamReader(prjFilePath, Encoding.ASCII);
                wkt = sr.ReadToEnd();
                if (wkt.Length == 0)
                {
                    sr.Close();
                    return false;
                }

                sr.Close();
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Saves data in memory into the PRJ file.
        /// </summary>
        /// <returns>True if succeeds.</returns>
        bool SavePrj()
        {
            try
            {
                // The StreamWriter is opened with append set to false, which truncates the PRJ
                // file. An empty wkt therefore leaves an empty file and returns false.
                StreamWriter sw = new StreamWriter(prjFilePath, false, Encoding.ASCII);
                if (wkt.Length == 0)
                {
                    sw.Close();
                    return false;
                }
                sw.Write(wkt);

                sw.Close();
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Returns the geometry type.
        /// </summary>
        /// <returns>Type.</returns>
        public GeometryType GetGeometryType()
        {
            ShapefileTypeEnum type = shpFile.GetShapefileType();
            return TypeTrait.GetGeometryType(type);
        }

        /// <summary>
        /// Returns true if geometric types have Ms.
        /// </summary>
        /// <returns>True if type is either pointm, linem or polygonm.</returns>
        public bool GotMeasurments()
        {
            ShapefileTypeEnum type = shpFile.GetShapefileType();
            switch (type)
            {
                case ShapefileTypeEnum.PointMShapeFile:
                case ShapefileTypeEnum.PolyLineMShapeFile:
                case ShapefileTypeEnum.PolygonMShapeFile:
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Retrieves the xy bounds of the geometry.
        /// </summary>
        /// <param name="rect">Bounds.</param>
        public void GetBounds(ref MapRectangle rect)
        {
            ERectangle extent = shpFile.GetExtent();

            rect.XMin = extent.GetMinX();
            rect.XMax = extent.GetMaxX();
            rect.YMin = extent.GetMinY();
            rect.YMax = extent.GetMaxY();
        }

        /// <summary>
        /// Returns the child count.
        /// </summary>
        /// <returns>Count.</returns>
        public int GetFeatureCount()
        {
            return shpFile.GetNumRecords();
        }

        /// <summary>
        /// Retrieves xy coord of point.
        /// </summary>
        /// <param name="index">Child index,</param>
        /// <param name="point">Coord.</param>
        /// <returns>False on error (wrong type or index).</returns>
        public bool GetPoint(int index, ref MapPoint point)
        {
            if (shpFile.ReadPoint(index, ref pointRecord) == false)
                return false;

            point.x = pointRecord.coord.x;
            point.y = pointRecord.coord.y;

            return true;
        }

        /// <summary>
        /// Retrieves xy coords of point.
        /// </summary>
        /// <param name="index">Child index.</param>
        /// <param name="x">X.</param>
        /// <param name="y">Y.</param>
        /// <returns>False on error (wrong type or index).</returns>
        public bool GetPoint(int index, ref double x, ref double y)
        {
            if (shpFile.ReadPoint(index, ref pointRecord) == false)
                return false;

            x = pointRecord.coord.x;
            y = pointRecord.coord.y;

            return true;
        }

        /// <summary>
        /// Retrieves xyz coord of point.
        /// </summary>
        /// <param name="index">Child index,</param>
        /// <param name="x">x.</param>
        /// <param name="y">y.</param>
        /// <param name="z">z.</param>
        /// <returns>False on error (wrong type or index).</returns>
        public bool GetPoint(int index, ref double x, ref double y, ref double z)
        {
            // A Z file is read into the 3D record. Any other type reads xy only and sets z to 0.
            if (shpFile.GetShapefileType() == ShapefileTypeEnum.PointZ)
            {
                if (shpFile.ReadPoint(index, ref pointRecord3D) == false)
                    return false;

                x = pointRecord3D.coord.x;
                y = pointRecord3D.coord.y;
                z = pointRecord3D.coord.z;
            }
            else
            {
                if (shpFile.ReadPoint(index, ref pointRecord) == false)
                    return false;

                x = pointRecord.coord.x;
                y = pointRecord.coord.y;
                z = 0;
            }

            return true;
        }

        /// <summary>
        /// Sets xy coords of a point (z removed).
        /// 
        /// Because of MFC inefficiency the fiel must be closed and re-opened at each
        /// change of data (both shape and attribut).
        /// </summary>
        /// <param name="index">Child index.</param>
        /// <param name="point">Coord.</param>
        /// <returns>False on error (wrong type or index).</returns>
        public bool SetPoint(int index, MapPoint point)
        {
            // not supported
            return false;
        }

        /// <summary>
        /// Sets xy coords of a point (z removed).
        /// 
        /// Because of MFC inefficiency the fiel must be closed and re-opened at each
        /// change of data (both shape and attribut).
        /// </summary>
        /// <param name="index">Child index.</param>
        /// <param name="x">X.</param>
        /// <param name="y">Y.</param>
        /// <returns>False on error (wrong type or index).</returns>
        public bool SetPoint(int index, double x, double y)
        {
            // overloaded
            return SetPoint(index, x, y, 0);
        }

        /// <summary>
        /// Sets xy coords of a point (z removed).
        /// 
        /// Because of MFC inefficiency the fiel must be closed and re-opened at each
        /// change of data (both shape and attribut).
        /// </summary>
        /// <param name="index">Child index.</param>
        /// <param name="x">X.</param>
        /// <param name="y">Y.</param>
        /// <param name="z">Z.</param>
        /// <returns>False on error (wrong type or index).</returns>
        public bool SetPoint(int index, double x, double y, double z)
        {
            bool ret = false;

            // must close / reopen
            shpFile.Close();
            dBase.Close();

            // 2d
            PointRecord point = new PointRecord();

            // M
            PointRecordM pointM = new PointRecordM();

            // 3D
            PointRecord3D point3D = new PointRecord3D();

            // If either open fails, nothing is written and ret stays false. The files are still
            // closed and reopened below.
            if ((shpFile.Open(false) == true) && (dBase.Open(false) == true))
            {
                if (shpFile.GetShapefileType() == ShapefileTypeEnum.PointShapeFile)
                {
                    // The record type code must match the file's shape type.
                    point.t = (int)ShapefileTypeEnum.PointShapeFile;
                    point.coord.x = x;
                    point.coord.y = y;

                    ret = shpFile.WritePoint(index, ref point);
                }
                else if (shpFile.GetShapefileType() == ShapefileTypeEnum.PointMShapeFile)
                {
                    pointM.t = (int)ShapefileTypeEnum.PointMShapeFile;
                    pointM.coord.x = x;
                    pointM.coord.y = y;
                    // The M value is always written as 0, because this method takes no measure.
                    pointM.coord.m = 0;

                    ret = shpFile.WritePoint(index, ref pointM);
                }
                else if (shpFile.GetShapefileType() == ShapefileTypeEnum.PointZ)
                {
                    point3D.t = (int)ShapefileTypeEnum.PointZ;
                    point3D.coord.x = x;
                    point3D.coord.y = y;
                    point3D.coord.z = z;

                    ret = shpFile.WritePoint(index, ref point3D);
                }
                // The extent only grows here. Overwriting a point never shrinks the bounds, even
                // when the old position was the outermost one.
                if (ret == true)
                {
                    // ensure extent
                    ERectangle rect = shpFile.GetExtent();
                    if (x < rect.GetMinX())
                        rect.SetMinX(x);
                    if (y < rect.GetMinY())
                        rect.SetMinY(y);
                    if (x > rect.GetMaxX())
                        rect.SetMaxX(x);
                    if (y > rect.GetMaxY())
                        rect.SetMaxY(y);

                    // The stored extent is only widened to cover x and y. Z values are not
                    // considered.
                    shpFile.SetExtent(rect, false);
                }
            }

            shpFile.Close();
            dBase.Close();

            // If the reopen fails, false is returned even when the write succeeded, and the
            // storage is left closed.
            if (Open() == false)
                return false;

            return ret;
        }

        /// <summary>
        /// Retrieves a coords of a line as x0 y0 x1 y1 .. xn yn. Z and M are lost.
        /// </summary>
        /// <param name="index">Child index.</param>
        /// <param name="line">Array pointer.</param>
        /// <returns>False on error (wrong type or index).</returns>
        public bool GetLine(int index, Line line)
        {
            // A ShapeLine, ShapeLineM or ShapeLine3D is read into its own Polyline. Any other Line
            // type returns false without reading anything.
            if (line is ShapeLine)
            {
                ShapeLine lm = (ShapeLine)line;
                return shpFile.ReadLine(index, lm.Polyline);
            }

            if (line is ShapeLineM)
            {
                ShapeLineM lm = (ShapeLineM)line;
                return shpFile.ReadLine(index, lm.Polyline);
            }

            if (line is ShapeLine3D)
            {
                ShapeLine3D l3 = (ShapeLine3D)line;
                return shpFile.ReadLine(index, l3.Polyline);
            }

            return false;
        }

        /// <summary>
        /// Sets coords of a line as x0 y0 x1 y1 .. xn yn.
        /// 
        /// Because of MFC inefficiency the fiel must be closed and re-opened at each
        /// change of data (both shape and attribut).
        /// </summary>
        /// <param name="index">Child index.</param>
        /// <param name="line">Array pointer.</param>
        /// <returns>False on error (wrong type or index).</returns>
        public bool SetLine(int index, Line line)
        {
            bool ret = false;

            // must close / reopen
            shpFile.Close();
            dBase.Close();

            if (shpFile.Open(false) && dBase.Open(false))
            {
                if (line is ShapeLine)
                {
                    ShapeLine lm = (ShapeLine)line;
                    ret = shpFile.WriteLine(index, lm.Polyline);
                }

                // Starts a new if rather than an else if, so a ShapeLine passes through this chain
                // as well. ret therefore holds the result of the last matching write.
                if (line is ShapeLineM)
                {
                    ShapeLineM lm = (ShapeLineM)line;
                    ret = shpFile.WriteLine(index, lm.Polyline);
                }
                else if (line is ShapeLine3D)
                {
                    ShapeLine3D l3 = (ShapeLine3D)line;
                    ret = shpFile.WriteLine(index, l3.Polyline);
                }

                if (ret == true)
                {
                    // ensure extent
                    MapRectangle r = new MapRectangle();
                    // The extent is widened with the line's own xy bounds, taken after a
                    // successful write.
                    line.GetBounds(ref r);

                    ERectangle rect = shpFile.GetExtent();
                    if (r.XMin < rect.GetMinX())
                        rect.SetMinX(r.XMin);
                    if (r.YMin < rect.GetMinY())
                        rect.SetMinY(r.YMin);
                    if (r.XMax > rect.GetMaxX())
                        rect.SetMaxX(r.XMax);
                    if (r.YMax > rect.GetMaxY())
                        rect.SetMaxY(r.YMax);

                    shpFile.SetExtent(rect, false);
                }
            }

            shpFile.Close();
            dBase.Close();

            if (Open() == false)
                return false;

            return ret;
        }

        /// <summary>
        /// Marks a feature for deletion.
        /// 
        /// Because of MFC inefficiency the fiel must be closed and re-opened at each
        /// change of data (both shape and attribut).
        /// </summary>
        /// <param name="index">Child index.</param>
        /// <returns>False on error (wrong type or index).</returns>
        public bool DeleteFeature(int index)
        {
            bool ret = false;

            // must close / reopen
            shpFile.Close();
            dBase.Close();

            // If either open fails, the deletion is skipped and false is returned.
            if (shpFile.Open(false) && dBase.Open(false))
            {
                // The shape record is removed first, and the dbf record only if that succeeded.
                // Either way the files are closed and reopened below.
                ret = shpFile.DeleteRecord(index) && dBase.DeleteRecord(index);
            }

            shpFile.Close();
            dBase.Close();

            if (Open() == false)
                return false;

            return ret;
        }
        
        /// <summary>
        /// Instantiates a buffer for capturing line-type features.
        /// </summary>
        /// <returns>A Line object or derived.</returns>
        public Line NewLine()
        {
            // The line buffer type is chosen from the file's shape type. Polylines and polygons
            // share a buffer class, and M buffers are still two-dimensional. Point and multipoint
            // files get null.
            switch (shpFile.GetShapefileType())
            {
                case ShapefileTypeEnum.PolyLineShapeFile:
                case ShapefileTypeEnum.PolygonShapeFile:
                    return new ShapeLine(GetGeometryType(), Dimension.two);
                case ShapefileTypeEnum.PolyLineMShapeFile:
                case ShapefileTypeEnum.PolygonMShapeFile:
                    return new ShapeLineM(GetGeometryType(), Dimension.two);
                case ShapefileTypeEnum.PolyLineZ:
                case ShapefileTypeEnum.PolygonZ:
                    return new ShapeLine3D(GetGeometryType(), Dimension.three);
            }
            return null;
        }

        /// <summary>
        /// Adds a 2d point feature.
        /// 
        /// Because of MFC inefficiency the file must be closed and re-opened at each
        /// change of data (both shape and attribut).
        /// 
        /// </summary>
        /// <param name="x">X coord.</param>
        /// <param name="y">Y coord.</param>
        /// <param name="attributes">Attribute collection.</param>
        /// <returns>False on failure.</returns>
        public bool AddPoint(double x, double y, AttributeCollection attributes)
        {
            // overloaded
            return AddPoint(x, y, 0, attributes);
        }

        /// <summary>
        /// Adds a point feature (3D / M / ZM).
        /// 
        /// Because of MFC inefficiency the fiel must be closed and re-opened at each
        /// change of data (both shape and attribut).
        /// </summary>
        /// <param name="x">X coord.</param>
        /// <param name="y">Y coord.</param>
        /// <param name="z">Z coord.</param>
        /// <param name="attributes">Attribute collection.</param>
        /// <returns>False on failure.</returns>
        public bool AddPoint(double x, double y, double z, AttributeCollection attributes)
        {
            bool ret = false;

            // must close / reopen
            shpFile.Close();
            dBase.Close();

            // 2d
            PointRecord point = new PointRecord();

            // M
            PointRecordM pointM = new PointRecordM();

            // 3D
            PointRecord3D point3D = new PointRecord3D();

            // The geometry is inserted first. Only when that succeeds is a dbf record appended and
            // filled, so the two files keep the same record count for successful inserts.
            if ((shpFile.Open(false) == true) && (dBase.Open(false) == true))
            {
                if (shpFile.GetShapefileType() == ShapefileTypeEnum.PointShapeFile)
                {
                    point.t = (int)ShapefileTypeEnum.PointShapeFile;
                    point.coord.x = x;
                    point.coord.y = y;

                    ret = shpFile.InsertPoint(ref point);
                }
                else if (shpFile.GetShapefileType() == ShapefileTypeEnum.PointMShapeFile)
                {
                    pointM.t = (int)ShapefileTypeEnum.PointMShapeFile;
                    pointM.coord.x = x;
                    pointM.coord.y = y;
                    pointM.coord.m = 0;

                    ret = shpFile.InsertPoint(ref pointM);
                }
                else if (shpFile.GetShapefileType() == ShapefileTypeEnum.PointZ)
                {
                    point3D.t = (int)ShapefileTypeEnum.PointZ;
                    point3D.coord.x = x;
                    point3D.coord.y = y;
                    point3D.coord.z = z;

                    ret = shpFile.InsertPoint(ref point3D);
                }
                if (ret == true)
                {
                    // ensure extent
                    ERectangle rect = shpFile.GetExtent();
                    if (x < rect.GetMinX())
                        rect.SetMinX(x);
                    if (y < rect.GetMinY())
                        rect.SetMinY(y);
                    if (x > rect.GetMaxX())
                        rect.SetMaxX(x);
                    if (y > rect.GetMaxY())
                        rect.SetMaxY(y);

                    shpFile.SetExtent(rect, false);

                    // SetAttributes(attributes) writes to the dbf's current record, which
                    // AddRecord is relied on to leave at the new row. If AddRecord fails, ret
                    // is false.
                    ret = dBase.AddRecord() && SetAttributes(attributes);
                }
            }

            shpFile.Close();
            dBase.Close();

            if (Open() == false)
                return false;

            return ret;
        }

        /// <summary>
        /// Add a line feature.
        /// 
        /// Because of MFC inefficiency the fiel must be closed and re-opened at each
        /// change of data (both shape and attribut).
        /// </summary>
        /// <param name="line">Line to add.</param>
        /// <param name="attributes">Attribute collection.</param>
        /// <returns>False on failure.</returns>
        public bool AddLine(Line line, AttributeCollection attributes)
        {
            bool ret = false;

            // must close / reopen
            shpFile.Close();
            dBase.Close();

            // Unlike SetLine, this is a proper else-if chain, so exactly one insert runs for a
            // given line type.
            if (shpFile.Open(false) && dBase.Open(false))
            {
                if (line is ShapeLine)
                {
                    ShapeLine lm = (ShapeLine)line;
                    ret = shpFile.InsertLine(lm.Polyline);
                }
                else if (line is ShapeLineM)
                {
                    ShapeLineM lm = (ShapeLineM)line;
                    ret = shpFile.InsertLine(lm.Polyline);
                }
                else if (line is ShapeLine3D)
                {
                    ShapeLine3D l3 = (ShapeLine3D)line;
                    ret = shpFile.InsertLine(l3.Polyline);
                }

                if (ret == true)
                {
                    // ensure extent
                    MapRectangle r = new MapRectangle();
                    line.GetBounds(ref r);

                    ERectangle rect = shpFile.GetExtent();
                    if (r.XMin < rect.GetMinX())
                        rect.SetMinX(r.XMin);
                    if (r.YMin < rect.GetMinY())
                        rect.SetMinY(r.YMin);
                    if (r.XMax > rect.GetMaxX())
                        rect.SetMaxX(r.XMax);
                    if (r.YMax > rect.GetMaxY())
                        rect.SetMaxY(r.YMax);

                    shpFile.SetExtent(rect, false);

                    // Same order as AddPoint: the attribute row is appended only after the shape
                    // is inserted. A failed AddRecord leaves ret false.
                    ret = dBase.AddRecord() && SetAttributes(attributes);
                }
            }

            shpFile.Close();
            dBase.Close();

            if (Open() == false)
                return false;

            return ret;
        }
        
        /// <summary>
        /// Returns the attribute count.
        /// </summary>
        /// <returns>Count.</returns>
        public int GetAttributeCount()
        {
            // Only the first 100 dbf fields are exposed. Both GetAttributes and SetAttributes loop
            // over this capped count, so any column past the 100th is never read or written.
            return Math.Min(dBase.GetNumFields(), 100); // arbitrary limit
        }

        /// <summary>
        /// Returns the attribute type.
        /// </summary>
        /// <param name="index">Order in record.</param>
        /// <returns>Type.</returns>
        public AttributeType GetAttributeType(int index)
        {
            AttributeType type = AttributeType.unsupported;

            // The dBase field type letter is mapped to an AttributeType. The letters M, E and any
            // unknown letter stay unsupported.
            char t = (char) dBase.GetFieldType(index);
            switch (t)
            {
                case 'C': // string
                    type = AttributeType.text;
                    break;
                case 'N': // numeric
                   type = AttributeType.numeric;
                   break;
                case 'F': // numeric floating
                   type = AttributeType.numeric;
                   break;
                case 'L': // logical
                   type = AttributeType.boolean;
                   break;
                case 'D': // date YYYYMMDD.
                   type = AttributeType.date;
                   break;
                case 'M': // memo (not implemented in MFC)
                   break;
                case 'E':
                   break;
            }

            return type;
        }

        /// <summary>
        /// Returns the attribute name.
        /// 
        /// BEWARE: shape and dbf file have different maximum label length!
        /// </summary>
        /// <param name="index">Order in record.</param>
        /// <param name="name">Long name.</param>
        /// <param name="size">Length of buffer pointed to by name (not used).</param>
        public void GetAttributeName(int index, ref string name, int size)
        {
            name = dBase.GetFieldName(index);
        }

        /// <summary>
        /// Adds a new column for attribute data.
        /// </summary>
        /// <param name="type">Text, numeric etc.</param>
        /// <param name="name">Long name.</param>
        /// <param name="width">Character count.</param>
        /// <param name="precision">Decimal count.</param>
        /// <returns>True on success.</returns>
        public bool AddAttribute(int type, string name, int width, int precision)
        {
            // get dbf datatype and call
            DBase.DataType dataType;
            switch ((AttributeType)type)
            {
                case AttributeType.text:
                    dataType = DBase.DataType.CharType;
                    break;
                case AttributeType.numeric:
                    dataType = DBase.DataType.NumericType;
                    break;
                case AttributeType.boolean:
                    dataType = DBase.DataType.LogicalType;
                    break;
                case AttributeType.date:
                    dataType = DBase.DataType.DateType;
                    break;
                default:
                    return false;
            }

            // set it
            bool ret = dBase.AddColumn(name, dataType, width, precision);
            // The dbf is reopened read-only after the column is added, whether or not AddColumn
            // succeeded. The result of that reopen is ignored.
            dBase.Open(true);
            return ret;
        }

        /// <summary>
        /// Adds a new column for text or numeric attribute data.
        /// 
        /// For text type note that maximum length is 255, and then adds 1 for alignment.
        /// </summary>
        /// <param name="type">Text, numeric etc.</param>
        /// <param name="name">Long name.</param>
        /// <param name="width">Character count.</param>
        /// <returns>True on success.</returns>
        public bool AddAttribute(int type, string name, int width)
        {
            return AddAttribute(type, name, width, 0);
        }

        /// <summary>
        /// Retrieve column values for one record.
        /// </summary>
        /// <param name="index">Feature index.</param>
        /// <param name="attributes">Attribute collection to write.</param>
        /// <returns>False on error (bad index, conversion error).</returns>
        public bool GetAttributes(int index, ref AttributeCollection attributes)
        {
            // The record pointer must be positioned first, because every GetField call below reads
            // from the current record.
            if (dBase.MoveTo(index) == false)
                return false;

            int count = GetAttributeCount();
            for (int i = 0; i < count; i++)
            {
                switch ((char)dBase.GetFieldType(i))
                {
                    case 'C': // string
                        attributes.SetText(i, dBase.GetFieldString(i));
                        break;
                    case 'N': // numeric
                        attributes.SetNumber(i, dBase.GetFieldDouble(i));
                        break;
                    case 'F': // numeric floating
                        attributes.SetNumber(i, dBase.GetFieldDouble(i));
                        break;
                    case 'L': // logical
                        attributes.SetTrue(i, dBase.GetFieldLogical(i));
                        break;
                    case 'D': // date YYYYMMDD.
                        DBase.DateRec rec = dBase.GetFieldDate(i);
                        try
                        {
                            // The stored date text is parsed from its year, month and day
                            // characters. Blank, non-numeric or out-of-range parts throw.
                            DateTime d = new DateTime(
                                Int32.Parse(new string(rec.year)),
                                Int32.Parse(new string(rec.month)),
                                Int32.Parse(new string(rec.day)));
                            attributes.SetDate(i, d);
                        }
                        catch (System.Exception)
                        {
                            // DateTime(1, 1, 1) marks a date that could not be read. Callers
                            // cannot tell it apart from a real date with that value.
                            attributes.SetDate(i, new DateTime(1, 1, 1));
                        }
                        break;
                    case 'M': // memo (not implemented in MFC)
                        break;
                    case 'E':
                        break;
                }
            }
            return true;
        }

        /// <summary>
        /// Sets attribute values for a record.
        /// 
        /// Must close lock and re-open file or further shape read-write operations will fail.
        /// 
        /// </summary>
        /// <param name="index">Feature index.</param>
        /// <param name="attributes">Attribute collection to be written.</param>
        /// <returns>False on error (file lock etc.)</returns>
        public bool SetAttributes(int index, AttributeCollection attributes)
        {
            bool ret = false;
            // Only the dbf is cycled, because write access is needed to update the record. The
            // shape file is left open as it is.
            dBase.Close();

            if (dBase.Open(false))
            {
                if (dBase.MoveTo(index))
                {
                    ret = SetAttributes(attributes);
                }

                dBase.Close();
            }

            // The dbf is always reopened read-only, even after a failed write, so that later reads
            // can still work. The result of that reopen is not checked.
            dBase.Open(true);
            return ret;
        }

        /// <summary>
        /// Returns label for labelling purposes.
        /// Returns null if the field is not specified in layer def.
        /// </summary>
        /// <param name="index">Feature index.</param>
        /// <returns>Label.</returns>
        public string GetFeatureLabel(int index)
        {
            return null;
        }

        /// <summary>
        /// Write column values for one record.
        /// </summary>
        /// <param name="attributes">Attribute collection to write.</param>
        /// <returns>False on error (bad index, conversion error).</returns>
        protected bool SetAttributes(AttributeCollection attributes)
        {
            int count = GetAttributeCount();
            for (int i = 0; i < count; i++)
            {
                switch ((char)dBase.GetFieldType(i))
                {
                    case 'C': // string
                        dBase.SetFieldString(i, attributes.GetText(i));
                        break;
                    case 'N': // numeric
                        dBase.SetFieldDouble(i, attributes.GetNumber(i));
                        break;
                    case 'F': // numeric floating
                        dBase.SetFieldDouble(i, attributes.GetNumber(i));
                        break;
                    case 'L': // logical
                        dBase.SetFieldLogical(i, attributes.IsTrue(i));
                        break;
                    case 'D': // date YYYYMMDD.
                        DBase.DateRec rec = new DBase.DateRec();
                        DateTime d = attributes.GetDate(i);
                        // Each part is zero-padded to a fixed width to form YYYYMMDD text. For
                        // example, 5 March 2021 gives "05", "03" and "2021".
                        rec.day = d.Day.ToString("00").ToCharArray(0, 2);
                        rec.month = d.Month.ToString("00").ToCharArray(0, 2);
                        rec.year = d.Year.ToString("0000").ToCharArray(0, 4);
                        dBase.SetFieldDate(i, rec);
                        break;
                    case 'M': // memo (not implemented in MFC)
                        break;
                    case 'E':
                        break;
                }
            }
            // All field setters act on the current dbf record. Callers must therefore position the
            // record, or append one, before calling this method.
            return dBase.CommitChanges();
        }
        
        // attribute stuff

        /// <summary>
        /// Returns the maximum number of characters in a text attribute.
        /// </summary>
        /// <param name="index">Attribute index.</param>
        /// <returns>Width of field.</returns>
        public int GetAttributeMaxTextLength(int index)
        {
            return dBase.GetFieldWidth(index);
        }

        /// <summary>
        /// Returns the min and max values of a numeric attribute.
        /// 
        /// Minmax heuristics calculated as 
        /// N , decimals 2 -> 8 - 2 - 1 (decimals) - 1 (dot)  = 4
        /// ==> "0000.00"
        /// ==> min = -9999.99 ==> min = -pow10(4.000) + pow10(1.998) - pow10(-2.000) 
        ///                    ==> min = -pow10(width) + pow10(dec) - pow10(-dec) 
        /// ==> max = -min
        /// </summary>
        /// <param name="index">Attribute index.</param>
        /// <param name="minValue">Minimum.</param>
        /// <param name="maxValue">Maximum.</param>
        public void GetAttributeMinMaxValues(int index, ref double minValue, ref double maxValue)
        {
            // Derives a symmetric numeric range from the field layout: one character is reserved
            // for the sign, and one more for the dot when there are decimals. Example: width 8,
            // decimals 2 gives w = 8 - 1 - 1 = 6, so max = 10^(6-2) - 10^-2 = 9999.99 and min =
            // -9999.99.
            int w = dBase.GetFieldWidth(index) - 1;
            int dec = dBase.GetFieldDecimals(index);
            // remove dot or minus
            if (dec > 0)
            w--;

            // When the field has no room for integer digits (for example width 3 with 2 decimals),
            // minValue and maxValue are left exactly as the caller passed them in.
            if (w - dec > 0)
            {
                maxValue = Math.Pow(10, w - dec) - Math.Pow(10, -dec);
                minValue = -maxValue;
            }
        }
    
        /// <summary>
        /// Returns the decimal count for numeric attributes type, otherwise 0.
        /// </summary>
        /// <param name="index">Attribute index.</param>
        /// <returns>Decimal count.</returns>
        public int GetAttributePrecision(int index)
        {
            return dBase.GetFieldDecimals(index);
        }
        
        /// <summary>
        /// Closes the file.
        /// </summary>
        public void Close()
        {
            shpFile.Close();
            dBase.Close();
        }

        /// <summary>
        /// Currently not used.
        /// </summary>
        /// <param name="index">Parameter index.</param>
        public Converter <object, string> GetAttributeValueFormatter (int index)
        {
            return null;
        }
        
        /// <summary>
        /// Currently not used.
        /// </summary>
        public object GetFeature (int index)
        {
            return null;
        }
        
        /// <summary>
        /// Currently no function in acual use (compiled for ODBC compatibility).
        /// </summary>
        public void QueryData()
        {
        }
        
        /// <summary>
        /// Returns true if dimension is known internally,
        /// 
        /// Not working if VectorStorage interface is switched internally.
        /// </summary>
        /// <returns>True if known.</returns>
        public bool HasKnownDimension ()
        {
            return (shpFile.GetShapefileType() == ShapefileTypeEnum.NullShapeFile) ? false : true;
        }

        /// <summary>
        /// Returns the geometry spatial dimension.
        /// </summary>
        /// <returns>One of the dimensions.</returns>
        public Dimension GetDimension ()
        {
            switch (shpFile.GetShapefileType())
            {
                case ShapefileTypeEnum.PointShapeFile:
                case ShapefileTypeEnum.PolyLineShapeFile:
                case ShapefileTypeEnum.PolygonShapeFile:
                case ShapefileTypeEnum.MultiPointShapeFile:
                case ShapefileTypeEnum.PointMShapeFile:
                case ShapefileTypeEnum.PolyLineMShapeFile:
                case ShapefileTypeEnum.PolygonMShapeFile:
                case ShapefileTypeEnum.MultiPointMShapeFile:
                    return Dimension.two;
                case ShapefileTypeEnum.PointZ:
                case ShapefileTypeEnum.PolyLineZ:
                case ShapefileTypeEnum.PolygonZ:
                case ShapefileTypeEnum.MultiPointZ:
                case ShapefileTypeEnum.MultiPatch:
                    return Dimension.three;
                default:
                       // Any other shape type, including NullShapeFile, throws here.
                       // HasKnownDimension should be checked before calling this method.
                       throw new Exception("Shape file dimension is unknown");
            }
        }

        /// <summary>
        /// Creates a new vector storage with same type as other and opens it.
        /// </summary>
        /// <param name="other">Source.</param>
        /// <returns>True on success.</returns>
        public bool CreateSimilar(VectorStorage other)
        {
            if (other is ShapeStorage)
            {
                ShapeStorage src = other as ShapeStorage;

                // create shp file
                ShapefileTypeEnum shpType = TypeTrait.GetShpFileType(src.GetGeometryType(),
                                          src.GetDimension(),
                                          false);
                if (shpType == ShapefileTypeEnum.NullShapeFile)
                    return false;

                // Same inverted start extent as in Create. The source extent is not copied, so
                // bounds grow only from features added to this storage.
                ERectangle extent = new ERectangle(double.MaxValue, double.MinValue,
                    double.MaxValue, double.MinValue);

                if (shpFile.Create(shpType, extent) == false)
                    return false;

                // create dbf file
                ECodePageEnum cp = src.dBase.GetCodePage();

                if (dBase.Create(cp) == false)
                    return false;

                // close
                shpFile.Close();
                dBase.Close();

                // open now
                return Open();
            }

            return false;
        }
    }
}
