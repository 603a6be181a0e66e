/*
 * Describes one data service of a server: its epoch sampling, whether all data comes in one
 * archive, and the file patterns for observation, navigation and optional GLONASS navigation data.
 */
using System;
using System.Xml.Serialization;

namespace WebData
{
	public class WebRawDataService
	{
		string name = "";
		public string Name { get { return name; } set { name = value; } }
		
		string comment = "";
		public string Comment { get { return comment; } set { comment = value; } }
		
		int sampling = 1000; // epoch sampling in milliseconds
		public int Sampling { get { return sampling; } set { sampling = value; } }
		
		/// <summary>
		/// Reads the observation pattern's TimeSpan as minutes; it is computed, so it is left out
		/// of XML.
		/// </summary>
		[XmlIgnore()]
		public TimeSpan ObservationTimeSpan { get { return new TimeSpan(0, this.ObservationFile.TimeSpan, 0); } }
		
		bool singleArchive;
		public bool SingleArchive { get { return singleArchive; } set { singleArchive = value; } }
		
		WebRawDataFile observationFile = new WebRawDataFile();
		public WebRawDataFile ObservationFile { get { return observationFile; } set { observationFile = value; } }
		
		WebRawDataFile navigationFile = new WebRawDataFile();
		public WebRawDataFile NavigationFile { get { return navigationFile; } set { navigationFile = value; } }
		
		/// <summary>
		/// Null unless set, which makes the server build no GLONASS files.
		/// </summary>
		WebRawDataFile glonassNavigationFile;
		public WebRawDataFile GlonassNavigationFile { get { return glonassNavigationFile; } set { glonassNavigationFile = value; } }
	}
}
