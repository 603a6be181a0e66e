/*
 * Unknown, first in the list, is 0 and so any unset field's value.
 */
using System;

namespace GNSS
{
    public enum ExchangeFormatValueTypeEnum
    {
        Unknown,
        Float,
        FloatArray,
        Integer,
        IntegerArray,
        ASCII,
        Undefined,
        Double
    }
}
