// Stand-in for the TransfoProxy assembly, outside code that can't be had: the coordinate system
// calls of MapData and WebData, handing on to the NuGet package ProjNET, except for XYZ to
// latitude, longitude and height, which ProjNET gives only to about 5 mm.
using System;
using ProjNet.CoordinateSystems;
using ProjNet.CoordinateSystems.Transformations;

namespace TransfoProxy
{
    public class MCoordSystem
    {
        /// <summary>
        /// Replaces the WKT with ProjNET's text of the same coordinate system; false for text that
        /// is no coordinate system.
        /// </summary>
        public static bool NormalizeWkt(ref string wkt)
        {
            try
            {
                wkt = new CoordinateSystemFactory().CreateFromWkt(wkt).WKT;
                return true;
            }
            catch
            {
                return false;
            }
        }
    }

    /// <summary>
    /// Conversions between WGS84 earth-centred XYZ in meters and latitude, longitude in degrees
    /// with ellipsoidal height in meters.
    /// </summary>
    public class MCoordSystemEx
    {
        private static readonly CoordinateTransformationFactory factory = new CoordinateTransformationFactory();

        /// <summary>
        /// On the WGS84 ellipsoid, the latitude iterated until it no longer changes.
        /// </summary>
        public bool WgsToLgh(double x, double y, double z, ref double lat, ref double lon, ref double height)
        {
            const double a = 6378137, f = 1 / 298.257223563, e2 = f * (2 - f);
            double p = Math.Sqrt(x * x + y * y), phi = Math.Atan2(z, p * (1 - e2)), previous, n;
            int step = 0;
            do
            {
                previous = phi;
                n = a / Math.Sqrt(1 - e2 * Math.Sin(phi) * Math.Sin(phi));
                phi = Math.Atan2(z + e2 * n * Math.Sin(phi), p);
            }
            while (Math.Abs(phi - previous) > 1e-15 && ++step < 100);
            n = a / Math.Sqrt(1 - e2 * Math.Sin(phi) * Math.Sin(phi));
            lat = phi * 180 / Math.PI;
            lon = Math.Atan2(y, x) * 180 / Math.PI;
            height = p * Math.Cos(phi) + z * Math.Sin(phi) - a * a / n;
            return true;
        }

        public bool LghToWgs(double lat, double lon, double height, ref double x, ref double y, ref double z)
        {
            double[] result;
            if (!Transform(GeographicCoordinateSystem.WGS84, GeocentricCoordinateSystem.WGS84, new double[] { lon, lat, height }, out result))
                return false;
            x = result[0];
            y = result[1];
            z = result[2];
            return true;
        }

        private static bool Transform(CoordinateSystem source, CoordinateSystem target, double[] point, out double[] result)
        {
            try
            {
                result = factory.CreateFromCoordinateSystems(source, target).MathTransform.Transform(point);
                return true;
            }
            catch
            {
                result = null;
                return false;
            }
        }
    }
}
