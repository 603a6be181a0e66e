/*
 * Parses a single NMEA sentence of type GGA, GLL or GMP into nullable position, time and quality
 * values. The constructor hands the row to GetFields, which verifies and strips a trailing '*hh'
 * checksum when present, picks the per-sentence parser by a regex on the sentence header, and
 * records whether that parser succeeded. Each per-sentence parser splits on commas and walks the
 * fields in increasing index order. It hands each non-empty field to a small helper that parses
 * with the invariant culture and writes into the shared nullable fields. Any helper failure or
 * exception stops the row and leaves GotFields false, though values set before the failure stay
 * set.
 */
using System;
using System.Text.RegularExpressions;
using System.Globalization;

namespace GeoDataConverter
{
    public class NmeaFields
    {
        #region attributs
        /// <summary>
        /// True only when the sentence type was recognised and its parser accepted the row; written
        /// inside GetFields and again by the constructor from its return value.
        /// </summary>
        private bool gotFields;

        /// <summary>
        /// Time of day from the sentence, combined with the local current date because the time
        /// field carries no date.
        /// </summary>
        private DateTime? utcTime;
        /// <summary>
        /// Latitude and longitude in signed decimal degrees, negative for S and W; filled from GGA
        /// or GLL.
        /// </summary>
        private double? lat84;
        private double? lon84;
        private double? alt84;
        /// <summary>
        /// Northing, easting and height come only from GMP sentences.
        /// </summary>
        private double? northing;
        private double? easting;
        private double? height;
        /// <summary>
        /// Set only by the GGA quality indicator.
        /// </summary>
        private KnownStatusEnum? status;
        private int? svs;
        private double? hdop;
        private double? geoidSeparation;
        private double? diffAge;
        private int? refID; 
        #endregion

        public NmeaFields(string row)
        {
            gotFields = GetFields(row);
        }

        #region Properties
        public bool GotFields
        {
            get { return gotFields; }
        }
        public DateTime? UtcTime
        {
            get { return utcTime; }
        }
        public double? Lat84
        {
            get { return lat84; }
        }
        public double? Lon84
        {
            get { return lon84; }
        }
        public double? Alt84
        {
            get { return alt84; }
        }
        public double? Northing
        {
            get { return northing; }
        }
        public double? Easting
        {
            get { return easting; }
        }
        public double? Height
        {
            get { return height; }
        }
        public KnownStatusEnum? Status
        {
            get { return status; }
        }
        public int? Svs
        {
            get { return svs; }
        }
        public double? Hdop
        {
            get { return hdop; }
        }
        public double? GeoidSeparation
        {
            get { return geoidSeparation; }
        }
        public double? DiffAge
        {
            get { return diffAge; }
        }
        public int? RefID
        {
            get { return refID; }
        } 
        #endregion

        #region Protected methodes
        /// <summary>
        /// Computes the checksum over the characters between the leading '$' and the '*' (the
        /// Substring skips the first character and the last three, '*hh'), formats it as two
        /// uppercase hex digits and compares it case-insensitively with the last two characters.
        /// Any exception, such as a row too short to slice, counts as a mismatch.
        /// </summary>
        private bool IsChecksumOk(string row)
        {
            try
            {
                byte checksum = NmeaBuilder.GetCheckSum(row.Substring(1, row.Length - 4));
                return 0 == String.Compare(checksum.ToString("X02"), row.Substring(row.Length - 2, 2), true);
            }
            // codenarc-disable CatchThrowable, CatchThrowable, CatchException
            // Can happen
            catch
            {
                return false;
            }
            // codenarc-enable CatchThrowable, CatchThrowable, CatchException
        }


