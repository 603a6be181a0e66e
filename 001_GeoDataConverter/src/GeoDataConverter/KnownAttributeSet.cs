/*
 * Carries a feature's optional named values as one nullable property each, so a reader can record
 * only the values its input holds and a writer can test HasValue on each before output. The
 * properties are plain auto-properties with no checks or links between them: a MIN above its MAX,
 * a negative count or NaN is stored as given.
 */
using System;

namespace GeoDataConverter
{
	/// <summary>
	/// The attributes that parsers and builders know by name; null means not set.
	/// </summary>
	public class KnownAttributeSet
	{
		public double? ALTITUDE_WGS84 { get; set; }
		public double? ANTENNA_HEIGHT { get; set; }
		public double? AVG_EAST_MAX { get; set; }
		public double? AVG_EAST_MIN { get; set; }
		public double? AVG_EAST_SD { get; set; }
		public double? AVG_EAST_VALUE { get; set; }
		public double? AVG_ELEVATION_MAX { get; set; }
		public double? AVG_ELEVATION_MIN { get; set; }
		public double? AVG_ELEVATION_SD { get; set; }
		public double? AVG_ELEVATION_VALUE { get; set; }
		public double? AVG_HDOP_MAX { get; set; }
		public double? AVG_HDOP_MIN { get; set; }
		public double? AVG_HDOP_SD { get; set; }
		public double? AVG_HRMS_MAX { get; set; }
		public double? AVG_HRMS_MIN { get; set; }
		public double? AVG_HRMS_SD { get; set; }
		public double? AVG_NORTH_MAX { get; set; }
		public double? AVG_NORTH_MIN { get; set; }
		public double? AVG_NORTH_SD { get; set; }
		public double? AVG_NORTH_VALUE { get; set; }
		public double? AVG_PDOP_MAX { get; set; }
		public double? AVG_PDOP_MIN { get; set; }
		public double? AVG_PDOP_SD { get; set; }
		/// <summary>
		/// The AVG_SATELLITES group is int?, unlike the double? AVG_ groups around it, so its SD
		/// keeps whole numbers only; a value of 1.4 must be rounded or cast before it is set.
		/// </summary>
		public int? AVG_SATELLITES_MAX { get; set; }
		public int? AVG_SATELLITES_MIN { get; set; }
		public int? AVG_SATELLITES_SD { get; set; }
		public double? AVG_VDOP_MAX { get; set; }
		public double? AVG_VDOP_MIN { get; set; }
		public double? AVG_VDOP_SD { get; set; }
		public double? AVG_VRMS_MAX { get; set; }
		public double? AVG_VRMS_MIN { get; set; }
		public double? AVG_VRMS_SD { get; set; }
		public double? DATA_FREQUENCY { get; set; }
		public double? DELTA_X_VECTOR { get; set; }
		public double? DELTA_Y_VECTOR { get; set; }
		public double? DELTA_Z_VECTOR { get; set; }
		/// <summary>
		/// DESCRIPTION and VECTOR_NAME are the only string members; as reference types they are
		/// null when unset without a Nullable wrapper.
		/// </summary>
		public string DESCRIPTION { get; set; }
		public double? GEOID_SEPARATION { get; set; }
		public double? HDOP { get; set; }
		public double? HRMS { get; set; }
		public double? LATITUDE_WGS84 { get; set; }
		/// <summary>
		/// Nothing here sets or checks DateTime.Kind on LOCAL_TIME, TERMINAL_DATE_TIME or UTC_TIME,
		/// so whatever Kind the setter passes is kept.
		/// </summary>
		public DateTime? LOCAL_TIME { get; set; }
		public double? LONGITUDE_WGS84 { get; set; }
		public double? OFFSET { get; set; }
		public double? OFFSET_AZ { get; set; }
		public double? OFFSET_CE { get; set; }
		public double? OFFSET_HD1 { get; set; }
		public double? OFFSET_HD2 { get; set; }
		public OffsetModeEnum? OFFSET_METHOD { get; set; }
		public double? OFFSET_PIVOT_1_EL { get; set; }
		public double? OFFSET_PIVOT_1_LA { get; set; }
		public double? OFFSET_PIVOT_1_LN { get; set; }
		public double? OFFSET_PIVOT_2_EL { get; set; }
		public double? OFFSET_PIVOT_2_LA { get; set; }
		public double? OFFSET_PIVOT_2_LN { get; set; }
		public double? PDOP { get; set; }
		/// <summary>
		/// The READINGS_ counts are independent int? values; nothing requires READINGS_VALID to
		/// stay at or below READINGS_MAX.
		/// </summary>
		public int? READINGS_DGPS { get; set; }
		public int? READINGS_FIXED { get; set; }
		public int? READINGS_FLOAT { get; set; }
		public int? READINGS_MAX { get; set; }
		public int? READINGS_VALID { get; set; }
		public int? SATELLITES { get; set; }
		public KnownStatusEnum? SOLUTION_STATUS { get; set; }
		/// <summary>
		/// SPAN is a TimeSpan?, a duration, where the DateTime? members hold points in time.
		/// </summary>
		public TimeSpan? SPAN { get; set; }
		public DateTime? TERMINAL_DATE_TIME { get; set; }
		public DateTime? UTC_TIME { get; set; }
		public double? VDOP { get; set; }
		public double? VECTOR_COVAR_XY { get; set; }
		public double? VECTOR_COVAR_XZ { get; set; }
		public double? VECTOR_COVAR_YZ { get; set; }
		public string VECTOR_NAME { get; set; }
		public double? VECTOR_SD_E { get; set; }
		public double? VECTOR_SD_H { get; set; }
		public double? VECTOR_SD_N { get; set; }
		public double? VECTOR_VAR_X { get; set; }
		public double? VECTOR_VAR_Y { get; set; }
		public double? VECTOR_VAR_Z { get; set; }
		public double? VRMS { get; set; }
	}
}
