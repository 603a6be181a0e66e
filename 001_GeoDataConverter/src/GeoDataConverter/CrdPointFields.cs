/*
 * Holds one point's northing, easting and elevation with its description and name, laid out
 * sequentially with one-byte packing.
 */
using System.Runtime.InteropServices;

namespace GeoDataConverter
{
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct CrdPointFields
    {
        public double northing;
        public double easting;
        public double elevation;
        public string description;
        public string name;        
    }
}
