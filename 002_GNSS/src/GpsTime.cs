using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;

namespace GNSS
{
    /// <summary>
    /// GPS time since 00:00:00 of Sunday 6 January 1980 (midnight of 5 January 1980 to 6 January 1980 UTC ), which is the GPS week number zero
    /// </summary>
    /// <remarks>
    /// UTC time can be converted to GPS time by adding in the current leap seconds between GPS and UTC.
    /// GPS does not implement leap seconds, but only counts seconds from 00:00:00 of Sunday 6 January 1980
    /// </remarks>
    public class GpsTime
    {
        public class LeapSecondHistoryEntry
        {
            internal LeapSecondHistoryEntry(DateTime date, int leapSeconds)
            {
                Date = date;
                LeapSeconds = leapSeconds;
            }

            public DateTime Date { get; private set; }
            public int LeapSeconds { get; private set; }
        }

        #region -- public definitions --
        public const double SEC_IN_DAY = 86400.0;
        private const double SEC_IN_WEEK = 604800.0; // SEC_IN_DAY * 7;
        #endregion

        #region -- private data members --
        private ushort week;
        private double time;
        private static Dictionary<DateTime, int> _leapSecondHistory;
        #endregion

        public GpsTime() { }

        public GpsTime(GpsTime right)
        {
            this.week = right.Week;
            this.time = right.Time;
        }

        public GpsTime(ushort week, double time)
        {
            this.week = week;
            this.time = time;
        }

        public GpsTime(DateTime time)
        {
            GpsTime converted = time;
            this.week = converted.week;
            this.time = converted.time;
        }

        #region -- public properties --

        public ushort Week { get { return this.week; } }

        public double Time { get { return this.time; } }

        public double Day
        {
            get
            {
                return this.week * 7.0 + this.time / SEC_IN_DAY;
            }
            set
            {
                // The whole weeks are truncated and the remainder goes into seconds. For example,
                // Day = 10.5 gives week 1 and time 3.5 * 86400 = 302400.
                this.week = (ushort)(value / 7);
                this.time = (value - this.week * 7) * SEC_IN_DAY;
            }
        }

        #endregion

        #region -- conversion from gps time to other time systems --

        /// <summary>
        /// Converts GPS time into a DateTime object.
        /// </summary>
        /// <param name="time">GPS Time</param>
        /// <returns>Returns a DateTime object with GPS in the UTC time system.</returns>
        /// 
        public static implicit operator DateTime(GpsTime time)
        {


            var allSec = (int)Math.Floor(time.Time);
            int gpsweek = time.Week;
            int ss, min, hour, day, mon, year, ms;

            // Milliseconds are rounded, so a fraction of .9996 gives 1000. That value is carried
            // into the next whole second so that DateTime never gets ms = 1000.
            ms = (int)Math.Round((time.Time - allSec) * 1e3);
            if (ms > 999)
            {
                allSec++;
                ms -= 1000;
            }

            ss = allSec % 60;
            min = ((allSec / 60)) % 60;
            hour = ((allSec / 3600) % 24);

            int years, gpsday;
            double j;

            // Seconds past one day become extra days here. A time of a week or more therefore
            // still gives a valid date.
            gpsday = allSec / 86400;
            // This is the day count used by the March-based year/month formula below, with March
            // as month 0.
            j = gpsday + gpsweek * 7 + 29165;
            years = (int)((j + 0.8) / 365.25);
            j -= Math.Floor(years * 365.25);

            int k = (int)((j + 0.5) / 30.6);
            day = ((int)(Math.Floor(j) - Math.Floor(k * 30.6 + 0.5))) + 1;
            // k above 9 means January or February. Those months belong to the next calendar year
            // in the March-based count.
            if (k > 9)
            {
                years++;
                k -= 12;
            }
            mon = k + 3;
            year = years + 1900;

            return new DateTime(year, mon, day, hour, min, ss, ms);
        }

        #endregion

