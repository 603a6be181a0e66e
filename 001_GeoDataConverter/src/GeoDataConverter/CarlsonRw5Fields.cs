/*
 * Walks a list of text rows from a GPS survey log and groups them into points. ParsePoint moves
 * the shared cursor rowNum and calls GetFields for each row; GetFields picks a decoder by the
 * row's prefix, and each decoder fills its fields and sets got. A point ends when a GPS, --GS or
 * offset GPS row carries a name other than the current one: IsPointCompleted then sets gotPoint
 * and leaves rowNum on that row, so the row is read again as the start of the next point. After
 * ParsePoint returns true the caller reads the point through GetPoint and the properties. GetPoint
 * or Reset must clear the name and flag before the next ParsePoint, or the same boundary is found
 * again. Rows that match a known prefix but fail to decode are added to the caller's error list as
 * 1-based numbers.
 */
namespace GeoDataConverter
{
	using System;
	using System.Collections.Generic;
	using System.Text.RegularExpressions;
	using System.Globalization;

	/// <summary>
	/// Holds one point's worth of decoded fields plus the parse cursor. One instance serves a whole
	/// file, and its fields are overwritten point by point.
	/// </summary>
	public class CarlsonRw5Fields
	{
		/// <summary>
		/// The caller's own list, appended with rowNum + 1 for rows that matched a known prefix but
		/// could not be decoded. Rows with no known prefix are never added.
		/// </summary>
		private List<int> errorLines;

		/// <summary>
		/// True when the last decoded row yielded data; ParsePoint gathers it to decide whether the
		/// end of input ends a point.
		/// </summary>
		private bool got = false;
		/// <summary>
		/// Set when the current point is finished: by IsPointCompleted when a new name appears, or
		/// by ParsePoint at the end of input. GetPoint and Reset clear it.
		/// </summary>
		private bool gotPoint = false;

		private List<string> rows;
		/// <summary>
		/// Cursor into rows, shared by every decoder. Offset decoders advance it past the lines
		/// they consume, Readings_Decoder advances it and steps it back, and IsPointCompleted may
		/// rewind it to an offset header.
		/// </summary>
		private int rowNum;
		/// <summary>
		/// Row where the current point's first named line was seen, or the offset header before it;
		/// written by IsPointCompleted.
		/// </summary>
		private int firstRowNum;
		/// <summary>
		/// Row of the last "--Offset GPS by" header. Offset_GPS_Geometry_Decoder uses its distance
		/// from rowNum to rewind to the header on a point boundary.
		/// </summary>
		private int offsetHeaderRow;

		/// <summary>
		/// Name of the point being gathered. Null or empty means no point has started, which
		/// IsPointCompleted treats as a first line rather than a boundary. Only GPS rows set it.
		/// </summary>
		private string name;
		private Geometry wgs84Coordinates;
		private Geometry localCoordinates;
		private double? hrms;
		private double? vrms;
		private OffsetParams offsetParams;
		private VectorParameters vector;
		private KnownStatusEnum status;
		private int? svs;
		private double? pdop;
		private double? hdop;
		private double? vdop;
		/// <summary>
		/// Averaged statistics are spread over several rows, so most decoders create the object on
		/// first use and fill in more members from later rows.
		/// </summary>
		private AverageParams northAvgParams = null;
		private AverageParams eastAvgParams = null;
		private AverageParams elevationAvgParams = null;
		private AverageParams hrmsAvgParams = null;
		private AverageParams vrmsAvgParams = null;
		private AverageParams hdopAvgParams = null;
		private AverageParams vdopAvgParams = null;
		private AverageParams pdopAvgParams = null;
		private SatellitesAvgParams svsAvgParams = null;
		private ReadingsParams readingsParams = null;
		/// <summary>
		/// Built in two halves: DT_Decoder sets the date and keeps the time, and TM_Decoder sets
		/// the time and keeps the date. Reset does not touch it, and the public setter lets a
		/// caller seed it.
		/// </summary>
		private DateTime terminalDateTime;

		/// <summary>
		/// Rows that can open or end a point; GetFields tries this before any other prefix.
		/// "--Offset GPS by" matches only the offset header, not the "--Offset GPS," rows after it,
		/// which the offset decoders read themselves.
		/// </summary>
		private Regex regex_blockBegin = new Regex("^(GPS,|--GS,|--Offset GPS by)");
		private Regex regex_G0G1G2G3 = new Regex("^(G0,|G1,|G2,|G3,)");
		private Regex regex_HRMS = new Regex("^--HRMS");
		private Regex regex_VRMS = new Regex("^--VRMS");
		private Regex regex_Nor = new Regex("^--Nor");
		private Regex regex_Eas = new Regex("^--Eas");
		private Regex regex_Elv = new Regex("^--Elv");
		/// <summary>
		/// One pattern covers all three DOP kinds; DOP_Decoder then tells them apart.
		/// </summary>
		private Regex regex_DOP = new Regex("^(--HDOP|--VDOP|--PDOP)");
		private Regex regex_SVS = new Regex("^--Number of Satellites");
		private Regex regex_DT = new Regex("^--DT");
		private Regex regex_TM = new Regex("^--TM");

		/// <summary>
		/// Parsing starts at row 0 because rowNum defaults to zero. The rows list is only read
		/// here, never changed.
		/// </summary>
		public CarlsonRw5Fields(List<string> rows, List<int> errorLines)
		{
			this.rows = rows;
			this.errorLines = errorLines;
		}

		public List<int> ErrorLines
		{
			get
			{
				return this.errorLines;
			}
		}

		public bool Got
		{
			get
			{
				return this.got;
			}
		}

		public bool GotPoint
		{
			get
			{
				return this.gotPoint;
			}
		}

		public int RowNum
		{
			get
			{
				return this.rowNum;
			}
		}