        ///<summary> UTC Position (hhmmss.ss)
        /// Latitude (ddmm.mmmm)
        /// N/S Indicator
        /// Longitude (dddmm.mmmm)
        /// E/W indicator
        /// Position Quality Indicator
        /// Number Of SVs in Use [00-12]
        /// Horizontal Dilution of Precision(HDOP)
        /// Mean Sea Level Altitude with units(m)
        /// Geoid Separation with units(m)
        /// Age of Diff. Corr. (DF7 &amp; DF9) (second)
        /// Diff.Ref. Station ID(DF7 &amp; DF9)
        /// Checksum
        /// eg $GPGGA,050355.06,4522.4901441,N,00544.2928916,E,1,12,1.0,676.836,M,48.0,M,,*4D
        /// </summary>
        private bool GetGgaFields(string row)
        {
            // Index 0 is the '$..GGA' header, so fields start at 1; empty fields are skipped and
            // their values stay null.
            string[] values = row.Split(',');
            for (int i = 1; i < values.Length; i++)
            {
                if (values[i].Length == 0)
                {
                    continue;
                }
                bool ok = false;
                try
                {
                    switch (i)
                    {
                        case 1: ok = GetUtcTime(values[i]); break;
                        case 2: ok = GetLatitude(values[i]); break;
                        // The hemisphere indicators rely on loop order: the latitude at index 2 is
                        // parsed before its indicator at 3, which negates it for 'S'. If the
                        // latitude was empty, lat84 is null and multiplying keeps it null.
                        case 3: if (-1 != values[i].IndexOf('S')) { lat84 *= -1; } ok = true; break;
                        case 4: ok = GetLongitude(values[i]); break;
                        case 5: if (-1 != values[i].IndexOf('W')) { lon84 *= -1; } ok = true; break;
                        case 6: ok = GetQualityIndicator(values[i]); break;
                        case 7: ok = GetValue(values[i], ref svs); break;
                        case 8: ok = GetValue(values[i], ref hdop); break;
                        case 9: ok = GetValue(values[i], ref alt84); break;
                        //10 is 'M'
                        case 11: ok = GetValue(values[i], ref geoidSeparation); break;
                        //12 is 'M'
                        //13 is Age of Diferential GPS Data
                        //14 is Differencial Reference Station ID
                        default: continue;
                    }
                    // A field that fails to parse rejects the whole sentence, though earlier
                    // fields keep their values.
                    if (!ok)
                    {
                        return false;
                    }
                }
                // codenarc-disable CatchThrowable
                catch { return false; }
                // codenarc-enable CatchThrowable
            }
            // A GGA row counts as parsed only if both coordinates were present; for example, a
            // no-fix sentence with empty latitude and longitude fields returns false.
            return null != Lon84 && null != Lat84;
        }

        //$GPGLL - Geographic Position
        //Example: $GPGLL,4729.1237,N,00833.9839,E,132857,A,A*64
        private bool GetGllFields(string row)
        {
            // GLL puts the latitude first and the time at index 5; fields past index 5 are
            // ignored.
            string[] values = row.Split(',');
            for (int i = 1; i < values.Length; i++)
            {
                if (values[i].Length == 0)
                {
                    continue;
                }
                bool ok = false;
                try
                {
                    switch (i)
                    {
                        case 1: ok = GetLatitude(values[i]); break;
                        case 2: if (-1 != values[i].IndexOf('S')) { lat84 *= -1; } ok = true; break;
                        case 3: ok = GetLongitude(values[i]); break;
                        case 4: if (-1 != values[i].IndexOf('W')) { lon84 *= -1; } ok = true; break;
                        case 5: ok = GetUtcTime(values[i]); break;
                       default: continue;
                    }
                    if (!ok)
                    {
                        return false;
                    }
                }
                // codenarc-disable CatchThrowable
                catch { return false; }
                // codenarc-enable CatchThrowable
            }
            // Unlike GGA and GMP, GLL succeeds even when the latitude or longitude was empty, as
            // long as no non-empty field failed.
            return true;
        }

