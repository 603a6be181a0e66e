/*
 * Three mutable holders of summary figures for a run of readings, with no logic of their own. One
 * holds decimal statistics, one holds the same four figures as whole numbers, and one holds
 * reading counts by kind. Every figure is nullable and starts as null, so null means not set
 * rather than zero. Callers must check HasValue before using a figure.
 */
namespace GeoDataConverter
{
    /// <summary>
    /// Average, Min, Max and Sd as doubles. The setters store any value unchanged, including null
    /// to clear it.
    /// </summary>
    public class AverageParams
    {
        private double? average = null;
        private double? min = null;
        private double? max = null;
        private double? sd = null;

        public AverageParams()
        {
        }
        public double? Average
        {
            get
            {
                return average;
            }
            set
            {
                average = value;
            }
        }
        public double? Min
        {
            get
            {
                return min;
            }
            set
            {
                min = value;
            }
        }
        public double? Max
        {
            get
            {
                return max;
            }
            set
            {
                max = value;
            }
        }
        public double? Sd
        {
            get
            {
                return sd;
            }
            set
            {
                sd = value;
            }
        }
    }

    /// <summary>
    /// Holds the same four figures as int?, so a fractional average or Sd must be converted by the
    /// caller before it can be stored.
    /// </summary>
    public class SatellitesAvgParams
    {
        private int? average = null;
        private int? min = null;
        private int? max = null;
        private int? sd = null;

        public SatellitesAvgParams()
        {
        }

        public int? Average
        {
            get
            {
                return average;
            }
            set
            {
                average = value;
            }
        }
        public int? Min
        {
            get
            {
                return min;
            }
            set
            {
                min = value;
            }
        }
        public int? Max
        {
            get
            {
                return max;
            }
            set
            {
                max = value;
            }
        }
        public int? Sd
        {
            get
            {
                return sd;
            }
            set
            {
                sd = value;
            }
        }
    }

    /// <summary>
    /// Each count is stored on its own. Nothing here ties Valid or the fixed, float and Dgps counts
    /// to the Readings total.
    /// </summary>
    public class ReadingsParams
    {
        private int? readings = null;
        private int? valid = null;
        private int? fixedReading = null;
        private int? floatReadings = null;
        private int? dgpsReadings = null;

        public ReadingsParams()
        {
        }

        public int? Readings
        {
            get
            {
                return readings;
            }
            set
            {
                readings = value;
            }
        }

        public int? Valid
        {
            get
            {
                return valid;
            }
            set
            {
                valid = value;
            }
        }

        /// <summary>
        /// Backed by the field fixedReading, which is singular unlike the property.
        /// </summary>
        public int? FixedReadings
        {
            get
            {
                return fixedReading;
            }
            set
            {
                fixedReading = value;
            }
        }
        public int? FloatReadings
        {
            get
            {
                return floatReadings;
            }
            set
            {
                floatReadings = value;
            }
        }

        public int? DgpsReadings
        {
            get
            {
                return dgpsReadings;
            }
            set
            {
                dgpsReadings = value;
            }
        }
    }
}