		public string Name
		{
			get
			{
				return this.name;
			}
		}

		public Geometry Wgs84Coordinates
		{
			get
			{
				return this.wgs84Coordinates;
			}
		}

		public Geometry LocalCoordinates
		{
			get
			{
				return this.localCoordinates;
			}
		}

		public OffsetParams OffsetParams
		{
			get
			{
				return this.offsetParams;
			}
		}

		public VectorParameters Vector
		{
			get
			{
				return this.vector;
			}
		}

		public double? Hrms
		{
			get
			{
				return this.hrms;
			}
		}

		public double? Vrms
		{
			get
			{
				return this.vrms;
			}
		}

		public KnownStatusEnum Status
		{
			get
			{
				return this.status;
			}
		}

		public int? Svs
		{
			get
			{
				return this.svs;
			}
		}

		public double? Pdop
		{
			get
			{
				return this.pdop;
			}
		}

		public double? Hdop
		{
			get
			{
				return this.hdop;
			}
		}

		public double? Vdop
		{
			get
			{
				return this.vdop;
			}
		}

		public AverageParams NorthAvgParams
		{
			get
			{
				return this.northAvgParams;
			}
		}

		public AverageParams EastAvgParams
		{
			get
			{
				return this.eastAvgParams;
			}
		}

		public AverageParams ElevationAvgParams
		{
			get
			{
				return this.elevationAvgParams;
			}
		}

		public AverageParams HrmsAvgParams
		{
			get
			{
				return this.hrmsAvgParams;
			}
		}

		public AverageParams VrmsAvgParams
		{
			get
			{
				return this.vrmsAvgParams;
			}
		}

		public AverageParams HdopAvgParams
		{
			get
			{
				return this.hdopAvgParams;
			}
		}

		public AverageParams VdopAvgParams
		{
			get
			{
				return this.vdopAvgParams;
			}
		}

		public AverageParams PdopAvgParams
		{
			get
			{
				return this.pdopAvgParams;
			}
		}

		public SatellitesAvgParams SvsAvgParams
		{
			get
			{
				return this.svsAvgParams;
			}
		}

		public ReadingsParams ReadingsParams
		{
			get
			{
				return this.readingsParams;
			}
		}

		public DateTime TerminalDateTime
		{
			get
			{
				return terminalDateTime;
			}

			set
			{
				terminalDateTime = value;
			}
		}

		/// <summary>
		/// Returns true when a finished point is ready. Example: rows GPS PN1, --HRMS..., GPS PN2.
		/// Row 0 sets name 1 and row 1 fills statistics. Row 2 sees name 2, so gotPoint is set and
		/// the loop breaks with rowNum still 2. After GetPoint clears the name, the next call
		/// decodes row 2 as the start of point 2.
		/// </summary>
		public bool ParsePoint()
		{
			bool ret = false;
			bool gathered = false;
			try
			{
				while ((rowNum < rows.Count))
				{
					// gathered stays true once any row of this call decoded, the boundary row
					// included.
					gathered |= GetFields();

					if (!gotPoint)
					{
						++rowNum;

						// End of input counts as a point boundary only if a row of this point
						// decoded something; otherwise an empty tail yields no point.
						if (rowNum == rows.Count && !gotPoint && gathered)
						{
							gotPoint = true;
							ret = true;
							break;
						}
					}
					else
					{
						// The boundary row is not stepped past; rowNum stays on it for the next
						// call.
						ret = true;
						break;
					}
				}

				// If rowNum is already at the end, the loop is skipped and the current gotPoint is
				// returned unchanged.
				return gotPoint;
			}
			catch
			{
				got = false;
			}

			return ret;
		}

		/// <summary>
		/// Hands out the finished point's name and geometry, then clears the name and both flags so
		/// the next ParsePoint reads the boundary row as a first line. Vector, statistics and
		/// averages are left for the properties and for Reset.
		/// </summary>
		public bool GetPoint(ref string name, ref Geometry localCoordinates, ref Geometry wgs84Coordinates, ref OffsetParams offsetParams)
		{
			if (!gotPoint)
				return false;

			name = this.name;
			localCoordinates = this.localCoordinates;
			wgs84Coordinates = this.wgs84Coordinates;
			offsetParams = this.offsetParams;

			got = false;
			gotPoint = false;
			this.name = "";

			return true;
		}

		/// <summary>
		/// Clears all point fields. Scalar statistics go back to null, so the averages can stand in
		/// for them, and rowNum is kept so parsing resumes where it stopped.
		/// </summary>
		public void Reset()
		{
			this.got = false;
			this.gotPoint = false;
			this.name = "";
			this.localCoordinates = null;
			this.wgs84Coordinates = null;
			this.vector = null;
			this.offsetParams = null;
			this.hrms = null;
			this.vrms = null;
			this.status = KnownStatusEnum.NONE;
			this.svs = null;
			this.pdop = null;
			this.hdop = null;
			this.vdop = null;
			this.northAvgParams = null;
			this.eastAvgParams = null;
			this.elevationAvgParams = null;
			this.hdopAvgParams = null;
			this.vdopAvgParams = null;
			this.pdopAvgParams = null;
			this.hrmsAvgParams = null;
			this.vrmsAvgParams = null;
			this.offsetParams = null;
			this.readingsParams = null;
			this.svsAvgParams = null;
		}

