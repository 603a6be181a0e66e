/*
 * Converts longitudes between signed decimal degrees and hemisphere text. Output is always
 * degrees, minutes and seconds, with three-digit degrees and an E or W suffix. Parsing splits on
 * the degree, minute and second marks and accepts one to three numbers followed by an optional
 * hemisphere part.
 */
using System;
using System.ComponentModel;

namespace GNSS
{
    public class FieldLongConverter : TypeConverter
    {
        public override Object ConvertTo(ITypeDescriptorContext context, System.Globalization.CultureInfo culture, Object value, Type destinationType)
        {
            if (destinationType == typeof(string) && value is double)
            {
                double deg = (double)value;
                // The hemisphere comes from the sign, then the magnitude is split: -151.25 gives
                // 151 degrees, 15 minutes and 0 seconds.
                bool sign = false;
                if (deg < 0.0)
                {
                    sign = true;
                    deg = -deg;
                }
                int d = (int)deg;
                deg = (deg - d) * 60.0;
                int m = (int)deg;
                double s = (deg - m) * 60.0;
                // Seconds are rounded half up to five decimals. Reaching 60 carries into minutes
                // and then degrees, so 59.9999999 seconds prints as the next whole minute.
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
                // Three-digit degrees keep all longitudes the same width: 5.25 prints as 005° 15'
                // 00.00000"E, with the letter directly after the seconds mark.
                string degree = string.Format("{0:000}", d);
                string mm = string.Format("{0:00}", m);
                string ss = string.Format("{0:00.00000}", s);
                string EW = "E";
                if (sign == true)
                {
                    EW = "W";
                }
                return string.Format("{0}° {1}' {2}\"{3}", degree, mm, ss, EW);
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

        public override object ConvertFrom(ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value)
        {
            if (value is string)
            {
                string intext = (string)value;
                // "151° 15' 00.00000\"W" splits into "151", " 15", " 00.00000" and "W". These four
                // parts give -(151 + 15/60) = -151.25.
                string[] parts = intext.Split('°', '\'', '"');
                if (parts.Length == 4)
                {
                    double d = Convert.ToDouble(parts[0]);
                    double m = Convert.ToDouble(parts[1]);
                    double s = Convert.ToDouble(parts[2]);
                    bool sign = false;
                    // Only an uppercase W in the last part makes the value negative; anything else
                    // counts as east.
                    if (parts[3].Contains("W"))
                    {
                        sign = true;
                    }
                    d = d + m / 60.0 + s / 3600.0;
                    if (sign == true)
                    {
                        d = -d;
                    }
                    return d;
                }
                else if (parts.Length == 3)
                {
                    double d = Convert.ToDouble(parts[0]);
                    double m = Convert.ToDouble(parts[1]);
                    bool sign = false;
                    if (parts[2].Contains("W"))
                    {
                        sign = true;
                    }
                    d = d + m / 60.0;
                    if (sign == true)
                    {
                        d = -d;
                    }
                    return d;
                }
                else if (parts.Length == 2)
                {
                    double d = Convert.ToDouble(parts[0]);
                    if (parts[1].Contains("W"))
                    {
                        d = -d;
                    }
                    return d;
                }
                else if (parts.Length == 1)
                {
                    double d = Convert.ToDouble(parts[0]);
                    return d;
                }
            }
            // Any other part count, or a value that is not a string, goes to the base
            // TypeConverter, which throws NotSupportedException.
            return base.ConvertFrom(context, culture, value);
        }
    }
}
