/*
 * Reads a ProMark CSV file and feeds each valid point row to a GeoDataBuilder. The constructor
 * loads every line into memory. Parse then takes the first line as the WKT and skips the header
 * line. It parses each further row with ProMarkCsvFields, copies the values into a Feature with
 * local coordinates, and passes that to the builder. Rows that fail to parse or to copy are
 * skipped without notice.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace GeoDataConverter
{
    /// <summary>
    /// Converter 
    /// </summary>
    public class ProMarkFieldCsvParser : GeoDataParser
    {
        /// <summary>
        /// True only if the file was read and has more than two lines, meaning at least one row
        /// after the WKT and header lines.
        /// </summary>
        private bool got;

        protected char columnSeparator = ',';

        protected List<string> rows;

        /// <summary>
        /// Set by Parse from the first line; null until Parse runs on a loaded file.
        /// </summary>
        private string wkt;
        public ProMarkFieldCsvParser(GeoDataBuilder builder, string importFileName)
        : base(builder)
        {
            OpenFile(importFileName);
        }

        #region Properties
        public bool Got
        {
            get { return got; }
        }

        protected char ColumnSeparator
        {
            get { return columnSeparator; }
            set { columnSeparator = value; }
        }

        public List<string> Rows
        {
            get { return rows; }
        }

        public string Wkt
        {
            get { return wkt; }
        }

        #endregion

        public override void Parse()
        {
            // Nothing is built, and Wkt stays null, when the file could not be read or held only
            // the WKT and header.
            if (!got)
            {
                return;
            }
            wkt = Rows[0];
            int crdPointId = 0;
            //remove first 2 schema lines
            for (int i = 2; i < Rows.Count; i++)
            {
                // Cancellation is checked before each row, so a cancelled parse keeps the points
                // already built.
                if (Cancelled)
                {
                    return;
                }
                string row = Rows[i];
                ProMarkCsvFields fields = new ProMarkCsvFields(row);
                if (fields.GotFields)
                {
                    // Progress is the row index over the line count; for example, row 51 of 102
                    // lines gives 0.5. It is updated only for rows that parsed.
                    Progress = (float)i / Rows.Count;
                    Feature feature = new Feature();
                    feature.KnownAttributes = new KnownAttributeSet();
                    if (fillFeature(ref feature, fields))
                    {
                        builder.BuildPoint(null, crdPointId, feature);
                        // crdPointId counts only built points, so ids run from 0 without gaps even
                        // when rows are skipped.
                        crdPointId++;
                    }
                }
            }
        }

        /// <summary>
        /// X, Y and Z are read with .Value, and a true GotFields guarantees they are set. Any
        /// exception returns false, and the caller then skips the feature.
        /// </summary>
        protected bool fillFeature(ref Feature feature, ProMarkCsvFields proMarkFields)
        {
            try
            {
                //geometry
                feature.Geometry = new Geometry(proMarkFields.X.Value, proMarkFields.Y.Value, proMarkFields.Z.Value, Geometry.CoordinateKindEnum.Local);

                //attribut
                feature.Name = proMarkFields.Name;
                feature.KnownAttributes.DESCRIPTION = proMarkFields.Description;
                feature.KnownAttributes.LATITUDE_WGS84 = proMarkFields.Lat84;
                feature.KnownAttributes.LONGITUDE_WGS84 = proMarkFields.Lon84;
                feature.KnownAttributes.ALTITUDE_WGS84 = proMarkFields.Alt84;
                feature.KnownAttributes.DELTA_X_VECTOR = proMarkFields.DeltaX;
                feature.KnownAttributes.DELTA_Y_VECTOR = proMarkFields.DeltaY;
                feature.KnownAttributes.DELTA_Z_VECTOR = proMarkFields.DeltaZ;
                feature.KnownAttributes.SATELLITES = proMarkFields.Svs;
                feature.KnownAttributes.PDOP = proMarkFields.Pdop;
                feature.KnownAttributes.SOLUTION_STATUS = proMarkFields.Status;
                feature.KnownAttributes.HRMS = proMarkFields.HRMS;
                feature.KnownAttributes.VRMS = proMarkFields.VRMS;
                feature.KnownAttributes.LOCAL_TIME = proMarkFields.DateTime;
                feature.KnownAttributes.SPAN = proMarkFields.Occupation;
                feature.KnownAttributes.ANTENNA_HEIGHT = proMarkFields.AntennaHeight;
                feature.KnownAttributes.OFFSET = proMarkFields.AntennaSlant;
                return true;
            }
            // codenarc-disable CatchThrowable
            catch { return false; }
            // codenarc-enable CatchThrowable
        }
        /// <summary>
        /// Open the import file
        /// </summary>
        private bool OpenFile(string importFileName)
        {
            try
            {
                // Loads the whole file at once; a missing or unreadable file lands in the catch
                // and leaves rows null.
                rows = new List<string>(File.ReadAllLines(importFileName));
                got = rows.Count > 2;
            }
            // codenarc-disable CatchThrowable
            catch
            {
                got = false;
            }
            // codenarc-enable CatchThrowable
            return got;
        }
    }
}
