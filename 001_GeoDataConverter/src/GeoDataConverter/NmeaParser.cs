/*
 * Reads a whole NMEA text file into memory when constructed, then Parse turns it into features for
 * the builder passed to the base class. Each line is wrapped in NmeaFields and handled on its own;
 * lines without fields or without a position are skipped. Features with geometry go to
 * builder.BuildPoint with consecutive numbers. An exception on one line is swallowed so the rest
 * still parse, and Cancelled stops the loop early.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace GeoDataConverter
{
	public class NmeaParser : GeoDataParser
	{
		#region Private fields
		private bool got;
		protected List<string> rows;
		private bool projectedSystem;
		#endregion
		#region Constructors
		public NmeaParser(GeoDataBuilder builder, string importFileName) : base(builder)
		{
			OpenFile(importFileName);
		}
		#endregion

		#region Public properties
		public bool Got { get { return got; } }
		public List<string> Rows { get { return rows; } }
		public bool ProjectedSystem { get { return projectedSystem; } }
		#endregion

		#region Public methods

		/// <summary>
		/// Does nothing unless OpenFile read at least one line. Progress is updated only for lines
		/// with fields, and number advances only when a point is built, so point numbers have no
		/// gaps.
		/// </summary>
		public override void Parse()
		{
			if (!got)
			{
				return;
			}
			var number = 0;
			for (int i = 0; i < Rows.Count; i++)
			{
				try
				{
					if (Cancelled)
					{
						break;
					}

					var row = Rows[i];
					NmeaFields fields = new NmeaFields(row);
					if (!fields.GotFields)
					{
						continue;
					}
					Progress = (float)(i + 1) / Rows.Count;
					var feature = new Feature();
					feature.KnownAttributes = new KnownAttributeSet();
					if (fillFeature(ref feature, fields))
					{
						builder.BuildPoint(null, number, feature);
						number++;
					}
				}
				catch
				{
				}
			}
		}
		#endregion
		#region Protected methods
		/// <summary>
		/// Prefers WGS84 latitude and longitude; northing and easting are used only when those are
		/// absent. The Geometry constructor takes X first, so longitude or easting goes before
		/// latitude or northing. Returning false tells Parse to skip the line; attributes are
		/// copied only when present.
		/// </summary>
		protected bool fillFeature(ref Feature feature, NmeaFields nmeaFields)
		{
			#region Geometry
			if (nmeaFields.Lat84 != null && nmeaFields.Lon84 != null)
			{
				if (nmeaFields.Alt84 != null)
				{
					feature.Geometry = new Geometry(nmeaFields.Lon84.Value, nmeaFields.Lat84.Value,
						nmeaFields.Alt84.Value, Geometry.CoordinateKindEnum.Geographic84);
				}
				else
				{
					feature.Geometry = new Geometry(nmeaFields.Lon84.Value, nmeaFields.Lat84.Value,
						Geometry.CoordinateKindEnum.Geographic84);
				}
			}
			else if (nmeaFields.Northing != null && nmeaFields.Easting != null)
			{
				if (nmeaFields.Height != null)
				{
					feature.Geometry = new Geometry(nmeaFields.Easting.Value, nmeaFields.Northing.Value,
						nmeaFields.Height.Value, Geometry.CoordinateKindEnum.Local);
				}
				else
				{
					feature.Geometry = new Geometry(nmeaFields.Easting.Value, nmeaFields.Northing.Value,
						Geometry.CoordinateKindEnum.Local);
				}
			}
			if (feature.Geometry == null)
			{
				return false;
			}
			#endregion
			#region Stored attributes
			if (nmeaFields.Lat84 != null)
			{
				feature.KnownAttributes.LATITUDE_WGS84 = nmeaFields.Lat84;
			}
			if (nmeaFields.Lon84 != null)
			{
				feature.KnownAttributes.LONGITUDE_WGS84 = nmeaFields.Lon84;
			}
			if (nmeaFields.Alt84 != null)
			{
				feature.KnownAttributes.ALTITUDE_WGS84 = nmeaFields.Alt84;
			}
			if (nmeaFields.UtcTime != null)
			{
				feature.KnownAttributes.UTC_TIME = nmeaFields.UtcTime;
			}
			if (nmeaFields.Status != null)
			{
				feature.KnownAttributes.SOLUTION_STATUS = nmeaFields.Status;
			}
			if (nmeaFields.Svs != null)
			{
				feature.KnownAttributes.SATELLITES = nmeaFields.Svs;
			}
			if (nmeaFields.Hdop != null)
			{
				feature.KnownAttributes.HDOP = nmeaFields.Hdop;
			}
			if (nmeaFields.GeoidSeparation != null)
			{
				feature.KnownAttributes.GEOID_SEPARATION = nmeaFields.GeoidSeparation;
			}
			#endregion
			return true;
		}

		/// <summary>
		/// got is true only for a readable file with at least one line. On any exception, rows may
		/// stay null, which is why Parse checks got first.
		/// </summary>
		private bool OpenFile(string importFileName)
		{
			try
			{
				rows = new List<string>(File.ReadAllLines(importFileName));
				got = 0 < rows.Count;
			}
			catch
			{
				got = false;
			}
			return got;
		}
		#endregion
	}
}
