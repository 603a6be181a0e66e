using System;
using System.Runtime.InteropServices;

namespace MapData
{
    public enum DeviceCap
    {
        /// <summary>
        /// VERTRES is the vertical resolution in pixels; only the horizontal values are read when
        /// the pixel size is computed.
        /// </summary>
        VERTRES = 10,
        HORZSIZE = 4, // Horizontal width in millimeters
        HORZRES = 8,  // Horizontal width in pixels
    }

    // Entry point class for GDI32.DLL imports.
    public class GDI32
	{
        [DllImport( "GDI32.dll", EntryPoint = "GetDeviceCaps")]
		public static extern int GetDeviceCaps( IntPtr hdc, DeviceCap nIndex );
	}
}
