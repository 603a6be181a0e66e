/*
 * Reads fixed-column text lines whose record type is named by a label in a fixed header column
 * range. An ExchangeFormat holds one record layout per label, built with Define from a
 * comma-separated list of field specifications such as "I6,2F10.3,A4". Each field takes its width
 * from its specification and starts where the previous field ends. GetRecord looks up a line's
 * label and hands the line to the matching record and its fields; ReadValues then parses every
 * field. Record objects are reused, so each lookup overwrites the line the same record held
 * before.
 */
using System;
using System.Text.RegularExpressions;
using System.Globalization;
using System.Collections.Generic;

namespace GNSS
{
    public class ExchangeFormat
    {
        private Dictionary<string, ExchangeFormatRecord> records = new Dictionary<string, ExchangeFormatRecord>();
        /// <summary>
        /// Header columns are 1-based and inclusive: 61 to 80 selects the 20 characters at
        /// zero-based indices 60 to 79.
        /// </summary>
        private int headerFirstColumn = 61;
        private int headerLastColumn = 80;

        public void Define(Enum item, string label, string format)
        {
            // Dictionary.Add throws ArgumentException when the same label is defined twice.
            records.Add(label, new ExchangeFormatRecord(item, format));
        }

        public bool GetRecord(string line, out ExchangeFormatRecord record)
        {
            int startColumn = headerFirstColumn - 1;
            int length = headerLastColumn - startColumn;
            // A line shorter than HeaderLastColumn, for example with its trailing blanks stripped,
            // is padded with blanks first.
            if (records.TryGetValue(line.PadRight(headerLastColumn).Substring(startColumn, length).Trim(), out record))
            {
                // A hit stores the line in the record and in each of its fields. ReadValues reads
                // whatever line was stored last.
                record.SetLine(line);
                return true;
            }
            return false;
        }

        public Dictionary<string, ExchangeFormatRecord> Records { get { return records; } }

        public int HeaderFirstColumn
        {
            get
            {
                return headerFirstColumn;
            }
            set
            {
                headerFirstColumn = value;
            }
        }

        public int HeaderLastColumn
        {
            get
            {
                return headerLastColumn;
            }
            set
            {
                headerLastColumn = value;
            }
        }
    }

    public class ExchangeFormatRecord
    {
        private Enum item;
        private List<ExchangeFormatField> fields;
        private string line = string.Empty;

        /// <summary>
        /// A record built without an item has a null Item.
        /// </summary>
        public ExchangeFormatRecord(string format) : this(null, format) { }
        
        public ExchangeFormatRecord(Enum item, string format)
        {
            this.item = item;
            Initialize(format);
        }

        public string Line { get { return line; } }
        public Enum Item { get { return item; } }
        public List<ExchangeFormatField> Fields { get { return fields; } }

        public void SetLine(string line)
        {
            this.line = line;
            foreach (ExchangeFormatField field in Fields)
            {
                field.SetLine(line);
            }
        }

        /// <summary>
        /// Stops at the first field that fails and returns false. The array then holds the values
        /// read so far, with null for the rest.
        /// </summary>
        public bool ReadValues(out object[] values)
        {
            values = new object[fields.Count];

            for (int index = 0; index < fields.Count; index++)
            {
                if (!fields[index].ReadValue(out values[index]))
                {
                    return false;
                }
            }

            return true;
        }

        private void Initialize(string format)
        {
            // Each specification becomes one field placed directly after the previous one.
            // "I6,2F10.3,A4" gives fields at offset 0 (width 6), offset 6 (two columns of 10,
            // width 20) and offset 26 (width 4). A specification that matches no pattern gets
            // width 0 and does not shift later fields.
            string[] parts = format.Split(',');

            fields = new List<ExchangeFormatField>(parts.Length);

            int startIndex = 0;
            foreach (string part in parts)
            {
                ExchangeFormatField field = new ExchangeFormatField(startIndex, part);
                fields.Add(field);
                startIndex = startIndex + field.Length;
            }
        }
    }

    public class ExchangeFormatField
    {
        /// <summary>
        /// Zero-based offset of the field within the line.
        /// </summary>
        private int startIndex;
        private int length;
        private ExchangeFormatValueTypeEnum valueType;
        private int arraySize;
        private int arrayColumnLength;
        private string line = string.Empty;

        private static Regex floatRegex = new Regex("^F(\\d+).(\\d+)$");
        private static Regex floatArrayRegex = new Regex("^(\\d+)F(\\d+).(\\d+)$");
        private static Regex integerRegex = new Regex("^I(\\d+)$");
        private static Regex integerArrayRegex = new Regex("^(\\d+)I(\\d+)$");
        private static Regex asciiRegex = new Regex("^A(\\d+)$");
        private static Regex undefinedRegex = new Regex("^(\\d+)X$");
        private static Regex doubleRegex = new Regex("^D(\\d+).(\\d+)$");