		/// <summary>
		/// Decodes the row at rowNum and returns got. The branch order is the dispatch order, so
		/// the first prefix that matches wins. Only the three block decoders can be tried on the
		/// same row. A row with no known prefix returns false and is not reported.
		/// </summary>
		public bool GetFields()
		{
			this.got = false;

			try
			{
				if (regex_blockBegin.IsMatch(rows[rowNum]))
				{
					// GPS, --GS and offset decoders are tried in turn, each failing fast on rows
					// it does not own. On a boundary GPS_Decoder succeeds, but the GS and offset
					// decoders fail, so gotPoint is checked before the row is called an error.
					if ((!GPS_Decoder()) && (!GS_Decoder()) && (!Offset_Decoder()))
					{
						if (gotPoint)
							return true;

						TraceFalse(rows[rowNum]);

						if (!got)
							errorLines.Add(rowNum + 1);

						return false;
					}
				}
				else if (regex_G0G1G2G3.IsMatch(rows[rowNum]))
				{
					if (!Vector_Decoder())
					{
						errorLines.Add(rowNum + 1);

						return TraceFalse(rows[rowNum]);
					}
				}
				else if (regex_HRMS.IsMatch(rows[rowNum]))
				{
					if (!HRMS_Decoder())
					{
						errorLines.Add(rowNum + 1);

						return TraceFalse(rows[rowNum]);
					}
				}
				else if (regex_VRMS.IsMatch(rows[rowNum]))
				{
					if (!VRMS_Decoder())
					{
						errorLines.Add(rowNum + 1);

						return TraceFalse(rows[rowNum]);
					}
				}
				else if (regex_DOP.IsMatch(rows[rowNum]))
				{
					if (!DOP_Decoder())
					{
						errorLines.Add(rowNum + 1);

						return TraceFalse(rows[rowNum]);
					}
				}
				else if (regex_SVS.IsMatch(rows[rowNum]))
				{
					if (!SVS_Decoder())
					{
						errorLines.Add(rowNum + 1);

						return TraceFalse(rows[rowNum]);
					}
				}
				else if (rows[rowNum].IndexOf("Readings") > 0)
				{
					if (!Readings_Decoder())
					{
						errorLines.Add(rowNum + 1);

						return TraceFalse(rows[rowNum]);
					}
				}
				else if (regex_Nor.IsMatch(rows[rowNum]))
				{
					if (!North_Decoder())
					{
						errorLines.Add(rowNum + 1);

						return TraceFalse(rows[rowNum]);
					}
				}
				else if (regex_Eas.IsMatch(rows[rowNum]))
				{
					if (!East_Decoder())
					{
						errorLines.Add(rowNum + 1);

						return TraceFalse(rows[rowNum]);
					}
				}
				else if (regex_Elv.IsMatch(rows[rowNum]))
				{
					if (!Elevation_Decoder())
					{
						errorLines.Add(rowNum + 1);

						return TraceFalse(rows[rowNum]);
					}
				}
				else if (regex_DT.IsMatch(rows[rowNum]))
				{
					if (!DT_Decoder())
					{
						errorLines.Add(rowNum + 1);

						return TraceFalse(rows[rowNum]);
					}
				}
				else if (regex_TM.IsMatch(rows[rowNum]))
				{
					if (!TM_Decoder())
					{
						errorLines.Add(rowNum + 1);

						return TraceFalse(rows[rowNum]);
					}
				}
				else
				{
					// Rows with no known prefix are skipped quietly, leaving errorLines alone.
					TraceFalse(rows[rowNum]);
					this.got = false;
				}
			}
			catch
			{
				this.got = false;
			}

			return this.got;
		}

		/// <summary>
		/// Always returns false, so a failing branch can write return TraceFalse(row).
		/// </summary>
		private bool TraceFalse(string strMessage)
		{
			return false;
		}

		/// <summary>
		/// Decodes a "GPS,PN..,LA..,LN..,EL..," row. The captures are reordered for Geometry: LN
		/// first, then LA, then EL. A new name while one is held marks a boundary; the row counts
		/// as decoded, but the old point's name and coordinates stay. A row with the same name
		/// overwrites the coordinates.
		/// </summary>
		private bool GPS_Decoder()
		{
			try
			{
				Regex reg = new Regex("^GPS,PN([^,]+),LA([^,].+),LN([^,].+),EL([^,].+),");
				Match m = reg.Match(rows[rowNum]);
				if (!m.Success)
					return false;

				// Offset 0: the boundary is this very row, so rowNum does not move.
				if (IsPointCompleted(m.Groups[1].Value, 0))
				{
					this.got = true;
					return true;
				}

				this.name = m.Groups[1].Value;

				this.wgs84Coordinates = new Geometry(
					double.Parse(m.Groups[3].Value, CultureInfo.InvariantCulture),
					double.Parse(m.Groups[2].Value, CultureInfo.InvariantCulture),
					double.Parse(m.Groups[4].Value, CultureInfo.InvariantCulture));

				this.got = true;
			}
			catch
			{
				return false;
			}

			return true;
		}

		/// <summary>
		/// Decodes a "--GS,PN..,N ..,E ..,EL..," row into local coordinates, passed easting first,
		/// then northing, then elevation. Unlike GPS_Decoder it returns false on a boundary, and it
		/// never sets name.
		/// </summary>
		private bool GS_Decoder()
		{
			try
			{
				Regex reg = new Regex("^--GS,PN([^,]+),N ([^,].+),E ([^,].+),EL([^,].+),");
				Match m = reg.Match(rows[rowNum]);
				if (!m.Success)

					return false;

				if (IsPointCompleted(m.Groups[1].Value, 0))
					return false;

				this.localCoordinates = new Geometry(
					double.Parse(m.Groups[3].Value, CultureInfo.InvariantCulture),
					double.Parse(m.Groups[2].Value, CultureInfo.InvariantCulture),
					double.Parse(m.Groups[4].Value, CultureInfo.InvariantCulture));

				this.got = true;
			}
			catch
			{
				return false;
			}

			return this.got;
		}

