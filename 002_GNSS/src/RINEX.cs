/*
 * Reads the header of a RINEX file into lists of 60-column values, keyed by the label after column
 * 60, and answers simple header queries. Observation.FromFile only records the file name. The
 * header is read on the first access to Header, and later queries use the stored dictionary. The
 * private base constructor leaves the nested classes as the only subclasses.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.IO;

namespace GNSS
{
    public abstract class RINEX
    {
        private RINEX(String fileName)
        {
            FileName = fileName;
        }

        public String FileName { get; private set; }

        public abstract Boolean HasData { get; }

        protected virtual void LoadData()
        {
        }

        public class HeaderSection : RINEX
        {
            private Dictionary<String, List<String>> m_values;
            
            protected HeaderSection(String fileName) : base(fileName) 
            {
                m_values = new Dictionary<string,List<string>>();
            }

            public override bool HasData 
            { 
                get { return m_values.Any(); } 
            }

            protected override void LoadData()
            {
                m_values.Clear();

                // A read error ends loading quietly and keeps whatever labels were stored before
                // it.
                try
                {
                    using (StreamReader sr = new StreamReader(this.FileName))
                    {
                        String line;
                        // Loading stops once the END OF HEADER line itself has been stored, so
                        // records after it are never read. Lines of 60 characters or fewer carry
                        // no label and are skipped.
                        while (!m_values.ContainsKey("END OF HEADER") && (line = sr.ReadLine()) != null)
                        {
                            if (line.Length > 60)
                            {
                                String key = line.Substring(60).Trim();
                                // For example, a line whose text past column 60 trims to
                                // "INTERVAL" stores its first 60 characters under "INTERVAL". A
                                // label repeated on several lines collects its values in file
                                // order.
                                String value = line.Substring(0, 60);

                                if (!m_values.ContainsKey(key))
                                {
                                    m_values[key] = new List<string>();
                                }

                                m_values[key].Add(value);
                            }
                        }
                    }
                }
                catch
                {
                }
            }

            protected Boolean GetValues(String label, out List<String> values)
            {
                return m_values.TryGetValue(label, out values);
            }
        }

        public class Observation : RINEX
        {
            private ObservationHeader m_header;

            private Observation(String fileName) : base(fileName)
            {
                m_header = new ObservationHeader(fileName);
            }

            public static Observation FromFile(String fileName)
            {
                return new Observation(fileName);
            }

            public ObservationHeader Header
            {
                get
                {
                    // Loading repeats on every access while no labeled line has been found, as
                    // with a missing file.
                    if (!m_header.HasData)
                        m_header.LoadData();
                    
                    return m_header;
                }
            }

            public override Boolean HasData
            {
                // Reports false until Header has been read at least once, because this property
                // does not trigger loading.
                get { return m_header.HasData; }
            }

            public class ObservationHeader : HeaderSection
            {
                internal ObservationHeader(String fileName) : base(fileName) { }

                public Boolean IsCompact
                {
                    get
                    {
                        List<String> values;

                        return GetValues("CRINEX VERS   / TYPE", out values) && values.Any();
                    }
                }

                public Boolean GetInterval(out Double interval)
                {
                    interval = Double.NaN;
                    List<String> values;

                    // Uses the last INTERVAL line. The interval stays NaN when the label is
                    // absent, and becomes 0 with a false result when the text does not parse.
                    return GetValues("INTERVAL", out values) && Double.TryParse(values.Last(), NumberStyles.Float, CultureInfo.InvariantCulture, out interval);
                }
            }
        }
    }
}
