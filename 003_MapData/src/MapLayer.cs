using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Imaging;

namespace MapData
{
	/// <summary>
	/// Descripción breve de MapLayer.
	/// </summary>

	public abstract class MapLayer : IComparable
	{
        /// <summary>
        /// The data type of the layer
        /// </summary>
        public enum DataType { Vector, Raster }

		public MapLayer()
		{
            isVisible = true;
        }

        ~MapLayer()
        {
        }

        public bool isVisible = true;

        /// <summary>
        /// Sets the coordinate transformation parameters.
        /// </summary>
        /// <param name="graph">the graphics context</param>
        /// <param name="clientRect">the map area rectangle in pixels</param>
        /// <param name="scale">the scale of the drawing in percentage</param>
        /// <param name="xCenter">the easting coordinate of the center of the drawing area</param>
        /// <param name="yCenter">the northing coordinate of the center of the drawing area</param>
        public static void SetTransformParam( Graphics graph, 
			Rectangle clientRect, double scale, double xCenter, double yCenter )
		{
            // The parameters are static and shared by all layers, so this early return skips the
            // device query when the view is unchanged.
            if (xCenter == xCenterLast && yCenter == yCenterLast && scale == scaleLast && clientRect == clientRectLast
                && isLatLon == isLatLonLast && unitsToMeters == unitsToMetersLast)
                return;

            // Compute transformation parameters

            // Get the size of a pixel in meters ...

            // ... by asking the system for the size in millimeters and
            // dividing by the horizontal resolution in pixels
            IntPtr hdc = graph.GetHdc();
            // This is the physical width of one screen pixel in meters. For example, 340 mm over
            // 1280 pixels gives about 0.000266 m.
            double pixelSize = GDI32.GetDeviceCaps(hdc, DeviceCap.HORZSIZE) * 0.001 / GDI32.GetDeviceCaps(hdc, DeviceCap.HORZRES);
            // The device context must be released before the Graphics object is used again for
            // drawing.
            graph.ReleaseHdc();

            // This factor converts layer units to pixels. With unitsToMeters 1, scale 0.01 and a
            // 0.000266 m pixel, one meter spans about 37.6 pixels.
            xLayerToScreen = yLayerToScreen = unitsToMeters * scale / pixelSize;
            if(isLatLon)
            {
                // meters per degree at the equator
                xLayerToScreen = yLayerToScreen = yLayerToScreen * 111319.49079327358;
                // Longitude degrees shrink with the cosine of latitude, so only the x factor is
                // reduced. At 60 degrees it is halved.
                double alat = yCenter * DEGTORAD;
                xLayerToScreen *= Math.Cos(alat);
            }

			// The visible extent spans half the client width or height on each side of the center.
			// Right and Bottom are used as the size, which assumes the rectangle starts at the
			// origin.
			xMin = xCenter - (clientRect.Right/(2*xLayerToScreen));
			xMax = xCenter + (clientRect.Right/(2*xLayerToScreen));
			yMin = yCenter - (clientRect.Bottom/(2*yLayerToScreen));
			yMax = yCenter + (clientRect.Bottom/(2*yLayerToScreen));

            // The cache is updated only after the extent is computed, so the early return always
            // sees a complete set of parameters.
            xCenterLast = xCenter;
            yCenterLast = yCenter;
            scaleLast = scale;
            clientRectLast = clientRect;
            isLatLonLast = isLatLon;
            unitsToMetersLast = unitsToMeters;
        }

        public void Draw(Graphics graph, Rectangle clientRect, double scale,
            double xCenter, double yCenter)
        {
            // The transform is set even for hidden layers, because the coordinate helpers and
            // DisplayArea read it regardless of visibility.
            SetTransformParam(graph, clientRect, scale, xCenter, yCenter);
            if(isVisible)
                OnDraw(graph, clientRect, scale, xCenter, yCenter);
        }

        /// <summary>
        /// Transform coordinates of a layer point into a screen point
        /// </summary>
        /// <param name="layer">layer coordinates</param>
        /// <param name="screen">screen coordinates</param>
        public static void LayerToScreen( MapPoint layer, ref Point screen )
		{
			// The cast truncates toward zero, so points left of or above the view are rounded
			// toward the edge, not floored.
			screen.X = (int)((layer.x-xMin)*xLayerToScreen);
			// Screen y grows downward while northing grows upward, so y is measured down from
			// yMax.
			screen.Y = (int)(-(layer.y-yMax)*yLayerToScreen);
		}

