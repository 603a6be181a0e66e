/*
 * Exercises the GeoDataConverter parsers and builders through their public calls. Each
 * input-driven test writes its lines with WriteFile into a fresh temporary folder and runs an
 * NMEA, ProMark field CSV or Carlson RW5 parser. The parser feeds either an NmeaBuilder, whose
 * Result lists the sentences it made, or a Collector that keeps the point features, and the test
 * asserts on that output. Builder tests go the other way: features passed to BuildPoint, BuildLine
 * or BuildArea become text rows, files, or CSV that is parsed back for a round trip. Tests that
 * switch the thread culture to fr-FR restore it in finally, since the culture stays on the thread
 * for later tests.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using GeoDataConverter;
using Xunit;

namespace Tests
{
    /// <summary>The program's caller: keeps the features a parser builds.</summary>
    class Collector : GeoDataBuilder
    {
        /// <summary>
        /// Every feature the parser hands to BuildPoint, in order; lines and areas are only
        /// returned, so tests check points alone.
        /// </summary>
        public List<Feature> Points = new List<Feature>();
        /// <summary>
        /// Map and layer calls return the collector itself, so whatever owner a parser passes back
        /// to the feature calls is this object.
        /// </summary>
        public override object BuildMap(string name, int size, bool hasLayers) { return this; }
        public override object BuildLayer(object owner, int index, string name, string folder, int size) { return this; }
        public override object BuildPoint(object owner, int index, Feature point) { Points.Add(point); return point; }
        public override object BuildLine(object owner, int index, Feature line) { return line; }
        public override object BuildArea(object owner, int index, Feature area) { return area; }
    }

    public class GeoDataTests
    {
        /// <summary>
        /// Appends "*" and the checksum NmeaBuilder computes over the text after the leading "$",
        /// as two uppercase hex digits, giving the exact form the builder's own sentences take.
        /// </summary>
        static string WithChecksum(string sentence)
        {
            return sentence + "*" + NmeaBuilder.GetCheckSum(sentence.Substring(1)).ToString("X2");
        }

        /// <summary>
        /// Each call makes a new folder through Temp.Folder, so the fixed name "input.txt" never
        /// clashes between tests or runs.
        /// </summary>
        static string WriteFile(params string[] lines)
        {
            string file = Path.Combine(Temp.Folder(), "input.txt");
            File.WriteAllLines(file, lines);
            return file;
        }

        /// <summary>
        /// A point with x, y, z geometry and an empty KnownAttributeSet that tests fill before
        /// building.
        /// </summary>
        static Feature Point(string name, double x, double y, double z)
        {
            return new Feature { Name = name, Geometry = new Geometry(x, y, z), KnownAttributes = new KnownAttributeSet() };
        }

        [Fact]
        public void NmeaParserFeedsGgaGllAndGmpToTheBuilder()
        {
            string gga = WithChecksum("$GPGGA,050355.00,4522.4901441,N,00544.2928916,E,1,12,1.0,676.836,M,48.000,M,,");
            string file = WriteFile(gga,
                "$GPGGA,050356.00,4522.4901441,N,00544.2928916,E,1,12,1.0,676.836,M,48.000,M,,*00",
                "$GPGGA,050356.00,,,,,0,00,,,M,,M,,",
                "$GPGLL,4522.4901441,S,00544.2928916,W,050356.00,A,D",
                "$GPGMP,050357.00,,,5000.1234,2000.5678,R,10,0.9,100.5000,47.000,,");
            // Each kept input gives one GGA and one GMP, in that order, so the three kept lines
            // make six results: the first GGA yields indexes 0 and 1, the GLL 2 and 3, the GMP 4
            // and 5.
            NmeaBuilder builder = new NmeaBuilder(null, true, NmeaBuilder.NmeaFormatEnum.formatGGA, NmeaBuilder.NmeaFormatEnum.formatGMP);
            NmeaParser parser = new NmeaParser(builder, file);
            parser.Parse();

            // The bad checksum and the GGA without a position are dropped.
            Assert.Equal(6, builder.Result.Count);
            // A valid GGA of a requested format comes back unchanged, checksum included.
            Assert.Equal(gga, builder.Result[0]);
            // The GGA made from the GLL keeps its S and W hemispheres and leaves empty the fields
            // a GLL lacks.
            Assert.StartsWith("$GPGGA,050356.00,4522.4901441,S,00544.2928916,W,,,,,,,,,", builder.Result[2]);
            // The re-emitted GMP keeps every field except the "R" one, which comes out empty, and
            // gets a freshly computed checksum.
            Assert.Equal(WithChecksum("$GPGMP,050357.00,,,5000.1234,2000.5678,,10,0.9,100.5000,47.000,,"), builder.Result[5]);
            Assert.Equal(1f, parser.Progress);
        }

        [Fact]
        public void CsvParserReadsEveryColumnItKnows()
        {
            // The first line becomes the parser's Wkt and the second is passed over as a header.
            // In the P1 row the columns give name, description, X 2000.5, Y 5000.25, Z 100.125,
            // latitude 45.5, longitude 5.75 and "bad" in the altitude column; further on come 12
            // satellites, FIXED and the date 2020-06-15 10:30:45.500. The two-column row and the
            // P2 row produce nothing, as the count below shows.
            string file = WriteFile("WKT", "header",
                "P1,fence,2000.5,5000.25,100.125,45.5,5.75,bad,0.1,0.2,0.3,12,1.6,FIXED,Y,0.01,0.02,2020,6,15,10,30,45,500,90,1.8,1.9,,",
                "short,row",
                "P2,,x,5000,100,,,,,,,,,,,,,,,,,,,,,,,,");
            // Only GGA is asked for, so each epoch is one sentence.
            NmeaBuilder builder = new NmeaBuilder(null, false, NmeaBuilder.NmeaFormatEnum.formatGGA);
            ProMarkFieldCsvParser parser = new ProMarkFieldCsvParser(builder, file);
            parser.Parse();

            Assert.Equal("WKT", parser.Wkt);
            // Occupation 90 s at 1 Hz: 91 epochs of the one valid row, each with its status and
            // satellites.
            Assert.Equal(91, builder.Result.Count);
            // The date and time columns are taken as local time and turned into UTC, so this
            // expected value follows the machine's time zone; at UTC+0 it reads "103045.50", the
            // hundredths coming from the 500 ms.
            DateTime start = new DateTime(2020, 6, 15, 10, 30, 45, 500, DateTimeKind.Local).ToUniversalTime();
            Assert.StartsWith("$GPGGA," + start.ToString("HHmmss.ff", CultureInfo.InvariantCulture) + ",", builder.Result[0]);
            // After the E hemisphere come 4 for the FIXED status, 12 satellites, an empty dilution
            // field and the Z column 100.125 as altitude, with no geoid separation.
            Assert.EndsWith(",E,4,12,,100.125,M,,,,", builder.Result[0]);
            // CurrentUtcTime is left at the last epoch written, 90 s after the first.
            Assert.Equal(start.AddSeconds(90), builder.CurrentUtcTime);

            // Parsed into a Collector, the same file shows fields the NMEA output hides: the
            // latitude and longitude columns, and the "bad" altitude read as null while the row
            // itself is kept.
            Collector collector = new Collector();
            new ProMarkFieldCsvParser(collector, file).Parse();
            Assert.Equal(45.5, collector.Points[0].KnownAttributes.LATITUDE_WGS84);
            Assert.Equal(5.75, collector.Points[0].KnownAttributes.LONGITUDE_WGS84);
            Assert.Null(collector.Points[0].KnownAttributes.ALTITUDE_WGS84);
        }

        [Fact]
        public void CsvBuilderRowsReadBack()
        {
            // Result starts with the WKT given here, then the column header row, then one row per
            // built point.
            ProMarkFieldCsvBuilder builder = new ProMarkFieldCsvBuilder("PROJCS[]", true);
            Feature point = Point("P1", 5.738215, -45.374836, 676.8);
            point.KnownAttributes.DESCRIPTION = "fence";
            builder.BuildPoint(null, 0, point);
            builder.BuildPoint(null, 1, new Feature { Name = "P2", Geometry = new Geometry(1, 2, Geometry.CoordinateKindEnum.Local), KnownAttributes = new KnownAttributeSet() });
            Assert.Equal("PROJCS[]", builder.Result[0]);
            Assert.StartsWith("Id,Description,X,Y,Z,Latitude", builder.Result[1]);
            // Coordinates are written with a sign, zero-padded integer digits and seven decimals
            // for X (+005.7382150) and Y (-45.3748360), and three decimals for Z.
            Assert.StartsWith("P1,fence,+005.7382150,-45.3748360,676.800,,", builder.Result[2]);
            // P2 was built from two coordinates only; its Z comes out as 0.0, with one decimal,
            // not three.
            Assert.StartsWith("P2,,+001.0000000,+02.0000000,0.0,,", builder.Result[3]);

            // Round trip: the builder's rows, WKT and header included, are parsed back.
            string file = WriteFile(builder.Result.ToArray());
            Collector collector = new Collector();
            new ProMarkFieldCsvParser(collector, file).Parse();
            Assert.Equal(2, collector.Points.Count);
            Assert.Equal("P1", collector.Points[0].Name);
            Assert.Equal("fence", collector.Points[0].KnownAttributes.DESCRIPTION);
            // Y and Z are checked to the decimals they were written with.
            Assert.Equal(-45.374836, collector.Points[0].Geometry.Y, 7);
            Assert.Equal(676.8, collector.Points[0].Geometry.Z, 3);
            // P2, built without a status, reads back as NONE rather than null.
            Assert.Equal(KnownStatusEnum.NONE, collector.Points[1].KnownAttributes.SOLUTION_STATUS);
        }

        [Fact]
        public void Rw5ParserReadsBlocksOffsetsVectorsAndAverages()
        {
            // ErrorLines counts file lines from 1, so "--HRMS:bad", the fourth line, is the one
            // error. PN1 to PN3 give the point names. Point 1 gathers its --GS grid values, --DT
            // and --TM, the G0 to G3 vector lines and the direct --HRMS line after them. Point 2's
            // readings and Avg lines follow its own GPS and --GS lines.
            string file = WriteFile(
                "FAST Survey Version 5.07 beta",
                "GPS,PN1,LA40.000000,LN-105.000000,EL1600.000,--",
                "--GS,PN1,N 5000.000,E 2000.000,EL1600.000,--",
                "--HRMS:bad",
                "--DT06-15-2020",
                "--TM10:30:45",
                "G0,06/15/2020 10:30:00,AVERAGE",
                "G1,BPBASE,PN1,DX100.000,DY200.000,DZ-50.000",
                "G2,VX0.0001,VY0.0002,VZ0.0003",
                "G3,XY0.00001,XZ0.00002,YZ0.00003",
                "--HRMS:0.010, VRMS:0.020, STATUS:FIXED, SATS:12, PDOP:1.500, HDOP:0.800, VDOP:1.200",
                "--Offset GPS by Distance/Angle",
                "--Offset GPS,PN2,LA40.002000,LN-105.002000,EL1602.000,--",
                "--Up Vertical Offset:0.500",
                "OF,AZ45.0,CE0.0,HD10.000",
                "GPS,PN2,LA40.002100,LN-105.002100,EL1602.500,--",
                "--GS,PN2,N 5200.000,E 2200.000,EL1602.500,--",
                "--5 Valid Readings out of 6 Readings",
                "--5 Fixed Readings out of 6",
                "--1 Float Readings out of 6",
                "--HRMS Avg:0.015 SD:0.002 Min:0.010 Max:0.020",
                "--VRMS Avg:0.025 SD:0.003 Min:0.020 Max:0.030",
                "--HDOP Avg:0.80 Min:0.70 Max:0.90",
                "--VDOP Avg:1.50 Min:1.40 Max:1.60",
                "--PDOP Avg:1.70 Min:1.60 Max:1.80",
                "--Nor Min:5199.9 Max:5200.1",
                "--Nor Avg:5200.0 SD:0.05",
                "--Number of Satellites Avg:13 Min:10 Max:14",
                "GPS,PN3,LA40.001000,LN-105.001000,EL1601.000,--",
                "--GS,PN3,N 5100.000,E 2100.000,EL1601.000,--",
                "--Note: end of job");
            Collector collector = new Collector();
            CarlsonRw5Parser parser = new CarlsonRw5Parser(collector, file);
            CultureInfo culture = Thread.CurrentThread.CurrentCulture;
            // A decimal comma culture changes no number read.
            Thread.CurrentThread.CurrentCulture = new CultureInfo("fr-FR");
            // The saved culture comes back in finally even if Parse throws, so later tests on the
            // thread are not affected.
            try { parser.Parse(); } finally { Thread.CurrentThread.CurrentCulture = culture; }

            // Got is set by the "FAST Survey Version" header line, and Version holds the text
            // after it.
            Assert.True(parser.Got);
            Assert.Equal("5.07 beta", parser.Version);
            Assert.Equal(new List<int> { 4 }, parser.ErrorLines);
            // Names drop the PN prefix of the GPS lines.
            Assert.Equal(new[] { "1", "2", "3" }, collector.Points.Select(p => p.Name));

            KnownAttributeSet first = collector.Points[0].KnownAttributes;
            // X comes from the --GS line's E value and Y from its N value, while LA and LN fill
            // the WGS84 latitude and longitude.
            Assert.Equal(2000.0, collector.Points[0].Geometry.X);
            Assert.Equal(5000.0, collector.Points[0].Geometry.Y);
            Assert.Equal(40.0, first.LATITUDE_WGS84);
            Assert.Equal(-105.0, first.LONGITUDE_WGS84);
            // FIXED, 12 and 0.8 come from the direct --HRMS line, which still belongs to point 1
            // though it follows the G lines.
            Assert.Equal(KnownStatusEnum.FIXED, first.SOLUTION_STATUS);
            Assert.Equal(12, first.SATELLITES);
            Assert.Equal(0.8, first.HDOP);
            // TERMINAL_DATE_TIME joins --DT, read as month-day-year, with --TM; LOCAL_TIME is the
            // G0 timestamp instead, 45 s earlier.
            Assert.Equal(new DateTime(2020, 6, 15, 10, 30, 45), first.TERMINAL_DATE_TIME);
            // BPBASE loses its BP prefix.
            Assert.Equal("BASE", first.VECTOR_NAME);
            Assert.Equal(new DateTime(2020, 6, 15, 10, 30, 0), first.LOCAL_TIME);
            // DZ, G2's VY and G3's YZ land in the delta, variance and covariance attributes as
            // written.
            Assert.Equal(-50.0, first.DELTA_Z_VECTOR);
            Assert.Equal(0.0002, first.VECTOR_VAR_Y);
            Assert.Equal(0.00003, first.VECTOR_COVAR_YZ);

            // The offset group after point 1 starts point 2 and takes none of point 1's values.
            KnownAttributeSet second = collector.Points[1].KnownAttributes;
            // "Distance/Angle" in the "--Offset GPS by" line selects the method; the next --Offset
            // GPS line's LA and LN become the pivot, and the OF line's AZ and HD give the azimuth
            // and horizontal distance.
            Assert.Equal(OffsetModeEnum.OFFSET_DISTANCE_ANGLE, second.OFFSET_METHOD);
            Assert.Equal(40.002, second.OFFSET_PIVOT_1_LA);
            Assert.Equal(-105.002, second.OFFSET_PIVOT_1_LN);
            Assert.Equal(45.0, second.OFFSET_AZ);
            Assert.Equal(10.0, second.OFFSET_HD1);
            // 40.0021 comes from point 2's own GPS line, not from the pivot's 40.002.
            Assert.Equal(40.0021, second.LATITUDE_WGS84);
            // The readings lines give the counts: 6 as the maximum, 5 valid, 5 fixed, 1 float.
            Assert.Equal(6, second.READINGS_MAX);
            Assert.Equal(5, second.READINGS_VALID);
            Assert.Equal(5, second.READINGS_FIXED);
            Assert.Equal(1, second.READINGS_FLOAT);
            // Without direct values the averages stand in.
            Assert.Equal(new double?[] { 0.015, 0.025, 0.80, 1.50, 1.70 }, new[] { second.HRMS, second.VRMS, second.HDOP, second.VDOP, second.PDOP });
            // 13 is the satellites line's average; its Min of 10 is kept separately.
            Assert.Equal(13, second.SATELLITES);
            // No line of this point states a status, so it stays null although 5 of 6 readings
            // were fixed.
            Assert.Null(second.SOLUTION_STATUS);
            Assert.Equal(0.002, second.AVG_HRMS_SD);
            Assert.Equal(5199.9, second.AVG_NORTH_MIN);
            // The "Nor" lines fill the averaged northing's min, value and SD.
            Assert.Equal(5200.0, second.AVG_NORTH_VALUE);
            Assert.Equal(10, second.AVG_SATELLITES_MIN);
            Assert.Null(second.VECTOR_NAME);

            // The last point, ended by a line that decodes nothing, has neither direct nor averaged
            // values.
            KnownAttributeSet third = collector.Points[2].KnownAttributes;
            // Point 3 gets its position but no quality values.
            Assert.Equal(40.001, third.LATITUDE_WGS84);
            Assert.Null(third.HRMS);
            Assert.Null(third.SATELLITES);

            // A readings group on the last lines of the file ends the last point.
            file = WriteFile("FAST Survey Version 5", "GPS,PN1,LA40.000000,LN-105.000000,EL1600.000,--",
                "--2 Valid Readings out of 2 Readings", "--2 Fixed Readings out of 2");
            // A fresh Collector replaces the old one, so Single sees only this file's point.
            parser = new CarlsonRw5Parser(collector = new Collector(), file);
            parser.Parse();
            // Reaching the end of the file inside the readings group gives no error lines.
            Assert.Empty(parser.ErrorLines);
            Assert.Equal(2, collector.Points.Single().KnownAttributes.READINGS_FIXED);
        }

        [Fact]
        public void Rw5ParserNeedsItsHeader()
        {
            // A GPS line stands where the "FAST Survey Version" header would be, so no line counts
            // as a header.
            string file = WriteFile("GPS,PN1,LA40.000000,LN-105.000000,EL1600.000,--", "Not a header");
            CarlsonRw5Parser parser = new CarlsonRw5Parser(new Collector(), file);
            parser.Parse();
            // Without the header, Got stays false and Version empty.
            Assert.False(parser.Got);
            Assert.Equal("", parser.Version);
            // For a missing file, ErrorLines is null straight after construction, with no Parse
            // call.
            Assert.Null(new CarlsonRw5Parser(new Collector(), file + ".missing").ErrorLines);
        }

        [Fact]
        public void NmeaBuilderWritesTheFiveSentences()
        {
            string file = Path.Combine(Temp.Folder(), "out.nmea");
            // A path and five formats are given, so each point gives five sentences in this order.
            NmeaBuilder builder = new NmeaBuilder(file, true, NmeaBuilder.NmeaFormatEnum.formatGGA, NmeaBuilder.NmeaFormatEnum.formatGLL,
                NmeaBuilder.NmeaFormatEnum.formatGMP, NmeaBuilder.NmeaFormatEnum.formatGST, NmeaBuilder.NmeaFormatEnum.formatZDA);
            // x is longitude and y latitude. For latitude -57.75169814, 0.75169814 × 60 =
            // 45.1018884 gives "5745.1018884,S"; for longitude 21.01913367, 0.01913367 × 60 =
            // 1.1480202 gives "02101.1480202,E".
            Feature point = Point("P1", 21.01913367, -57.75169814, 212.3);
            // 00:37:06.700 is written "003706.70" in every sentence and splits into 09, 10, 2014
            // in ZDA.
            point.KnownAttributes.UTC_TIME = new DateTime(2014, 10, 9, 0, 37, 6, 700);
            // FLOAT shows as quality 5 in GGA and mode F in GMP.
            point.KnownAttributes.SOLUTION_STATUS = KnownStatusEnum.FLOAT;
            point.KnownAttributes.SATELLITES = 27;
            // HDOP 0.42 is written with one decimal, 0.4.
            point.KnownAttributes.HDOP = 0.42;
            // 29.175 fills the geoid separation of both GGA and GMP.
            point.KnownAttributes.GEOID_SEPARATION = 29.175;
            // The three standard deviations fill only the last three GST fields.
            point.KnownAttributes.VECTOR_SD_N = 0.062;
            point.KnownAttributes.VECTOR_SD_E = 0.063;
            point.KnownAttributes.VECTOR_SD_H = 0.156;
            builder.BuildPoint(null, 0, point);

            // GMP carries the position as decimal degrees to four places, latitude first, and the
            // height to four decimals.
            Assert.Equal(new[] {
                WithChecksum("$GPGGA,003706.70,5745.1018884,S,02101.1480202,E,5,27,0.4,212.300,M,29.175,M,,"),
                WithChecksum("$GPGLL,5745.1018884,S,02101.1480202,E,003706.70,A,D"),
                WithChecksum("$GPGMP,003706.70,,,-57.7517,21.0191,F,27,0.4,212.3000,29.175,,"),
                WithChecksum("$GPGST,003706.70,,,,,0.062,0.063,0.156"),
                WithChecksum("$GPZDA,003706.70,09,10,2014,00,00") }, builder.Result);
            // WriteFile writes the five sentences and AppendFile adds them once more, giving ten
            // lines.
            Assert.True(builder.WriteFile());
            Assert.True(builder.AppendFile());
            Assert.Equal(10, File.ReadAllLines(file).Length);
            // The path runs through an existing file, so writing fails and WriteFile reports false
            // rather than throwing.
            Assert.False(new NmeaBuilder(Path.Combine(file, "no", "folder"), false).WriteFile());
        }

        [Fact]
        public void NmeaBuilderFillsEpochsBetweenTimedPoints()
        {
            // At DATA_FREQUENCY 2 the two timed points give epochs every 0.5 s from 10:00:00 to
            // 10:00:02, both ends included, five in all; the point with no UTC_TIME adds none.
            NmeaBuilder builder = new NmeaBuilder(null, false, NmeaBuilder.NmeaFormatEnum.formatGGA);
            Feature first = Point("A", 5, 45, 100);
            first.KnownAttributes.UTC_TIME = new DateTime(2020, 1, 1, 10, 0, 0);
            first.KnownAttributes.DATA_FREQUENCY = 2;
            Feature second = Point("B", 5, 45, 100);
            second.KnownAttributes.UTC_TIME = new DateTime(2020, 1, 1, 10, 0, 2);
            second.KnownAttributes.DATA_FREQUENCY = 2;
            builder.BuildPoint(null, 0, first);
            builder.BuildPoint(null, 1, second);
            builder.BuildPoint(null, 2, Point("untimed", 5, 45, 100));

            // Each row's time field has its "10" hour swapped for "00", keeping the expected
            // strings short.
            Assert.Equal(new[] { "000000.00", "000000.50", "000001.00", "000001.50", "000002.00" },
                builder.Result.Select(row => "00" + row.Split(',')[1].Substring(2)));
            // A filled epoch carries its time and nothing else.
            Assert.Equal("$GPGGA,100000.50,,,,,,,,,,,,,", builder.Result[1]);

            // 0.6 s at 5 Hz is four epochs.
            builder = new NmeaBuilder(null, false, NmeaBuilder.NmeaFormatEnum.formatGGA);
            // The first feature is reused, so it keeps its UTC_TIME.
            first.KnownAttributes.DATA_FREQUENCY = 5;
            // SPAN alone sets the occupation of a single point: at 5 Hz the epochs fall at 0, 0.2,
            // 0.4 and 0.6 s, both ends counted.
            first.KnownAttributes.SPAN = TimeSpan.FromSeconds(0.6);
            builder.BuildPoint(null, 0, first);
            Assert.Equal(4, builder.Result.Count);
        }

        [Fact]
        public void TextTableBuilderWritesMapsLayersAndFeatures()
        {
            CultureInfo culture = Thread.CurrentThread.CurrentCulture;
            try
            {
                Thread.CurrentThread.CurrentCulture = new CultureInfo("fr-FR");
                // UseCurrentCulture false keeps "." as decimal separator (5.5, 2.5) under fr-FR;
                // with ";" as separator, the cells holding ";" come out quoted.
                TextTableBuilder builder = new TextTableBuilder { ColumnSeparator = ";", ShowColumnHeaders = true, UseCurrentCulture = false,
                    AddConvertedLatitudeLongitude = true, LatitudeLongitudeUnitLabel = "deg" };
                builder.BuildMap("Survey", 1, true);
                // TableName joins the map name, the folder parts and the layer name with dots;
                // "a//b\\c" yields a, b, c, with the empty piece between the two slashes dropped.
                builder.BuildLayer(builder, 0, "Points", "a//b\\c", 3);
                // The second layer leaves TableName as the first layer set it.
                builder.BuildLayer(builder, 1, "Later", "x", 3);
                Feature point = Point("P1", 5.5, -45.25, 1.5);
                // Each custom attribute adds a column after X, Y, Z; the null value writes an
                // empty cell.
                point.CustomAttributes = new List<CustomAttribute> { new CustomAttribute("Code;1", "a;b"), new CustomAttribute("Empty", null), new CustomAttribute("N", 2.5) };
                // X and Y are each written twice: as decimal degrees under the "deg" label, and as
                // degrees, minutes and seconds with a hemisphere, so 5.5 is "005  30' 00.00000\"E"
                // and -45.25 is "45  15' 00.00000\" S".
                builder.BuildPoint(null, 0, point);
                Feature line = new Feature { Geometry = new Geometry(new[] { new Geometry(1, 2, Geometry.CoordinateKindEnum.Local), new Geometry(3, 4, Geometry.CoordinateKindEnum.Local) }) };
                // The line writes a new header without Z or custom columns, then one row per
                // vertex.
                builder.BuildLine(null, 0, line);
                // The area, with the same geometry, adds its two vertex rows without another
                // header.
                builder.BuildArea(null, 1, line);

                Assert.Equal("Survey.a.b.c.Points", builder.TableName);
                Assert.Equal(new[] {
                    "X (deg);X;Y (deg);Y;Z;\"Code;1\";Empty;N",
                    "5.5;005  30' 00.00000\"E;-45.25;45  15' 00.00000\" S;1.5;\"a;b\";;2.5",
                    "X (deg);X;Y (deg);Y",
                    "1;001  00' 00.00000\"E;2;02  00' 00.00000\" N;",
                    "3;003  00' 00.00000\"E;4;04  00' 00.00000\" N;",
                    "1;001  00' 00.00000\"E;2;02  00' 00.00000\" N;",
                    "3;003  00' 00.00000\"E;4;04  00' 00.00000\" N;" }, builder.Result);
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = culture;
            }
        }

        [Fact]
        public void InfFileTemplateIsUpdatedAndWritten()
        {
            string folder = Temp.Folder();
            string template = Path.Combine(folder, "default.inf"), output = Path.Combine(folder, "job.inf");
            // Nine template lines give eight output lines; "no separator here" is the one not
            // written.
            File.WriteAllLines(template, new[] { "crdsys_name=old", "gsf_file=old.gsf", "last_sys_file=old.sys", "Start Date=01-01-2000",
                "Start Time:10:00", "Last Modified Date=01-01-2000", "Last Modified Time:10:00", "US Feet", "no separator here" });
            CarlsonInfFile inf = new CarlsonInfFile(template, output);
            Assert.True(inf.Initialize());
            // crdsys_name takes the given name, gsf_file keeps only the file name of the geoid
            // path, Start Date becomes today's date as dd-MM-yyyy, and the "US Feet" line becomes
            // "Metric" for Meters.
            Assert.True(inf.UpdateValues(@"C:\sys\utm31.sys", "/geoid/g.gsf", GNSS.LinearUnit.Meters, "UTM 31"));
            Assert.True(inf.WriteFile());
            string[] lines = File.ReadAllLines(output);
            Assert.Equal(8, lines.Length);
            Assert.Equal("crdsys_name=UTM 31", lines[0]);
            Assert.Equal("gsf_file=g.gsf", lines[1]);
            Assert.Equal("Start Date=" + DateTime.Now.ToString("dd-MM-yyyy", CultureInfo.InvariantCulture), lines[3]);
            Assert.Equal("Metric", lines[7]);
            // SurveyFeet writes "US Feet" back on that line; the same CarlsonInfFile is updated
            // and written a second time.
            Assert.True(inf.UpdateValues("a.sys", "g.gsf", GNSS.LinearUnit.SurveyFeet, "x") && inf.WriteFile());
            Assert.Equal("US Feet", File.ReadAllLines(output)[7]);

            // Each of these cut-down templates lacks lines the full one has, and UpdateValues
            // returns false on both, though Initialize succeeds.
            File.WriteAllLines(template, new[] { "crdsys_name=old", "Metric" });
            inf = new CarlsonInfFile(template, output);
            Assert.True(inf.Initialize());
            Assert.False(inf.UpdateValues("a.sys", "g.gsf", GNSS.LinearUnit.Feet, "x"));
            File.WriteAllLines(template, new[] { "crdsys_name=old", "gsf_file=old.gsf" });
            inf = new CarlsonInfFile(template, output);
            Assert.True(inf.Initialize());
            Assert.False(inf.UpdateValues("a.sys", "g.gsf", GNSS.LinearUnit.Feet, "x"));
            // Initialize fails when the template file does not exist.
            Assert.False(new CarlsonInfFile(template + ".missing", output).Initialize());
        }
    }
}
