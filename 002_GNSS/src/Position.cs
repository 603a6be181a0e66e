using System;

namespace GNSS
{
    ///<summary>
    /// Structure holding an point in ECEF coordinates
    ///</summary>
    public struct Position
    {
        /// <summary>
        /// The origin marks an unknown position, so a point exactly at (0, 0, 0) also reads as
        /// unknown.
        /// </summary>
        public static readonly Position UnknownPosition = new Position(0, 0, 0);

        public double x;
        public double y;
        public double z;

        public Position(double x, double y, double z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }
        public bool IsUnknownPosition
        {
            get
            {
                return (x == Position.UnknownPosition.x) &&
                       (y == Position.UnknownPosition.y) &&
                       (z == Position.UnknownPosition.z);
            }
        }

        /// <summary>
        /// Distance in meters between to points in ECEF.
        /// </summary>
        /// <param name="other">Other point in ECEF</param>
        /// <returns>Distance in meters.</returns>
        public double GetDistance(Position other)
        {
            double dx = other.x - x;
            double dy = other.y - y;
            double dz = other.z - z;
            // This is the straight-line distance, in the same unit as the coordinates.
            return Math.Sqrt((dx * dx) + (dy * dy) + (dz * dz));
        }

    }
}
