/*
 * Parses one comma-separated ProMark point row into typed, nullable values, in the same 29-column
 * order that ProMarkFieldCsvBuilder writes as its header. The constructor runs GetFields once and
 * stores the outcome in GotFields. The id, description and X, Y, Z coordinates are mandatory: too
 * few fields or an unparsable coordinate rejects the row. Every other numeric column is optional,
 * and a value that fails TryParse simply stays null, while status and GLONASS always receive a
 * value. An exception, such as one thrown for an impossible date, also rejects the row.
 */
using System;
using System.Linq;
using System.Globalization;

namespace GeoDataConverter
{
    public class ProMarkCsvFields
    {
        /// <summary>
        /// Minimum field count; any extra trailing fields are ignored.
        /// </summary>
        private const int NB_FIELDS = 29;
        #region attributs
        /// <summary>
        /// True only when the row had enough fields and X, Y and Z all parsed.
        /// </summary>
        private bool gotFields;

        private string name;
        private string description;
        /// <summary>
        /// Columns 2 to 4; always set when GotFields is true.
        /// </summary>
        private double? x;
        private double? y;
        private double? z;
        /// <summary>
        /// Columns 5 to 7; null when empty or not numeric.
        /// </summary>
        private double? lat84;
        private double? lon84;
        private double? alt84;
        private double? deltaX;
        private double? deltaY;
        private double? deltaZ;
        private int? svs;
        private double? pdop;
        private KnownStatusEnum? status;
        /// <summary>
        /// True only for 'Y' or 'y' in column 14; an empty column gives false rather than null.
        /// </summary>
        private bool? glonass;
        private double? hrms;
        private double? vrms;
        private DateTime? dateTime;
        /// <summary>
        /// A span built from a whole number of seconds in column 24.
        /// </summary>
        private TimeSpan? occupation;
        private double? antennaHeight;
        private double? antennaSlant;
        private double? offsetDistance;
        private double? offsetBearing;

        #endregion

        public ProMarkCsvFields(string row)
        {
            gotFields = GetFields(row);
        }

        #region Properties
        public bool GotFields
        {
            get { return gotFields; }
        }

        public string Name
        {
            get { return name; }
        }

        public string Description
        {
            get { return description; }
        }
        public double? X
        {
            get { return x; }
        }
        public double? Y
        {
            get { return y; }
        }

