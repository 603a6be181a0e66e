using System;
using System.Drawing;

namespace MapData.Properties
{
    /// <summary>
    /// The images embedded in the assembly.
    /// </summary>
    internal class Resources
    {
        /// <summary>
        /// A blank placeholder image for raster layers.
        /// </summary>
        internal static Bitmap MapRaster
        {
            get { return new Bitmap(typeof(Resources).Assembly.GetManifestResourceStream("MapData.Properties.MapRaster.png")); }
        }
    }
}
