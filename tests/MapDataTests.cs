/*
 * Tests shapefile storage, a georeferenced raster layer, the static MapLayer helpers and the layer
 * collection against files written to disk. ShapeStorage is driven by creating a file, adding
 * columns and records, and closing it, then a second instance reopens the file to read the values
 * back. NetTopologySuite's shapefile writer and reader serve as an independent program on the
 * other side, so geometries can be compared exactly. MapLayer keeps static state: isLatLon, and
 * the display area that Draw sets. The test that sets isLatLon resets it in finally and reads
 * DisplayArea right after the Draw that set it.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using MapData;
using NetTopologySuite.Features;
using CoordinateM = NetTopologySuite.Geometries.CoordinateM;
using GeometryFactory = NetTopologySuite.Geometries.GeometryFactory;
using ShapeGeometry = NetTopologySuite.Geometries.Geometry;
using WKTReader = NetTopologySuite.IO.WKTReader;
using NetTopologySuite.IO.Esri;
using Xunit;

namespace Tests
{
    /// <summary>A caller's own vector layer.</summary>
    class VectorLayer : MapLayer
    {
        /// <summary>
        /// Apart from reporting DataType.Vector, each override returns an empty or failing result,
        /// so Draw and the other behavior the tests use comes from MapLayer.
        /// </summary>
        public override string GetName() { return "vector"; }
        public override string GetFilePath() { return ""; }
        public override DataType GetDataType() { return DataType.Vector; }
        public override string GetCoordSystemWkt() { return ""; }
        public override void QueryData() { }
        public override string GetLayerFolder() { return ""; }
        public override Image GetLayerImage() { return null; }
        public override bool GetBounds(ref MapRectangle bounds) { return false; }
        public override void Close() { }
    }

    public class MapDataTests
    {
        /// <summary>
        /// SetWkt accepts this WKT, and GetWkt later returns text containing "WGS 84".
        /// </summary>
        const string Wgs84 = "GEOGCS[\"WGS 84\",DATUM[\"WGS_1984\",SPHEROID[\"WGS 84\",6378137,298.257223563]],PRIMEM[\"Greenwich\",0],UNIT[\"degree\",0.0174532925199433]]";

        /// <summary>
        /// Columns go in a fixed order (text NAME of 20 characters, numeric HEIGHT of width 8 with
        /// 2 decimals, boolean CHECKED, date SURVEYED), so indexes 0 to 3 in Attributes line up
        /// with them. The storage stays open for the caller to add records and close.
        /// </summary>
        static ShapeStorage NewPointFile(string path)
        {
            ShapeStorage storage = new ShapeStorage(path);
            Assert.True(storage.Create(GeometryType.point, Dimension.two));
            Assert.True(storage.AddAttribute((int)AttributeType.text, "NAME", 20));
            Assert.True(storage.AddAttribute((int)AttributeType.numeric, "HEIGHT", 8, 2));
            Assert.True(storage.AddAttribute((int)AttributeType.boolean, "CHECKED", 1));
            Assert.True(storage.AddAttribute((int)AttributeType.date, "SURVEYED", 8));
            return storage;
        }

        /// <summary>A shapefile of one record, made by another program.</summary>
        static string WriteShapefile(string folder, string name, ShapeGeometry geometry)
        {
            // The file's base name is also stored in the record's NAME attribute.
            string path = Path.Combine(folder, name + ".shp");
            Shapefile.WriteAllFeatures(new[] { new Feature(geometry, new AttributesTable { { "NAME", name } }) }, path);
            return path;
        }

        static ShapeGeometry RewriteFirstLine(string path)
        {
            // Reads record 0 into a Line and writes it straight back with SetLine, then rereads
            // the file with NetTopologySuite. Any part, ring or M value lost in the Line round
            // trip shows up in the returned geometry.
            ShapeStorage storage = new ShapeStorage(path);
            Assert.True(storage.Open());
            Line line = storage.NewLine();
            Assert.True(storage.GetLine(0, line));
            Assert.True(storage.SetLine(0, line));
            storage.Close();
            return Shapefile.ReadAllGeometries(path)[0];
        }

        static AttributeCollection Attributes(string name, double height, bool isChecked, DateTime date)
        {
            // Indexes are positions in the NewPointFile column order, not names, so a column added
            // or reordered there shifts every value here.
            AttributeCollection attributes = new AttributeCollection();
            attributes.SetText(0, name);
            attributes.SetNumber(1, height);
            attributes.SetTrue(2, isChecked);
            attributes.SetDate(3, date);
            return attributes;
        }

        [Fact]
        public void ShapeStorageWritesAndReadsPointsAndAttributes()
        {
            string path = Path.Combine(Temp.Folder(), "points.shp");
            ShapeStorage storage = NewPointFile(path);
            Assert.True(storage.AddPoint(10.5, 20.25, Attributes("P1", 101.25, true, new DateTime(2021, 3, 5))));
            Assert.True(storage.AddPoint(-5, 40, Attributes("P2", -3.5, false, new DateTime(2020, 12, 31))));
            // The coordinate system is written while the storage is still open, before Close.
            Assert.True(storage.SetWkt(Wgs84));
            storage.Close();

            // A separate instance reads only what reached the file, not what the writer holds in
            // memory.
            ShapeStorage opened = new ShapeStorage(path);
            Assert.True(opened.Open());
            Assert.Equal(GeometryType.point, opened.GetGeometryType());
            Assert.Equal(Dimension.two, opened.GetDimension());
            Assert.Equal(2, opened.GetFeatureCount());
            MapPoint point = new MapPoint();
            Assert.True(opened.GetPoint(1, ref point));
            Assert.Equal(-5, point.x);
            Assert.Equal(40, point.y);
            MapRectangle bounds = new MapRectangle();
            opened.GetBounds(ref bounds);
            // Bounds are the minimum and maximum over both points: x from -5 to 10.5, y from 20.25
            // to 40.
            Assert.Equal(new[] { -5, 20.25, 10.5, 40 }, new[] { bounds.XMin, bounds.YMin, bounds.XMax, bounds.YMax });

            Assert.Equal(4, opened.GetAttributeCount());
            string name = null;
            opened.GetAttributeName(3, ref name, 0);
            Assert.Equal("SURVEYED", name);
            Assert.Equal(new[] { AttributeType.text, AttributeType.numeric, AttributeType.boolean, AttributeType.date },
                new[] { opened.GetAttributeType(0), opened.GetAttributeType(1), opened.GetAttributeType(2), opened.GetAttributeType(3) });
            AttributeCollection read = new AttributeCollection();
            Assert.True(opened.GetAttributes(0, ref read));
            Assert.Equal("P1", read.GetText(0));
            Assert.Equal(101.25, read.GetNumber(1));
            Assert.True(read.IsTrue(2));
            Assert.Equal(new DateTime(2021, 3, 5), read.GetDate(3));
            // There are only two records, so index 2 returns false rather than throwing.
            Assert.False(opened.GetAttributes(2, ref read));
            Assert.Contains("WGS 84", opened.GetWkt());
            // Text that doesn't parse as a coordinate system is rejected with false.
            Assert.False(opened.SetWkt("not a coordinate system"));
            opened.Close();
        }

        [Fact]
        public void ShapeStorageWritesAndReadsLines()
        {
            string path = Path.Combine(Temp.Folder(), "lines.shp");
            ShapeStorage storage = new ShapeStorage(path);
            Assert.True(storage.Create(GeometryType.line, Dimension.two));
            Assert.True(storage.AddAttribute((int)AttributeType.text, "NAME", 10));
            // Lines come from the storage rather than being constructed; for a point file NewLine
            // returns null, as the 3D point test checks.
            Line line = storage.NewLine();
            line.AddPoint(0, 0);
            line.AddPoint(100, 50);
            line.AddPoint(200, 0);
            AttributeCollection attributes = new AttributeCollection();
            attributes.SetText(0, "road");
            Assert.True(storage.AddLine(line, attributes));
            storage.Close();

            ShapeStorage opened = new ShapeStorage(path);
            Assert.True(opened.Open());
            Assert.Equal(GeometryType.line, opened.GetGeometryType());
            Line read = opened.NewLine();
            Assert.True(opened.GetLine(0, read));
            Assert.Equal(3, read.GetPointCount());
            Assert.Equal(1, read.GetPartCount());
            int begin = -1, end = -1;
            // The indexes are inclusive first and last point positions, so one three-point part
            // spans 0 to 2.
            read.GetPartIndexes(0, ref begin, ref end);
            Assert.Equal(new[] { 0, 2 }, new[] { begin, end });
            double x = 0, y = 0;
            read.GetPoint(1, ref x, ref y);
            Assert.Equal(new[] { 100.0, 50 }, new[] { x, y });
            MapRectangle bounds = new MapRectangle();
            opened.GetBounds(ref bounds);
            Assert.Equal(200, bounds.XMax);
            // Record 1 doesn't exist and a line file holds no points, so both reads return false.
            Assert.False(opened.GetLine(1, read));
            MapPoint point = new MapPoint();
            Assert.False(opened.GetPoint(0, ref point));
            opened.Close();

            // Lines written back unchanged keep an area's hole and a line's M values.
            string folder = Path.GetDirectoryName(path);
            ShapeGeometry hole = new WKTReader().Read("POLYGON ((0 0, 0 10, 10 10, 10 0, 0 0), (2 2, 8 2, 8 8, 2 8, 2 2))");
            // EqualsExact needs the same vertices in the same order in both rings, so the hole
            // must come back as its own ring with its orientation unchanged. The check compares
            // the first component of what the reader returns.
            Assert.True(hole.EqualsExact(RewriteFirstLine(WriteShapefile(folder, "hole", hole)).GetGeometryN(0)));
            ShapeGeometry twoParts = new WKTReader().Read("MULTILINESTRING ((0 0, 1 1), (2 2, 3 3))");
            Assert.True(twoParts.EqualsExact(RewriteFirstLine(WriteShapefile(folder, "parts", twoParts))));
            // The closed ring carries M values 1 to 4 and back to 1, and all five must survive the
            // rewrite, including the repeated closing one.
            ShapeGeometry measured = new GeometryFactory().CreateLineString(new[] { new CoordinateM(0, 0, 1),
                new CoordinateM(1, 0, 2), new CoordinateM(1, 1, 3), new CoordinateM(0, 1, 4), new CoordinateM(0, 0, 1) });
            measured = RewriteFirstLine(WriteShapefile(folder, "measured", measured));
            Assert.Equal(new[] { 1.0, 2, 3, 4, 1 }, measured.Coordinates.Select(c => c.M));
        }

        [Fact]
        public void ShapeStorageKeepsHeightsOf3DPoints()
        {
            string path = Path.Combine(Temp.Folder(), "points3d.shp");
            ShapeStorage storage = new ShapeStorage(path);
            Assert.True(storage.Create(GeometryType.point, Dimension.three));
            // For 3D files AddPoint takes z after y. SetPoint then replaces record 0 before Close,
            // so the read gives 4, 5, 6.5 rather than 1, 2, 3.5.
            Assert.True(storage.AddPoint(1, 2, 3.5, new AttributeCollection()));
            Assert.True(storage.SetPoint(0, 4, 5, 6.5));
            storage.Close();

            ShapeStorage opened = new ShapeStorage(path);
            Assert.True(opened.Open());
            Assert.Equal(Dimension.three, opened.GetDimension());
            double x = 0, y = 0, z = 0;
            Assert.True(opened.GetPoint(0, ref x, ref y, ref z));
            Assert.Equal(new[] { 4.0, 5, 6.5 }, new[] { x, y, z });
            Assert.Null(opened.NewLine());
            opened.Close();
            // The record's M is no data, also in a file whose records have none once it is edited.
            Assert.True(BitConverter.ToDouble(File.ReadAllBytes(path), 136) < -1e38);
            // This file is written by NetTopologySuite from a Z point. After ShapeStorage appends
            // a point, the same offset in record 0 must still read as no data.
            path = WriteShapefile(Path.GetDirectoryName(path), "other", new WKTReader().Read("POINT Z (1 2 3)"));
            opened = new ShapeStorage(path);
            Assert.True(opened.Open());
            Assert.True(opened.AddPoint(4, 5, 6, new AttributeCollection()));
            opened.Close();
            Assert.True(BitConverter.ToDouble(File.ReadAllBytes(path), 136) < -1e38);
        }

        [Fact]
        public void ShapeStorageEditsRecordsAndCopiesItsType()
        {
            string folder = Temp.Folder();
            ShapeStorage storage = NewPointFile(Path.Combine(folder, "edit.shp"));
            double min = 0, max = 0;
            // Width 8 with 2 decimals allows a sign, four integer digits, the point and two
            // decimals, so the range is -9999.99 to 9999.99.
            storage.GetAttributeMinMaxValues(1, ref min, ref max);
            Assert.Equal(new[] { -9999.99, 9999.99 }, new[] { min, max }, new Within(1e-9));
            Assert.Equal(2, storage.GetAttributePrecision(1));
            Assert.Equal(20, storage.GetAttributeMaxTextLength(0));
            storage.AddPoint(1, 1, Attributes("A", 1, false, new DateTime(2001, 1, 1)));
            storage.AddPoint(2, 2, Attributes("B", 2, false, new DateTime(2002, 2, 2)));
            storage.AddPoint(3, 3, Attributes("C", 3, false, new DateTime(2003, 3, 3)));

            // Record 1 is edited before record 0 is deleted. Indexes shift down after
            // DeleteFeature, so the edited record is read back at index 0.
            Assert.True(storage.SetAttributes(1, Attributes("B2", 22, true, new DateTime(2012, 2, 2))));
            Assert.True(storage.SetPoint(1, 20, 20));
            Assert.True(storage.DeleteFeature(0));
            Assert.Equal(2, storage.GetFeatureCount());
            AttributeCollection read = new AttributeCollection();
            storage.GetAttributes(0, ref read);
            Assert.Equal("B2", read.GetText(0));
            Assert.True(read.IsTrue(2));
            double x = 0, y = 0;
            storage.GetPoint(0, ref x, ref y);
            Assert.Equal(new[] { 20.0, 20 }, new[] { x, y });

            // A column added after the records has no date in them.
            Assert.True(storage.AddAttribute((int)AttributeType.date, "LATER", 8));
            storage.GetAttributes(1, ref read);
            Assert.Equal("C", read.GetText(0));
            Assert.Equal(new DateTime(1, 1, 1), read.GetDate(4));
            // An unsupported attribute type makes AddAttribute return false.
            Assert.False(storage.AddAttribute((int)AttributeType.unsupported, "BAD", 8));

            ShapeStorage similar = new ShapeStorage(Path.Combine(folder, "similar.shp"));
            // CreateSimilar takes the geometry type of the open storage but none of its records.
            Assert.True(similar.CreateSimilar(storage));
            Assert.Equal(GeometryType.point, similar.GetGeometryType());
            Assert.Equal(0, similar.GetFeatureCount());
            // An unknown geometry type and a path with no file both give false rather than an
            // exception.
            Assert.False(new ShapeStorage(Path.Combine(folder, "none.shp")).Create(GeometryType.unknown, Dimension.two));
            Assert.False(new ShapeStorage(Path.Combine(folder, "missing.shp")).Open());
            similar.Close();
            storage.Close();
        }

        static string WriteRaster(string folder, bool geoReferenced)
        {
            string path = Path.Combine(folder, "map.png");
            // A 10 by 10 image filled with red, so any drawn pixel that comes from it is red.
            using (Bitmap bitmap = new Bitmap(10, 10))
            {
                using (Graphics graphics = Graphics.FromImage(bitmap))
                    graphics.Clear(Color.Red);
                bitmap.Save(path, ImageFormat.Png);
            }
            // The world file's lines are the x pixel size, two rotation terms, the negative y
            // pixel size, and the center of the top-left pixel. (1005, 2095) is half a 10 m pixel
            // in from the corner (1000, 2100). The .aux.xml sidecar carries the coordinate system
            // as WKT in its SRS element.
            if (geoReferenced)
            {
                // 10 m pixels from (1000, 2100) down to (1100, 2000).
                File.WriteAllLines(Path.Combine(folder, "map.pgw"), new[] { "10", "0", "0", "-10", "1005", "2095" });
                File.WriteAllText(path + ".aux.xml", "<PAMDataset><SRS>PROJCS[\"WGS 84 / UTM zone 31N\",GEOGCS[\"WGS 84\",DATUM[\"WGS_1984\",SPHEROID[\"WGS 84\",6378137,298.257223563]],PRIMEM[\"Greenwich\",0],UNIT[\"degree\",0.0174532925199433]],PROJECTION[\"Transverse_Mercator\"],PARAMETER[\"latitude_of_origin\",0],PARAMETER[\"central_meridian\",3],PARAMETER[\"scale_factor\",0.9996],PARAMETER[\"false_easting\",500000],PARAMETER[\"false_northing\",0],UNIT[\"metre\",1]]</SRS></PAMDataset>");
            }
            return path;
        }

        [Fact]
        public void RasterLayerOpensAndDraws()
        {
            RasterLayer layer = new RasterLayer(WriteRaster(Temp.Folder(), true));
            Assert.True(layer.IsOpen());
            Assert.Equal("map.png", layer.GetName());
            MapRectangle bounds = new MapRectangle();
            Assert.True(layer.GetBounds(ref bounds));
            // Ten pixels of 10 m give 100 m, so x runs from 1000 to 1100 and y from 2000 to 2100.
            Assert.Equal(new[] { 1000.0, 2000, 1100, 2100 }, new[] { bounds.XMin, bounds.YMin, bounds.XMax, bounds.YMax });
            Assert.Contains("UTM zone 31N", layer.GetCoordSystemWkt());
            Assert.Contains("WGS 84", layer.GetCoordSystemWkt());

            // One pixel of the screen is 340 mm / 1280, so this scale draws one meter a pixel.
            using (Bitmap screen = new Bitmap(200, 200))
            using (Graphics graphics = Graphics.FromImage(screen))
            {
                graphics.Clear(Color.White);
                // The view is centered on the raster's center at one meter a pixel, so the 100 m
                // image covers screen pixels 50 to 150 of 200. Pixel (100, 100) falls inside it
                // and (20, 20) outside.
                layer.Draw(graphics, new Rectangle(0, 0, 200, 200), 0.34 / 1280, 1050, 2050);
                Assert.Equal(Color.Red.ToArgb(), screen.GetPixel(100, 100).ToArgb());
                Assert.Equal(Color.White.ToArgb(), screen.GetPixel(20, 20).ToArgb());
            }
            Assert.NotNull(layer.GetLayerImage());
            layer.Close();
        }

        [Fact]
        public void RasterWithoutGeoreferenceDrawsNothing()
        {
            RasterLayer layer = new RasterLayer(WriteRaster(Temp.Folder(), false));
            Assert.True(layer.IsOpen());
            MapRectangle bounds = new MapRectangle();
            // Without a world file the raster has no bounds.
            Assert.False(layer.GetBounds(ref bounds));
            using (Bitmap screen = new Bitmap(50, 50))
            using (Graphics graphics = Graphics.FromImage(screen))
            {
                graphics.Clear(Color.White);
                // Without bounds, Draw leaves the screen untouched.
                layer.Draw(graphics, new Rectangle(0, 0, 50, 50), 1, 5, 5);
                Assert.Equal(Color.White.ToArgb(), screen.GetPixel(25, 25).ToArgb());
            }
            layer.Close();
            // A missing file doesn't throw; the layer just reports that it isn't open.
            Assert.False(new RasterLayer(Path.Combine(Temp.Folder(), "missing.tif")).IsOpen());
        }

        [Fact]
        public void MapLayerHelpersMeasureOffsetAndTransform()
        {
            try
            {
                // In planar mode distance is Euclidean, the 3-4-5 triangle.
                Assert.Equal(5, MapLayer.GetDistance(0, 0, 3, 4), 9);
                // A difference of 0.0005 counts as coinciding but 0.002 does not, so the tolerance
                // lies between them.
                Assert.True(MapLayer.AreCoincidingPoints(1, 1, 1.0005, 1));
                Assert.False(MapLayer.AreCoincidingPoints(1, 1, 1.002, 1));
                double x = 1000, y = 2000, z = 10;
                // Only x grows, by 100, and z drops by the last argument, from 10 to 8, so a
                // direction of 90 points along +x.
                MapLayer.ApplyOffset(ref x, ref y, ref z, 100, 90, 2);
                Assert.Equal(new[] { 1100.0, 2000, 8 }, new[] { x, y, z }, new Within(1e-9));

                // With the static flag set, distances are meters on a 6371 km sphere, so one
                // degree of latitude is 6371000·π/180, about 111195 m.
                MapLayer.isLatLon = true;
                Assert.Equal(6371e3 * Math.PI / 180, MapLayer.GetDistance(5, 45, 5, 46), 6);
                // A 1e-7 degree longitude step at latitude 45 is under a centimeter on the ground,
                // yet the points no longer coincide.
                Assert.False(MapLayer.AreCoincidingPoints(5, 45, 5 + 1e-7, 45));
                double lon = 5, lat = 45, height = 100;
                // A 100 m move toward 90 shifts only longitude: measured back it is 100 m,
                // latitude stays 45 to 4 decimals, and a zero height offset leaves 100.
                MapLayer.ApplyOffset(ref lon, ref lat, ref height, 100, 90, 0);
                Assert.Equal(100, MapLayer.GetDistance(5, 45, lon, lat), 0);
                Assert.Equal(45, lat, 4);
                Assert.Equal(100, height, 2);
                MapLayer.isLatLon = false;

                using (Bitmap screen = new Bitmap(10, 10))
                using (Graphics graphics = Graphics.FromImage(screen))
                {
                    // A window resized at the same center and scale gets its own extent.
                    new VectorLayer().Draw(graphics, new Rectangle(0, 0, 400, 100), 0.34 / 1280 * 2, 500, 300);
                    // Doubling the screen-pixel scale halves the ground per pixel to 0.5 units.
                    // The 200 by 100 window then spans 100 by 50 units around (500, 300),
                    // replacing the 400-wide extent of the first call.
                    new VectorLayer().Draw(graphics, new Rectangle(0, 0, 200, 100), 0.34 / 1280 * 2, 500, 300);
                }
                MapRectangle area = MapLayer.DisplayArea;
                Assert.Equal(new[] { 450.0, 275, 550, 325 }, new[] { area.XMin, area.YMin, area.XMax, area.YMax }, new Within(1e-9));
                Point pixel = new Point();
                // x is (460 - 450) / 0.5 = 20, and y is counted down from the top, (325 - 320) /
                // 0.5 = 10.
                MapLayer.LayerToScreen(new MapPoint { x = 460, y = 320 }, ref pixel);
                Assert.Equal(new Point(20, 10), pixel);
                MapPoint back = new MapPoint();
                // ScreenToLayer inverts the mapping exactly, back to (460, 320).
                MapLayer.ScreenToLayer(pixel, ref back);
                Assert.Equal(new[] { 460.0, 320 }, new[] { back.x, back.y }, new Within(1e-9));
            }
            finally
            {
                // Resetting here keeps the static flag from reaching later tests even when an
                // assertion throws.
                MapLayer.isLatLon = false;
            }
        }

        [Fact]
        public void MapLayerCollectionKeepsVectorsBeforeRasters()
        {
            MapLayerCollection layers = new MapLayerCollection();
            RasterLayer raster = new RasterLayer(WriteRaster(Temp.Folder(), true));
            VectorLayer first = new VectorLayer(), second = new VectorLayer(), inserted = new VectorLayer();
            layers.Add(raster);
            layers.Add(first);
            layers.Add(second);
            // The raster was added first but ends last, and the inserted layer goes in front of
            // first.
            layers.Insert(first, inserted);
            Assert.Equal(new MapLayer[] { inserted, first, second, raster }, new[] { layers[0], layers[1], layers[2], layers[3] });
            Assert.Equal(3, layers.IndexOf(raster));
            layers.Remove(first);
            // With first removed, the reference layer is absent, so the layer lands after the
            // vectors at index 2, still ahead of the raster.
            layers.Insert(first, first);
            Assert.Equal(2, layers.IndexOf(first));
            // Sorting keeps the raster at the end.
            layers.Sort();
            Assert.Equal(raster, layers[3]);
            raster.Close();
        }
    }
}