		/// <summary>
		/// On an "--Offset GPS by" header, records the header row and hands the following rows to a
		/// sub-decoder chosen by words in the header. The words are checked in the order written,
		/// so a header holding both Straight and Left is read as Straight. Other rows return got
		/// unchanged. The sub-decoder's result becomes got.
		/// </summary>
		private bool Offset_Decoder()
		{
			try
			{
				if (rows[rowNum].IndexOf("--Offset GPS by") == 0)
				{
					offsetHeaderRow = rowNum;

					if (rows[rowNum].IndexOf("Distance/Angle") > 0)
						this.got = Offset_DistanceAngle_Decoder(OffsetModeEnum.OFFSET_DISTANCE_ANGLE);

					else if (rows[rowNum].IndexOf("Intersection") > 0)
						this.got = Offset_Intersection_Decoder(OffsetModeEnum.OFFSET_INTERSECTION);

					else if (rows[rowNum].IndexOf("Straight") > 0)
						this.got = Offset_Straight_Left_Right_Decoder(OffsetModeEnum.OFFSET_STRAIGHT);

					else if (rows[rowNum].IndexOf("Left") > 0)
						this.got = Offset_Straight_Left_Right_Decoder(OffsetModeEnum.OFFSET_LEFT);

					else if (rows[rowNum].IndexOf("Right") > 0)
						this.got = Offset_Straight_Left_Right_Decoder(OffsetModeEnum.OFFSET_RIGHT);
					else
					{
						got = false;
						return TraceFalse(rows[rowNum]);
					}

					return this.got;
				}
			}
			catch
			{
				return false;
			}

			return this.got;
		}

		private bool BP_Decoder()
		{
			try
			{
				Regex reg = new Regex("^BP,PN([^,]+),LA([^,].+),LN([^,].+),EL([^,].+),AG([^,].+),PA([^,].+),");
				Match m = reg.Match(rows[rowNum]);
				if (!m.Success)
					return false;

				string name = m.Groups[1].Value;
				double latitude = double.Parse(m.Groups[2].Value, CultureInfo.InvariantCulture);
				double longitude = double.Parse(m.Groups[3].Value, CultureInfo.InvariantCulture);
				double elevation = double.Parse(m.Groups[4].Value, CultureInfo.InvariantCulture);
				double angle = double.Parse(m.Groups[5].Value, CultureInfo.InvariantCulture);
				double distance = double.Parse(m.Groups[6].Value, CultureInfo.InvariantCulture);

				this.got = true;
			}
			catch
			{
				return false;
			}

			return true;
		}

		/// <summary>
		/// Decodes one "--Offset GPS,PN..,LA..,LN..,EL..," row into a geometry, longitude first as
		/// in GPS_Decoder. It checks its name against the current point but never sets name.
		/// Example: header at row 10 and a second offset row at 12 with a new name gives offset 2,
		/// so rowNum goes back to 10.
		/// </summary>
		private bool Offset_GPS_Geometry_Decoder(string row, out Geometry offsetPoint)
		{
			offsetPoint = null;

			try
			{
				Regex reg = new Regex("^--Offset GPS,PN([^,]+),LA([^,].+),LN([^,].+),EL([^,].+),");
				Match m = reg.Match(row);
				if (!m.Success)
					return TraceFalse(row);

				// The offset GPS lines follow the "--Offset GPS by" header, so the offset rewinds
				// rowNum to the header when this line starts a new point.
				if (IsPointCompleted(m.Groups[1].Value, rowNum - offsetHeaderRow))
					return false;

				offsetPoint = new Geometry(
					double.Parse(m.Groups[3].Value, CultureInfo.InvariantCulture),
					double.Parse(m.Groups[2].Value, CultureInfo.InvariantCulture),
					double.Parse(m.Groups[4].Value, CultureInfo.InvariantCulture));

				this.got = true;
			}
			catch
			{
				return false;
			}

			return true;
		}

		/// <summary>
		/// Consumes the three rows after the header: an offset GPS row, a "--... Vertical Offset:"
		/// row, and an "OF,AZ..,CE..,HD.." row whose three numbers go to OffsetParams in that
		/// order. On failure rowNum stays on the failing row, and that is the row GetFields
		/// reports. Reading past the end throws and is caught as a failure.
		/// </summary>
		private bool Offset_DistanceAngle_Decoder(OffsetModeEnum offsetMode)
		{
			try
			{
				Geometry offsetPoint = null;

				++rowNum;
				if (!Offset_GPS_Geometry_Decoder(rows[rowNum], out offsetPoint))
					return false;

				++rowNum;
				Regex reg = new Regex("^--([^V]+)Vertical Offset:(.+)");
				Match m = reg.Match(rows[rowNum]);
				if (!m.Success)
					return false;
				string direction = m.Groups[1].Value;
				double elevation = double.Parse(m.Groups[2].Value, CultureInfo.InvariantCulture);

				++rowNum;
				reg = new Regex("^OF,AZ([^,].+),CE([^,].+),HD([^,].+)");
				m = reg.Match(rows[rowNum]);
				if (!m.Success)
					return false;

				offsetParams = new OffsetParams(
						offsetMode,
						offsetPoint,
						double.Parse(m.Groups[1].Value, CultureInfo.InvariantCulture),
						double.Parse(m.Groups[2].Value, CultureInfo.InvariantCulture),
						double.Parse(m.Groups[3].Value, CultureInfo.InvariantCulture));

				this.got = true;
			}
			catch
			{
				return false;
			}

			return true;
		}

