/*
 * Reads a text survey file whose header line starts with the words FAST, Survey and Version, and
 * turns each point found after it into a Feature handed to a GeoDataBuilder. The constructor loads
 * every line into memory and looks for that header. When the header is found, it builds a
 * CarlsonRw5Fields reader over the same rows and error list. Parse then repeatedly resets that
 * reader, asks it for the next point and copies its coordinates, vector, offset, quality and
 * averaging values into the feature's known attributes. The got flag is shared by every stage:
 * each step runs only if the previous one left it true, and after Parse it tells whether any point
 * was built.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace GeoDataConverter
{

    /// <summary>
    /// Parses one file per instance: the file is read and checked once in the constructor, and
    /// Parse then walks the already loaded rows.
    /// </summary>
    public class CarlsonRw5Parser : GeoDataParser
    {
        /// <summary>
        /// Created only after the file has been read with at least one line, and passed to the
        /// CarlsonRw5Fields reader. It stays null when the file couldn't be read or was empty.
        /// </summary>
        private List<int> errorLines;

        /// <summary>
        /// Written by OpenFile, CheckHeader and Parse in turn, so its meaning shifts. After
        /// construction it means the file was read, a header was found and at least one line
        /// follows it. After Parse it means at least one point was built.
        /// </summary>
        private bool got = false;

        /// <summary>
        /// The whole file, one entry per line, held in memory. The same list is given to the
        /// reader, and its count is the denominator of Progress.
        /// </summary>
        private List<string> rows;

        /// <summary>
        /// Remains null when no header line was found. Parse only touches it when got is true,
        /// which that case never leaves.
        /// </summary>
        private CarlsonRw5Fields rw5Fields;

        /// <summary>
        /// The text after the third word of the header line, or empty when the header has no such
        /// text or was not found.
        /// </summary>
        private string version = "";

        /// <summary>
        /// The order matters: CheckHeader relies on rows and got set by OpenFile, and the reader
        /// needs both rows and the error list. A failed read leaves got false and skips both later
        /// steps.
        /// </summary>
        public CarlsonRw5Parser(GeoDataBuilder builder, string importFileName) : base(builder)
        {
            if (OpenFile(importFileName))
            {
                errorLines = new List<int>();
                if (CheckHeader())
                {
                    // Built whenever a header is found, even if it was the last line. In that case
                    // got is already false, so Parse returns before using the reader.
                    rw5Fields = new CarlsonRw5Fields(rows, errorLines);
                }
            }
        }

        /// <summary>
        /// Null when the file couldn't be read or had no lines, because the list is created only
        /// after a successful read.
        /// </summary>
        public List<int> ErrorLines
        {
            get
            {
                return errorLines;
            }
        }

        /// <summary>
        /// Check this after construction to see whether the file is usable, and again after Parse
        /// to see whether any point came out.
        /// </summary>
        public bool Got
        {
            get
            {
                return got;
            }
        }
        public List<string> Rows
        {
            get
            {
                return rows;
            }
        }

        /// <summary>
        /// Holds the rest of the header line after "Version", so it may contain spaces.
        /// </summary>
        public string Version
        {
            get
            {
                return version;
            }
        }

        /// <summary>
        /// Builds points until the reader reports no more, cancellation is requested or an
        /// exception escapes, then records in got whether anything was built.
        /// </summary>
        public override void Parse()
        {
            // Covers an unreadable file, a missing header and a header with nothing after it.
            if (!got)
            {
                return;
            }
            // Counts features actually passed to the builder, not file lines. Points that fail to
            // fill are skipped without taking a number, so the indices given to BuildPoint stay
            // consecutive from zero.
            int rowNum = 0;
            try
            {
                while (true)
                {
                    // Cancellation returns at once and leaves got as it was. Otherwise the reader
                    // is reset so values from the previous point don't carry into the next one.
                    if (Cancelled)
                    {
                        return;
                    }
                    else
                        rw5Fields.Reset();
                    // A false result ends the loop normally; the reader's own row position drives
                    // how far through the file it has read.
                    if (!rw5Fields.ParsePoint())
                    {
                        break;
                    }
                    // The cast makes this a float division. For example, reader row 50 of 200
                    // lines gives 0.25 rather than the 0 that integer division would give.
                    this.Progress = (float)rw5Fields.RowNum / Rows.Count;
                    Feature feature = new Feature();
                    // Each point gets a fresh attribute set, so attributes absent from this point
                    // stay unset.
                    feature.KnownAttributes = new KnownAttributeSet();
                    // When filling throws partway, the half-filled feature is dropped and the loop
                    // moves on to the next point.
                    if (fillFeature(ref feature, rw5Fields))
                    {
                        builder.BuildPoint(null, rowNum, feature);
                        rowNum++;
                        continue;
                    }
                }
                // Reached only by the break, so a file whose header is followed by no parsable
                // point ends with got false.
                got = (rowNum > 0);
            }
            catch (EndOfStreamException)
            {
                // Running off the end of the data is treated like a normal finish: points built so
                // far still count.
                got = (rowNum > 0);
            }
            catch
            {
                // Any other exception marks the whole parse as failed, even if some points were
                // already handed to the builder.
                got = false;
            }
        }
        /// <summary>
        /// Copies every value the reader found for the current point into the feature. Optional
        /// groups are skipped when they are null. Any exception, such as too few offset coordinates
        /// for the chosen method, makes it return false with the feature partly filled.
        /// </summary>
        private bool fillFeature(ref Feature feature, CarlsonRw5Fields rw5Fields)
        {
            bool ret;
            try
            {
                feature.Name = rw5Fields.Name;
                // The local coordinates become the geometry, while the WGS84 position goes into
                // attributes. Y maps to latitude, X to longitude and Z to altitude.
                feature.Geometry = rw5Fields.LocalCoordinates;
                feature.KnownAttributes.LATITUDE_WGS84 = rw5Fields.Wgs84Coordinates.Y;
                feature.KnownAttributes.LONGITUDE_WGS84 = rw5Fields.Wgs84Coordinates.X;
                feature.KnownAttributes.ALTITUDE_WGS84 = rw5Fields.Wgs84Coordinates.Z;
                // A vector with an empty base name is ignored entirely, so none of its time,
                // deltas or covariances are copied.
                if (rw5Fields.Vector != null && !string.IsNullOrEmpty(rw5Fields.Vector.BaseName))
                {
                    feature.KnownAttributes.VECTOR_NAME = rw5Fields.Vector.BaseName;
                    feature.KnownAttributes.LOCAL_TIME = rw5Fields.Vector.DateTime;
                    feature.KnownAttributes.DELTA_X_VECTOR = rw5Fields.Vector.Coordinates.X;
                    feature.KnownAttributes.DELTA_Y_VECTOR = rw5Fields.Vector.Coordinates.Y;
                    feature.KnownAttributes.DELTA_Z_VECTOR = rw5Fields.Vector.Coordinates.Z;
                    feature.KnownAttributes.VECTOR_VAR_X = rw5Fields.Vector.VarianceX;
                    feature.KnownAttributes.VECTOR_VAR_Y = rw5Fields.Vector.VarianceY;
                    feature.KnownAttributes.VECTOR_VAR_Z = rw5Fields.Vector.VarianceZ;
                    feature.KnownAttributes.VECTOR_COVAR_XY = rw5Fields.Vector.CovarianceXY;
                    feature.KnownAttributes.VECTOR_COVAR_XZ = rw5Fields.Vector.CovarianceXZ;
                    feature.KnownAttributes.VECTOR_COVAR_YZ = rw5Fields.Vector.CovarianceYZ;
                }
                // The method is always stored. Which pivots and distances follow depends on it,
                // and any method not listed below stores only the method itself.
                if (rw5Fields.OffsetParams != null)
                {
                    feature.KnownAttributes.OFFSET_METHOD = rw5Fields.OffsetParams.OffsetMethod;
                    switch (rw5Fields.OffsetParams.OffsetMethod)
                    {
                        // Uses one pivot point with its azimuth, Ce value and a single distance.
                        case OffsetModeEnum.OFFSET_DISTANCE_ANGLE:
                            feature.KnownAttributes.OFFSET_PIVOT_1_LA = rw5Fields.OffsetParams.OffsetCoordinates[0].Y;
                            feature.KnownAttributes.OFFSET_CE = rw5Fields.OffsetParams.Ce;
                            feature.KnownAttributes.OFFSET_PIVOT_1_LN = rw5Fields.OffsetParams.OffsetCoordinates[0].X;
                            feature.KnownAttributes.OFFSET_PIVOT_1_EL = rw5Fields.OffsetParams.OffsetCoordinates[0].Z;
                            feature.KnownAttributes.OFFSET_AZ = rw5Fields.OffsetParams.Az;
                            feature.KnownAttributes.OFFSET_HD1 = rw5Fields.OffsetParams.Hd[0];
                            break;
                        // Uses two pivot points and one distance from each, so both Hd entries
                        // must exist.
                        case OffsetModeEnum.OFFSET_INTERSECTION:
                            feature.KnownAttributes.OFFSET_PIVOT_1_LA = rw5Fields.OffsetParams.OffsetCoordinates[0].Y;
                            feature.KnownAttributes.OFFSET_PIVOT_2_LA = rw5Fields.OffsetParams.OffsetCoordinates[1].Y;
                            feature.KnownAttributes.OFFSET_PIVOT_1_EL = rw5Fields.OffsetParams.OffsetCoordinates[0].Z;
                            feature.KnownAttributes.OFFSET_PIVOT_1_LN = rw5Fields.OffsetParams.OffsetCoordinates[0].X;
                            feature.KnownAttributes.OFFSET_PIVOT_2_LN = rw5Fields.OffsetParams.OffsetCoordinates[1].X;
                            feature.KnownAttributes.OFFSET_PIVOT_2_EL = rw5Fields.OffsetParams.OffsetCoordinates[1].Z;
                            feature.KnownAttributes.OFFSET_HD1 = rw5Fields.OffsetParams.Hd[0];
                            feature.KnownAttributes.OFFSET_HD2 = rw5Fields.OffsetParams.Hd[1];
                            break;
                        // These three share the same layout: two pivot points but only the first
                        // distance.
                        case OffsetModeEnum.OFFSET_LEFT:
                        case OffsetModeEnum.OFFSET_RIGHT:
                        case OffsetModeEnum.OFFSET_STRAIGHT:
                            feature.KnownAttributes.OFFSET_PIVOT_1_LA = rw5Fields.OffsetParams.OffsetCoordinates[0].Y;
                            feature.KnownAttributes.OFFSET_PIVOT_2_LA = rw5Fields.OffsetParams.OffsetCoordinates[1].Y;
                            feature.KnownAttributes.OFFSET_PIVOT_1_EL = rw5Fields.OffsetParams.OffsetCoordinates[0].Z;
                            feature.KnownAttributes.OFFSET_PIVOT_1_LN = rw5Fields.OffsetParams.OffsetCoordinates[0].X;
                            feature.KnownAttributes.OFFSET_PIVOT_2_LN = rw5Fields.OffsetParams.OffsetCoordinates[1].X;
                            feature.KnownAttributes.OFFSET_PIVOT_2_EL = rw5Fields.OffsetParams.OffsetCoordinates[1].Z;
                            feature.KnownAttributes.OFFSET_HD1 = rw5Fields.OffsetParams.Hd[0];
                            break;
                    }
                }
                // A value stored directly on the point wins over the averaged one, and the average
                // is used only as a fallback. The same rule applies to VRMS, HDOP, VDOP, PDOP and
                // the satellites below.
                if (rw5Fields.Hrms != null)
                {
                    feature.KnownAttributes.HRMS = rw5Fields.Hrms;
                }
                else if (rw5Fields.HrmsAvgParams != null)
                {
                    if (rw5Fields.HrmsAvgParams.Average != null)
                    {
                        feature.KnownAttributes.HRMS = rw5Fields.HrmsAvgParams.Average;
                    }
                }
                if (rw5Fields.Vrms != null)
                {
                    feature.KnownAttributes.VRMS = rw5Fields.Vrms;
                }
                else if (rw5Fields.VrmsAvgParams != null)
                {
                    if (rw5Fields.VrmsAvgParams.Average != null)
                    {
                        feature.KnownAttributes.VRMS = rw5Fields.VrmsAvgParams.Average;
                    }
                }
                if (rw5Fields.Hdop != null)
                {
                    feature.KnownAttributes.HDOP = rw5Fields.Hdop;
                }
                else if (rw5Fields.HdopAvgParams != null)
                {
                    if (rw5Fields.HdopAvgParams.Average != null)
                    {
                        feature.KnownAttributes.HDOP = rw5Fields.HdopAvgParams.Average;
                    }
                }
                if (rw5Fields.Vdop != null)
                {
                    feature.KnownAttributes.VDOP = rw5Fields.Vdop;
                }
                else if (rw5Fields.VdopAvgParams != null)
                {
                    if (rw5Fields.VdopAvgParams.Average != null)
                    {
                        feature.KnownAttributes.VDOP = rw5Fields.VdopAvgParams.Average;
                    }
                }
                if (rw5Fields.Pdop != null)
                {
                    feature.KnownAttributes.PDOP = rw5Fields.Pdop;
                }
                else if (rw5Fields.PdopAvgParams != null)
                {
                    if (rw5Fields.PdopAvgParams.Average != null)
                    {
                        feature.KnownAttributes.PDOP = rw5Fields.PdopAvgParams.Average;
                    }
                }
                // NONE means the point carried no status, so the attribute is left unset rather
                // than written as NONE.
                if (rw5Fields.Status != KnownStatusEnum.NONE)
                {
                    feature.KnownAttributes.SOLUTION_STATUS = rw5Fields.Status;
                }
                if (rw5Fields.Svs != null)
                {
                    feature.KnownAttributes.SATELLITES = rw5Fields.Svs;
                }
                else if (rw5Fields.SvsAvgParams != null)
                {
                    if (rw5Fields.SvsAvgParams.Average != null)
                    {
                        feature.KnownAttributes.SATELLITES = rw5Fields.SvsAvgParams.Average;
                    }
                }
                // North, east and elevation exist only as averaging statistics. Each of the
                // average, minimum, maximum and standard deviation is copied on its own when
                // present.
                if (rw5Fields.NorthAvgParams != null)
                {
                    if (rw5Fields.NorthAvgParams.Average != null)
                    {
                        feature.KnownAttributes.AVG_NORTH_VALUE = rw5Fields.NorthAvgParams.Average;
                    }
                    if (rw5Fields.NorthAvgParams.Min != null)
                    {
                        feature.KnownAttributes.AVG_NORTH_MIN = rw5Fields.NorthAvgParams.Min;
                    }
                    if (rw5Fields.NorthAvgParams.Max != null)
                    {
                        feature.KnownAttributes.AVG_NORTH_MAX = rw5Fields.NorthAvgParams.Max;
                    }
                    if (rw5Fields.NorthAvgParams.Sd != null)
                    {
                        feature.KnownAttributes.AVG_NORTH_SD = rw5Fields.NorthAvgParams.Sd;
                    }
                }
                if (rw5Fields.EastAvgParams != null)
                {
                    if (rw5Fields.EastAvgParams.Average != null)
                    {
                        feature.KnownAttributes.AVG_EAST_VALUE = rw5Fields.EastAvgParams.Average;
                    }
                    if (rw5Fields.EastAvgParams.Min != null)
                    {
                        feature.KnownAttributes.AVG_EAST_MIN = rw5Fields.EastAvgParams.Min;
                    }
                    if (rw5Fields.EastAvgParams.Max != null)
                    {
                        feature.KnownAttributes.AVG_EAST_MAX = rw5Fields.EastAvgParams.Max;
                    }
                    if (rw5Fields.EastAvgParams.Sd != null)
                    {
                        feature.KnownAttributes.AVG_EAST_SD = rw5Fields.EastAvgParams.Sd;
                    }
                }
                if (rw5Fields.ElevationAvgParams != null)
                {
                    if (rw5Fields.ElevationAvgParams.Average != null)
                    {
                        feature.KnownAttributes.AVG_ELEVATION_VALUE = rw5Fields.ElevationAvgParams.Average;
                    }
                    if (rw5Fields.ElevationAvgParams.Min != null)
                    {
                        feature.KnownAttributes.AVG_ELEVATION_MIN = rw5Fields.ElevationAvgParams.Min;
                    }
                    if (rw5Fields.ElevationAvgParams.Max != null)
                    {
                        feature.KnownAttributes.AVG_ELEVATION_MAX = rw5Fields.ElevationAvgParams.Max;
                    }
                    if (rw5Fields.ElevationAvgParams.Sd != null)
                    {
                        feature.KnownAttributes.AVG_ELEVATION_SD = rw5Fields.ElevationAvgParams.Sd;
                    }
                }
                // The minimum, maximum and spread of HRMS and the values below are copied whenever
                // the averaging block exists, even when a direct value on the point took
                // precedence for the main attribute above.
                if (rw5Fields.HrmsAvgParams != null)
                {
                    if (rw5Fields.HrmsAvgParams.Min != null)
                    {
                        feature.KnownAttributes.AVG_HRMS_MIN = rw5Fields.HrmsAvgParams.Min;
                    }
                    if (rw5Fields.HrmsAvgParams.Max != null)
                    {
                        feature.KnownAttributes.AVG_HRMS_MAX = rw5Fields.HrmsAvgParams.Max;
                    }
                    if (rw5Fields.HrmsAvgParams.Sd != null)
                    {
                        feature.KnownAttributes.AVG_HRMS_SD = rw5Fields.HrmsAvgParams.Sd;
                    }
                }
                if (rw5Fields.VrmsAvgParams != null)
                {
                    if (rw5Fields.VrmsAvgParams.Min != null)
                    {
                        feature.KnownAttributes.AVG_VRMS_MIN = rw5Fields.VrmsAvgParams.Min;
                    }
                    if (rw5Fields.VrmsAvgParams.Max != null)
                    {
                        feature.KnownAttributes.AVG_VRMS_MAX = rw5Fields.VrmsAvgParams.Max;
                    }
                    if (rw5Fields.VrmsAvgParams.Sd != null)
                    {
                        feature.KnownAttributes.AVG_VRMS_SD = rw5Fields.VrmsAvgParams.Sd;
                    }
                }
                if (rw5Fields.HdopAvgParams != null)
                {
                    if (rw5Fields.HdopAvgParams.Min != null)
                    {
                        feature.KnownAttributes.AVG_HDOP_MIN = rw5Fields.HdopAvgParams.Min;
                    }
                    if (rw5Fields.HdopAvgParams.Max != null)
                    {
                        feature.KnownAttributes.AVG_HDOP_MAX = rw5Fields.HdopAvgParams.Max;
                    }
                    if (rw5Fields.HdopAvgParams.Sd != null)
                    {
                        feature.KnownAttributes.AVG_HDOP_SD = rw5Fields.HdopAvgParams.Sd;
                    }
                }
                if (rw5Fields.VdopAvgParams != null)
                {
                    if (rw5Fields.VdopAvgParams.Min != null)
                    {
                        feature.KnownAttributes.AVG_VDOP_MIN = rw5Fields.VdopAvgParams.Min;
                    }
                    if (rw5Fields.VdopAvgParams.Max != null)
                    {
                        feature.KnownAttributes.AVG_VDOP_MAX = rw5Fields.VdopAvgParams.Max;
                    }
                    if (rw5Fields.VdopAvgParams.Sd != null)
                    {
                        feature.KnownAttributes.AVG_VDOP_SD = rw5Fields.VdopAvgParams.Sd;
                    }
                }
                if (rw5Fields.PdopAvgParams != null)
                {
                    if (rw5Fields.PdopAvgParams.Min != null)
                    {
                        feature.KnownAttributes.AVG_PDOP_MIN = rw5Fields.PdopAvgParams.Min;
                    }
                    if (rw5Fields.PdopAvgParams.Max != null)
                    {
                        feature.KnownAttributes.AVG_PDOP_MAX = rw5Fields.PdopAvgParams.Max;
                    }
                    if (rw5Fields.PdopAvgParams.Sd != null)
                    {
                        feature.KnownAttributes.AVG_PDOP_SD = rw5Fields.PdopAvgParams.Sd;
                    }
                }
                if (rw5Fields.SvsAvgParams != null)
                {
                    if (rw5Fields.SvsAvgParams.Min != null)
                    {
                        feature.KnownAttributes.AVG_SATELLITES_MIN = rw5Fields.SvsAvgParams.Min;
                    }
                    if (rw5Fields.SvsAvgParams.Max != null)
                    {
                        feature.KnownAttributes.AVG_SATELLITES_MAX = rw5Fields.SvsAvgParams.Max;
                    }
                    if (rw5Fields.SvsAvgParams.Sd != null)
                    {
                        feature.KnownAttributes.AVG_SATELLITES_SD = rw5Fields.SvsAvgParams.Sd;
                    }
                }
                // Each reading count is optional and copied separately when present.
                if (rw5Fields.ReadingsParams != null)
                {
                    if (rw5Fields.ReadingsParams.Readings != null)
                    {
                        // The total number of readings is stored under the maximum-readings
                        // attribute.
                        feature.KnownAttributes.READINGS_MAX = rw5Fields.ReadingsParams.Readings;
                    }
                    if (rw5Fields.ReadingsParams.Valid != null)
                    {
                        feature.KnownAttributes.READINGS_VALID = rw5Fields.ReadingsParams.Valid;
                    }
                    if (rw5Fields.ReadingsParams.FixedReadings != null)
                    {
                        feature.KnownAttributes.READINGS_FIXED = rw5Fields.ReadingsParams.FixedReadings;
                    }
                    if (rw5Fields.ReadingsParams.FloatReadings != null)
                    {
                        feature.KnownAttributes.READINGS_FLOAT = rw5Fields.ReadingsParams.FloatReadings;
                    }
                    if (rw5Fields.ReadingsParams.DgpsReadings != null)
                    {
                        feature.KnownAttributes.READINGS_DGPS = rw5Fields.ReadingsParams.DgpsReadings;
                    }
                }
                if (rw5Fields.TerminalDateTime != null)
                {
                    feature.KnownAttributes.TERMINAL_DATE_TIME = rw5Fields.TerminalDateTime;
                }
                // Reached only when every access above succeeded.
                ret = true;
            }
            catch
            {
                ret = false;
            }
            return ret;
        }

        /// <summary>
        /// Loads the entire file at once. Any failure, such as a missing file or denied access, is
        /// caught, and an empty file counts as failure.
        /// </summary>
        private bool OpenFile(string importFileName)
        {
            try
            {
                rows = new List<string>(File.ReadAllLines(importFileName));
                got = rows.Count > 0;
            }
            catch
            {
                got = false;
            }
            return got;
        }

        /// <summary>
        /// Scans from the first line for the header and stops at the first match. It returns true
        /// once a header is found, even if got then turns false because nothing follows.
        /// </summary>
        private bool CheckHeader()
        {
            int fileRow;
            string[] fields;
            if (!got)
            {
                return false;
            }
            try
            {
                for (fileRow = 0; fileRow < rows.Count; fileRow++)
                {
                    // The limit of 4 keeps everything after the third word together in the last
                    // field. A single space is the only separator, so a leading space or doubled
                    // spaces yield empty fields and the line won't match.
                    fields = rows[fileRow].Split(new char[] { ' ' }, 4);
                    // Contains rather than equality, so a word that merely includes FAST, Survey
                    // or Version also matches. Fewer than three words never matches.
                    got = fields.Length > 2 && fields[0].Contains("FAST") && fields[1].Contains("Survey") && fields[2].Contains("Version");
                    if (got)
                    {
                        version = fields.Length > 3 ? fields[3] : "";
                        // Steps past the header to check that at least one data line follows it.
                        fileRow++;
                        got = fileRow < rows.Count;
                        return true;
                    }
                }
            }
            catch
            {
                // An exception while scanning is treated like a missing header.
                got = false;
            }
            // Reached when no line matched, in which case the last comparison has already left got
            // false.
            return got;
        }
    }
}
