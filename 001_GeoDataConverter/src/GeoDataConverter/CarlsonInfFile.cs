/*
 * Loads a template settings file, rewrites a few of its entries and saves the result under another
 * path. Initialize reads every line of the default file and parses each one into a dictionary. The
 * key is the text before the first '=' or, if there is none, before the first ':', and the
 * separator used is recorded with it. A line with neither separator that mentions one of the three
 * unit names is kept whole under the linear-unit key, and every other line is dropped.
 * UpdateValues can only overwrite keys that parsing found, so it must follow a successful
 * Initialize; WriteFile then writes one line per dictionary entry.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using System.Globalization;

namespace GeoDataConverter
{
    public class CarlsonInfFile
    {
        /// <summary>
        /// Each key must match the template's key text exactly, including spacing and case, because
        /// parsing keeps the text before the separator untrimmed and SetDicoValue rejects an absent
        /// key.
        /// </summary>
        private const string Key_linearUnit = "Linear_Unit";
        private const string Key_lastSysFile = "last_sys_file";
        private const string Key_gsfFile = "gsf_file";
        private const string Key_sysName = "crdsys_name";
        private const string Key_StartDate = "Start Date";
        private const string Key_StartTime = "Start Time";
        private const string Key_ModifiedDate = "Last Modified Date";
        private const string Key_ModifiedTime = "Last Modified Time";

        /// <summary>
        /// Raw template lines as read by OpenFile; null until Initialize runs.
        /// </summary>
        private List<string> rows = null;
        private string defaultInfFileName;
        private string exportFileName;
        /// <summary>
        /// Parsed entries keyed by template key text. The dictionary is never cleared, so a second
        /// Initialize on the same instance hits duplicate keys in Add and returns false.
        /// </summary>
        private Dictionary<string, SeparatorValue> dico = new Dictionary<string, SeparatorValue>();
        /// <summary>
        /// The index order is tied to UpdateValues: 0 for SurveyFeet, 1 for Meters and 2 for Feet.
        /// FillDefaultValues also searches for all three to find the unit line.
        /// </summary>
        string[] linearUnitArray = new string[] { "US Feet", "Metric", "International Feet" };

        public CarlsonInfFile(string defaultFileName, string exportFileName)
        {
            this.defaultInfFileName = defaultFileName;
            this.exportFileName = exportFileName;
        }

        public List<string> Rows
        {
            get
            {
                return rows;
            }
        }

        public string DefaultInfFileName
        {
            get
            {
                return this.defaultInfFileName;
            }
        }

        public string ExportFileName
        {
            get
            {
                return this.exportFileName;
            }
        }

        public bool Initialize()
        {
            return CreateDefault();
        }

        /// <summary>
        /// Returns false for an unmapped unit or for any key the template lacks. Entries set before
        /// a failing step keep their new values. Only the file-name part of both paths is stored,
        /// so any directory prefix is dropped.
        /// </summary>
        public bool UpdateValues(string sysFileName, string geoidName, GNSS.LinearUnit linearUnit, string sysName)
        {
            try
            {
                bool val;
                switch(linearUnit)
                {
                    case GNSS.LinearUnit.SurveyFeet:
                        val = SetDicoValue(Key_linearUnit, this.linearUnitArray[0]);
                        break;
                    case GNSS.LinearUnit.Meters:
                        val = SetDicoValue(Key_linearUnit, this.linearUnitArray[1]);
                        break;
                    case GNSS.LinearUnit.Feet:
                        val = SetDicoValue(Key_linearUnit, this.linearUnitArray[2]);
                        break;
                    default:
                        val = false;
                        break;
                }
                if (val == false)
                    return false;

                if (SetDicoValue(Key_gsfFile, Path.GetFileName(geoidName)) == false)
                    return false;

                if (SetDicoValue(Key_lastSysFile, Path.GetFileName(sysFileName)) == false)
                    return false;

                if (SetDicoValue(Key_sysName, sysName) == false)
                    return false;

                // One captured moment feeds all four fields, so the start and modified values are
                // identical. The invariant "t" pattern gives a 24-hour hour and minute such as
                // 14:05. Dates come out as two-digit day, two-digit month and four-digit year,
                // joined by dashes.
                DateTime dateTime = DateTime.Now;
                if (SetDicoValue(Key_StartTime, dateTime.ToString("t", DateTimeFormatInfo.InvariantInfo)) == false)
                    return false;

                if (SetDicoValue(Key_ModifiedTime, dateTime.ToString("t", DateTimeFormatInfo.InvariantInfo)) == false)
                    return false;

                if (SetDicoValue(Key_StartDate, dateTime.ToString("dd-MM-yyyy", DateTimeFormatInfo.InvariantInfo)) == false)
                    return false;

                if (SetDicoValue(Key_ModifiedDate, dateTime.ToString("dd-MM-yyyy", DateTimeFormatInfo.InvariantInfo)) == false)
                    return false;
            }
            catch
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Creates or overwrites the export file and writes one line per entry, in the order the
        /// dictionary enumerates them. Any exception returns false.
        /// </summary>
        public bool WriteFile()
        {
            string writeValue;
            try
            {
                using (StreamWriter sw = new StreamWriter(this.exportFileName))
                {
                    foreach (KeyValuePair<string, SeparatorValue> item in dico)
                    {
                        // The unit entry has no key or separator of its own in the template, so
                        // only its stored line is written back.
                        if(item.Key.Equals(Key_linearUnit))
                        {
                            writeValue = item.Value.StrValue;
                        }
                        else
                        {
                            // For example, key "crdsys_name" with separator '=' and value "ABC"
                            // gives "crdsys_name=ABC". Because key and value are kept untrimmed,
                            // the template's spacing around the separator survives unless
                            // UpdateValues replaced the value.
                            writeValue = item.Key;
                            writeValue += item.Value.Separator;
                            writeValue += item.Value.StrValue;
                        }
                        sw.WriteLine(writeValue);
                    }
                }
            }
            catch (System.Exception)
            {
                return false;
            }
            return true;
        }

        protected bool CreateDefault()
        {
            if (!OpenFile(defaultInfFileName))
            {
                return false;
            }
            return FillDefaultValues();
       }

        private bool OpenFile(string defaultFileName)
        {
            try
            {
                rows = new List<string>(System.IO.File.ReadAllLines(defaultFileName));
                if (rows.Count == 0)
                {
                    return false;
                }
            }
            catch
            {
                return false;
            }
            return true;
        }

        private bool FillDefaultValues()
        {
            try
            {
                // The patterns take the longest run of non-separator characters as the key, so the
                // split happens at the first separator. For example, "a=b=c" gives key "a" and
                // value "b=c". A line holding both '=' and ':' is always split at '='.
                Regex rx = new Regex(@"([^=]+)=(.*)");
                Regex ry = new Regex(@"([^:]+):(.*)");
                foreach(string str in rows)
                {
                    Match matchEqual = rx.Match(str);
                    if (matchEqual.Success)
                    {
                        SeparatorValue infoSep = new SeparatorValue('=', matchEqual.Groups[2].ToString());
                        dico.Add(matchEqual.Groups[1].ToString(), infoSep);
                    }
                    else
                    {
                        Match matchColon = ry.Match(str);
                        if(matchColon.Success)
                        {
                            SeparatorValue infoSep = new SeparatorValue(':', matchColon.Groups[2].ToString());
                            dico.Add(matchColon.Groups[1].ToString(), infoSep);
                        }
                        else
                        {
                            // Reached only for lines with neither separator. A second such line,
                            // like any repeated key, makes Add throw, and the whole parse returns
                            // false.
                            if (str.IndexOf(linearUnitArray[0]) != -1 || str.IndexOf(linearUnitArray[1]) != -1 || str.IndexOf(linearUnitArray[2]) != -1)
                            {
                                SeparatorValue infoSep = new SeparatorValue(null, str);
                                dico.Add(Key_linearUnit, infoSep);
                            }
                        }
                    }

                    
                }
            }
            catch
            {
                return false;
            }
            // An empty result counts as failure, so a template with no recognised lines cannot be
            // initialised.
            return dico.Count > 0;
        }

        /// <summary>
        /// Replaces the value of an existing entry and keeps its separator. An unknown key returns
        /// false and is not added.
        /// </summary>
        private bool SetDicoValue(string key, string value)
        {
            try
            {
                SeparatorValue separatorValue;

                if(this.dico.TryGetValue(key, out separatorValue))
                {
                    separatorValue.StrValue = value;
                    this.dico[key] = separatorValue;
                }
                else
                {
                    return false;
                }

            }
            catch
            {
                return false;
            }
            
            return true;
        }
    }

    /// <summary>
    /// A parsed template entry. The separator is fixed at construction, and null marks a line that
    /// was stored whole; the value can be replaced.
    /// </summary>
    public class SeparatorValue
    {
        private char? separator;
        private string strValue;

        public SeparatorValue(char? separator, string value)
        {
            this.separator = separator;
            this.strValue = value;
        }

        public char? Separator
        {
            get
            {
                return this.separator;
            }
        }

        public string StrValue
        {
            get
            {
                return this.strValue;
            }
            set
            {
                this.strValue = value;
            }
        }
    }
}
