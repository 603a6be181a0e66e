/*
 * Runs each library once on command-line inputs: NMEA points become a semicolon text table on the
 * console, a KML layer in points.kml and a point shapefile whose count and bounds are printed. It
 * then prints the RINEX header interval and the current GPS week, and lists demo stations near a
 * fixed position.
 */
using System;
using System.IO;
using System.Xml.Serialization;
using GeoDataConverter;
using GNSS;
using MapData;
using WebData;

namespace Example
{
    /// <summary>
    /// Example.exe NMEA_FILE RINEX_OBSERVATION_FILE OUTPUT_FOLDER: one main call of each library.
    /// </summary>
    class Program
    {
        static void Main(string[] args)
        {
            // Fewer than three arguments throw IndexOutOfRangeException before any output.
            string nmeaFile = args[0], rinexFile = args[1], outputFolder = args[2];
            Directory.CreateDirectory(outputFolder);

            // GeoDataConverter: the NMEA points as a table, then as a KML file.
            TextTableBuilder table = new TextTableBuilder { ColumnSeparator = ";", ShowColumnHeaders = true, UseCurrentCulture = false };
            new NmeaParser(table, nmeaFile).Parse();
            table.Result.ForEach(Console.WriteLine);

            KmlBuilder kml = new KmlBuilder();
            object map = kml.BuildMap(Path.GetFileName(nmeaFile), 1, true);
            Collector points = new Collector();
            // The file is parsed again into a Collector so the point count is ready for
            // BuildLayer's size argument.
            new NmeaParser(points, nmeaFile).Parse();
            object layer = kml.BuildLayer(map, 0, "Points", null, points.Features.Count);
            for (int i = 0; i < points.Features.Count; i++)
                kml.BuildPoint(layer, i, points.Features[i]);
            string kmlFile = Path.Combine(outputFolder, "points.kml");
            // The using block disposes the writer, flushing the file before its path is printed.
            using (StreamWriter writer = new StreamWriter(kmlFile))
                new XmlSerializer(typeof(Kml.Data.KmlType)).Serialize(writer, kml.Result);
            Console.WriteLine("KML written to " + kmlFile);

            // GNSS: the observation interval and the GPS week of today.
            double interval;
            // GetInterval reports success through its bool; on false the interval line is skipped.
            if (RINEX.Observation.FromFile(rinexFile).Header.GetInterval(out interval))
                Console.WriteLine("RINEX interval: " + interval + " s");
            // Assigning a DateTime straight to GpsTime relies on an implicit conversion between
            // the two types.
            GpsTime now = DateTime.UtcNow;
            Console.WriteLine("GPS week: " + now.Week);

            // MapData: the points in a shapefile, read back.
            ShapeStorage shapes = new ShapeStorage(Path.Combine(outputFolder, "points.shp"));
            shapes.Create(MapData.GeometryType.point, Dimension.two);
            foreach (Feature feature in points.Features)
                shapes.AddPoint(feature.Geometry.X, feature.Geometry.Y, new AttributeCollection());
            MapRectangle bounds = new MapRectangle();
            shapes.GetBounds(ref bounds);
            Console.WriteLine("Shapefile: " + shapes.GetFeatureCount() + " points in " + bounds.XMin + " " + bounds.YMin + " " + bounds.XMax + " " + bounds.YMax);
            shapes.Close();

            // WebData: the demo stations within 100 km of Rennes.
            WebReferenceStationNetwork network = new WebReferenceStationNetwork();
            network.LoadDemo();
            foreach (WebReferenceStationNearby station in network.GetStationsNearby(new Position(4264988.985, -124149.185, 4725020.079), 100000))
                Console.WriteLine("Station " + station.Name + " at " + Math.Round(station.Distance) + " m");
        }

        /// <summary>
        /// Keeps the features a parser gives, for the builders that take a map and layer.
        /// </summary>
        class Collector : GeoDataBuilder
        {
            public System.Collections.Generic.List<Feature> Features = new System.Collections.Generic.List<Feature>();
            /// <summary>
            /// BuildMap and BuildLayer return the collector itself, so whatever owner the parser
            /// passes on, all points land in one list.
            /// </summary>
            public override object BuildMap(string name, int size, bool hasLayers) { return this; }
            public override object BuildLayer(object owner, int index, string name, string folder, int size) { return this; }
            public override object BuildPoint(object owner, int index, Feature point) { Features.Add(point); return point; }
            /// <summary>
            /// Lines and areas are returned without being kept, so they reach neither the KML nor
            /// the shapefile.
            /// </summary>
            public override object BuildLine(object owner, int index, Feature line) { return line; }
            public override object BuildArea(object owner, int index, Feature area) { return area; }
        }
    }
}