		/// <summary>
		/// Consumes four rows: two offset GPS rows, for the horizontal offset point and the known
		/// point, then two "--OF,HD" rows. The first "--OF,HD" row gives the offset distance and
		/// the second the distance of the unknown point. The || stops at the first failing GPS row,
		/// so a boundary on the first leaves the second unread.
		/// </summary>
		private bool Offset_Intersection_Decoder(OffsetModeEnum offsetMode)
		{
			try
			{
				Geometry horizontalOffsetPoint = null;
				Geometry knownPoint = null;
				string offsetHorizontalDistance = null;
				double unknownHorizontalDistanceValue = 0.0;

				if ((!Offset_GPS_Geometry_Decoder(rows[++rowNum], out horizontalOffsetPoint)) ||
						(!Offset_GPS_Geometry_Decoder(rows[++rowNum], out knownPoint)))
					return false;

				Regex reg = new Regex("^--OF,HD(.+)");
				Match m = reg.Match(rows[++rowNum]);
				if (!m.Success)
					return false;
				offsetHorizontalDistance = m.Groups[1].Value;

				m = reg.Match(rows[++rowNum]);
				if (!m.Success)
					return false;
				unknownHorizontalDistanceValue = double.Parse(m.Groups[1].Value, CultureInfo.InvariantCulture);

				offsetParams = new OffsetParams(
					offsetMode,
					horizontalOffsetPoint,
					knownPoint,
					double.Parse(offsetHorizontalDistance, CultureInfo.InvariantCulture),
					unknownHorizontalDistanceValue);

				this.got = true;
			}
			catch
			{
				return false;
			}

			return true;
		}

		/// <summary>
		/// Same shape as the intersection form, but with a single "--OF,HD" row. There is no try
		/// block here, so an out-of-range row or bad number throws into Offset_Decoder's catch and
		/// ends as false.
		/// </summary>
		private bool Offset_Straight_Left_Right_Decoder(OffsetModeEnum offsetMode)
		{
			Geometry horizontalOffsetPoint = null;
			Geometry knownPoint = null;
			string horizontalDistance = null;
			double horizontalDistanceValue = 0.0;

			if ((!Offset_GPS_Geometry_Decoder(rows[++rowNum], out horizontalOffsetPoint)) ||
				(!Offset_GPS_Geometry_Decoder(rows[++rowNum], out knownPoint)))
				return false;

			Regex reg = new Regex("^--OF,HD(.+)");
			Match m = reg.Match(rows[++rowNum]);
			if (!m.Success)
				return false;
			horizontalDistance = m.Groups[1].Value;
			horizontalDistanceValue = double.Parse(horizontalDistance, CultureInfo.InvariantCulture);

			offsetParams = new OffsetParams(
				offsetMode,
				horizontalOffsetPoint,
				knownPoint,
				horizontalDistanceValue);

			this.got = true;
			return true;
		}

		/// <summary>
		/// Sends a G0–G3 row to its decoder. G0 starts a new vector and G1–G3 add to it, so G1–G3
		/// fail unless a G0 came first since the last Reset; GetPoint does not clear the vector.
		/// </summary>
		private bool Vector_Decoder()
		{
			try
			{
				if (rows[rowNum].IndexOf("G0,") == 0)
					return G0_Decoder();
				else if (rows[rowNum].IndexOf("G1,") == 0)
					return G1_Decoder();
				else if (rows[rowNum].IndexOf("G2,") == 0)
					return G2_Decoder();
				else if (rows[rowNum].IndexOf("G3,") == 0)
				{
					if (G3_Decoder())
						return true;

					// A failed G3 drops the vector built from the earlier G rows.
					vector = null;
					return false;
				}
				else
				{
					got = false;
					return got;
				}
			}
			catch
			{
				return false;
			}
		}

		/// <summary>
		/// Reads the date and time at the start of a G0 row as month/day/year hour:minute:second
		/// and starts a fresh VectorParameters. Each capture is one non-separator character
		/// followed by word characters, so every part needs at least two characters. An
		/// out-of-range month or day throws and is caught as false.
		/// </summary>
		private bool G0_Decoder()
		{
			this.got = false;

			try
			{
				Regex reg = new Regex("^G0,([^/]\\w+)/([^/]\\w+)/([^ ]\\w+) ([^:]\\w+):([^:]\\w+):([^,]\\w+),(.+)");
				Match m = reg.Match(rows[rowNum]);
				if (!m.Success)
					return false;

				vector = new VectorParameters();
				vector.DateTime = new DateTime(
					int.Parse(m.Groups[3].Value, CultureInfo.InvariantCulture),
					int.Parse(m.Groups[1].Value, CultureInfo.InvariantCulture),
					int.Parse(m.Groups[2].Value, CultureInfo.InvariantCulture),
					int.Parse(m.Groups[4].Value, CultureInfo.InvariantCulture),
					int.Parse(m.Groups[5].Value, CultureInfo.InvariantCulture),
					int.Parse(m.Groups[6].Value, CultureInfo.InvariantCulture));
			}
			catch
			{
				return false;
			}


			got = true;
			return true;
		}

		private bool G1_Decoder()
		{
			this.got = false;
			try
			{
				if (vector == null)
					return false;

				// The BP and PN captures come first; only the base name and the DX, DY, DZ values
				// are kept.
				Regex reg = new Regex("^G1,BP([^,]+),PN([^,]+),DX([^,].+),DY([^,].+),DZ([^,].+)");
				Match m = reg.Match(rows[rowNum]);
				if (!m.Success)
					return false;

				string baseName = m.Groups[1].Value;
				if (string.IsNullOrEmpty(baseName))
					baseName = "BP";

				vector.BaseName = baseName;

				vector.Coordinates = new Geometry(
					double.Parse(m.Groups[3].Value, CultureInfo.InvariantCulture),
					double.Parse(m.Groups[4].Value, CultureInfo.InvariantCulture),
					double.Parse(m.Groups[5].Value, CultureInfo.InvariantCulture));

				got = true;
			}
			catch
			{
				return false;
			}

			return true;
		}

