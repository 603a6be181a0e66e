/*
 * Lists the solution quality states that parsed NMEA and ProMark points map onto.
 */
namespace GeoDataConverter
{
    public enum KnownStatusEnum
    {
        APPROXIMATED = 0,
        AUTONOMOUS,
        DGPS,
        FLOAT,
        FIXED,
        NONE
    }
}