        /// <summary>
        /// Transform coordinates of a layer rectangle into a screen rectangle
        /// </summary>
        /// <param name="layer">layer coordinates</param>
        /// <param name="screen">screen coordinates</param>
        public static void LayerToScreen( MapRectangle layer, ref Rectangle screen )
		{
			// The top-left corner comes from XMin and YMax, because the top of the screen is the
			// largest northing.
			screen = new Rectangle( 
                (int)((layer.XMin-xMin)*xLayerToScreen), (int)(-(layer.YMax-yMax)*yLayerToScreen),
                (int)((layer.XMax-layer.XMin)*xLayerToScreen), (int)((layer.YMax-layer.YMin)*yLayerToScreen)
                );
		}

        /// <summary>
        /// Transforms screen coordinates into layer coordinates
        /// </summary>
        /// <param name="screen">screen coordinates</param>
        /// <param name="layer">layer coordinates</param>
        public static void ScreenToLayer( Point screen, ref MapPoint layer )
		{
			// This is the inverse of LayerToScreen. Before SetTransformParam has run, both factors
			// are zero and the division gives infinity.
			layer.x = screen.X/xLayerToScreen+xMin;
			layer.y = -screen.Y/yLayerToScreen+yMax;
		}

        #region events

        // raised when settings change
        public static event EventHandler SettingsChanged;
        // raises the event
        protected virtual void OnSettingsChanged( EventArgs e )
        {
            // The static event is raised for any layer instance, so subscribers receive every
            // layer as the sender.
            if (SettingsChanged != null)
                SettingsChanged(this, e);
        }
        #endregion

        /// <summary>
        /// The drawing area in layer coordinates
        /// </summary>
        public static MapRectangle DisplayArea
        {
            // A new rectangle is built on each call from the extent of the last SetTransformParam.
            get { return new MapRectangle(xMin, yMin, xMax, yMax); }
        }

        #region abstract members
        /// <summary>
        /// Display the layer contents
        /// </summary>
        /// <param name="graph">the graphics context</param>
        /// <param name="clientRect">the map area rectangle in pixels</param>
        /// <param name="scale">the scale of the drawing in percentage</param>
        /// <param name="xCenter">the easting coordinate of the center of the drawing area</param>
        /// <param name="yCenter">the northing coordinate of the center of the drawing area</param>
        /// <remarks>Overridden by derived classes</remarks>
        protected virtual void OnDraw( Graphics graph, Rectangle clientRect, double scale,
            double xCenter, double yCenter )
        { }

        /// <summary>
        /// Finds the layer name
        /// </summary>
        /// <returns>returns the layer name</returns>
        [Browsable(false)]
        public abstract string GetName();

        /// <summary>
        /// Finds the file path of this layer
        /// </summary>
        /// <returns>returns the file path of this layer</returns>
        [Browsable(false)]
        public abstract string GetFilePath();

        /// <summary>
        /// Finds the type of this layer
        /// </summary>
        /// <returns>returns the data type of this layer</returns>
        public abstract DataType GetDataType();

        /// <summary>
        /// Gets the coordinate system of the layer
        /// </summary>
        /// <returns>a string in WKT format</returns>
        [Browsable(false)]
        public abstract string GetCoordSystemWkt();

        /// <summary>
        /// Gets data from the user
        /// </summary>
        [Browsable(false)]
        public abstract void QueryData();

        /// <summary>
        /// Gets the folder in which this layer is stored
        /// </summary>
        /// <returns>returns the folder in which this layer is stored</returns>
        [Browsable(false)]
        public abstract string GetLayerFolder();

        /// <summary>
        /// Gets the layer image
        /// </summary>
        /// <returns></returns>
        [Browsable(false)]
        public abstract Image GetLayerImage();

        /// <summary>
        /// Get the bounds of the layer 
        /// </summary>
        /// <param name="bounds">the bounds in the same coordinates as the layer</param>
        /// <returns>returns false if there no bounds</returns>
        [Browsable(false)]
        public abstract bool GetBounds( ref MapRectangle bounds );

        /// <summary>
        /// Releases resources (files, database connections...)
        /// </summary>
        public abstract void Close();
        #endregion

