/*
 * Converts angles between a double in decimal degrees and display text, acting as a TypeConverter.
 * Output follows the angular unit chosen in the Application settings: plain decimal degrees,
 * degrees with decimal minutes, or degrees, minutes and decimal seconds. A negative angle gets a
 * leading minus in each of these forms. Parsing ignores that setting. It reads one, two or three
 * numbers, and a hemisphere letter or a minus anywhere in the text makes the result negative.
 */
using System;
using System.Globalization;
using System.ComponentModel;
using System.Text.RegularExpressions;

namespace GNSS
{
    public class AngleConverter : TypeConverter
    {
        public override Object ConvertTo( ITypeDescriptorContext context, CultureInfo culture, Object value, Type destinationType)
        {
            if (destinationType == typeof(string) && value is double)
            {
                double deg = (double)value;
                if (Application.AngularUnit == AngularUnit.DecimalDegrees)
                {
                    // Nine decimals, so 12.5 becomes "12.500000000".
                    return String.Format("{0:0.000000000}", deg);
                }

                // The sign is removed first so the truncation and rounding below work on a
                // positive value. It comes back only as a "-" prefix.
                int sign = 1;
                if (deg < 0.0)
                {
                    sign = -1;
                    deg = -deg;
                }

                int d = (int)deg;
                deg = (deg - d) * 60.0;
                if (Application.AngularUnit == AngularUnit.DegreesMinnutes)
                {
                    // Minutes are rounded half up to seven decimals. If this reaches 60 it carries
                    // into degrees: 10.99999999999 degrees gives 59.9999999994 minutes, which
                    // prints as 11° 00.0000000' rather than 10° 60'.
                    deg = (long)(deg * 10000000 + 0.5) / 10000000.0;
                    if (deg >= 60.0)
                    {
                        deg = 0;
                        d = d + 1;
                    }
                    return String.Format("{0}{1}° {2:00.0000000}'", sign < 0 ? "-" : "", d, deg);
                }
                else
                {
                    int m = (int)deg;
                    double s = (deg - m) * 60.0;
                    // Seconds are rounded to five decimals with the same carry into minutes and
                    // then degrees. For example, -12.5 prints as -12° 30' 00.00000".
                    s = (long)(s * 100000.0 + 0.5) / 100000.0;
                    if (s >= 60.0)
                    {
                        s = 0.0;
                        m++;
                        if (m >= 60)
                        {
                            m = 0;
                            d++;
                        }
                    }
                    return String.Format("{0}{1}° {2:00}' {3:00.00000}\"", sign < 0 ? "-" : "", d, m, s);
                }
            }

            return base.ConvertTo(context, culture, value, destinationType);
        }

        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
        {
            if (sourceType == typeof(string))
            {
                return true;
            }

            return base.CanConvertFrom(context, sourceType);
        }

        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            if (value is string)
            {
                // Any s, S, w, W or minus anywhere in the text makes the result negative.
                int sign = Regex.IsMatch((string)value,"[sSwW\\-]") ? -1 : 1;
                // Every character other than a digit, dot or comma becomes a blank. So "12° 30'
                // 15\" S" splits into 12, 30 and 15, and the result is -(12 + 30/60 + 15/3600) =
                // -12.5041667.
                string deg = Regex.Replace( (string)value, "[^0-9\\.\\,]", " ");
                string[] parts = Regex.Split(deg.Trim(), " +");

                if (parts.Length >= 3)
                {
                    double d = Convert.ToDouble(parts[0]);
                    double m = Convert.ToDouble(parts[1]);
                    double s = Convert.ToDouble(parts[2]);

                    return ((d + m / 60.0 + s / 3600.0) * sign);
                }
                else if (parts.Length >= 2)
                {
                    double dd = Convert.ToDouble(parts[0]);
                    double mm = Convert.ToDouble(parts[1]);

                    return ((dd + mm / 60.0) * sign);
                }
                else if (parts.Length >= 1)
                {
                    double dd = Convert.ToDouble(parts[0]);

                    return (dd * sign);
                }
                else
                {
                    throw new ArgumentException("Can not convert '" + (string)value + "' to type Angle");
                }
            }
 
            return base.ConvertFrom(context, culture, value);
        }
    }
}
