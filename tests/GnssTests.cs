/*
 * Tests the GNSS library's time, unit, conversion and file helpers. GpsTime is checked for week
 * and seconds-of-week arithmetic and conversion with DateTime, and the angle and double type
 * converters are driven through ConvertTo and ConvertFrom. Application keeps Units and MMI in
 * static members read by the converters and naming calls, so tests that set them put null back in
 * finally. Files go into fresh folders from Temp.Folder: named position lists, RINEX observation
 * headers, ExchangeFormat fixed-column records and a Hatanaka compression run whose completion
 * code is polled until set.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;
using GNSS;
using Xunit;
using DoubleConverter = GNSS.DoubleConverter;

namespace Tests
{
    /// <summary>The library's caller: unit settings and user interface services.</summary>
    class Units : IUnitSettings
    {
        /// <summary>
        /// Plain settable properties read through IUnitSettings.
        /// </summary>
        public SystemType SystemType { get; set; }
        public LinearUnit LinearUnit { get; set; }
        public AngularUnit AngularUnit { get; set; }
        public ConfidenceLevel ConfidenceLevel { get; set; }
    }

    class Mmi : IManMachineInterface
    {
        /// <summary>
        /// Only "PointLatitude" and "ft" are localized, wrapped in brackets; every other key gives
        /// null, so a test sees which key was looked up.
        /// </summary>
        public string GetLocalizedString(string value) { return value == "PointLatitude" || value == "ft" ? "[" + value + "]" : null; }
        public Image GetImage(string value) { return null; }
    }

    static class Temp
    {
        public static string Folder()
        {
            // A GUID without dashes makes each folder unique; nothing here removes it.
            string folder = Path.Combine(Path.GetTempPath(), "fieldwork-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            return folder;
        }
    }

    /// <summary>Doubles that differ by less than the tolerance.</summary>
    class Within : System.Collections.Generic.IEqualityComparer<double>
    {
        readonly double tolerance;
        public Within(double tolerance) { this.tolerance = tolerance; }
        /// <summary>
        /// Only a difference strictly below the tolerance counts as equal.
        /// </summary>
        public bool Equals(double a, double b) { return Math.Abs(a - b) < tolerance; }
        /// <summary>
        /// Every value hashes to 0, since values close enough to be equal can fall on either side
        /// of any rounding; hashed lookups then rely on Equals.
        /// </summary>
        public int GetHashCode(double value) { return 0; }
    }

    public class GnssTests
    {
        [Fact]
        public void GpsTimeConvertsBothWaysAndCounts()
        {
            // The DateTime converts implicitly: Thursday 2014-10-09 is 4 days into week 1813, and
            // 00:52:53.7 adds 3173.7 s.
            GpsTime time = new DateTime(2014, 10, 9, 0, 52, 53, 700);
            Assert.Equal(1813, time.Week);
            Assert.Equal(4 * 86400 + 3173.7, time.Time, 6);
            // The explicit cast back gives the same DateTime, milliseconds kept.
            Assert.Equal(new DateTime(2014, 10, 9, 0, 52, 53, 700), (DateTime)time);
            GpsTime start = new GpsTime(1813, 347573);
            // Adding 604800 s moves from week 1813 to 1814 at the same seconds.
            GpsTime later = start + 7 * 86400.0;
            Assert.Equal(1814, later.Week);
            // Subtracting two GpsTime values gives seconds.
            Assert.Equal(7 * 86400.0, later - start);
            Assert.True(later > start && start < later && start == later - 7 * 86400.0 && start != later);
            GpsTime none = null;
            // == and != accept null on either side without throwing.
            Assert.True(none == null && start != null && !(start == null) && !(none != null));
        }

        [Fact]
        public void GpsTimeRollsWeeksAndCarriesMilliseconds()
        {
            // 10 s before 5 s into week 100 borrows a week: 604800 − 5 = 604795 s into week 99.
            GpsTime time = new GpsTime(100, 5) - 10;
            Assert.Equal(99, time.Week);
            Assert.Equal(604795, time.Time, 6);
            // 0.9996 s rounds to 1000 ms, which carries into the seconds: 1980-01-06 00:00:01.
            Assert.Equal(new DateTime(1980, 1, 6, 0, 0, 1), (DateTime)new GpsTime(0, 0.9996));
        }

        [Fact]
        public void LeapSecondHistoryTakesTheFileBesideTheAssembly()
        {
            // The file goes next to the GNSS assembly and stays there for later runs.
            string folder = Path.GetDirectoryName(typeof(GpsTime).Assembly.Location);
            File.WriteAllText(Path.Combine(folder, "LeapSeconds.xml"),
                "<LeapSeconds version=\"1\"><LeapSecond year=\"2030\" month=\"1\" day=\"1\" leapSec=\"19\"/></LeapSeconds>");
            // The history starts at 1980-01-06, holds 18 s at 2017-01-01, and ends with the file's
            // 2030 entry of 19.
            var history = GpsTime.GetLeapSecondHistory().ToList();
            Assert.Equal(new DateTime(1980, 1, 6), history.First().Date);
            Assert.Equal(18, history.Single(e => e.Date == new DateTime(2017, 1, 1)).LeapSeconds);
            Assert.Equal(19, history.Last().LeapSeconds);
        }

        [Fact]
        public void AngleConverterWritesAndReadsTheThreeUnits()
        {
            AngleConverter converter = new AngleConverter();
            try
            {
                Units units = new Units();
                // The converter reads AngularUnit from Application.Units at each call, so
                // switching it between asserts changes the output.
                Application.Units = units;
                units.AngularUnit = AngularUnit.DecimalDegrees;
                // Decimal degrees: nine decimals, sign kept.
                Assert.Equal("-12.504166667", converter.ConvertToInvariantString(-12.5041666667));
                units.AngularUnit = AngularUnit.DegreesMinnutes;
                // 0.5041666667° × 60 = 30.2500000', seven decimals of minutes.
                Assert.Equal("12° 30.2500000'", converter.ConvertToInvariantString(12.5041666667));
                units.AngularUnit = AngularUnit.DegreesMinutesSeconds;
                // 30.25' splits into 30' and 15.00000", with the sign in front.
                Assert.Equal("-12° 30' 15.00000\"", converter.ConvertToInvariantString(-12.5041666667));
                // Rounding carries into the next minute and degree.
                Assert.Equal("13° 00' 00.00000\"", converter.ConvertToInvariantString(12.99999999999));
                // A trailing S makes the value negative.
                Assert.Equal(-12.5041666667, (double)converter.ConvertFromInvariantString("12°30'15\" S"), 9);
                // Two bare numbers read as degrees and minutes: 12 + 30/60 = 12.5.
                Assert.Equal(12.5, (double)converter.ConvertFromInvariantString("12 30"), 9);
            }
            finally
            {
                Application.Units = null;
            }
        }

        [Fact]
        public void FieldConvertersCarryTheHemisphere()
        {
            // No sign is written: S marks the negative latitude, with degrees padded to two
            // digits.
            Assert.Equal("05° 30' 00.00000\" S", new FieldLatConverter().ConvertToInvariantString(-5.5));
            Assert.Equal(-5.5, (double)new FieldLatConverter().ConvertFromInvariantString("05° 30' 00.00000\" S"), 9);
            // Only the W is checked in the written longitude; reading it back gives -0.75 again.
            string text = new FieldLongConverter().ConvertToInvariantString(-0.75);
            Assert.Contains("W", text);
            Assert.Equal(-0.75, (double)new FieldLongConverter().ConvertFromInvariantString(text), 9);
        }

        class Survey
        {
            [DecimalPlaces(1)]
            public double Height { get; set; }
        }

        [Fact]
        public void DoubleConverterTakesTheAttributeFirst()
        {
            // Three decimals apply when no property attribute is found.
            DoubleConverter converter = new DoubleConverter(3);
            Assert.Equal("1.500", converter.ConvertToInvariantString(1.5));
            // The context carries Height's descriptor, so its DecimalPlaces(1) beats the
            // converter's 3: 1.26 becomes "1.3".
            var context = new Context(TypeDescriptor.GetProperties(typeof(Survey))["Height"]);
            Assert.Equal("1.3", converter.ConvertTo(context, null, 1.26, typeof(string)));
            // With null places the value is written as 1.5.ToString() gives it in the current
            // culture.
            Assert.Equal(1.5.ToString(), new DoubleConverter(null).ConvertToInvariantString(1.5));
        }

        class Context : ITypeDescriptorContext
        {
            /// <summary>
            /// Only PropertyDescriptor is filled; the other members return null or defaults.
            /// </summary>
            public Context(PropertyDescriptor property) { PropertyDescriptor = property; }
            public IContainer Container { get { return null; } }
            public object Instance { get { return null; } }
            public PropertyDescriptor PropertyDescriptor { get; private set; }
            public void OnComponentChanged() { }
            public bool OnComponentChanging() { return true; }
            public object GetService(Type serviceType) { return null; }
        }

        [Fact]
        public void ApplicationAppliesUnitsAndNames()
        {
            try
            {
                // With no Units set, this call gives 111120 m and the unit symbol is "m".
                Assert.Equal(111120, Application.GetDistanceInMeters(0, 0, 0, 0, 1, 0), 3);
                Assert.Equal("m", Application.LinearUnitSymbol);
                // Feet in a Projected system: the 6, 8 step below is 10 ft, 3.048 m;
                // NinetyNinePercent gives 2.58 per sigma.
                Application.Units = new Units { SystemType = SystemType.Projected, LinearUnit = LinearUnit.Feet, ConfidenceLevel = ConfidenceLevel.NinetyNinePercent };
                Application.MMI = new Mmi();
                Assert.Equal(3.048, Application.GetDistanceInMeters(0, 0, 0, 6, 8, 0), 9);
                // The symbol key "ft" goes through MMI, hence the brackets.
                Assert.Equal("[ft]", Application.LinearUnitSymbol);
                Assert.Equal(2.58, Application.ErrorPerSigma);
                // The type-prefixed key first, then the bare key, then a missing-resource text.
                Assert.Equal("Missing Resource 'Northing'", Application.GetDisplayName("Point", "Y"));
                // Geographic turns Y into the "PointLatitude" key, which Mmi localizes.
                Application.Units = new Units { SystemType = SystemType.Geographic };
                Assert.Equal("[PointLatitude]", Application.GetDisplayName("Point", "Y"));
                // Mmi has no text for the description key, so the result is null.
                Assert.Null(Application.GetDescription("Point", "Y"));
            }
            finally
            {
                // Restores the statics for other tests.
                Application.Units = null;
                Application.MMI = null;
            }
        }

        [Fact]
        public void NamedPositionListSavesLoadsAndFinds()
        {
            string file = Path.Combine(Temp.Folder(), "stations.xml");
            NamedPositionList list = new NamedPositionList();
            list.Add(new NamedPosition("Renn", 4264988.985, -124149.185, 4725020.079));
            list.Add(new NamedPosition("Ange", 4319045.081, -41299.221, 4677465.152));
            // Save and Load report success as a bool.
            Assert.True(list.Save(file));
            NamedPositionList loaded = new NamedPositionList();
            Assert.True(loaded.Load(file));
            Assert.Equal(2, loaded.Count);
            // Find ignores case: "RENN" and "ange" both match.
            NamedPosition renn = loaded.Find("RENN");
            Assert.Equal(-124149.185, renn.position.y);
            // GetDistance is the straight-line distance between the XYZ positions, 109761.85,
            // which rounds to 109762.
            Assert.Equal(109762, renn.position.GetDistance(loaded.Find("ange").position), 0);
            Assert.Null(loaded.Find("carq"));
            // A failed load leaves the list empty.
            Assert.False(loaded.Load(file + ".missing"));
            Assert.Empty(loaded);
            // A file that is not a list fails to load and stays free to be written.
            File.WriteAllText(file, "not a list");
            Assert.False(loaded.Load(file));
            Assert.True(list.Save(file));
        }

        [Fact]
        public void AreameterMeasuresPlaneAndDegrees()
        {
            Areameter plane = new Areameter();
            // Each vertex is stepped in order; false takes the values as plane coordinates.
            foreach (var p in new[] { new[] { 0.0, 0 }, new[] { 0.0, 10 }, new[] { 10.0, 10 }, new[] { 10.0, 0 } })
                plane.Step(p[0], p[1], false);
            // For the square of side 10: area 100, open path length 30, closure back to the first
            // vertex 10, perimeter 40.
            Assert.Equal(100, plane.GetArea(), 9);
            Assert.Equal(30, plane.GetLength(), 9);
            Assert.Equal(10, plane.GetClosureDist(), 9);
            Assert.Equal(40, plane.GetPerimeter(), 9);

            Areameter sphere = new Areameter();
            // With true, Step reads degrees as latitude then longitude.
            sphere.Step(45, 5, true);
            sphere.Step(45, 5.001, true);
            sphere.Step(45.001, 5.001, true);
            // One 0.001° arc on a 6371000 m sphere, about 111.2 m.
            double side = 6371000 * Math.PI / 180 * 0.001;
            // The longitude step at 45° is scaled by the cosine of the latitude; the latitude step
            // is a full side.
            Assert.Equal(side * (1 + Math.Cos(45.0005 * Math.PI / 180)), sphere.GetLength(), 1);
            // The right triangle's area is half the product of its two legs; only the size is
            // compared.
            Assert.Equal(side * side * Math.Cos(45.0005 * Math.PI / 180) / 2, Math.Abs(sphere.GetArea()), 0);
        }

        static string HeaderLine(string value, string label)
        {
            // Value in the first 60 columns, label from column 61, line padded to 80 as in RINEX
            // headers.
            return (value.PadRight(60) + label).PadRight(80);
        }

        [Fact]
        public void RinexHeaderTellsCompactAndInterval()
        {
            string folder = Temp.Folder();
            string plain = Path.Combine(folder, "a.11o"), compact = Path.Combine(folder, "a.11d"), none = Path.Combine(folder, "b.11o");
            // The INTERVAL of 99 after END OF HEADER is not read, so 30 is the interval.
            File.WriteAllLines(plain, new[] { HeaderLine("     2.11           OBSERVATION DATA    G", "RINEX VERSION / TYPE"),
                HeaderLine("    30.000", "INTERVAL"), HeaderLine("", "END OF HEADER"), HeaderLine(" 99.000", "INTERVAL") });
            // The CRINEX line in front marks the compact form.
            File.WriteAllLines(compact, new[] { HeaderLine("1.0                 COMPACT RINEX FORMAT", "CRINEX VERS   / TYPE") }.Concat(File.ReadAllLines(plain)));
            File.WriteAllLines(none, new[] { HeaderLine("     2.11           OBSERVATION DATA    G", "RINEX VERSION / TYPE"), HeaderLine("", "END OF HEADER") });

            double interval;
            RINEX.Observation.ObservationHeader header = RINEX.Observation.FromFile(plain).Header;
            Assert.False(header.IsCompact);
            Assert.True(header.GetInterval(out interval));
            Assert.Equal(30.0, interval);
            Assert.True(RINEX.Observation.FromFile(compact).Header.IsCompact);
            // With no INTERVAL line the call returns false and sets the interval to NaN.
            Assert.False(RINEX.Observation.FromFile(none).Header.GetInterval(out interval));
            Assert.True(double.IsNaN(interval));
        }

        enum Record { Version, Position }

        [Fact]
        public void ExchangeFormatReadsFixedColumns()
        {
            ExchangeFormat format = new ExchangeFormat();
            // Formats use Fortran-style tokens: F9.2 is a real 9 wide, 11X skips eleven columns,
            // A1 is one character; a repeat count such as 3F14.4 yields an array.
            format.Define(Record.Version, "RINEX VERSION / TYPE", "F9.2,11X,A1");
            format.Define(Record.Position, "APPROX POSITION XYZ", "3F14.4,I4,D10.3");
            ExchangeFormatRecord record;
            object[] values;
            Assert.True(format.GetRecord(HeaderLine("     2.11           O", "RINEX VERSION / TYPE"), out record));
            Assert.Equal(Record.Version, record.Item);
            Assert.True(record.ReadValues(out values));
            // The 11X token still gives a value, an empty string, so values line up one per token.
            Assert.Equal(new object[] { 2.11, "", "O" }, values);
            // The line has its trailing blanks stripped.
            Assert.True(format.GetRecord(HeaderLine("  4264988.9850  -124149.1850  4725020.0790  12 1.500D+03", "APPROX POSITION XYZ").TrimEnd(), out record));
            Assert.True(record.ReadValues(out values));
            Assert.Equal(new[] { 4264988.985, -124149.185, 4725020.079 }, (double[])values[0]);
            Assert.Equal(12, values[1]);
            // D10.3 takes a D exponent: 1.500D+03 is 1500.
            Assert.Equal(1500.0, values[2]);
            // COMMENT has no definition, so no record is found.
            Assert.False(format.GetRecord(HeaderLine("", "COMMENT"), out record));
            // An unknown token has no width and fails its read.
            Assert.False(new ExchangeFormatRecord("A2,Q5").ReadValues(out values));
            // The failed read still fills values, with null where Q5 could not be read.
            Assert.Null(values[1]);
        }

        [Fact]
        public void HatanakaCompressesThroughRnx2crx()
        {
            string folder = Temp.Folder();
            string input = Path.Combine(folder, "site0010.20o"), output = Path.Combine(folder, "site0010.20d");
            File.WriteAllLines(input, new[] { HeaderLine("     2.11           OBSERVATION DATA    G", "RINEX VERSION / TYPE"), HeaderLine("", "END OF HEADER") });
            Hatanaka hatanaka = new Hatanaka();
            hatanaka.SetInputFile(input);
            hatanaka.SetOutputFile(output);
            // Compression runs in the background; GetCompletCode stays negative until it ends and
            // is polled in a busy loop.
            hatanaka.CompressAsync();
            int code;
            while ((code = hatanaka.GetCompletCode()) < 0) { }
            // 0 means success; the output has the compact header line before the input's text,
            // which it ends with.
            Assert.Equal(0, code);
            Assert.True(RINEX.Observation.FromFile(output).Header.IsCompact);
            Assert.EndsWith(File.ReadAllText(input), File.ReadAllText(output));
        }
    }
}