        #region Distances
        public static double GetDistance(double x1, double y1, double x2, double y2)
        {
            // This is a flat equirectangular approximation on a 6371 km sphere. A 1 degree
            // latitude difference gives about 111195 m, and error grows with distance.
            if (isLatLon)
            {
                // calculate
                // x1, y1 assumed to be in decimal degrees
                Double fx1 = x1 * DEGTORAD;
                Double fy1 = y1 * DEGTORAD;
                Double fx2 = x2 * DEGTORAD;
                Double fy2 = y2 * DEGTORAD;
                // The longitude difference is scaled by the cosine of the first point's latitude
                // only, so the result is not symmetric in its arguments.
                Double dLon = (fx2 - fx1) * Math.Cos(fy1);
                Double dLat = (fy2 - fy1);
                return Math.Sqrt(dLon * dLon + dLat * dLat) * 6371e3; // no ellipsoid but who cares??
            }
            // Projected coordinates are converted to meters with the global unitsToMeters factor.
            double dx = (x2 - x1) * unitsToMeters;
            double dy = (y2 - y1) * unitsToMeters;
            return Math.Sqrt(dx * dx + dy * dy);
        }

        public static bool AreCoincidingPoints(double x1, double y1, double x2, double y2)
        {
            // if the points are closer than 1 millimeter, they are considered coincidents
            double threshold;
            if (isLatLon)
            {
                // this is faked but hey, see no harm
                threshold = 1e-8; // 1 mm
            }
            else
            {
                // 1 millimeter
                threshold = 1e-3;
            }
            // The points are compared per axis, not by distance, so the tolerance area is a
            // square.
            return Math.Abs(x2 - x1) < threshold && Math.Abs(y2 - y1) < threshold;
        }
        #endregion

        #region Location offset

        /// <summary>
        /// Apply a horizontal and vertical offset to the given coordinates
        /// </summary>
        /// <param name="x">location easting</param>
        /// <param name="y">location northing</param>
        /// <param name="z">location elevation</param>
        /// <param name="horizontalOffset">distance in meters of the horizontal offset</param>
        /// <param name="degrees">horizontal offset direction</param>
        /// <param name="verticalOffset">distance of the vertical offset, positive for upward</param>
        public static void ApplyOffset(ref double x, ref double y, ref double z,
            double horizontalOffset, double degrees, double verticalOffset)
        {
            // The direction is an azimuth from north, clockwise. 90 degrees gives pure east,
            // because e uses sin and n uses cos.
            double alf = degrees * DEGTORAD;
            double e = horizontalOffset * Math.Sin(alf);
            double n = horizontalOffset * Math.Cos(alf);
            double u = -verticalOffset;    // account for screen units going down, make ENU units going up

            if (isLatLon)
            {
                // convert ENU to XYZ
                double dx, dy, dz;
                // The ENU rotation is built from the starting position's latitude (y) and
                // longitude (x).
                EnuToXyz(e, n, u, out dx, out dy, out dz, y, x);

                // convert LLA to XYZ
                double dx0, dy0, dz0;
                // Elevation is converted to meters before the ellipsoid math and converted back
                // afterwards.
                LlaToXyz(y, x, z * unitsToMeters,
                    out dx0, out dy0, out dz0);

                // apply offset
                dx0 += dx;
                dy0 += dy;
                dz0 += dz;

                // convert back to LLA
                double altitude;
                // Converting back to latitude and longitude overwrites x, y and z in place, so any
                // rounding from the XYZ round trip lands in the result.
                XyzToLla(dx0, dy0, dz0, out y, out x, out altitude);
                z = altitude / unitsToMeters;
            }
            else
            {
                // In projected systems the offset is added directly, converted from meters to
                // layer units.
                x += e / unitsToMeters;
                y += n / unitsToMeters;
                z += u / unitsToMeters;
            }
        }

        private static void EnuToXyz(double e, double n, double u, out double x, out double y, out double z,
            double lat, double lon)
        {
            // make sin and cos
            double sa = Math.Sin(lat * DEGTORAD);
            double ca = Math.Cos(lat * DEGTORAD);
            double sl = Math.Sin(lon * DEGTORAD);
            double cl = Math.Cos(lon * DEGTORAD);

            // ECEF dx/dy/dz from ENU e/n/u
            double t = +ca * u - sa * n;
            // The order matters: t, the horizontal projection of n and u, must be computed before
            // it is split into x and y.
            z = +ca * n + sa * u;
            x = +cl * t - sl * e;
            y = +sl * t + cl * e;
        }

