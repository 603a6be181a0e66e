// Stand-in for the GDALProxy assembly, outside code that can't be had: a raster layer opened
// through GDAL's C API (Debian's libgdal) for its size, geotransform and projection, with its
// picture read through System.Drawing.
using System;
using System.Drawing;
using System.Runtime.InteropServices;

namespace GDALProxy
{
    public class MRasterLayer : IDisposable
    {
        [DllImport("gdal")] private static extern void GDALAllRegister();
        [DllImport("gdal")] private static extern IntPtr GDALOpen(string fileName, int access);
        [DllImport("gdal")] private static extern void GDALClose(IntPtr dataset);
        [DllImport("gdal")] private static extern int GDALGetRasterXSize(IntPtr dataset);
        [DllImport("gdal")] private static extern int GDALGetRasterYSize(IntPtr dataset);
        [DllImport("gdal")] private static extern int GDALGetGeoTransform(IntPtr dataset, double[] transform);
        [DllImport("gdal")] private static extern IntPtr GDALGetProjectionRef(IntPtr dataset);

        private IntPtr dataset;
        private double[] transform = new double[6];
        private bool geoReferenced;
        private Image image;

        public MRasterLayer(string filePath)
        {
            GDALAllRegister();
            dataset = GDALOpen(filePath, 0);
            if (dataset == IntPtr.Zero)
                return;
            // CE_None (0) when the file or a world file gives the transform.
            geoReferenced = GDALGetGeoTransform(dataset, transform) == 0;
            try
            {
                image = Image.FromFile(filePath);
            }
            catch
            {
                image = null;
            }
        }

        public bool IsOpen() { return dataset != IntPtr.Zero; }

        public bool IsGeoReferenced() { return IsOpen() && geoReferenced; }

        /// <summary>
        /// The extent of the raster in its coordinate system; false when it is not georeferenced.
        /// </summary>
        public bool GetDRect(ref double xMin, ref double xMax, ref double yMin, ref double yMax)
        {
            if (!IsGeoReferenced())
                return false;
            double x1 = transform[0], x2 = transform[0] + transform[1] * GDALGetRasterXSize(dataset);
            double y1 = transform[3], y2 = transform[3] + transform[5] * GDALGetRasterYSize(dataset);
            xMin = Math.Min(x1, x2);
            xMax = Math.Max(x1, x2);
            yMin = Math.Min(y1, y2);
            yMax = Math.Max(y1, y2);
            return true;
        }

        public string GetCoordSystemWkt()
        {
            return IsOpen() ? Marshal.PtrToStringAnsi(GDALGetProjectionRef(dataset)) : "";
        }

        /// <summary>
        /// The picture once read, else null.
        /// </summary>
        public Image GetImage() { return image; }

        public void Dispose()
        {
            if (image != null)
                image.Dispose();
            image = null;
            if (IsOpen())
                GDALClose(dataset);
            dataset = IntPtr.Zero;
        }
    }
}
