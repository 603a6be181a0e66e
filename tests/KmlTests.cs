/*
 * Builds one KML document through KmlBuilder and checks the XML that XmlSerializer makes from
 * builder.Result. The builder gets its styles first, then a map, a layer under it, and a point, a
 * line and an area placed in the layer by index. The assertions match exact element order and
 * two-space indentation, so they depend on the serializer's default layout.
 */
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using GeoDataConverter;
using Kml.Data;
using Xunit;

namespace Tests
{
    public class KmlTests
    {
        /// <summary>
        /// Wraps a coordinate pair as a Geographic84 vertex, the same kind the point feature uses,
        /// so line and area vertices are built alike.
        /// </summary>
        static Geometry Vertex(double x, double y)
        {
            return new Geometry(x, y, Geometry.CoordinateKindEnum.Geographic84);
        }

        /// <summary>
        /// Only fragments of the body are asserted, so the XML declaration the writer puts first
        /// does not matter.
        /// </summary>
        static string Serialize(KmlType kml)
        {
            StringWriter writer = new StringWriter();
            new XmlSerializer(typeof(KmlType)).Serialize(writer, kml);
            return writer.ToString();
        }

        [Fact]
        public void KmlBuilderResultIsWrittenAsKml()
        {
            KmlBuilder builder = new KmlBuilder();
            builder.SetIconStyle("pin", "http://maps.example/pin.png");
            // A second icon style with an id already used leaves the first href in place, which
            // the final DoesNotContain check confirms.
            builder.SetIconStyle("pin", "ignored.png");
            // The four bytes come out in the given order as uppercase hex, "FF0000FF", and the
            // float width 2 is written as "2".
            builder.SetLineStyle("edge", new byte[] { 0xff, 0x00, 0x00, 0xff }, 2f);
            builder.SetPolygonStyle("zone", new byte[] { 0x7f, 0x00, 0xff, 0x00 }, true, false);
            object map = builder.BuildMap("Survey", 1, true);
            object layer = builder.BuildLayer(map, 0, "Layer 1", null, 3);
            // The Code value is escaped twice, once as HTML inside the description table and again
            // by the XML writer, giving "&amp;lt;a&amp;amp;b&amp;gt;". The null-valued Empty
            // attribute adds no table row.
            Feature point = new Feature { Name = "P1", Style = "pin", Geometry = new Geometry(5.5, 45.25, 210.5, Geometry.CoordinateKindEnum.Geographic84),
                CustomAttributes = new List<CustomAttribute> { new CustomAttribute("Code", "<a&b>"), new CustomAttribute("Empty", null) } };
            builder.BuildPoint(layer, 0, point);
            builder.BuildLine(layer, 1, new Feature { Name = "L1", Style = "edge", Geometry = new Geometry(new[] { Vertex(5, 45), Vertex(5.1, 45.1) }) });
            builder.BuildArea(layer, 2, new Feature { Name = "A1", Style = "zone", Geometry = new Geometry(new[] { Vertex(5, 45), Vertex(5.1, 45), Vertex(5.1, 45.1), Vertex(5, 45) }) });

            // Normalizes "\r\n" breaks so the expected fragments, written with "\n", match.
            string kml = Serialize(builder.Result).Replace("\r\n", "\n");
            Assert.Contains(" xmlns=\"http://earth.google.com/kml/2.1\">\n  <Document>", kml);
            Assert.Contains("<Document>\n    <name>Survey</name>\n    <Style id=\"pin\">\n      <IconStyle>\n        <Icon>\n          <href>http://maps.example/pin.png</href>", kml);
            Assert.Contains("<Style id=\"edge\">\n      <LineStyle>\n        <color>FF0000FF</color>\n        <width>2</width>", kml);
            Assert.Contains("<Style id=\"zone\">\n      <PolyStyle>\n        <color>7F00FF00</color>\n        <fill>true</fill>\n        <outline>false</outline>", kml);
            Assert.Contains("<Folder>\n      <name>Layer 1</name>\n      <Placemark>\n        <name>P1</name>\n        <description>&lt;table&gt;&lt;tr&gt;&lt;th&gt;Code&lt;/th&gt;&lt;td&gt;&amp;lt;a&amp;amp;b&amp;gt;&lt;/td&gt;&lt;/tr&gt;&lt;/table&gt;</description>\n        <styleUrl>#pin</styleUrl>\n        <Point>\n          <coordinates>5.5,45.25,210.5 </coordinates>", kml);
            // The line has no custom attributes, so its description is empty and is written as a
            // self-closing element.
            Assert.Contains("<name>L1</name>\n        <description />\n        <styleUrl>#edge</styleUrl>\n        <LineString>\n          <coordinates>5,45 5.1,45.1 </coordinates>", kml);
            // Each "x,y" pair is followed by a space, including the last one, and the area repeats
            // its first vertex to close the ring.
            Assert.Contains("<Polygon>\n          <outerBoundaryIs>\n            <LinearRing>\n              <coordinates>5,45 5.1,45 5.1,45.1 5,45 </coordinates>", kml);
            Assert.DoesNotContain("ignored.png", kml);
        }
    }
}