		private bool G2_Decoder()
		{
			this.got = false;

			try
			{
				if (vector == null)
					return false;

				// Fills the variances of the vector begun by G0, in X, Y, Z order.
				Regex reg = new Regex("^G2,VX([^,].+),VY([^,].+),VZ([^,].+)");
				Match m = reg.Match(rows[rowNum]);
				if (!m.Success)
					return false;

				vector.VarianceX = double.Parse(m.Groups[1].Value, CultureInfo.InvariantCulture);
				vector.VarianceY = double.Parse(m.Groups[2].Value, CultureInfo.InvariantCulture);
				vector.VarianceZ = double.Parse(m.Groups[3].Value, CultureInfo.InvariantCulture);

				this.got = true;
			}
			catch
			{
				return false;
			}

			return true;
		}

		private bool G3_Decoder()
		{
			this.got = false;

			try
			{
				if (vector == null)
					return false;

				// Fills the covariances of the vector begun by G0, in XY, XZ, YZ order.
				Regex reg = new Regex("^G3,XY([^,].+),XZ([^,].+),YZ([^,].+)");
				Match m = reg.Match(rows[rowNum]);
				if (!m.Success)
					return false;

				vector.CovarianceXY = double.Parse(m.Groups[1].Value, CultureInfo.InvariantCulture);
				vector.CovarianceXZ = double.Parse(m.Groups[2].Value, CultureInfo.InvariantCulture);
				vector.CovarianceYZ = double.Parse(m.Groups[3].Value, CultureInfo.InvariantCulture);

				this.got = true;
			}
			catch
			{
				return false;
			}

			return true;
		}

		/// <summary>
		/// Handles two row shapes that share the "--HRMS" prefix. One is a single-fix line holding
		/// HRMS, VRMS, status, satellite count and three DOPs. The other is an "HRMS Avg:" line
		/// with average, SD, min and max. The presence of "HRMS:" picks the shape, since the
		/// averaged line has "HRMS Avg:" instead.
		/// </summary>
		private bool HRMS_Decoder()
		{
			this.got = false;

			try
			{
				Regex reg;
				Match m;

				if (rows[rowNum].IndexOf("HRMS:") >= 0)
				{
					reg = new Regex("^--HRMS:([^,].+), VRMS:([^,].+), STATUS:([^,]+), SATS:([^,].+), PDOP:([^,].+), HDOP:([^,].+), VDOP:([^,].+)");
					m = reg.Match(rows[rowNum]);
					if (!m.Success)
						return false;

					hrms = double.Parse(m.Groups[1].Value, CultureInfo.InvariantCulture);
					vrms = double.Parse(m.Groups[2].Value, CultureInfo.InvariantCulture);
					string solutionStatus = m.Groups[3].Value;
					// Any status word other than the three known ones maps to NONE rather than
					// failing.
					switch (solutionStatus)
					{
						case "DGPS":
							status = KnownStatusEnum.DGPS;
							break;

						case "FLOAT":
							status = KnownStatusEnum.FLOAT;
							break;

						case "FIXED":
							status = KnownStatusEnum.FIXED;
							break;

						default:
							status = KnownStatusEnum.NONE;
							break;
					}
					svs = int.Parse(m.Groups[4].Value, CultureInfo.InvariantCulture);
					pdop = double.Parse(m.Groups[5].Value, CultureInfo.InvariantCulture);
					hdop = double.Parse(m.Groups[6].Value, CultureInfo.InvariantCulture);
					vdop = double.Parse(m.Groups[7].Value, CultureInfo.InvariantCulture);

					this.got = true;
				}
				else
				{
					reg = new Regex("^--HRMS Avg:([^S].+) SD:([^M].+) Min:([^M].+) Max:(.+)");
					m = reg.Match(rows[rowNum]);

					if (!m.Success)
						return false;

					if (hrmsAvgParams == null)
						hrmsAvgParams = new AverageParams();

					hrmsAvgParams.Average = double.Parse(m.Groups[1].Value, CultureInfo.InvariantCulture);
					hrmsAvgParams.Sd = double.Parse(m.Groups[2].Value, CultureInfo.InvariantCulture);
					hrmsAvgParams.Min = double.Parse(m.Groups[3].Value, CultureInfo.InvariantCulture);
					hrmsAvgParams.Max = double.Parse(m.Groups[4].Value, CultureInfo.InvariantCulture);

					this.got = true;
				}
			}
			catch
			{
				return false;
			}

			return got;
		}

		private bool Readings_Decoder()
		{
			this.got = false;

			try
			{
				Regex reg;
				Match m;

				// Example: "--12 Valid Readings out of 15 Readings" gives Valid 12 and Readings
				// 15. A fresh ReadingsParams replaces any earlier one.
				reg = new Regex("^--([^ ]+) Valid Readings out of ([^R].*) Readings");
				m = reg.Match(rows[rowNum]);

				if (!m.Success)
					return false;

				readingsParams = new ReadingsParams();
				readingsParams.Valid = int.Parse(m.Groups[1].Value);
				readingsParams.Readings = int.Parse(m.Groups[2].Value);

				this.got = true;

				// Reads the "N Fixed/Float/DGPS Readings out of M" rows that follow the summary.
				// The loop stops on the first row that does not match, or at the end of the file,
				// and rowNum is stepped back so that row is decoded on the next pass. Unknown kinds
				// are skipped, but the loop still goes on past them.
				do
				{
					++rowNum;

					// Each detail row needs a count, a kind word and a total; the total is matched
					// but not stored.
					reg = new Regex("^--([^ ]\\d*) (.+) Readings out of (\\d+)");
					m = rowNum < rows.Count ? reg.Match(rows[rowNum]) : Match.Empty;

					if (m.Success)
					{
						switch (m.Groups[2].Value)
						{
							case "Fixed":
								readingsParams.FixedReadings = int.Parse(m.Groups[1].Value);
								break;

							case "Float":
								readingsParams.FloatReadings = int.Parse(m.Groups[1].Value);
								break;

							case "DGPS":
								readingsParams.DgpsReadings = int.Parse(m.Groups[1].Value);
								break;
						}

						continue;
					}

					break;
				}
				while (m.Success);

				--rowNum;
			}
			catch
			{
				return false;
			}

			return got;
		}

