/*
 * Attribute that tells DoubleConverter how many decimals to show for the property it marks.
 */
using System;

namespace GNSS
{
    public class DecimalPlaces : Attribute
    {
        int count;

        public DecimalPlaces(int count)
        {
            this.count = count;
        }

        public int Count
        {
            get
            {
                return count;
            }
            set
            {
                count = value;
            }
        }
    }
}