        public ExchangeFormatField(int startIndex, string format)
        {
            this.startIndex = startIndex;
            Initialize(format);
        }

        public string Line { get { return line; } }
        public int StartIndex { get { return startIndex; } }
        public int Length { get { return length; } }
        public ExchangeFormatValueTypeEnum ValueType { get { return valueType; } }
        public int ArraySize { get { return arraySize; } }
        public int ArrayColumnLength { get { return arrayColumnLength; } }

        public void SetLine(string line)
        {
            this.line = line;
        }

        public bool ReadValue(out object value)
        {
            value = null;
            int pos = 0;

            try
            {
                // Substring throws when the line is too short for the field. The catch below turns
                // that, and any parse error, into false.
                string part = line.Substring(startIndex, length);

                switch (valueType)
                {
                    case ExchangeFormatValueTypeEnum.Float:
                        value = Double.Parse(part.Trim(), CultureInfo.InvariantCulture); break;

                    case ExchangeFormatValueTypeEnum.FloatArray:
                        double[] dArray = new double[arraySize];
                        pos = 0;
                        for (int index = 0; index < arraySize; index++)
                        {
                            // Each array column is cut at its own offset and parsed on its own.
                            string val = part.Substring(pos, arrayColumnLength);
                            dArray[index] = Double.Parse(val.Trim(), CultureInfo.InvariantCulture);
                            pos += arrayColumnLength;
                        }
                        value = dArray; break;

                    case ExchangeFormatValueTypeEnum.Integer:
                        // Int32.Parse here uses the current culture, while the float cases use the
                        // invariant culture.
                        value =  Int32.Parse(part.Trim());break; 

                    case ExchangeFormatValueTypeEnum.IntegerArray:
                        int[] iArray = new int[arraySize];
                        pos = 0;
                        for (int index = 0; index < arraySize; index++)
                        {
                            string val = part.Substring(pos, arrayColumnLength);
                            iArray[index] = Int32.Parse(val.Trim());
                            pos += arrayColumnLength;
                        }
                        value = iArray; break;

                    case ExchangeFormatValueTypeEnum.ASCII:
                    case ExchangeFormatValueTypeEnum.Undefined:
                        value = part.Trim(); break;

                    // Specifications that matched no pattern cannot be read and report false.
                    case ExchangeFormatValueTypeEnum.Unknown:
                    default:
                        return false;

                    case ExchangeFormatValueTypeEnum.Double:
                        // Turns a Fortran-style D exponent into E, so "1.5D+03" parses as 1500.
                        part = part.Replace('D', 'E');
                        value = Double.Parse(part.Trim(), CultureInfo.InvariantCulture); break;
                }

                return true;
            }
            catch
            {
                return false;
            }
        }

        private void Initialize(string format)
        {
            // Reset first so that a specification matching no pattern leaves the field Unknown
            // with zero width.
            valueType = ExchangeFormatValueTypeEnum.Unknown;
            arraySize = 0;
            arrayColumnLength = 0;
            length = 0;

            if (floatRegex.IsMatch(format))
            {
                valueType = ExchangeFormatValueTypeEnum.Float;
                length = int.Parse(floatRegex.Replace(format, "$1"));
            }
            else if (floatArrayRegex.IsMatch(format))
            {
                valueType = ExchangeFormatValueTypeEnum.FloatArray;
                arraySize = int.Parse(floatArrayRegex.Replace(format, "$1"));
                arrayColumnLength = int.Parse(floatArrayRegex.Replace(format, "$2"));
                length = arraySize * arrayColumnLength;
            }
            else if (integerRegex.IsMatch(format))
            {
                valueType = ExchangeFormatValueTypeEnum.Integer;
                length = int.Parse(integerRegex.Replace(format, "$1"));
            }
            else if (integerArrayRegex.IsMatch(format))
            {
                valueType = ExchangeFormatValueTypeEnum.IntegerArray;
                arraySize = int.Parse(integerArrayRegex.Replace(format, "$1"));
                arrayColumnLength = int.Parse(integerArrayRegex.Replace(format, "$2"));
                length = arraySize * arrayColumnLength;
            }
            else if (asciiRegex.IsMatch(format))
            {
                valueType = ExchangeFormatValueTypeEnum.ASCII;
                length = int.Parse(asciiRegex.Replace(format, "$1"));
            }
            else if (undefinedRegex.IsMatch(format))
            {
                valueType = ExchangeFormatValueTypeEnum.Undefined;
                length = int.Parse(undefinedRegex.Replace(format, "$1"));
            }
            else if (doubleRegex.IsMatch(format))
            {
                valueType = ExchangeFormatValueTypeEnum.Double;
                length = int.Parse(doubleRegex.Replace(format, "$1"));
            }
        }
    }
}