        #region -- conversion from other time systems to gps time --

        /// <summary>
        /// Converts DateTime to GPS time. 
        /// Note: GpsTime does not take leap seconds into account, so there could be a offset of a few seconds.
        /// </summary>
        /// <param name="time">Date and Time. Please note that GpsTime is not calculating leap seconds</param>
        /// <returns>Returns a GpsTime object</returns>
        public static implicit operator GpsTime(DateTime time)
        {
            int hour = time.Hour;
            int min = time.Minute;
            int sec = time.Second;
            int msec = time.Millisecond;
            int day = time.Day;
            int month = time.Month;
            int year = time.Year;

            // January and February count as months 10 and 11 of the previous year, so leap days
            // fall at the end of the counted year.
            if (month < 3)
            {
                year -= 1901;
                month += 9;
            }
            else
            {
                year -= 1900;
                month -= 3;
            }

            // This is one less than the offset in the opposite conversion because the day of the
            // month starts at 1. 6 January 1980 gives year 79, month 10 and j = 6 + 28854 + 306 -
            // 29166 = 0, which is week 0.
            int j = (day + (int)(year * 365.25) + (int)(month * 30.6 + 0.5) - 29166);
            int week = j / 7;
            // This is the seconds into the week. The remainder of j over 7 gives the weekday,
            // counted from Sunday.
            int sec2 = ((j - (week * 7)) * 86400) + (hour * 3600) + (min * 60) + sec;

            return new GpsTime((ushort)week, sec2 + (msec * 0.001));
        }

        #endregion

        #region -- operators --
        /// <summary>
        /// Converts GpsTime to double. Resolution 1 usec.
        /// </summary>
        /// <param name="time">GpsTime</param>
        /// <returns>Returns GpsTime as double</returns>
        public static implicit operator double(GpsTime time)
        {
            // This is the total seconds since the GPS epoch, with the week folded into seconds.
            return time.Time + SEC_IN_WEEK * time.Week;
        }

        /// <summary>
        /// Add seconds to GPS time.
        /// </summary>
        /// <remarks>Seconds can be negative and are normalized automatically.</remarks>
        /// <param name="time">GpsTime</param>
        /// <param name="sec">Seconds to add</param>
        /// <returns>Returns normalized GpsTime</returns>
        public static GpsTime operator +(GpsTime time, double sec)
        {
            ushort week = time.Week;
            double curSec = time.Time;
            // The result is normalized one week at a time, so the time always ends up in [0,
            // SEC_IN_WEEK) with the week adjusted to match.
            if (sec >= 0)
            {
                curSec += sec;
                while (curSec >= SEC_IN_WEEK)
                {
                    curSec -= SEC_IN_WEEK;
                    week++;
                }
            }
            else
            {
                curSec += sec;
                while (curSec < 0)
                {
                    curSec += SEC_IN_WEEK;
                    week--;
                }
            }
            return new GpsTime(week, curSec);
        }

        /// <summary>
        /// Substract seconds from GpsTime.
        /// </summary>
        /// <remarks>Seconds can be negative and are normalized automatically.</remarks>
        /// <param name="time">GpsTime</param>
        /// <param name="sec">Seconds to substract</param>
        /// <returns>Returns normalized GpsTime</returns>
        public static GpsTime operator -(GpsTime time, double sec)
        {
            return time + (-sec);
        }

        /// <summary>
        /// Returns the difference between two GpsTime in seconds
        /// </summary>
        /// <param name="left">First Time</param>
        /// <param name="right">Second Time</param>
        public static double operator -(GpsTime left, GpsTime right)
        {
            // The weeks are subtracted as int before scaling, so the result can be negative.
            return ((left.Week - right.Week) * SEC_IN_WEEK) + left.Time - right.Time;
        }

