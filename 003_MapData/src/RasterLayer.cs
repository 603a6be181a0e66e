using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Imaging;

namespace MapData
{
	/// <summary>
	/// Descripción breve de RasterLayer.
	/// </summary>
	public class RasterLayer : MapLayer
	{
        protected String filePath;		//path de el fichero de raster
        protected GDALProxy.MRasterLayer rasterLayer;

        public RasterLayer(String filePath)
		{
            this.filePath = filePath;
            rasterLayer = new GDALProxy.MRasterLayer(filePath);
		}

        ~RasterLayer(){}

        [Browsable(false)]
		public override DataType GetDataType()
		{
            return DataType.Raster;
		}

        public bool IsOpen()
        {
            return rasterLayer.IsOpen();
        }

        /// <summary>
        /// Nombre de la capa
        /// </summary>
        /// <returns></returns>
        public override string GetName()
        {
            return System.IO.Path.GetFileName(filePath);
        }

        /// <summary>
        /// Path del fichero donde se almacena la capa
        /// </summary>
        /// <returns></returns>
        public override string GetFilePath()
        {
            return filePath;
        }

        public override string GetCoordSystemWkt()
        {
            string wktVal =  rasterLayer.GetCoordSystemWkt();
			// These substitutions rewrite the GDAL WKT into the datum name and Long/Lat axis order
			// the callers compare against.
			wktVal = wktVal.Replace("WGS_1984","WGS 84");
            wktVal = wktVal.Replace("AXIS[\"Lat\",NORTH],AXIS[\"Long\",EAST]","AXIS[\"Long\",East],AXIS[\"Lat\",North]");
            return wktVal;
        }
		
        /// <summary>
        /// Dibujo de la capa raster
        /// </summary>
        /// <param name="graph"></param>
        /// <param name="rectClient"></param>
        /// <param name="scale"></param>
        /// <param name="xCenter"></param>
        /// <param name="yCenter"></param>
        protected override void  OnDraw(Graphics graph, Rectangle rectClient, 
			double scale, double xCenter, double yCenter)
		{
            // A raster without georeference has no bounds in map units, so nothing is drawn.
            if (!rasterLayer.IsGeoReferenced())
                return;

            MapRectangle rect = new MapRectangle();
            this.GetBounds(ref rect);

            // Rasters entirely outside the view are skipped before any pixel conversion.
            if (!rect.IntersectsWith(DisplayArea))
                return;

            // compute the image limits in pictureBox pixels
            Rectangle dRect = new Rectangle();
            LayerToScreen(rect, ref dRect);

            // if the image has been read from the file, draw it
            if (rasterLayer.GetImage() != null)
                graph.DrawImage(rasterLayer.GetImage(), dRect);
            else
            {
                // While the image has not been read yet, its footprint is shown as a filled black
                // rectangle.
                graph.DrawRectangle(Pens.Black, dRect);
                graph.FillRectangle(Brushes.Black, dRect);
            }
		}

        public override void QueryData()
        {
        }

        /// <summary>
        /// Path de la carpeta donde se almacena la capa
        /// </summary>
        /// <returns></returns>
        public override string GetLayerFolder()
        {
            return "";
        }

        /// <summary>
        /// Obtiene la imagen de referencia de la capa
        /// </summary>
        /// <returns></returns>
        public override System.Drawing.Image GetLayerImage()
        {
            return MapData.Properties.Resources.MapRaster;
        }

        /// <summary>
        /// Bounding Rectangle
        /// </summary>
        /// <param name="bounds">the bounds in the same coordinates as the layer</param>
        /// <returns>returns false if there no bounds</returns>
        public override bool GetBounds(ref MapRectangle bounds)
        {
            // A hidden raster reports no bounds, so it is left out of extent calculations as well
            // as drawing.
            if(!this.isVisible)
                return false;

            double dXMin = 0;
            double dXMax = 0;
            double dYMin = 0;
            double dYMax = 0;

            // Bounds are written only on success. On failure the caller's rectangle keeps its
            // previous values.
            if (rasterLayer.GetDRect(
                ref dXMin, ref dXMax, ref dYMin, ref dYMax))
            {
                bounds.XMin = dXMin;
                bounds.XMax = dXMax;
                bounds.YMin = dYMin;
                bounds.YMax = dYMax;
                return true;
            }
            else
                return false;
        }

        /// <summary>
        /// Release all resources associated with this layer
        /// </summary>
        public override void Close()
        {
            // After Close the underlying GDAL layer is disposed and must not be drawn or queried.
            rasterLayer.Dispose();
        }
    }
}