        public double? Z
        {
            get { return z; }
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
        public double? DeltaX
        {
            get { return deltaX; }
        }
        public double? DeltaY
        {
            get { return deltaY; }
        }
        public double? DeltaZ
        {
            get { return deltaZ; }
        }
        public int? Svs
        {
            get { return svs; }
        }
        public double? Pdop
        {
            get { return pdop; }
        }
        public KnownStatusEnum? Status
        {
            get { return status; }
        }
        public bool? Glonass
        {
            get { return glonass; }
            set { glonass = value; }
        }
        public double? HRMS
        {
            get { return hrms; }
        }
        public double? VRMS
        {
            get { return vrms; }
        }
        public DateTime? DateTime
        {
            get { return dateTime; }
        }
        public TimeSpan? Occupation
        {
            get { return occupation; }
        }
        public double? AntennaHeight
        {
            get { return antennaHeight; }
        }
        public double? AntennaSlant
        {
            get { return antennaSlant; }
        }
        public double? OffsetDistance
        {
            get { return offsetDistance; }
        }
        public double? OffsetBearing
        {
            get { return offsetBearing; }
        } 

        #endregion

        #region Public methodes
        /// <summary>
        /// Fields are addressed by fixed position. An empty column still occupies its slot after
        /// Split, so empty values keep later columns aligned. All numbers are parsed with the
        /// invariant culture.
        /// </summary>
        protected bool GetFields(string row)
        {
            try
            {
                string[] values = row.Split(',');
                // For example, a row with 28 fields returns false before anything is stored.
                if (values.Length < NB_FIELDS)
                {
                    return false;
                }
                //Station ID
                name = values[0];
                // description
                description = values[1];
                //NEZ
                double x, y, z;
                // The three coordinates are all-or-nothing: evaluation stops at the first failure
                // and the row is rejected without storing any of them.
                if (double.TryParse(values[2], NumberStyles.Any, CultureInfo.InvariantCulture, out x)
                    && double.TryParse(values[3], NumberStyles.Any, CultureInfo.InvariantCulture, out y)
                    && double.TryParse(values[4], NumberStyles.Any, CultureInfo.InvariantCulture, out z))
                {
                    this.x = x;
                    this.y = y;
                    this.z = z;
                }
                else
                {
                    return false;
                }
                //lat lon alt are at site 5, 6, 7
                double lat84, lon84, alt84;
                // From here on, parse failures never reject the row; the matching field just stays
                // null.
                if (double.TryParse(values[5], NumberStyles.Any, CultureInfo.InvariantCulture, out lat84))
                {
                    this.lat84 = lat84;
                }
                if (double.TryParse(values[6], NumberStyles.Any, CultureInfo.InvariantCulture, out lon84))
                {
                    this.lon84 = lon84;
                }
                if (double.TryParse(values[7], NumberStyles.Any, CultureInfo.InvariantCulture, out alt84))
                {
                    this.alt84 = alt84;
                }

                //Delta x,y,z
                double deltaX, deltaY, deltaZ;
                if (double.TryParse(values[8], NumberStyles.Any, CultureInfo.InvariantCulture, out deltaX))
                {
                    this.deltaX = deltaX;
                }
                if (double.TryParse(values[9], NumberStyles.Any, CultureInfo.InvariantCulture, out deltaY))
                {

                    this.deltaY = deltaY;
                }
                if (double.TryParse(values[10], NumberStyles.Any, CultureInfo.InvariantCulture, out deltaZ))
                {

                    this.deltaZ = deltaZ;
                }
                //satellites
                int satellites;
                if (int.TryParse(values[11], NumberStyles.Integer, CultureInfo.InvariantCulture, out satellites))
                {
                    svs = satellites;
                }
                //pdop
                double pdop;
                if (double.TryParse(values[12], NumberStyles.Any, CultureInfo.InvariantCulture, out pdop))
                {
                    this.pdop = pdop;
                }
                //solution status
                switch (values[13])
                {
                    // Matching is exact and case-sensitive. Only DGPS, FLOAT and FIXED are
                    // recognised, and anything else, including an empty column, becomes NONE.
                    case "DGPS": status = KnownStatusEnum.DGPS; break;
                    case "FLOAT": status = KnownStatusEnum.FLOAT; break;
                    case "FIXED": status = KnownStatusEnum.FIXED; break;
                    default: status = KnownStatusEnum.NONE; break;
                }
                // GLONASS
                Glonass = values[14].Equals("Y") || values[14].Equals("y");
                //hrms
                double hrms;
                if (double.TryParse(values[15], NumberStyles.Any, CultureInfo.InvariantCulture, out hrms))
                {
                    this.hrms = hrms;
                }
                //vrms
                double vrms;
                if (double.TryParse(values[16], NumberStyles.Any, CultureInfo.InvariantCulture, out vrms))
                {
                    this.vrms = vrms;
                }
                //time
                int year, month, day, hour, minute, second, millisecond;
                millisecond = 0;
                // All seven date and time columns must parse, or dateTime stays null; for example,
                // an empty millisecond column leaves it null.
                if (int.TryParse(values[17], NumberStyles.Integer, CultureInfo.InvariantCulture, out year)
                    && int.TryParse(values[18], NumberStyles.Integer, CultureInfo.InvariantCulture, out month)
                    && int.TryParse(values[19], NumberStyles.Integer, CultureInfo.InvariantCulture, out day)
                    && int.TryParse(values[20], NumberStyles.Integer, CultureInfo.InvariantCulture, out hour)
                    && int.TryParse(values[21], NumberStyles.Integer, CultureInfo.InvariantCulture, out minute)
                    && int.TryParse(values[22], NumberStyles.Integer, CultureInfo.InvariantCulture, out second)
                    && int.TryParse(values[23], NumberStyles.Integer, CultureInfo.InvariantCulture, out millisecond))
                {
                    // Out-of-range numbers, such as month 13, make this constructor throw, and the
                    // catch turns that into a rejected row even though the coordinates were valid.
                    dateTime = new DateTime(year, month, day, hour, minute, second, millisecond);
                }
                //occupation
                int span = 0;
                if (int.TryParse(values[24], NumberStyles.Integer, CultureInfo.InvariantCulture, out span))
                {
                    // For example, 90 in column 24 gives a span of 1 minute 30 seconds.
                    occupation = new TimeSpan(0, 0, 0, span, 0);
                }
                // antenna height
                double antennaHeight;
                if (double.TryParse(values[25], NumberStyles.Any, CultureInfo.InvariantCulture, out antennaHeight))
                {
                    this.antennaHeight = antennaHeight;
                }
                //antenna slant
                double antennaSlant;
                if (double.TryParse(values[26], NumberStyles.Any, CultureInfo.InvariantCulture, out antennaSlant))
                {
                    this.antennaSlant = antennaSlant;
                }
                //Offset Distanc
                double offsetDistance;
                if (double.TryParse(values[27], NumberStyles.Any, CultureInfo.InvariantCulture, out offsetDistance))
                {
                    this.offsetDistance = offsetDistance;
                }
                //Offset Bearing
                double offsetBearing;
                if (double.TryParse(values[28], NumberStyles.Any, CultureInfo.InvariantCulture, out offsetBearing))
                {
                    this.offsetBearing = offsetBearing;
                }
                // Reaching here means the mandatory columns parsed; optional columns may still be
                // null.
                return true;
            }
            // codenarc-disable CatchThrowable
            catch { return false; }
            // codenarc-enable CatchThrowable
        }
        #endregion
    }
}
