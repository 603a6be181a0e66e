/*
 * Formats doubles as text with a fixed number of decimals and parses them back. The decimal count
 * comes from a DecimalPlaces attribute on the property being converted, or else from the value
 * given to the constructor. With neither, the default double text is used.
 */
using System;
using System.ComponentModel;

namespace GNSS
{
    public class DoubleConverter : TypeConverter
    {
        int? decimalPlaces;
        
        public DoubleConverter(int? decimalPlaces)
        {
            this.decimalPlaces = decimalPlaces;
        }

        /// <summary>
        /// Fallback count, used only when the property carries no DecimalPlaces attribute.
        /// </summary>
        public int? DecimalPlaces { get { return decimalPlaces; } set { decimalPlaces = value; } }

        public override Object ConvertTo(ITypeDescriptorContext context, System.Globalization.CultureInfo culture, Object value, Type destinationType)
        {
            if (destinationType == typeof(string) && value is double)
            {
                int? decimalPlaces = null ;

                if (context != null && context.PropertyDescriptor != null && context.PropertyDescriptor.Attributes != null)
                {
                    // If several DecimalPlaces attributes are present, the last one in the
                    // collection wins.
                    foreach (Attribute attribute in context.PropertyDescriptor.Attributes)
                    {
                        if (attribute is DecimalPlaces)
                        {
                            decimalPlaces = (attribute as DecimalPlaces).Count;
                        }
                    }
                }

                if(decimalPlaces == null)
                {
                    decimalPlaces = this.DecimalPlaces;
                }

                if (decimalPlaces != null)
                {
                    double d = (double)value;
                    // Rounds first, then builds a format with that many zeros. With 3 places,
                    // 1.23456 gets the format "{0:0.000}" and the text "1.235". Math.Round sends
                    // midpoints to the even neighbour.
                    double dRounded = Math.Round(d, (int)decimalPlaces);
                    string format = string.Format("{{0:0.{0}}}", new string('0', (int)decimalPlaces));
                    return string.Format(format, dRounded);
                }
                else
                {
                    return value.ToString();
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

        public override object ConvertFrom(ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value)
        {
            if (value is string)
            {
                // Parses with the current culture. The culture argument is not used here.
                return double.Parse(value as string);
            }

            return base.ConvertFrom(context, culture, value);
        }
    }
}