        private static void XyzToLla(double x, double y, double z, out double lat, out double lon, out double alt)
        {
            // http://en.wikipedia.org/wiki/World_Geodetic_System
            // WGS84 semimajor (equatorial) axis if the Earth is modelled as an ellipsoid, in meters.
            double a = 6378137;
            // WGS84 flattening of the earth ellipsoid.
            double e = 0.0033528106647474805;
            // WGS84 square of eccentricity of the earth ellipsoid.
            double e2 = 2.0 * e - e * e;
            //WGS84 second eccentricity
            double e_2 = e2 / (1 - e2);
            double b = a * (1 - e);



            double lon_rad, lat_rad, alt_m;

            // atan2 returns [-pi; +pi]

            double r_xy = Math.Sqrt(x * x + y * y);

            // This is a closed-form latitude approximation from the parametric latitude theta, not
            // an iteration. On the polar axis r_xy is 0, so theta becomes plus or minus pi/2.
            double theta = Math.Atan((z * a) / (r_xy * b));
            double st = Math.Sin(theta);
            double ct = Math.Cos(theta);
            lat_rad = Math.Atan2(z + e_2 * b * st * st * st, r_xy - e2 * a * ct * ct * ct);
            lon_rad = Math.Atan2(y, x);



            double N;
            double sl;
            sl = Math.Sin(lat_rad);
            N = 1.0 - e2 * sl * sl;
            N = a / Math.Sqrt(N);

            alt_m = -N;
            ct = Math.Cos(lat_rad);
            // At the poles cos(lat) is 0, so the altitude there stays at minus N instead of
            // dividing by zero.
            if (ct != 0) alt_m += r_xy / ct;

            alt = alt_m;
            lat = lat_rad / DEGTORAD;
            lon = lon_rad / DEGTORAD;
        }

        private static void LlaToXyz(double lat, double lon, double alt,
            out double x, out double y, out double z)
        {
            // http://en.wikipedia.org/wiki/World_Geodetic_System
            // http://www.u-blox.ch/files/GPSToCartesian01.pdf
            // WGS84 semimajor (equatorial) axis if the Earth is modelled as an ellipsoid, in meters.
            double a = 6378137;
            // WGS84 flattening of the earth ellipsoid.
            double e = 0.0033528106647474805;
            // WGS84 square of eccentricity of the earth ellipsoid.
            double ee = 2.0 * e - e * e;

            lat *= DEGTORAD;
            lon *= DEGTORAD;

            double slat = Math.Sin(lat);
            double clat = Math.Cos(lat);
            // N is the prime vertical radius of curvature at this latitude.
            double N = 1.0 - ee * (slat * slat);
            N = a / Math.Sqrt(N);

            double r = N + alt;

            x = r * clat * Math.Cos(lon);
            y = r * clat * Math.Sin(lon);
            // The z axis uses N(1 - e²) because the ellipsoid is flattened toward the poles.
            z = ((N * (1.0 - ee)) + alt) * slat;
        }

        #endregion

        public virtual int CompareTo(Object obj)
        {
            if (obj is MapLayer)
            {
                MapLayer other = (MapLayer)obj;

                // Layers are ordered only by data type, so Vector comes before Raster. Layers of
                // the same type compare as equal.
                return this.GetDataType().CompareTo(other.GetDataType());
            }
            else
                throw new ArgumentException("obj is not a Map Layer");
        }

        // the setting defining the window's geographical coordinate system
        public static bool isLatLon = false;
        public static double unitsToMeters = 1.0;

        // current transformation parameters
        protected static double xCenterLast = 0.0, yCenterLast = 0.0, scaleLast = 0.0, unitsToMetersLast = 0.0;
        protected static Rectangle clientRectLast;
        protected static bool isLatLonLast;

        protected static double xMin = 0.0, xMax = 0.0, yMin = 0.0, yMax = 0.0,
			xLayerToScreen = 0.0, yLayerToScreen = 0.0;

        private const double DEGTORAD = 0.017453292519943295;           //[rad/deg]
	}
}