        /// <summary>
        /// Checks if time is equal
        /// </summary>
        /// <param name="left">First Time</param>
        /// <param name="right">Second Time</param>
        /// <returns>Returns true id both times are equal.</returns>
        public static bool operator ==(GpsTime left, GpsTime right)
        {
            if (ReferenceEquals(left, null) || ReferenceEquals(right, null))
                return ReferenceEquals(left, right);
            return (left.Week == right.Week) && (left.Time == right.Time);
        }

        /// <summary>
        /// Checks is time is unequal
        /// </summary>
        /// <param name="left">First Time</param>
        /// <param name="right">Second Time</param>
        public static bool operator !=(GpsTime left, GpsTime right)
        {
            if (ReferenceEquals(left, null) || ReferenceEquals(right, null))
                return !ReferenceEquals(left, right);
            return (left.Week != right.Week) || (left.Time != right.Time);
        }

        /// <summary>
        /// Checks if first Time is greater than second
        /// </summary>
        /// <param name="left">First Time</param>
        /// <param name="right">Second Time</param>
        /// <returns>Returns true if first time is greater than second</returns>
        public static bool operator >(GpsTime left, GpsTime right)
        {
            // The ordering operators compare the signed difference in seconds, not week and time
            // field by field.
            return (left - right) > 0;
        }

        /// <summary>
        /// Checks if first Time is greater or equal than second
        /// </summary>
        /// <param name="left">First Time</param>
        /// <param name="right">Second Time</param>
        /// <returns>Returns true if first time is greater than or equal than second</returns>
        public static bool operator >=(GpsTime left, GpsTime right)
        {
            return (left - right) >= 0;
        }

        /// <summary>
        /// Checks if first Time is less than second
        /// </summary>
        /// <param name="left">First Time</param>
        /// <param name="right">Second Time</param>
        /// <returns>Returns true if first time is less than second</returns>
        public static bool operator <(GpsTime left, GpsTime right)
        {
            return (left - right) < 0;
        }

        /// <summary>
        /// Checks if first Time is less or equal than second
        /// </summary>
        /// <param name="left">First Time</param>
        /// <param name="right">Second Time</param>
        /// <returns>Returns true if first time is less than or equal than second</returns>
        public static bool operator <=(GpsTime left, GpsTime right)
        {
            return (left - right) <= 0;
        }
        #endregion

        #region -- interface Object --

        /// <summary>
        /// Checks if obj is equal to current time
        /// </summary>
        /// <param name="obj">Object</param>
        /// <returns>Returns true if equal</returns>
        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }

            if (obj is GpsTime)
            {
                return this == (GpsTime)obj;
            }