		/// <summary>
		/// Reads only the averaged VRMS row; the single-fix VRMS value comes from the combined HRMS
		/// line. Unlike the HRMS average, each call replaces vrmsAvgParams with a new object.
		/// </summary>
		private bool VRMS_Decoder()
		{
			this.got = false;

			try
			{
				Regex reg = new Regex("^--VRMS Avg:([^S].+) SD:([^M].+) Min:([^M].+) Max:(.+)");
				Match m = reg.Match(rows[rowNum]);

				if (!m.Success)
					return false;

				AverageParams averageParams = new AverageParams();
				averageParams.Average = double.Parse(m.Groups[1].Value, CultureInfo.InvariantCulture);
				averageParams.Sd = double.Parse(m.Groups[2].Value, CultureInfo.InvariantCulture);
				averageParams.Min = double.Parse(m.Groups[3].Value, CultureInfo.InvariantCulture);
				averageParams.Max = double.Parse(m.Groups[4].Value, CultureInfo.InvariantCulture);
				vrmsAvgParams = averageParams;

				got = true;
			}
			catch
			{
				return false;
			}

			return true;
		}

		/// <summary>
		/// The averaged DOP rows carry no SD, so Sd keeps whatever it held. The patterns are tried
		/// HDOP, VDOP, PDOP; GetFields has already checked that the row starts with one of them.
		/// </summary>
		private bool DOP_Decoder()
		{
			Regex reg_hdop = new Regex("^--HDOP Avg:([^M].+) Min:([^M].+) Max:([^M].+)");
			Regex reg_vdop = new Regex("^--VDOP Avg:([^M].+) Min:([^M].+) Max:([^M].+)");
			Regex reg_pdop = new Regex("^--PDOP Avg:([^M].+) Min:([^M].+) Max:([^M].+)");
			Match m;

			this.got = false;

			try
			{
				m = reg_hdop.Match(rows[rowNum]);
				if (m.Success)
				{
					if (hdopAvgParams == null)
						hdopAvgParams = new AverageParams();

					hdopAvgParams.Average = double.Parse(m.Groups[1].Value, CultureInfo.InvariantCulture);
					hdopAvgParams.Min = double.Parse(m.Groups[2].Value, CultureInfo.InvariantCulture);
					hdopAvgParams.Max = double.Parse(m.Groups[3].Value, CultureInfo.InvariantCulture);

					got = true;
				}
				else
				{
					m = reg_vdop.Match(rows[rowNum]);
					if (m.Success)
					{
						if (vdopAvgParams == null)
							vdopAvgParams = new AverageParams();

						vdopAvgParams.Average = double.Parse(m.Groups[1].Value, CultureInfo.InvariantCulture);
						vdopAvgParams.Min = double.Parse(m.Groups[2].Value, CultureInfo.InvariantCulture);
						vdopAvgParams.Max = double.Parse(m.Groups[3].Value, CultureInfo.InvariantCulture);

						got = true;
					}
					else
					{
						m = reg_pdop.Match(rows[rowNum]);
						if (m.Success)
						{
							if (pdopAvgParams == null)
								pdopAvgParams = new AverageParams();

							pdopAvgParams.Average = double.Parse(m.Groups[1].Value, CultureInfo.InvariantCulture);
							pdopAvgParams.Min = double.Parse(m.Groups[2].Value, CultureInfo.InvariantCulture);
							pdopAvgParams.Max = double.Parse(m.Groups[3].Value, CultureInfo.InvariantCulture);

							got = true;
						}
						else
						{
							return false;
						}
					}
				}
			}
			catch
			{
				return false;
			}

			return got;
		}

		/// <summary>
		/// The counts are parsed as integers, so a fractional average such as 7.5 throws, is
		/// caught, and the row is reported as an error.
		/// </summary>
		private bool SVS_Decoder()
		{
			this.got = false;

			try
			{
				Regex reg = new Regex("^--Number of Satellites Avg:([^M].+) Min:([^M].+) Max:(.+)");
				Match m = reg.Match(rows[rowNum]);
				if (!m.Success)
					return false;

				if (svsAvgParams == null)
					svsAvgParams = new SatellitesAvgParams();

				svsAvgParams.Average = int.Parse(m.Groups[1].Value, CultureInfo.InvariantCulture);
				svsAvgParams.Min = int.Parse(m.Groups[2].Value, CultureInfo.InvariantCulture);
				svsAvgParams.Max = int.Parse(m.Groups[3].Value, CultureInfo.InvariantCulture);

				got = true;
			}
			catch
			{
				return false;
			}

			return true;
		}

		/// <summary>
		/// Northing statistics arrive on two rows, Min/Max and Avg/SD, and are merged into one
		/// object in either order. The captures run up to "Max:" or "SD:" with no space before
		/// them, so they keep a trailing space, which double.Parse's default style accepts.
		/// </summary>
		private bool North_Decoder()
		{
			this.got = false;

			try
			{
				Regex reg = new Regex("^--Nor Min:([^M].+)Max:(.+)");
				Match m = reg.Match(rows[rowNum]);
				if (m.Success)
				{
					if (northAvgParams == null)
						northAvgParams = new AverageParams();

					northAvgParams.Min = double.Parse(m.Groups[1].Value, CultureInfo.InvariantCulture);
					northAvgParams.Max = double.Parse(m.Groups[2].Value, CultureInfo.InvariantCulture);

					got = true;
				}
				else
				{
					reg = new Regex("^--Nor Avg:([^S].+)SD:(.+)");
					m = reg.Match(rows[rowNum]);
					if (m.Success)
					{
						if (northAvgParams == null)
							northAvgParams = new AverageParams();

						northAvgParams.Average = double.Parse(m.Groups[1].Value, CultureInfo.InvariantCulture);
						northAvgParams.Sd = double.Parse(m.Groups[2].Value, CultureInfo.InvariantCulture);

						got = true;
					}
					else
					{
						got = false;
					}
				}
			}
			catch
			{
				return false;
			}

			return got;
		}

