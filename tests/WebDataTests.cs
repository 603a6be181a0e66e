/*
 * Exercises the web data stack against a local folder that serves as the server. Helpers write
 * RINEX observation and navigation text, gzip it under year and day folders, and build a network
 * whose only server uses the File protocol. Tests run the manager's Search, which matches
 * submitted observations to stations and sessions, and then Download, which is expected to fetch,
 * decompress, merge, trim and copy files; they check both the files and the events raised along
 * the way. Other tests cover the demo network's save and load, placeholder substitution and the
 * file client on its own. Each helper builds fresh objects, so the tests share only the fixed Day.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using GNSS;
using TransfoProxy;
using WebData;
using Xunit;

namespace Tests
{
    public class WebDataTests
    {
        /// <summary>
        /// 2020 is a leap year, so 15 June is day 31+29+31+30+31+15 = 167; that is why every path
        /// and file name below uses 167 and 20.
        /// </summary>
        static readonly DateTime Day = new DateTime(2020, 6, 15);

        /// <summary>
        /// RINEX header lines carry their label from column 61, so the value is padded to 60
        /// characters before the label is appended.
        /// </summary>
        static string H(string value, string label)
        {
            return value.PadRight(60) + label;
        }

        /// <summary>A RINEX 2.11 observation file with two satellites every 30 s.</summary>
        static List<string> Observations(DateTime first, DateTime last, bool compact)
        {
            // The body is plain RINEX even when compact is set; only the two CRINEX header lines
            // differ. The download test relies on this when it compares a CRINEX source with plain
            // expected output.
            List<string> lines = new List<string>();
            if (compact)
            {
                lines.Add(H("1.0                 COMPACT RINEX FORMAT", "CRINEX VERS   / TYPE"));
                lines.Add(H("test", "CRINEX PROG / DATE"));
            }
            lines.Add(H("     2.11           OBSERVATION DATA    G (GPS)", "RINEX VERSION / TYPE"));
            lines.Add(H("     2    C1    L1", "# / TYPES OF OBSERV"));
            foreach (DateTime t in new[] { first, last })
                lines.Add(H(string.Format(CultureInfo.InvariantCulture, "{0,6}{1,6}{2,6}{3,6}{4,6}{5,13:0.0000000}     GPS",
                    t.Year, t.Month, t.Day, t.Hour, t.Minute, (double)t.Second), t == first ? "TIME OF FIRST OBS" : "TIME OF LAST OBS"));
            lines.Add(H("", "END OF HEADER"));
            // The loop includes both ends, so 10:00 to 11:00 gives 121 epochs. Consecutive hourly
            // files therefore share their boundary epoch, which the merge test expects to appear
            // once.
            for (DateTime t = first; t <= last; t = t.AddSeconds(30))
            {
                // The epoch line has a two-digit year, time, flag 0 and a count of 2 satellites,
                // followed by G01G02; each of the next two lines holds the C1 and L1 values for
                // one satellite.
                lines.Add(string.Format(CultureInfo.InvariantCulture, " {0:yy} {1,2} {2,2} {3,2} {4,2}{5,11:0.0000000}  0{6,3}G01G02",
                    t, t.Month, t.Day, t.Hour, t.Minute, (double)t.Second, 2));
                lines.Add("  20000000.000   100000000.000");
                lines.Add("  21000000.000   110000000.000");
            }
            return lines;
        }

        static List<string> Navigation(params string[] records)
        {
            List<string> lines = new List<string> { H("     2.11           N: GPS NAV DATA", "RINEX VERSION / TYPE"), H("", "END OF HEADER") };
            foreach (string record in records)
                lines.AddRange(new[] { record, "    .100000000000D+01" });
            return lines;
        }

        static void WriteGZip(string path, IEnumerable<string> lines)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            // The writer is disposed before the GZipStream, which flushes the text into the
            // compressor before the file is closed.
            using (GZipStream zip = new GZipStream(File.Create(path), CompressionMode.Compress))
            using (StreamWriter writer = new StreamWriter(zip))
                foreach (string line in lines)
                    writer.WriteLine(line);
        }

        static WebReferenceStation Station(string name, double x, double y, double z)
        {
            WebReferenceStation station = new WebReferenceStation { Name = name, X = x, Y = y, Z = z };
            station.ServerNameList.Add("LOCAL");
            return station;
        }

        /// <summary>
        /// Each read builds a new station, so a test that changes one instance, such as the height
        /// in the download test, affects no other test.
        /// </summary>
        static WebReferenceStation Ange { get { return Station("ange", 4319045.081, -41299.221, 4677465.152); } }
        static WebReferenceStation Renn { get { return Station("renn", 4264988.985, -124149.185, 4725020.079); } }

        /// <summary>
        /// A server on this machine: a folder of hourly observation files (10:00 to 12:00) of
        /// every station and a daily navigation file; no GLONASS file.
        /// </summary>
        static WebReferenceStationNetwork LocalNetwork(WebRawDataFile.FormatType format, params WebReferenceStation[] stations)
        {
            string host = Temp.Folder();
            foreach (WebReferenceStation station in stations)
                for (int hour = 10; hour < 12; hour++)
                    WriteGZip(Path.Combine(host, "2020", "167", station.Name + "167" + (char)('a' + hour) + ".20o.gz"),
                        Observations(Day.AddHours(hour), Day.AddHours(hour + 1), format == WebRawDataFile.FormatType.CRINEX));
            // Although the service declares this file as TarZ, it is written with gzip; the tests
            // expect TarZ decompression to read it.
            WriteGZip(Path.Combine(host, "2020", "167", "brdc1670.20n.Z"), Navigation("G01 record"));

            WebRawDataService service = new WebRawDataService { Name = "Hourly 30 s", Sampling = 30000 };
            // TimeSpan is in minutes: 60 for the hourly observation files and 1440 for the daily
            // navigation files. It also sets how far apart observations can be before they get
            // separate sessions.
            service.ObservationFile = new WebRawDataFile { DataFormat = format, TimeSpan = 60, FileName = "[ssss][ddd][h].[yy]o",
                RemotePath = "/[yyyy]/[ddd]/[ssss][ddd][h].[yy]o.gz", FileCompression = WebFileDecompression.CompressionType.GZip };
            service.NavigationFile = new WebRawDataFile { DataFormat = WebRawDataFile.FormatType.RINEX, TimeSpan = 1440, FileName = "brdc[ddd]0.[yy]n",
                RemotePath = "/[yyyy]/[ddd]/brdc[ddd]0.[yy]n.Z", FileCompression = WebFileDecompression.CompressionType.TarZ };
            // This service is declared but no file is written for it, so each search and download
            // reports its query as FileNotFound.
            service.GlonassNavigationFile = new WebRawDataFile { DataFormat = WebRawDataFile.FormatType.RINEX, TimeSpan = 1440, FileName = "brdc[ddd]0.[yy]g",
                RemotePath = "/[yyyy]/[ddd]/brdc[ddd]0.[yy]g.Z", FileCompression = WebFileDecompression.CompressionType.TarZ };
            // The server name must match the "LOCAL" entry that Station adds to each station's
            // ServerNameList.
            WebRawDataServer server = new WebRawDataServer { Name = "LOCAL", Protocol = WebRawDataServer.ProtocolType.File, Host = host };
            server.Services.Add(service);

            WebReferenceStationNetwork network = new WebReferenceStationNetwork();
            network.Servers.Add(server);
            foreach (WebReferenceStation station in stations)
                network.Stations.Add(station);
            return network;
        }

        static WebRawDataObservation Near(WebReferenceStation station, string name, int startMinutes, int endMinutes)
        {
            // The position is 100 m from the station along X, and the times are minutes after
            // midnight of Day, so 610 is 10:10.
            return new WebRawDataObservation(name, "site", new Position(station.X + 100, station.Y, station.Z),
                Day.AddMinutes(startMinutes), Day.AddMinutes(endMinutes));
        }

        [Fact]
        public void NetworkDemoSavesLoadsAndFindsNearbyStations()
        {
            WebReferenceStationNetwork network = new WebReferenceStationNetwork();
            network.LoadDemo();
            Assert.Equal(3, network.Stations.Count);
            // The demo's second service of the first server is expected to carry the GLONASS
            // template used throughout these tests.
            Assert.Equal("brdc[ddd]0.[yy]g", network.Servers[0].Services[1].GlonassNavigationFile.FileName);
            string folder = Temp.Folder();
            Assert.True(network.Save(folder));

            WebReferenceStationNetwork loaded = new WebReferenceStationNetwork();
            Assert.True(loaded.Load(folder));
            // After the round trip, the stations are expected in name order.
            Assert.Equal(new[] { "ange", "carq", "renn" }, loaded.Stations.Cast<WebReferenceStation>().Select(s => s.Name));
            Assert.Equal("RGP", loaded.Stations[0].ServerNames);
            // The lookup uses lower case while ServerNames reads "RGP", so the test expects
            // GetByName to ignore case.
            Assert.Equal(2, loaded.Servers.GetByName("rgp").Services.Count);
            Assert.Equal(30000, loaded.Servers[0].Services[1].Sampling);

            // The point has renn's X and Y and a Z that is 20.079 m lower, giving a distance of
            // exactly 20.079. ange lies about 110 km from renn, which is beyond the 100 km radius,
            // so only renn and carq are expected.
            WebReferenceStationNearbyCollection nearby = loaded.GetStationsNearby(new Position(4264988.985, -124149.185, 4725000), 100000);
            Assert.Equal(new[] { "renn", "carq" }, nearby.Cast<WebReferenceStationNearby>().Select(s => s.Name));
            Assert.Equal(20.079, nearby[0].Distance, 6);
            // A folder with nothing saved in it must make Load return false.
            Assert.False(loaded.Load(Path.Combine(folder, "missing")));
        }

        [Fact]
        public void SearchMatchesStationsAndSessions()
        {
            WebReferenceStationNetwork network = LocalNetwork(WebRawDataFile.FormatType.RINEX, Ange, Renn);
            WebRawDataManager manager = new WebRawDataManager(network, null, Temp.Folder());
            List<string> found = new List<string>(), queried = new List<string>(), missing = new List<string>();
            // Each event records the station name, the action and the indexes of the submitted
            // observations it now serves.
            manager.FindingStation += status => found.Add(status.Name + " " + status.Action + " " + string.Join(",", status.ObservationIndexes));
            manager.QueryingFile += status => queried.Add(Path.GetFileName(status.FileName));
            manager.QueryingFileError += status => missing.Add(Path.GetFileName(status.FileName) + " " + status.Code);
            manager.AddSubmittedObservation(Near(Ange, "first", 610, 640));
            manager.AddSubmittedObservation(Near(Renn, "second", 670, 700));
            manager.Search();

            // The expected sequence shows that each station is added for its own observation and
            // then updated so that it serves both indexes.
            Assert.Equal(new[] { "ange StationAdded 0", "renn StationAdded 1", "renn StationUpdated 0,1", "ange StationUpdated 0,1" }, found);
            // The first query is for the hour-k observation file that covers 10:10, followed by
            // the daily GPS and GLONASS navigation files.
            Assert.Equal(new[] { "ange167k.20o.gz", "brdc1670.20n.Z", "brdc1670.20g.Z" }, queried.Take(3));
            Assert.Contains("brdc1670.20g.Z FileNotFound", missing);
            Assert.Equal(2, manager.MatchingStations.Count);
            // The second observation an hour later widened the station's one session.
            WebRawDataStation ange = manager.MatchingStations[0];
            Assert.Equal(1, ange.Sessions.Count);
            // The session runs from the first start (610) to the last end (700). The 30-minute gap
            // between 640 and 670 is less than the 60-minute file span, so both observations share
            // one session.
            Assert.Equal(Day.AddMinutes(610), ange.Session.Query.StartTime);
            Assert.Equal(Day.AddMinutes(700), ange.Session.Query.EndTime);
            Assert.True(manager.SubmittedObservations[1].Matched);
        }

        [Fact]
        public void SearchRulesForFilesSessionsAndCancelling()
        {
            WebReferenceStationNetwork network = LocalNetwork(WebRawDataFile.FormatType.RINEX, Ange);
            WebRawDataManager manager = new WebRawDataManager(network, null, Temp.Folder());
            // No observation file on the server at 08:00: the query fails.
            manager.AddSubmittedObservation(Near(Ange, "early", 480, 490));
            manager.Search();
            // A failed observation query leaves the station out of MatchingStations altogether.
            Assert.Equal(0, manager.MatchingStations.Count);

            // Observations more than a file span apart get a session each.
            manager = new WebRawDataManager(network, null, Temp.Folder());
            // Here 615 and 700 are 85 minutes apart, more than the 60-minute span, so two sessions
            // are expected instead of one widened session.
            manager.AddSubmittedObservation(Near(Ange, "a", 610, 615));
            manager.AddSubmittedObservation(Near(Ange, "b", 700, 710));
            manager.Search();
            Assert.Equal(2, manager.MatchingStations[0].Sessions.Count);

            network = LocalNetwork(WebRawDataFile.FormatType.RINEX, Ange, Renn);
            manager = new WebRawDataManager(network, null, Temp.Folder());
            // Setting Cancel on the first FindingStation event is expected to stop the search
            // after the station already found, which remains in MatchingStations.
            manager.FindingStation += status => status.Cancel = true;
            manager.AddSubmittedObservation(Near(Ange, "a", 610, 640));
            manager.AddSubmittedObservation(Near(Renn, "b", 610, 640));
            manager.Search();
            Assert.True(manager.Cancelled);
            Assert.Equal(1, manager.MatchingStations.Count);
        }

        [Fact]
        public void DownloadMergesTrimsAndRaisesTheStation()
        {
            WebReferenceStation station = Ange;
            // The height is set on the same instance that LocalNetwork receives, so the output
            // position should be raised by 1.5 m.
            station.HeightToARP = 1.5;
            WebReferenceStationNetwork network = LocalNetwork(WebRawDataFile.FormatType.CRINEX, station);
            // Hourly navigation files, which both hold the record of 11:00.
            WebRawDataFile navigation = network.Servers[0].Services[0].NavigationFile;
            // Switching the navigation file to hourly makes the download fetch and merge two
            // navigation files for the 10:50 to 11:30 observation.
            navigation.TimeSpan = 60;
            navigation.FileName = "brdc[ddd][h].[yy]n";
            navigation.RemotePath = "/[yyyy]/[ddd]/brdc[ddd][h].[yy]n.Z";
            // records[1] is written to both hourly files. The merged file is expected to equal
            // Navigation(records), so the duplicate appears once and first-seen order is kept.
            string[] records = { " 1 20  6 15 10  0  0.0", " 1 20  6 15 11  0  0.0", " 2 20  6 15 11  0  0.0", " 1 20  6 15 12  0  0.0" };
            WriteGZip(Path.Combine(network.Servers[0].Host, "2020", "167", "brdc167k.20n.Z"), Navigation(records[0], records[1], records[2]));
            WriteGZip(Path.Combine(network.Servers[0].Host, "2020", "167", "brdc167l.20n.Z"), Navigation(records[1], records[3]));
            string target = Temp.Folder();
            MCoordSystemEx coordSystem = new MCoordSystemEx();
            WebRawDataManager manager = new WebRawDataManager(network, coordSystem, target);
            List<string> downloads = new List<string>(), renders = new List<string>();
            // Only the first progress event of each operation on each file has BytesReceived 0, so
            // the list holds one entry per download or decompression step.
            manager.DownloadingFile += status => { if (status.BytesReceived == 0) downloads.Add(status.CurrentOperation + " " + Path.GetFileName(status.FileName)); };
            manager.RenderingFile += status => renders.Add(status.CurrentOperation + " " + status.FileContent);
            manager.AddSubmittedObservation(Near(station, "obs", 650, 690));
            manager.Search();
            manager.Download();

            Assert.Equal(1, manager.OutputFiles.Count);
            WebRawDataOutputFile output = manager.OutputFiles[0];
            Assert.Equal(Path.Combine(target, "ange1671.20o"), output.FileName);
            Assert.True(File.Exists(Path.Combine(target, "ange1671.20n")));
            Assert.False(File.Exists(Path.Combine(target, "ange1671.20g")));
            // The GLONASS file is missing on the server, so no .20g output is produced while the
            // .20n output is.
            Assert.Equal(Navigation(records), File.ReadAllLines(Path.Combine(target, "ange1671.20n")));
            // Both hourly files, trimmed to 10:45 - 11:35 (five 30 s epochs of margin), each epoch
            // once, and the header's first and last epoch with them.
            Assert.Equal(Observations(Day.AddMinutes(645), Day.AddMinutes(695), false), File.ReadAllLines(output.FileName));
            Assert.Equal(new[] { "Downloading ange167k.20o.gz", "Downloading ange167l.20o.gz", "Downloading brdc167k.20n.Z",
                "Decompressing brdc167k.20n.Z", "Downloading brdc167l.20n.Z", "Decompressing brdc167l.20n.Z", "Downloading brdc1670.20g.Z" }, downloads);
            Assert.Equal(new[] { "Merging Observation", "Merging Navigation", "Merging Navigation", "Copying Observation", "Copying Navigation" }, renders);

            double lat = 0, lon = 0, height = 0, raisedLat = 0, raisedHeight = 0, x = 0, y = 0, z = 0;
            Assert.True(coordSystem.WgsToLgh(station.X, station.Y, station.Z, ref lat, ref lon, ref height));
            Assert.True(coordSystem.LghToWgs(lat, lon, height, ref x, ref y, ref z));
            // A round trip through the coordinate system is checked first, so that the 1.5 m
            // height difference below reflects the station raise and not conversion error.
            Assert.Equal(new[] { station.X, station.Y, station.Z }, new[] { x, y, z }, new Within(1e-4));
            Assert.True(coordSystem.WgsToLgh(output.Position.x, output.Position.y, output.Position.z, ref raisedLat, ref lon, ref raisedHeight));
            Assert.Equal(1.5, raisedHeight - height, new Within(1e-4));
            // Raising along the ellipsoid normal changes height only, so latitude must match to
            // 1e-9.
            Assert.Equal(lat, raisedLat, new Within(1e-9));

            // A cancel while the last station downloads leaves no output file.
            network = LocalNetwork(WebRawDataFile.FormatType.RINEX, Ange, Renn);
            manager = new WebRawDataManager(network, coordSystem, Temp.Folder());
            manager.AddSubmittedObservation(Near(Ange, "a", 610, 640));
            manager.AddSubmittedObservation(Near(Renn, "b", 610, 640));
            manager.Search();
            string last = manager.MatchingStations[1].Name;
            bool cancel = false;
            // Once a file of the last station starts downloading, cancel stays true through the
            // ||, and every later download and rendering event is cancelled too.
            manager.DownloadingFile += status => status.Cancel = cancel = cancel || Path.GetFileName(status.FileName).StartsWith(last);
            manager.RenderingFile += status => status.Cancel = cancel;
            manager.Download();
            Assert.True(cancel);
            // Cancelling during the last station discards all output, including the files of the
            // stations that had already finished.
            Assert.Equal(0, manager.OutputFiles.Count);
        }

        [Fact]
        public void SubstituteFillsEveryPlaceholder()
        {
            // Each expected field pins one placeholder for 10:30 on Day, for example [ddd] as 167,
            // [h] as the hour letter k and [hh] as 10. The station text supplies the name fields
            // in lower, upper and original case, and the long name fills [Station].
            Assert.Equal("1|15|167|k|10|30|06|JU|Jun|ange|2110|20|2020|ANGE|Angers",
                WebRawDataFile.Substitute("[d]|[dd]|[ddd]|[h]|[hh]|[mm]|[MM]|[MO]|[Mon]|[ssss]|[wwww]|[yy]|[yyyy]|[SSSS]|[Station]", "Ange", "Angers", Day.AddMinutes(630)));
        }

        [Fact]
        public void FileClientDownloadsAndDecompresses()
        {
            string server = Temp.Folder(), local = Temp.Folder();
            string[] content = { "line one", "line two" };
            File.WriteAllLines(Path.Combine(server, "data.txt"), content);
            WriteGZip(Path.Combine(server, "data.txt.gz"), content);
            WriteGZip(Path.Combine(server, "data.txt.Z"), content);
            // The text is not gzip data, so decompression fails after the download has started.
            File.WriteAllText(Path.Combine(server, "bad.txt.gz"), "not gzip data");
            using (ZipArchive zip = ZipFile.Open(Path.Combine(server, "data.zip"), ZipArchiveMode.Create))
            {
                // A folder entry, and a file in a folder that has no entry.
                zip.CreateEntry("folder/");
                zip.CreateEntryFromFile(Path.Combine(server, "data.txt"), "zipped.txt");
                // Extracting this entry must create the sub folder, since the archive has no entry
                // for it.
                zip.CreateEntryFromFile(Path.Combine(server, "data.txt"), "sub/zipped.txt");
            }

            WebFileClient client = new WebFileClient();
            List<long> progress = new List<long>();
            client.DownloadingFile += status => progress.Add(status.BytesReceived);
            WebFileInfo info;
            Assert.Equal(WebFileClient.StatusCode.Sucessful, client.GetFileInfo("file://" + server + "/data.txt", out info));
            Assert.Equal(new FileInfo(Path.Combine(server, "data.txt")).Length, info.fileSize);
            Assert.Equal(WebFileClient.StatusCode.Sucessful, client.DownloadFile(info, Path.Combine(local, "plain.txt")));
            Assert.Equal(content, File.ReadAllLines(Path.Combine(local, "plain.txt")));
            // The last progress event reports the whole file size.
            Assert.Equal(info.fileSize, progress.Last());

            // A download that fails part way leaves its target free for the next one.
            Assert.Equal(WebFileClient.StatusCode.Failed, client.DownloadFile(new WebFileInfo("file://" + server + "/bad.txt.gz"), Path.Combine(local, "bad.txt.gz"),
                WebFileDecompression.Create(WebFileDecompression.CompressionType.GZip, local, "gzip.txt")));
            foreach (var download in new[] {
                new { File = "data.txt.gz", Decompression = WebFileDecompression.Create(WebFileDecompression.CompressionType.GZip, local, "gzip.txt"), Result = "gzip.txt" },
                new { File = "data.txt.Z", Decompression = WebFileDecompression.Create(WebFileDecompression.CompressionType.TarZ, local, "tarz.txt"), Result = "tarz.txt" },
                new { File = "data.zip", Decompression = WebFileDecompression.Create(WebFileDecompression.CompressionType.Zip, local), Result = "zipped.txt" } })
            {
                Assert.Equal(WebFileClient.StatusCode.Sucessful, client.DownloadFile(new WebFileInfo("file://" + server + "/" + download.File), Path.Combine(local, download.File), download.Decompression));
                Assert.Equal(content, File.ReadAllLines(Path.Combine(local, download.Result)));
            }
            Assert.Equal(content, File.ReadAllLines(Path.Combine(local, "sub", "zipped.txt")));

            List<string> errors = new List<string>();
            client.DownloadingFileError += status => errors.Add(status.Code.ToString());
            // GetFileInfo on a missing file returns Failed but raises no error event; only the
            // download attempt with that info adds the single DownloadFailed entry.
            Assert.Equal(WebFileClient.StatusCode.Failed, client.GetFileInfo("file://" + server + "/missing.txt", out info));
            Assert.Equal(WebFileClient.StatusCode.Failed, client.DownloadFile(info, Path.Combine(local, "missing.txt")));
            Assert.Equal(new[] { "DownloadFailed" }, errors);
            // This handler runs on every progress event, so the first one cancels the download and
            // DownloadFile returns Cancelled.
            client.DownloadingFile += status => status.Cancel = true;
            Assert.Equal(WebFileClient.StatusCode.Cancelled, client.DownloadFile(new WebFileInfo("file://" + server + "/data.txt"), Path.Combine(local, "cancelled.txt")));
        }
    }
}
