/*
 * Turns features into NMEA-style text sentences (GGA, GLL, GMP, GST, ZDA) and writes them to a
 * file. FormatItemRaws expands each feature into one or more timed epochs from its time, data
 * frequency and span, and yields one sentence per requested format for each epoch. It also fills
 * the time gap since the previous feature with empty epochs. CurrentUtcTime is shared state across
 * these calls: it holds the last emitted epoch, so features are expected in time order. Each Get_
 * helper returns a fragment that starts with the separator, and the fragments are joined into one
 * sentence before the optional checksum is appended.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;

namespace GeoDataConverter
{
	public class NmeaBuilder : TextTableBuilder
	{
		#region Public class types
		public enum NmeaFormatEnum
		{
			formatGGA,
			formatGLL,
			formatGMP,
			formatGST,
			formatZDA
		}
		#endregion

		#region Constructors
		/// <summary>
		/// CurrentUtcTime starts at DateTime.MaxValue to mean "no epoch yet". No time is later than
		/// MaxValue, so the first feature never triggers gap filling.
		/// </summary>
		public NmeaBuilder(string exportFileName, bool checksum, params NmeaFormatEnum[] formats)
		{
			Formats = formats;
			Checksum = checksum;
			ExportFileName = exportFileName;
			ColumnSeparator = ",";
			CurrentUtcTime = DateTime.MaxValue;
		}
		#endregion

		#region Public properties
		public NmeaFormatEnum[] Formats { get; private set; }
		public bool Checksum { get; private set; }
		public string ExportFileName { get; private set; }

		/// <summary>
		/// The time of the epoch being formatted. Get_UtcTime and Get_UtcDate read this rather than
		/// the feature's own time, so gap and repeated epochs each carry their own timestamp;
		/// MaxValue renders as empty fields.
		/// </summary>
		public DateTime CurrentUtcTime { get; private set; }
		#endregion

		#region Public methods
		/// <summary>
		/// XORs the low byte of every character, as in the NMEA checksum; the caller strips the
		/// leading '$' first. Example: "AB" gives 0x41 ^ 0x42 = 0x03, and an empty string gives 0.
		/// </summary>
		public static byte GetCheckSum(string source)
		{
			byte check = 0;
			foreach (var c in source)
			{
				check ^= (byte)c;
			}
			return check;
		}

		/// <summary>
		/// Overwrites the file with the collected Result lines; any exception is reported as false
		/// rather than thrown. AppendFile below does the same but keeps existing content.
		/// </summary>
		public bool WriteFile()
		{
			try
			{
				File.WriteAllLines(ExportFileName, Result.ToArray());

				return true;
			}
			catch
			{
				return false;
			}
		}

		public bool AppendFile()
		{
			try
			{
				File.AppendAllLines(ExportFileName, Result);

				return true;
			}
			catch
			{
				return false;
			}
		}
		#endregion

		#region Protected methods
		/// <summary>
		/// Example at rate 1 s: after a feature that ended at 10:00:00, a feature at 10:00:03 with
		/// a 2 s span yields empty epochs at :01 and :02, then real epochs at :03, :04 and :05,
		/// leaving CurrentUtcTime at :05. A feature with no time yields nothing.
		/// </summary>
		protected override IEnumerable<string> FormatItemRaws(Feature point)
		{
			DateTime utcTime;
			int epochCount;
			double rate;
			if (GetOccupationInfo(point, out utcTime, out epochCount, out rate))
			{
				if (0d < rate)
				{
					// The gap epoch has attributes but no geometry, so its sentences carry only
					// timestamps and empty fields.
					var epoch = new Feature();
					epoch.KnownAttributes = new KnownAttributeSet();
					if (CurrentUtcTime < utcTime)
					{
						// Steps once before the loop so the previous feature's last epoch is not
						// emitted twice.
						CurrentUtcTime = CurrentUtcTime.AddSeconds(rate);
						while (CurrentUtcTime < utcTime)
						{
							foreach (var row in GetItemMessages(epoch))
							{
								yield return row;
							}
							CurrentUtcTime = CurrentUtcTime.AddSeconds(rate);
						}
					}
				}
				// If the feature is earlier than CurrentUtcTime, the clock simply jumps back with
				// no gap filling.
				var endTime = CurrentUtcTime = utcTime;
				for (var i = 0; i < epochCount; i++)
				{
					endTime = CurrentUtcTime;
					foreach (var row in GetItemMessages(point))
					{
						yield return row;
					}
					CurrentUtcTime = CurrentUtcTime.AddSeconds(rate);
				}
				// Resets to the last emitted epoch, not one step past it; the next feature's gap
				// filling adds the rate before emitting anything.
				CurrentUtcTime = endTime;
			}
		}

		/// <summary>
		/// Sentences come out in the order of Formats, and a format listed twice is emitted twice.
		/// </summary>
		protected IEnumerable<string> GetItemMessages(Feature point)
		{
			foreach (var format in Formats)
			{
				yield return GetItemMessage(point, format);
			}
		}

		/// <summary>
		/// An empty sentence, whether from an unhandled format or a builder that caught an
		/// exception, makes Substring(1) throw when Checksum is on. The catch then returns an empty
		/// line.
		/// </summary>
		protected string GetItemMessage(Feature point, NmeaFormatEnum format)
		{
			StringBuilder row = new StringBuilder();
			try
			{
				switch (format)
				{
					case NmeaFormatEnum.formatGGA:
						row.Append(Get_GGA(point));
						break;
					case NmeaFormatEnum.formatGLL:
						row.Append(Get_GLL(point));
						break;
					case NmeaFormatEnum.formatGMP:
						row.Append(Get_GMP(point));
						break;
					case NmeaFormatEnum.formatGST:
						row.Append(Get_GST(point));
						break;
					case NmeaFormatEnum.formatZDA:
						row.Append(Get_ZDA(point));
						break;
				}
				if (Checksum)
				{
					var checksum = GetCheckSum(row.ToString().Substring(1));
					row.Append('*');
					row.Append(checksum.ToString("X2"));
				}
			}
			catch
			{
				row.Clear();
			}
			return row.ToString();
		}

		/// <summary>
		/// The rate is the epoch interval in seconds, and the span is counted inclusively at both
		/// ends. Example: 5 Hz gives 0.2 s, and a 1 s span gives 1/0.2 = 5 (1e-9 absorbs a 4.999…
		/// result), plus 1 for 6 epochs. UTC_TIME wins over LOCAL_TIME; with neither, it returns
		/// false and MaxValue.
		/// </summary>
		protected bool GetOccupationInfo(Feature point, out DateTime utcTime, out int epochCount, out double rate)
		{
			if (point.KnownAttributes.DATA_FREQUENCY != null && point.KnownAttributes.DATA_FREQUENCY > 0)
			{
				rate = 1d / point.KnownAttributes.DATA_FREQUENCY.Value;
			}
			else
			{
				rate = 1d;
			}
			if (point.KnownAttributes.SPAN != null && 0 < point.KnownAttributes.SPAN.Value.TotalSeconds)
			{
				epochCount = (int)(point.KnownAttributes.SPAN.Value.TotalSeconds / rate + 1e-9) + 1;
			}
			else
			{
				epochCount = 1;
			}

			if (point.KnownAttributes.UTC_TIME != null)
			{
				utcTime = (DateTime)point.KnownAttributes.UTC_TIME;
				return true;
			}
			else if (point.KnownAttributes.LOCAL_TIME != null)
			{
				utcTime = point.KnownAttributes.LOCAL_TIME.Value.ToUniversalTime();
				return true;
			}

			utcTime = DateTime.MaxValue;
			return false;
		}

		/// <summary>
		/// Formats the time as ,hhmmss.ss with hundredths truncated from milliseconds, so 123 ms
		/// gives "12". An unset time gives one empty field.
		/// </summary>
		protected string Get_Time(DateTime time)
		{
			if (time < DateTime.MaxValue)
			{
				var sb = new StringBuilder();
				sb.Append(ColumnSeparator);
				sb.Append(time.Hour.ToString("00", CultureInfo.InvariantCulture));
				sb.Append(time.Minute.ToString("00", CultureInfo.InvariantCulture));
				sb.Append(time.Second.ToString("00", CultureInfo.InvariantCulture));
				sb.Append('.');
				sb.Append((time.Millisecond / 10).ToString("00", CultureInfo.InvariantCulture));
				return sb.ToString();
			}

			return ColumnSeparator;
		}

		protected string Get_UtcTime()
		{
			return Get_Time(CurrentUtcTime);
		}

		/// <summary>
		/// Produces three fields, ,dd,mm,yyyy, or three empty fields so the field count stays
		/// fixed.
		/// </summary>
		protected string Get_Date(DateTime time)
		{
			var sb = new StringBuilder();
			if (time < DateTime.MaxValue)
			{
				sb.Append(ColumnSeparator);
				sb.Append(time.Day.ToString("00", CultureInfo.InvariantCulture));
				sb.Append(ColumnSeparator);
				sb.Append(time.Month.ToString("00", CultureInfo.InvariantCulture));
				sb.Append(ColumnSeparator);
				sb.Append(time.Year.ToString("0000", CultureInfo.InvariantCulture));
			}
			else
			{
				sb.Append(ColumnSeparator);
				sb.Append(ColumnSeparator);
				sb.Append(ColumnSeparator);
			}
			return sb.ToString();
		}

		protected string Get_UtcDate()
		{
			return Get_Date(CurrentUtcTime);
		}

		/// <summary>
		/// Writes degrees and decimal minutes, ddmm.mmmmmmm and dddmm.mmmmmmm, each followed by a
		/// hemisphere letter. Example: Y = -57.751698 gives 57 and 0.751698*60 = 45.10188, so
		/// "5745.1018800" and "S". Zero gets S and W because only values above zero give N or E.
		/// </summary>
		protected string Get_Latitude_Longitude(Feature point)
		{
			var sb = new StringBuilder();
			if (point.Geometry != null)
			{
				#region Latitude
				var lat = Math.Abs(point.Geometry.Y);
				var latIntegral = (int)Math.Truncate(lat);
				var latFractional = (lat - latIntegral) * 60;
				sb.Append(ColumnSeparator);
				sb.Append(latIntegral.ToString("00"));
				sb.Append(latFractional.ToString("00.0000000", CultureInfo.InvariantCulture));
				#endregion
				#region N/S
				sb.Append(ColumnSeparator);
				sb.Append(point.Geometry.Y > 0 ? "N" : "S");
				#endregion
				#region Longitude
				var lon = Math.Abs(point.Geometry.X);
				var lonIntegral = (int)Math.Truncate(lon);
				var lonFractional = (lon - lonIntegral) * 60;
				sb.Append(ColumnSeparator);
				sb.Append(lonIntegral.ToString("000"));
				sb.Append(lonFractional.ToString("00.0000000", CultureInfo.InvariantCulture));
				#endregion
				#region E/W
				sb.Append(ColumnSeparator);
				sb.Append(point.Geometry.X > 0 ? "E" : "W");
				#endregion
			}
			else
			{
				sb.Append(ColumnSeparator);
				sb.Append(ColumnSeparator);
				sb.Append(ColumnSeparator);
				sb.Append(ColumnSeparator);
			}

			return sb.ToString();
		}

		/// <summary>
		/// Writes Y then X as plain decimals with 4 places, not as degree-minutes, or two empty
		/// fields without geometry.
		/// </summary>
		protected string Get_Northern_Eastern(Feature point)
		{
			if (point.Geometry != null)
			{
				var sb = new StringBuilder();
				sb.Append(ColumnSeparator);
				sb.Append(point.Geometry.Y.ToString("0.0000", CultureInfo.InvariantCulture));
				sb.Append(ColumnSeparator);
				sb.Append(point.Geometry.X.ToString("0.0000", CultureInfo.InvariantCulture));
				return sb.ToString();
			}
			return ColumnSeparator + ColumnSeparator;
		}

		/// <summary>
		/// Only a 3-dimensional geometry has a usable Z; otherwise the field is left empty.
		/// </summary>
		protected string Get_Height(Feature point)
		{
			if (point.Geometry != null && 3 == point.Geometry.Dimension)
			{
				return ColumnSeparator + point.Geometry.Z.ToString("0.0000", CultureInfo.InvariantCulture);
			}

			return ColumnSeparator;
		}

		/// <summary>
		/// Maps the solution status to a GGA quality digit. Unlisted statuses give "0", and a
		/// missing status gives an empty field.
		/// </summary>
		protected string GetQualityIndicator(Feature point)
		{
			if (point.KnownAttributes.SOLUTION_STATUS != null)
			{
				switch (point.KnownAttributes.SOLUTION_STATUS.Value)
				{
					case KnownStatusEnum.AUTONOMOUS:
						return ColumnSeparator + "1";
					case KnownStatusEnum.DGPS:
						return ColumnSeparator + "2";
					case KnownStatusEnum.FIXED:
						return ColumnSeparator + "4";
					case KnownStatusEnum.FLOAT:
						return ColumnSeparator + "5";
					case KnownStatusEnum.APPROXIMATED:
						return ColumnSeparator + "6";
					default:
						return ColumnSeparator + "0";
				}
			}
			return ColumnSeparator;
		}

		/// <summary>
		/// Maps the status to a GMP letter. Statuses not listed fall through to an empty field, not
		/// to a default letter.
		/// </summary>
		protected string GetGmpQualityIndicator(Feature point)
		{
			if (point.KnownAttributes.SOLUTION_STATUS != null)
			{
				switch (point.KnownAttributes.SOLUTION_STATUS.Value)
				{
					case KnownStatusEnum.NONE:
						return ColumnSeparator + "N";
					case KnownStatusEnum.AUTONOMOUS:
						return ColumnSeparator + "A";
					case KnownStatusEnum.DGPS:
						return ColumnSeparator + "D";
					case KnownStatusEnum.FIXED:
						return ColumnSeparator + "R";
					case KnownStatusEnum.FLOAT:
						return ColumnSeparator + "F";
				}
			}

			return ColumnSeparator;
		}

		protected string Get_SVS(Feature point)
		{
			if (point.KnownAttributes.SATELLITES != null)
			{
				return ColumnSeparator + point.KnownAttributes.SATELLITES.Value.ToString("00");
			}

			return ColumnSeparator;
		}

		protected string Get_HDOP(Feature point)
		{
			if (point.KnownAttributes.HDOP != null)
			{
				return ColumnSeparator + point.KnownAttributes.HDOP.Value.ToString("0.0", CultureInfo.InvariantCulture);
			}

			return ColumnSeparator;
		}

		/// <summary>
		/// With M set, a unit field "M" follows the value. The empty branch still emits the unit's
		/// separator so GGA keeps the same field count whether or not height is known.
		/// </summary>
		protected string Get_MSL(Feature point, bool M)
		{
			var sb = new StringBuilder();
			if (point.Geometry != null && 3 == point.Geometry.Dimension)
			{
				sb.Append(ColumnSeparator);
				sb.Append(point.Geometry.Z.ToString("0.000", CultureInfo.InvariantCulture));
				if (M)
				{
					sb.Append(ColumnSeparator);
					sb.Append('M');
				}
			}
			else
			{
				sb.Append(ColumnSeparator);
				if (M)
				{
					sb.Append(ColumnSeparator);
				}
			}
			return sb.ToString();
		}

		protected string Get_GeoidSeparation(Feature point, bool M)
		{
			var sb = new StringBuilder();
			if (point.KnownAttributes.GEOID_SEPARATION != null)
			{
				sb.Append(ColumnSeparator);
				sb.Append(point.KnownAttributes.GEOID_SEPARATION.Value.ToString("0.000", CultureInfo.InvariantCulture));
				if (M)
				{
					sb.Append(ColumnSeparator);
					sb.Append('M');
				}
			}
			else
			{
				sb.Append(ColumnSeparator);
				if (M)
				{
					sb.Append(ColumnSeparator);
				}
			}
			return sb.ToString();
		}

		protected string Get_LatitudeSd(Feature point)
		{
			if (point.KnownAttributes.VECTOR_SD_N != null)
			{
				return ColumnSeparator + point.KnownAttributes.VECTOR_SD_N.Value.ToString("0.000", CultureInfo.InvariantCulture);
			}
			return ColumnSeparator;
		}

		protected string Get_LongitudeSd(Feature point)
		{
			if (point.KnownAttributes.VECTOR_SD_E != null)
			{
				return ColumnSeparator + point.KnownAttributes.VECTOR_SD_E.Value.ToString("0.000", CultureInfo.InvariantCulture);
			}
			return ColumnSeparator;
		}

		protected string Get_HeightSd(Feature point)
		{
			if (point.KnownAttributes.VECTOR_SD_H != null)
			{
				return ColumnSeparator + point.KnownAttributes.VECTOR_SD_H.Value.ToString("0.000", CultureInfo.InvariantCulture);
			}
			return ColumnSeparator;
		}

		/// <summary>
		/// Field order: time, latitude, N/S, longitude, E/W, quality, satellites, HDOP, altitude
		/// with M, geoid separation with M, then two trailing empty fields. Any exception yields
		/// "".
		/// </summary>
		protected string Get_GGA(Feature point)
		{
			try
			{
				#region example
				/// example: $GPGGA,003706.70,5745.1018881,S,02101.1480203,E,5,27,0.42,212.300,M,29.175,M,,*7C
				#endregion
				#region Result
				var sb = new StringBuilder("$GPGGA");
				#endregion
				#region timestamps
				sb.Append(Get_UtcTime());
				#endregion
				#region Coordinates
				sb.Append(Get_Latitude_Longitude(point));
				#endregion
				#region Quality indicator
				sb.Append(GetQualityIndicator(point));
				#endregion
				#region Sattelites number
				sb.Append(Get_SVS(point));
				#endregion
				#region HDOP
				sb.Append(Get_HDOP(point));
				#endregion
				#region Height
				sb.Append(Get_MSL(point, true));
				#endregion
				#region Geoid separation
				sb.Append(Get_GeoidSeparation(point, true));
				#endregion
				#region Separators
				sb.Append(ColumnSeparator);
				sb.Append(ColumnSeparator);
				#endregion
				return sb.ToString();
			}
			catch
			{
				return "";
			}
		}

		/// <summary>
		/// Emits position then time. The status 'A' and mode 'D' are fixed and do not depend on the
		/// feature.
		/// </summary>
		protected string Get_GLL(Feature point)
		{
			try
			{
				#region example
				/// example:   $GPGLL,5745.1028881,S,02101.1480303,E,003706.70,A,D*58
				#endregion
				#region Result
				var sb = new StringBuilder("$GPGLL");
				#endregion
				#region Coordinates
				sb.Append(Get_Latitude_Longitude(point));
				#endregion
				#region timestamps
				sb.Append(Get_UtcTime());
				#endregion
				#region Status
				sb.Append(ColumnSeparator);
				sb.Append('A');
				#endregion
				#region Mode
				sb.Append(ColumnSeparator);
				sb.Append('D');
				#endregion
				return sb.ToString();
			}
			catch
			{
				return "";
			}
		}

		/// <summary>
		/// Coordinates come from Get_Northern_Eastern as plain Y then X, and the geoid separation
		/// has no unit field.
		/// </summary>
		protected string Get_GMP(Feature point)
		{
			try
			{
				#region example
				/// example: $GPGMP,011854.20,,,,,5744.8120379,S,02102.1173850,E,4,26,4.40,,,,Dt=0.525*49
				#endregion
				#region Result
				var sb = new StringBuilder("$GPGMP");
				#endregion
				#region timestamps
				sb.Append(Get_UtcTime());
				#endregion
				#region Empty fields
				sb.Append(ColumnSeparator);
				sb.Append(ColumnSeparator);
				#endregion
				#region Coordinates
				sb.Append(Get_Northern_Eastern(point));
				#endregion
				#region Quality indicator
				sb.Append(GetGmpQualityIndicator(point));
				#endregion
				#region Sattelites number
				sb.Append(Get_SVS(point));
				#endregion
				#region HDOP
				sb.Append(Get_HDOP(point));
				#endregion
				#region Height
				sb.Append(Get_Height(point));
				#endregion
				#region Geoid separation
				sb.Append(Get_GeoidSeparation(point, false));
				#endregion
				#region Separators
				sb.Append(ColumnSeparator);
				sb.Append(ColumnSeparator);
				#endregion
				return sb.ToString();
			}
			catch
			{
				return "";
			}
		}

		/// <summary>
		/// Leaves the leading fields empty and fills only the three coordinate standard deviations,
		/// each empty when absent.
		/// </summary>
		protected string Get_GST(Feature point)
		{
			try
			{
				#region example
				/// example: $GPGST,005253.70,,,,,0.062,0.063,0.156*45
				#endregion
				#region Result
				var sb = new StringBuilder("$GPGST");
				#endregion
				#region timestamps
				sb.Append(Get_UtcTime());
				#endregion
				#region RMS - empty
				sb.Append(ColumnSeparator);
				sb.Append(ColumnSeparator);
				sb.Append(ColumnSeparator);
				sb.Append(ColumnSeparator);
				#endregion
				#region Coordinates Standard Deviation
				sb.Append(Get_LatitudeSd(point));
				sb.Append(Get_LongitudeSd(point));
				sb.Append(Get_HeightSd(point));
				#endregion
				return sb.ToString();
			}
			catch
			{
				return "";
			}
		}

		/// <summary>
		/// Emits time, then day, month and year, then a fixed "00" local zone hours and minutes.
		/// </summary>
		protected string Get_ZDA(Feature point)
		{
			try
			{
				#region example
				/// example: $GPZDA,005253.70,09,10,2014,00,00*57
				#endregion
				#region Result
				var sb = new StringBuilder("$GPZDA");
				#endregion
				#region timestamps
				sb.Append(Get_UtcTime());
				sb.Append(Get_UtcDate());
				sb.Append(ColumnSeparator);
				sb.Append("00");
				sb.Append(ColumnSeparator);
				sb.Append("00");
				#endregion
				return sb.ToString();
			}
			catch
			{
				return "";
			}
		}
		#endregion
	}
}
