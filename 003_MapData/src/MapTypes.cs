using System;

namespace MapData
{
    public enum GeometryType { point, line, area, unknown }

    public enum Dimension { two, three }

    public enum AttributeType { text, numeric, boolean, date, unsupported }

    /// <summary>
    /// A point in layer coordinates.
    /// </summary>
    public struct MapPoint
    {
        public double x;
        public double y;
    }

    /// <summary>
    /// A rectangle in layer coordinates.
    /// </summary>
    public class MapRectangle
    {
        public MapRectangle()
        {
        }

        public MapRectangle(double xMin, double yMin, double xMax, double yMax)
        {
            XMin = xMin;
            YMin = yMin;
            XMax = xMax;
            YMax = yMax;
        }

        public double XMin { get; set; }
        public double XMax { get; set; }
        public double YMin { get; set; }
        public double YMax { get; set; }

        /// <summary>
        /// True when the two rectangles overlap or touch.
        /// </summary>
        public bool IntersectsWith(MapRectangle other)
        {
            return XMin <= other.XMax && other.XMin <= XMax && YMin <= other.YMax && other.YMin <= YMax;
        }
    }
}