		/// <summary>
		/// Same two-row scheme as North_Decoder, for easting.
		/// </summary>
		private bool East_Decoder()
		{
			this.got = false;

			try
			{
				Regex reg = new Regex("^--Eas Min:([^M].+)Max:(.+)");
				Match m = reg.Match(rows[rowNum]);
				if (m.Success)
				{
					if (eastAvgParams == null)
						eastAvgParams = new AverageParams();

					eastAvgParams.Min = double.Parse(m.Groups[1].Value, CultureInfo.InvariantCulture);
					eastAvgParams.Max = double.Parse(m.Groups[2].Value, CultureInfo.InvariantCulture);

					got = true;
				}
				else
				{
					reg = new Regex("^--Eas Avg:([^S].+)SD:(.+)");
					m = reg.Match(rows[rowNum]);
					if (m.Success)
					{
						if (eastAvgParams == null)
							eastAvgParams = new AverageParams();

						eastAvgParams.Average = double.Parse(m.Groups[1].Value, CultureInfo.InvariantCulture);
						eastAvgParams.Sd = double.Parse(m.Groups[2].Value, CultureInfo.InvariantCulture);

						got = true;
					}
					else
					{
						got = false;
					}
				}
			}
			catch
			{
				return false;
			}

			return got;
		}

		/// <summary>
		/// Same two-row scheme as North_Decoder, for elevation.
		/// </summary>
		private bool Elevation_Decoder()
		{
			this.got = false;

			try
			{
				Regex reg = new Regex("^--Elv Min:([^M].+)Max:(.+)");
				Match m = reg.Match(rows[rowNum]);
				if (m.Success)
				{
					if (elevationAvgParams == null)
						elevationAvgParams = new AverageParams();

					elevationAvgParams.Min = double.Parse(m.Groups[1].Value, CultureInfo.InvariantCulture);
					elevationAvgParams.Max = double.Parse(m.Groups[2].Value, CultureInfo.InvariantCulture);

					got = true;
				}
				else
				{
					reg = new Regex("^--Elv Avg:([^S].+)SD:(.+)");
					m = reg.Match(rows[rowNum]);
					if (m.Success)
					{
						if (elevationAvgParams == null)
							elevationAvgParams = new AverageParams();

						elevationAvgParams.Average = double.Parse(m.Groups[1].Value, CultureInfo.InvariantCulture);
						elevationAvgParams.Sd = double.Parse(m.Groups[2].Value, CultureInfo.InvariantCulture);

						got = true;
					}
					else
					{
						got = false;
					}
				}
			}
			catch
			{
				return false;
			}

			return got;
		}

		/// <summary>
		/// Reads a "--DT" date as month-day-year and keeps the time of day already held, so DT and
		/// TM rows combine in either order.
		/// </summary>
		private bool DT_Decoder()
		{
			this.got = false;

			try
			{
				Regex reg = new Regex("^--DT([^-]+)-([^-]+)-([^-]+)");
				Match m = reg.Match(rows[rowNum]);

				if (!m.Success)
					return false;

				terminalDateTime = new DateTime(
					int.Parse(m.Groups[3].Value, CultureInfo.InvariantCulture),
					int.Parse(m.Groups[1].Value, CultureInfo.InvariantCulture),
					int.Parse(m.Groups[2].Value, CultureInfo.InvariantCulture)) + terminalDateTime.TimeOfDay;

				got = true;
			}
			catch
			{
				return false;
			}

			return true;
		}

		/// <summary>
		/// Replaces only the time of day, keeping the date from an earlier DT row or from the
		/// setter.
		/// </summary>
		private bool TM_Decoder()
		{
			this.got = false;
			try
			{
				Regex reg = new Regex("^--TM([^:]+):([^:]+):([^:]+)");
				Match m = reg.Match(rows[rowNum]);

				if (!m.Success)
					return false;

				terminalDateTime = terminalDateTime.Date + new TimeSpan(
					int.Parse(m.Groups[1].Value, CultureInfo.InvariantCulture),
					int.Parse(m.Groups[2].Value, CultureInfo.InvariantCulture),
					int.Parse(m.Groups[3].Value, CultureInfo.InvariantCulture));

				got = true;
			}
			catch
			{
				return false;
			}

			return true;
		}

		/// <summary>
		/// Decides whether a named row starts a new point. With no current name, the row begins the
		/// point and firstRowNum records where, with offset rows counted from their header. With a
		/// different name, the current point is done: rowNum moves back by offsetFirstRow and true
		/// is returned. With the same name nothing changes. Example: current name "7", row name
		/// "8", offset 0 returns true with rowNum unchanged.
		/// </summary>
		private bool IsPointCompleted(string newName, int offsetFirstRow)
		{
			try
			{
				if (string.Compare(newName, this.name) != 0)
				{
					if (string.IsNullOrEmpty(this.name))
					{
						this.firstRowNum = rowNum - offsetFirstRow;
						gotPoint = false;
					}
					else
					{
						this.rowNum -= offsetFirstRow;
						this.gotPoint = true;
					}
				}
				else
				{
					gotPoint = false;
				}
			}
			catch
			{
				return false;
			}

			return gotPoint;
		}
	}
}
