// Stand-in for the TransfoProxy assembly, outside code that can't be had: the coordinate system
// calls of MapData and WebData, handing on to the NuGet package ProjNET.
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

        public bool WgsToLgh(double x, double y, double z, ref double lat, ref double lon, ref double height)
        {
            double[] result;
            if (!Transform(GeocentricCoordinateSystem.WGS84, GeographicCoordinateSystem.WGS84, new double[] { x, y, z }, out result))
                return false;
            lon = result[0];
            lat = result[1];
            height = result[2];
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
