/*
 * Writes features as ProMark CSV text. The constructor stores the WKT string as the first row and
 * configures the base table builder for comma separation with a header line. FormatColumnHeaders
 * supplies the fixed 29-name header, and FormatItemRaws turns each feature into one row in that
 * column order. Only the name, description and X, Y, Z columns get values and the rest stay empty,
 * so a row read back by ProMarkCsvFields has null optional values, NONE status and a false GLONASS
 * flag.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace GeoDataConverter
{
    /// <summary>
    /// Store elements in a text table with header. The header is in the second line CSV file
    /// head1,head2, ..., headn
    /// </summary>
    public class ProMarkFieldCsvBuilder : TextTableBuilder
    {
        /// <summary>
        /// Selects degree formatting with an explicit sign for X and Y instead of three-decimal
        /// output.
        /// </summary>
        private bool geographic;

        /// <summary>
        /// The 29 columns of the header are written. The last default column appends no
        /// separator, so a row has 29 fields.
        /// </summary>
        private int numberOfColumns = 29;

        /// <summary>
        /// The WKT row must come first, because ProMarkFieldCsvParser reads Rows[0] as the WKT and
        /// skips the following line as the header.
        /// </summary>
        public ProMarkFieldCsvBuilder(string wkt, bool geographic)
        {
            rows.Add(wkt);
            this.geographic = geographic;
            UseCurrentCulture = false;
            ColumnSeparator = ",";
            ShowColumnHeaders = true;
        }

        #region Properties
        public int NumberOfColumns
        {
            get { return numberOfColumns; }
        }

        public bool Geographic
        {
            get { return geographic; }
        }
        #endregion

        protected override string FormatColumnHeaders(Feature feature)
        {
            return "Id,Description,X,Y,Z,Latitude,Longitude,Altitude,Delta X ECEF,Delta Y ECEF,Delta Z ECEF," +
                "Satellites,PDOP,Status,GLONASS,HRMS,VRMS," +
                "Year,Month,Day,Hour,Minute,Second,Millisecond,Occupation time," +
                "Antenna height,Antenna slant,Offset distance,Offset bearing";
        }

        /// <summary>
        /// Format item and no row separator.
        /// </summary>
        /// <param name="point"></param>
        /// <returns></returns>
        //    0                         1                   2                  3           4                    5                   6                  7                     8                     9                    10                  11            12  13      14   15   16    17    18   19  20    21    22      23     24        25       26       27       28
        //    "Id,Description,X,Y,Z,Latitude,Longitude,Altitude,Delta X ECEF,Delta Y ECEF,Delta Z ECEF,Satellites,PDOP,Status,GLONASS,HRMS,VRMS," + "Year,Month,Day,Hour,Minute,Second,Millisecond,Occupation time," +"Antenna height,Antenna slant,Offset distance,Offset bearing";
        protected override IEnumerable<string> FormatItemRaws(Feature point)
        {
            StringBuilder builder = new StringBuilder();
            //column
            for (int i = 0; i < numberOfColumns; i++)
            {
                // Cases 0 to 4 each append a value and then a separator. The default appends only
                // a separator and omits it for the last column, giving 5 + 23 = 28 separators and
                // so 29 fields.
                switch (i)
                {
                    case 0:
                        builder.Append(point.Name);
                        builder.Append(ColumnSeparator);
                        break;
                    case 1:
                        if (!String.IsNullOrEmpty(point.KnownAttributes.DESCRIPTION))
                        {
                            builder.Append(point.KnownAttributes.DESCRIPTION);
                        }
                        builder.Append(ColumnSeparator);
                        break;
                    case 2:
                        if (Geographic)
                        {
                            // Geographic X gets an explicit sign and three integer digits; for
                            // example, 5.7382149 becomes '+005.7382149' and -5.5 becomes
                            // '-005.5000000'.
                            if (point.Geometry.X >= 0)
                            {
                                builder.Append('+');
                            }
                            builder.Append(point.Geometry.X.ToString("000.0000000"));
                        }
                        else
                        {
                            builder.Append(point.Geometry.X.ToString("0.000"));
                        }
                        builder.Append(ColumnSeparator);
                        break;
                    case 3:
                        if (Geographic)
                        {
                            if (point.Geometry.Y >= 0)
                            {
                                builder.Append('+');
                            }
                            // Y uses two integer digits, so 45.3748357 becomes '+45.3748357'.
                            builder.Append(point.Geometry.Y.ToString("00.0000000"));
                        }
                        else
                        {
                            builder.Append(point.Geometry.Y.ToString("0.000"));
                        }
                        builder.Append(ColumnSeparator);
                        break;
                    case 4:
                        // 2D geometries write a literal 0.0 so the Z column is never empty, since
                        // ProMarkCsvFields rejects a row whose Z does not parse.
                        if (3 == point.Geometry.Dimension)
                        {
                            builder.Append(point.Geometry.Z.ToString("0.000"));
                        }
                        else
                        {
                            builder.Append("0.0");
                        }
                        builder.Append(ColumnSeparator);
                        break;
                    default:
                        if (i < numberOfColumns - 1)
                        {
                            builder.Append(ColumnSeparator);
                        }
                        break;
                }
            }
            // Yields one row per feature with no row separator; as an iterator, the row is built
            // only when enumerated.
            yield return builder.ToString();
        }
    }
}
