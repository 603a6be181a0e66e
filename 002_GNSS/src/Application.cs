/*
 * Static access point to two pluggable services: a man-machine interface that supplies localized
 * text and images, and a unit-settings object. Callers assign both through the setters. While a
 * service is null, every getter falls back to a fixed default: geographic coordinates, meters,
 * degrees-minutes-seconds and 95 % confidence. From these settings it derives scale factors, a
 * distance between two points, and the display names and descriptions of properties. Coordinate
 * and error names in those labels change with the coordinate system and the confidence level.
 */
using System;
using System.Drawing;

namespace GNSS
{
    public class Application
    {
        /// <summary>
        /// Null until MMI is set. Localization then returns each key unchanged and GetImage returns
        /// null.
        /// </summary>
        private static IManMachineInterface mmi;
        public static IManMachineInterface MMI { get { return Application.mmi; } set { Application.mmi = value; } }

        /// <summary>
        /// Null until Units is set. The derived properties below then use their built-in defaults.
        /// </summary>
        protected static IUnitSettings units;
        public static IUnitSettings Units { get { return Application.units; } set { Application.units = value; } }

        public static SystemType SystemType
        {
            get
            {
                if (units == null)
                {
                    return SystemType.Geographic;
                }
                return units.SystemType;
            }
        }

        public static LinearUnit LinearUnit
        {
            get
            {
                if (units == null)
                {
                    return LinearUnit.Meters;
                }
                return units.LinearUnit;
            }
        }

        public static AngularUnit AngularUnit
        {
            get
            {
                if (units == null)
                {
                    return AngularUnit.DegreesMinutesSeconds;
                }
                return units.AngularUnit;
            }
        }

        public static ConfidenceLevel ConfidenceLevel
        {
            get
            {
                if (units == null)
                {
                    return ConfidenceLevel.NinetyFivePercent;
                }
                return units.ConfidenceLevel;
            }
        }

        /// <summary>
        /// Two-sided normal quantiles: a one-sigma error is scaled by 1.96 at 95 % and by 2.58 at
        /// 99 %. Any other level leaves it at 1.
        /// </summary>
        public static double ErrorPerSigmaRatio(ConfidenceLevel level)
        {
            switch (level)
            {
                case GNSS.ConfidenceLevel.NinetyFivePercent: return 1.96;
                case GNSS.ConfidenceLevel.NinetyNinePercent: return 2.58;
                default: return 1.0;
            }
        }

        public static double ErrorPerSigma
        {
            get
            {
               return Application.ErrorPerSigmaRatio(Application.ConfidenceLevel);
            }
        }

        /// <summary>
        /// The international foot is 0.3048 m and the US survey foot is 1200/3937 m. Meters and any
        /// unit not listed give 1.
        /// </summary>
        public static double MetersPerUnitRatio(LinearUnit unit)
        {
            switch (unit)
            {
                case LinearUnit.Feet: return 0.3048;
                case LinearUnit.SurveyFeet: return 0.30480060960121924;
                default: return 1.0;
            }
        }

        public static double MetersPerUnit
        {
            get
            {
                return Application.MetersPerUnitRatio(Application.LinearUnit);
            }
        }

        /// <summary>
        /// Distances are shown with three decimals.
        /// </summary>
        public static string DistanceFormat { get { return "{0:0.000}"; } }

        /// <summary>
        /// A unit not listed here gets an empty symbol.
        /// </summary>
        public static string LinearUnitSymbol
        {
            get
            {
                switch (LinearUnit)
                {
                    case LinearUnit.Feet: return Application.GetLocalizedString("ft");
                    case LinearUnit.Meters: return Application.GetLocalizedString("m");
                    case LinearUnit.SurveyFeet: return Application.GetLocalizedString("USft");
                    default: return "";
                }
            }
        }

        /// <summary>
        /// Geographic input is read as degrees on a local flat approximation. One degree of
        /// latitude is 60 minutes of 1852 m, or 111120 m. A longitude difference is shortened by
        /// the cosine of the mean latitude, so 1° east at 60° latitude is about 55560 m. Other
        /// systems scale both axes by the linear unit. Height is always scaled by the linear unit,
        /// geographic input included.
        /// </summary>
        public static double GetDistanceInMeters(double x1, double y1, double z1, double x2, double y2, double z2)
        {
            double dx, dy;
            if (SystemType == SystemType.Geographic)
            {
                dx = (x2 - x1) * 1852.0 * 60.0 * Math.Cos(((y1 + y2) / 2) * Math.PI / 180);
                dy = (y2 - y1) * 1852.0 * 60.0;
            }
            else
            {
                dx = (x2 - x1) * MetersPerUnit;
                dy = (y2 - y1) * MetersPerUnit;
            }
            double dz = (z2 - z1) * MetersPerUnit;
 
            return Math.Sqrt(dx * dx + dy * dy + dz * dz);
        }

        public static string GetLocalizedString(string value)
        {
            if (mmi == null)
            {
                return value;
            }

            return mmi.GetLocalizedString(value);
        }

        public static Image GetImage(string value)
        {
            if (mmi == null)
            {
                return null;
            }

            return mmi.GetImage(value);
        }

        /// <summary>
        /// Maps the generic names X, Y and Z to the axis names of the current system. For example,
        /// "Y" becomes "Latitude" for geographic and "Northing" for any system other than
        /// geographic or geocentric. Every error property collapses into one name built from the
        /// confidence level, such as "NinetyFivePercentError".
        /// </summary>
        private static string GetContextualName(string propertyName)
        {
            switch (propertyName)
            {
                case "X":
                    switch (SystemType)
                    {
                        case SystemType.Geocentric: return "X";
                        case SystemType.Geographic: return "Longitude";
                        default: return "Easting";
                    }
                case "Y":
                    switch (SystemType)
                    {
                        case SystemType.Geocentric: return "Y";
                        case SystemType.Geographic: return "Latitude";
                        default: return "Northing";
                    }
                case "Z":
                    switch (SystemType)
                    {
                        case SystemType.Geocentric: return "Z";
                        default: return "Height";
                    }
                case "Error":
                case "XError":
                case "YError":
                case "ZError":
                case "DXError":
                case "DYError":
                case "DZError":
                case "LengthError":
                    return ConfidenceLevel.ToString() + "Error";
                default:
                    return propertyName;
            }
        }

        public static string GetDisplayName(string typeName, string propertyName)
        {
            propertyName = GetContextualName(propertyName);

            //using Type name to avoid duplicate property names, example "ItemName", "Name"
            string result = GetLocalizedString(typeName + propertyName);
            // These null checks only take effect when the interface returns null for an unknown
            // key. With no interface set, the key itself comes back and is shown, for example
            // "PointLatitude" for type "Point".
            if (result != null)
            {
                return result;
            }

            result = GetLocalizedString(propertyName);
            if (result != null)
            {
                return result;
            }

            return "Missing Resource '" + propertyName + "'";
        }

        public static string GetDescription(string typeName, string propertyName)
        {
            propertyName = GetContextualName(propertyName);

            // Tries the type-qualified description key first, then the plain one. The result is
            // null if the interface returns null for both.
            string result = GetLocalizedString(typeName + propertyName +"Description");
            if (result != null)
            {
                return result;
            }

            return GetLocalizedString(propertyName + "Description");
        }
    }
}
