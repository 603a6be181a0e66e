/*
 * Describes one raw data file to fetch: its format, time span, name, compression, remote path, and
 * the size and missing flag learned at run time. Substitute turns a name or path pattern into a
 * concrete string by replacing bracketed tokens with parts of a time and a station name.
 */
using System;
using System.Globalization;
using System.Threading;

using GNSS;
using System.Xml.Serialization;

namespace WebData
{
    /// <summary>
    /// Summary description for WebRawDataFile.
    /// Set/find all the RINEX file parameters used to retrieve one file.
    /// </summary>
    public class WebRawDataFile
    {
        public enum FormatType { RINEX, CRINEX };
        private FormatType dataFormat = FormatType.CRINEX;
        private int timeSpan;
        private string fileName = "";
        /// <summary>
        /// Defaults to TarZ, which WebFileDecompression.Create maps to the FileToStream gzip route.
        /// </summary>
        private WebFileDecompression.CompressionType fileCompression = WebFileDecompression.CompressionType.TarZ;
        private string remotePath = "";
        private long fileSize = -1; //[bytes]
        private bool missingFile = false;

        /// <summary>
        /// Parallel to SubstitutionIndex: position i here holds the token for enum value i, so both
        /// must keep the same order and MAX must equal the array length, 15.
        /// </summary>
        private static String[] substitutionStatement = {"[d]", "[dd]", "[ddd]", "[h]", "[hh]", "[mm]", "[MM]", "[MO]", "[Mon]", "[ssss]", "[wwww]", "[yy]", "[yyyy]", "[SSSS]", "[Station]"};
        private enum SubstitutionIndex { d = 0, dd, ddd, h, hh, mm, MM, MO, Mon, ssss, wwww, yy, yyyy, SSSS, Station, MAX }

        public WebRawDataFile()
        {
        }

        #region Properties
        public FormatType DataFormat
        {
            get
            {
                return dataFormat;
            }
            set
            {
                dataFormat = value;
            }
        }

        public int TimeSpan
        {
            get
            {
                return timeSpan;
            }
            set
            {
                timeSpan = value;
            }
        }

        public string FileName
        {
            get
            {
                return fileName;
            }
            set
            {
                fileName = value;
            }
        }

        public WebFileDecompression.CompressionType FileCompression
        {
            get
            {
                return fileCompression;
            }
            set
            {
                fileCompression = value;
            }
        }

        public string RemotePath
        {
            get
            {
                return remotePath;
            }
            set
            {
                remotePath = value;
            }
        }

        /// <summary>
        /// Size and missing flag are results of a search, so XmlSerializer leaves them out.
        /// </summary>
        [XmlIgnore]
        public long FileSize
        {
            get
            {
                return fileSize;
            }
            set
            {
                fileSize = value;
            }
        }

        [XmlIgnore]
        public bool MissingFile
        {
            get
            {
                return missingFile;
            }
            set
            {
                missingFile = value;
            }
        }

        #endregion

        public static string Substitute(string pattern, string stationName, string longStationName, DateTime time)
        {
            System.Globalization.CultureInfo currentCulture = Thread.CurrentThread.CurrentCulture;
            // Invariant culture makes month names and digits the same on every machine, so [Mon]
            // is an English abbreviation; the previous culture is put back before returning.
            Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;

            string[] substitutionValues = new string[(int)SubstitutionIndex.MAX];
            // [d] is the weekday number, with Sunday as 0.
            substitutionValues[(int)SubstitutionIndex.d] = ((int)time.DayOfWeek).ToString("d");
            substitutionValues[(int)SubstitutionIndex.dd] = time.ToString("dd");
            substitutionValues[(int)SubstitutionIndex.ddd] = time.DayOfYear.ToString("000");
            // [h] is one letter per hour, 'a' for hour 0 up to 'x' for hour 23; hour 5 gives 'f'.
            substitutionValues[(int)SubstitutionIndex.h] = ((Char)('a' + time.Hour)).ToString();
            substitutionValues[(int)SubstitutionIndex.hh] = time.ToString("HH");
            substitutionValues[(int)SubstitutionIndex.mm] = time.ToString("mm");
            substitutionValues[(int)SubstitutionIndex.MM] = time.ToString("MM");
            // [MO] is the first two letters of the month in capitals, so January gives JA.
            substitutionValues[(int)SubstitutionIndex.MO] = time.ToString("MMM").Substring(0, 2).ToUpper();
            substitutionValues[(int)SubstitutionIndex.Mon] = time.ToString("MMM");
            substitutionValues[(int)SubstitutionIndex.ssss] = stationName.ToLower();

            substitutionValues[(int)SubstitutionIndex.SSSS] = stationName.ToUpper();
            substitutionValues[(int)SubstitutionIndex.Station] = longStationName;

            GpsTime gpsTime = new GpsTime(time);
            // [wwww] is the week number from GpsTime, zero-padded to four digits.
            substitutionValues[(int)SubstitutionIndex.wwww] = gpsTime.Week.ToString("0000");
            substitutionValues[(int)SubstitutionIndex.yy] = time.ToString("yy");
            substitutionValues[(int)SubstitutionIndex.yyyy] = time.ToString("yyyy");

            string result = pattern;
            // Tokens carry their brackets and Replace is case-sensitive, so [d] never matches
            // inside [dd] and [mm] differs from [MM]; with station ABCD at hour 5 of day 33,
            // [ssss][ddd][h] becomes abcd033f.
            for (int i = 0; i < (int)SubstitutionIndex.MAX; i++)
            {
                result = result.Replace(substitutionStatement[i], substitutionValues[i]);
            }

            Thread.CurrentThread.CurrentCulture = currentCulture;

            return result;
        }
    }
}