        /// <summary>
        /// Reads the time, northing, easting and quality figures from a GMP sentence; indices 2, 3
        /// and 6 are skipped without parsing.
        /// </summary>
        private bool GetGmpFields(string row)
        {
            string[] values = row.Split(',');
            for (int i = 1; i < values.Length; i++)
            {
                if (values[i].Length == 0)
                {
                    continue;
                }
                bool ok = false;
                try
                {
                    switch (i)
                    {
                        case 1: ok = GetUtcTime(values[i]); break;
                        // North south Accuracy
                        case 2: continue;
                        case 3: continue;
                        case 4: ok = GetValue(values[i], ref northing); break;
                        case 5: ok = GetValue(values[i], ref easting); break;
                        // 6 ellipsoidal height
                        case 7: ok = GetValue(values[i], ref svs); break;
                        case 8: ok = GetValue(values[i], ref hdop); break;
                        case 9: ok = GetValue(values[i], ref height); break;
                        case 10: ok = GetValue(values[i], ref geoidSeparation); break;
                        case 11: ok = GetValue(values[i], ref diffAge); break;
                        case 12: ok = GetValue(values[i], ref refID); break;
                        default: continue;
                    }
                    if (!ok)
                    {
                        return false;
                    }
                }
                // codenarc-disable CatchThrowable
                catch { return false; }
                // codenarc-enable CatchThrowable
            }
            // Succeeds only when both northing and easting were read.
            return null != Northing && null != Easting;
        }

        /// <summary>
        /// Reads hhmmss[.ss]. For example, '050355.06' gives hour 5, minute 3 and second 55, and
        /// the fraction (55.06 - 55) * 1000 rounds to 60 ms. Fewer than six characters or a
        /// non-numeric part throws and returns false, and so does an out-of-range hour or minute,
        /// which makes the DateTime constructor throw.
        /// </summary>
        private bool GetUtcTime(string field)
        {
            try
            {
                    int hour = Int32.Parse(field.Substring(0, 2), CultureInfo.InvariantCulture);
                    int minute = Int32.Parse(field.Substring(2, 2), CultureInfo.InvariantCulture);
                    int second = Int32.Parse(field.Substring(4, 2), CultureInfo.InvariantCulture);
                    double millisecond = (double.Parse(field.Substring(4), CultureInfo.InvariantCulture) - second) * 1000;
                    utcTime = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, hour, minute,
                        second, (int)(Math.Round(millisecond)));
                    return true;
                }
            // codenarc-disable CatchThrowable
            catch { return false; }
            // codenarc-enable CatchThrowable
        }

        /// <summary>
        /// Latitude comes as ddmm.mmmm: the first two characters are degrees and the rest minutes.
        /// For example, '4522.4901441' gives 45 + 22.4901441 / 60 = 45.3748357. The sign is applied
        /// later by the hemisphere field.
        /// </summary>
        private bool GetLatitude(string field)
        {
            try
            {
                double deg = Double.Parse(field.Substring(0, 2), CultureInfo.InvariantCulture);
                double min = Double.Parse(field.Substring(2), CultureInfo.InvariantCulture);
                lat84 = deg + min / 60.0;
                return true;
            }
            // codenarc-disable CatchThrowable
            catch { return false; }
            // codenarc-enable CatchThrowable
        }

        /// <summary>
        /// Longitude has three degree digits: '00544.2928916' gives 5 + 44.2928916 / 60 =
        /// 5.7382149.
        /// </summary>
        private bool GetLongitude(string field)
        {
            try
            {
                double deg = Double.Parse(field.Substring(0, 3), CultureInfo.InvariantCulture);
                double min = Double.Parse(field.Substring(3), CultureInfo.InvariantCulture);
                lon84 = deg + min / 60.0;
                return true;
            }
            // codenarc-disable CatchThrowable
            catch { return false; }
            // codenarc-enable CatchThrowable
        }

