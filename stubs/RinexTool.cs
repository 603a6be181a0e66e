// Stand-in for the RinexTool assembly, outside code that can't be had: trims and merges RINEX 2.11
// observation files and merges navigation files for WebData. A compact (CRINEX) file is taken in
// the plain form that the rnx2crx.exe stand-in writes: the RINEX file with the two CRINEX header
// lines before it.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace RinexTool
{
    public class Rinex
    {
        /// <summary>
        /// Writes the first file's header, with the first and last epoch kept as its TIME OF FIRST
        /// OBS and TIME OF LAST OBS, then every epoch of the files between start and end, in time
        /// order, each once.
        /// </summary>
        public bool TrimMergeFiles(List<string> files, string outputFileName, DateTime startTime, DateTime endTime)
        {
            return Merge(files, outputFileName, startTime, endTime, false);
        }

        /// <summary>
        /// TrimMergeFiles for compact files, whose CRINEX header lines are dropped.
        /// </summary>
        public bool UnCompactFiles(List<string> files, string outputFileName, DateTime startTime, DateTime endTime)
        {
            return Merge(files, outputFileName, startTime, endTime, true);
        }

        private static bool Merge(List<string> files, string outputFileName, DateTime startTime, DateTime endTime, bool compact)
        {
            try
            {
                List<string> header = null;
                SortedDictionary<DateTime, List<string>> epochs = new SortedDictionary<DateTime, List<string>>();
                foreach (string file in files)
                {
                    List<string> lines = new List<string>(File.ReadAllLines(file));
                    if (compact)
                        lines.RemoveAll(line => Label(line) == "CRINEX VERS   / TYPE" || Label(line) == "CRINEX PROG / DATE");
                    int body = Nav.BodyStart(lines);
                    if (header == null)
                        header = lines.GetRange(0, body);
                    int types = 0;
                    foreach (string line in lines.GetRange(0, body))
                        if (Label(line) == "# / TYPES OF OBSERV" && line.Substring(0, 6).Trim().Length > 0)
                            types = int.Parse(line.Substring(0, 6));
                    for (int index = body; index < lines.Count; )
                    {
                        string line = lines[index];
                        if (line.Trim().Length == 0)
                        {
                            index++;
                            continue;
                        }
                        // Epoch line: " yy mm dd hh mm ss.sssssss  f nnn" and the satellite list,
                        // 12 satellites a line; events (flags 2 to 5) are followed by nnn lines.
                        int flag = int.Parse(line.Substring(26, 3));
                        int count = int.Parse(line.Substring(29, 3));
                        int following = (flag >= 2 && flag <= 5) ? count : Math.Max(0, (count - 1) / 12) + count * ((types + 4) / 5);
                        List<string> record = lines.GetRange(index, Math.Min(1 + following, lines.Count - index));
                        index += record.Count;
                        if (flag > 1)
                            continue;
                        DateTime time = EpochTime(line);
                        if (time >= startTime && time <= endTime && !epochs.ContainsKey(time))
                            epochs.Add(time, record);
                    }
                }
                for (int index = 0; index < header.Count && epochs.Count > 0; index++)
                {
                    string label = Label(header[index]);
                    if (label == "TIME OF FIRST OBS" || label == "TIME OF LAST OBS")
                        header[index] = ObsTime(label == "TIME OF FIRST OBS" ? epochs.Keys.First() : epochs.Keys.Last()) + header[index].Substring(43);
                }
                using (StreamWriter writer = new StreamWriter(outputFileName))
                {
                    header.ForEach(writer.WriteLine);
                    foreach (List<string> record in epochs.Values)
                        record.ForEach(writer.WriteLine);
                }
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// The time in the first 43 columns of a TIME OF FIRST OBS line: 5I6, F13.7.
        /// </summary>
        private static string ObsTime(DateTime time)
        {
            return string.Format(CultureInfo.InvariantCulture, "{0,6}{1,6}{2,6}{3,6}{4,6}{5,13:0.0000000}", time.Year, time.Month,
                time.Day, time.Hour, time.Minute, time.Second + time.Ticks % TimeSpan.TicksPerSecond / 1e7);
        }

        private static DateTime EpochTime(string line)
        {
            int year = int.Parse(line.Substring(0, 3));
            return new DateTime(year < 80 ? 2000 + year : 1900 + year, int.Parse(line.Substring(3, 3)),
                int.Parse(line.Substring(6, 3)), int.Parse(line.Substring(9, 3)), int.Parse(line.Substring(12, 3)), 0)
                .AddSeconds(double.Parse(line.Substring(15, 11), CultureInfo.InvariantCulture));
        }

        internal static string Label(string line)
        {
            return line.Length > 60 ? line.Substring(60).Trim() : "";
        }
    }

    public class Nav
    {
        /// <summary>
        /// Writes the first file's header and every navigation record of the files once. A record
        /// starts with the satellite and its time of clock in the first 22 columns; the lines that
        /// go on with it start blank.
        /// </summary>
        public bool MergeFiles(List<string> files, string outputFileName)
        {
            try
            {
                HashSet<string> written = new HashSet<string>();
                using (StreamWriter writer = new StreamWriter(outputFileName))
                {
                    bool copying = true;
                    for (int file = 0; file < files.Count; file++)
                    {
                        List<string> lines = new List<string>(File.ReadAllLines(files[file]));
                        int body = BodyStart(lines);
                        if (file == 0)
                            lines.GetRange(0, body).ForEach(writer.WriteLine);
                        foreach (string line in lines.GetRange(body, lines.Count - body))
                        {
                            if (line.Length > 0 && line.Substring(0, Math.Min(3, line.Length)).Trim().Length > 0)
                                copying = written.Add(string.Join(" ", line.Substring(0, Math.Min(22, line.Length)).Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries)));
                            if (copying)
                                writer.WriteLine(line);
                        }
                    }
                }
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// The index of the line after END OF HEADER.
        /// </summary>
        internal static int BodyStart(List<string> lines)
        {
            int end = lines.FindIndex(line => Rinex.Label(line) == "END OF HEADER");
            if (end < 0)
                throw new InvalidDataException("No END OF HEADER");
            return end + 1;
        }
    }
}