            return false;
        }

        /// <summary>
        /// Returns integer hashCode for current time.
        /// GpsTime will be converted to double and returned as integer.
        /// </summary>
        /// <returns>Returns integer</returns>
        public override int GetHashCode()
        {
            // The hash is the total seconds truncated to int, so equal times always give equal
            // hashes.
            return (int)((double)this);
        }
        #endregion

        #region -- leap second history --
        static GpsTime()
        {
        }
        /// <summary>
        /// Get the known history of leap seconds that have occurred since the GPS epoch
        /// </summary>
        /// <returns>A sorted enumerable list of leap second history entries</returns>
        public static IEnumerable<LeapSecondHistoryEntry> GetLeapSecondHistory()
        {
            // The table is built once, on the first call, and the static field keeps it for every
            // later call.
            if (_leapSecondHistory == null)
            {
                _leapSecondHistory = new Dictionary<DateTime, int>();

                // These are the built-in offsets. Each key is the date from which the value
                // applies.
                _leapSecondHistory.Add(new DateTime(1980,  1,  6),  0);
                _leapSecondHistory.Add(new DateTime(1981,  7,  1),  1);
                _leapSecondHistory.Add(new DateTime(1982,  7,  1),  2);
                _leapSecondHistory.Add(new DateTime(1983,  7,  1),  3);
                _leapSecondHistory.Add(new DateTime(1985,  7,  1),  4);
                _leapSecondHistory.Add(new DateTime(1988,  1,  1),  5);
                _leapSecondHistory.Add(new DateTime(1990,  1,  1),  6);
                _leapSecondHistory.Add(new DateTime(1991,  1,  1),  7);
                _leapSecondHistory.Add(new DateTime(1992,  7,  1),  8);
                _leapSecondHistory.Add(new DateTime(1993,  7,  1),  9);
                _leapSecondHistory.Add(new DateTime(1994,  7,  1), 10);
                _leapSecondHistory.Add(new DateTime(1996,  1,  1), 11);
                _leapSecondHistory.Add(new DateTime(1997,  7,  1), 12);
                _leapSecondHistory.Add(new DateTime(1999,  1,  1), 13);
                _leapSecondHistory.Add(new DateTime(2006,  1,  1), 14);
                _leapSecondHistory.Add(new DateTime(2009,  1,  1), 15);
                _leapSecondHistory.Add(new DateTime(2012,  7,  1), 16);
                _leapSecondHistory.Add(new DateTime(2015,  7,  1), 17);
                _leapSecondHistory.Add(new DateTime(2017,  1,  1), 18);

                // Second, check for an updated list in the Brimeto registry
                try
                {
                    // This reads the 32-bit registry view. Any failure here is ignored, and the
                    // built-in table is kept.
                    Microsoft.Win32.RegistryKey localKey = Microsoft.Win32.RegistryKey.OpenBaseKey(
                        Microsoft.Win32.RegistryHive.LocalMachine, Microsoft.Win32.RegistryView.Registry32);

                    Microsoft.Win32.RegistryKey brimetoKey = localKey.OpenSubKey(@"SOFTWARE\Brimeto\LeapSecondsConfiguration");
                    localKey.Close();
                    if (brimetoKey != null)
                    {
                        String path = (string)brimetoKey.GetValue("LeapSecondsPath");
                        brimetoKey.Close();

                        if (!String.IsNullOrEmpty(path))
                        {
                            String file = Path.Combine(path, "LeapSeconds.xml");

                            if (File.Exists(file))
                            {
                                LoadLeapSecondsXml(file);
                            }
                        }
                    }
                }
                catch (Exception)
                {
                }

                // Finally, just take whatever the XML file in the current folder has
                try
                {
                    String location = Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);
                    String file = Path.Combine(location, "LeapSeconds.xml");

                    if (File.Exists(file))
                    {
                        LoadLeapSecondsXml(file);
                    }
                }
                catch (Exception)
                {
                }
            }

            // The query is deferred, so it reads the dictionary when it is enumerated. Entries
            // come back sorted by date.
            return (from kvp in _leapSecondHistory orderby kvp.Key 
                    select new LeapSecondHistoryEntry(kvp.Key, kvp.Value));
        }

        static void LoadLeapSecondsXml(String fileName)
        {
            try
            {
                using (StreamReader reader = new StreamReader(fileName))
                {
                    // Deserialize the XML into a GNSS.LeapSeconds object.
                    XmlSerializer serializer = new XmlSerializer(typeof(LeapSeconds));

                    LeapSeconds data = (LeapSeconds)serializer.Deserialize(reader);

                    // Loop through all of the items in the deserialized list, and add them to the dictionary.
                    foreach (LeapSecondsLeapSecond item in data.LeapSecond)
                    {
                        // An entry is skipped if any of its four attributes is absent.
                        if (item.leapSecSpecified && item.yearSpecified && item.monthSpecified && item.daySpecified)
                        {
                            // The indexer is used so that a date already present is overwritten
                            // instead of throwing. An invalid date throws and stops the loop, but
                            // entries already added stay in the table.
                            _leapSecondHistory[new DateTime(item.year, item.month, item.day)] = item.leapSec;
                        }
                    }
                }
            }
            catch (Exception)
            {
                // Or, just do nothing. A couple various reasons for this. Basically, we either couldn't read the file
                // or the format of the file wasn't exactly how we expected.
            }
        }

        #endregion
    }
}