        /// <summary>
        /// Maps the GGA quality digit: 1 and 3 to AUTONOMOUS, 2 to DGPS, 4 to FIXED, 5 to FLOAT, 6
        /// to APPROXIMATED, and 0, 8 or any other integer to NONE. Only a non-integer field returns
        /// false.
        /// </summary>
        private bool GetQualityIndicator(string field)
        {
            try
            {
                int qualityIndicator = Int32.Parse(field, CultureInfo.InvariantCulture);
                switch (qualityIndicator)
                {
                    case 1:
                    case 3: status = KnownStatusEnum.AUTONOMOUS; break;
                    case 2: status = KnownStatusEnum.DGPS; break;
                    case 4: status = KnownStatusEnum.FIXED; break;
                    case 5: status = KnownStatusEnum.FLOAT; break;
                    case 6: status = KnownStatusEnum.APPROXIMATED; break;
                    case 0:
                    case 8: status = KnownStatusEnum.NONE; break;
                    default: status = KnownStatusEnum.NONE; break;
                }
                return true;
            }
            // codenarc-disable CatchThrowable
            catch
            // codenarc-enable CatchThrowable
            { }
            return false;
        }

        private bool GetSvs(string field)
        {
            try
            {
                svs = Int32.Parse(field, CultureInfo.InvariantCulture);
                return true;
            }
            // codenarc-disable CatchThrowable
            catch { return false; }
            // codenarc-enable CatchThrowable
        }
        /// <summary>
        /// The GetValue overloads assign through ref only after a successful parse. On failure the
        /// target keeps its previous value (null on a fresh instance) and false is returned.
        /// </summary>
        private bool GetValue(string field, ref int? value)
        {
            try
            {
                value = Int32.Parse(field, CultureInfo.InvariantCulture);
                return true;
            }
            // codenarc-disable CatchThrowable
            catch { return false; }
            // codenarc-enable CatchThrowable
        }
        private bool GetValue(string field, ref double? value)
        {
            try
            {
                value = Double.Parse(field, CultureInfo.InvariantCulture);
                return true;
            }
            // codenarc-disable CatchThrowable
            catch { return false; }
            // codenarc-enable CatchThrowable
        }
        /// <summary>
        /// Char.Parse accepts exactly one character; a longer string fails.
        /// </summary>
        private bool GetValue(string field, ref char? value)
        {
            try
            {
                value = Char.Parse(field);
                return true;
            }
            // codenarc-disable CatchThrowable
            catch { return false; }
            // codenarc-enable CatchThrowable
        }
        #endregion
        #region Public methodes
        /// <summary>
        /// Resets gotFields before parsing. A '*' third from the end marks a checksum: a mismatch
        /// rejects the row, and a match strips '*hh' so the last field does not carry it. Rows
        /// without a '*' there are parsed unchecked. A null row or one shorter than three
        /// characters throws on indexing and returns false.
        /// </summary>
        protected bool GetFields(string row)
        {
            try
            {
                gotFields = false;
                string row2;
                if ('*' == row[row.Length - 3])
                {
                    if (IsChecksumOk(row))
                    {
                        row2 = row.Substring(0, row.Length - 3);
                    }
                    else
                    {
                        return false;
                    }
                }
                else
                {
                    row2 = row;
                }
                // The two dots accept any talker ID, so '$GPGGA' and '$GNGGA' both match.
                // Sentences of any other type leave gotFields false.
                Regex fixdata = new Regex(@"^\$..GGA,");
                Regex position = new Regex(@"^\$..GLL,");
                Regex modeGpos = new Regex(@"^\$..GMP,");
                if (fixdata.IsMatch(row2))
                {
                    gotFields = GetGgaFields(row2);
                }
                else if (position.IsMatch(row2))
                {
                    gotFields = GetGllFields(row2);
                }
                else if (modeGpos.IsMatch(row2))
                {
                    gotFields = GetGmpFields(row2);
                }
                return gotFields;
            }
            // codenarc-disable CatchThrowable
            catch { return false; }
            // codenarc-enable CatchThrowable
        }
        #endregion
    }
}
