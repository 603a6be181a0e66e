using System;
using System.IO;
using System.Collections.Generic;
using System.Xml.Serialization;
using GNSS;

namespace WebData
{
	/// <summary>
	/// Store list of reference stations and web data server.
	/// </summary>
	public class WebReferenceStationNetwork
	{
		/// <summary>
		/// The local file containing serialized xml WebReferenceStationCollection date. 
		/// </summary>
		private const string stationFileExtension = ".stations.xml";

		/// <summary>
		/// The local file containing serialized xml web server data.
		/// </summary>
		private const string serverFileExtension = ".server.xml";

		/// <summary>
		/// The local file containing serialized xml web service data.
		/// </summary>
		private const string serviceFileExtension = ".services.xml";

		/// <summary>
		/// Create an empty reference station network.
		/// </summary>
		public WebReferenceStationNetwork()
		{
		}

		private WebReferenceStationCollection stations = new WebReferenceStationCollection();
		public WebReferenceStationCollection Stations
		{
			set {this.stations = value;}
			get {return this.stations;}
		}

		private WebRawDataServerCollection servers = new WebRawDataServerCollection();
		public WebRawDataServerCollection Servers
		{
			set {this.servers = value;}
			get {return this.servers;}
		}


		private Dictionary<string, WebReferenceStationCollection> stationSubsets =
			new Dictionary<string, WebReferenceStationCollection>();

		/// <summary>
		/// Load station and services from a given folder.
		/// </summary>
		/// <param name="folder">The target folder</param>
		/// <returns>false on failure</returns> 
		public bool Load(string folder)
		{
			// A folder that does not exist leaves the current data untouched.
			if(!Directory.Exists(folder))
				return false;

			try
			{
				// Everything is cleared before reading, so a failure partway through leaves only
				// what had been read so far.
				this.Stations.Clear();
				this.Servers.Clear();
				this.stationSubsets.Clear();

				//Load stations
				string[] files = Directory.GetFiles(folder, "*" + WebReferenceStationNetwork.stationFileExtension);
				foreach(string file in files)
				{
					//Read xml config
					XmlSerializer serializer = new XmlSerializer(typeof(WebReferenceStationCollection));
					WebReferenceStationCollection subset;
					using (StreamReader reader = new StreamReader(file))
						subset = (WebReferenceStationCollection) serializer.Deserialize(reader);

					//Add station subsets to local collecction
					string localFileName = Path.GetFileName(file);
					// The subset key is the file name without the ".stations.xml" suffix; Save
					// writes each subset back under this same key.
					string setName = localFileName.Remove(localFileName.Length -WebReferenceStationNetwork.stationFileExtension.Length);
					// Dictionary.Add throws on a duplicate key, which makes Load return false.
					this.stationSubsets.Add(setName, subset);

					foreach(WebReferenceStation subStation in subset)
					{
						this.Stations.Add(subStation);
					}
				}

				//Load servers
				files = Directory.GetFiles(folder, "*" + WebReferenceStationNetwork.serverFileExtension);
				foreach(string file in files)
				{
					//Read xml config for web server
					XmlSerializer serializer = new XmlSerializer(typeof(WebRawDataServer));
					WebRawDataServer server;
					using (StreamReader reader = new StreamReader(file))
						server = (WebRawDataServer) serializer.Deserialize(reader);

					//Read xml config for WebService
					string serviceFile = Path.Combine(folder, server.Name + WebReferenceStationNetwork.serviceFileExtension);
					serializer = new XmlSerializer(typeof(WebRawDataServiceCollection));
					using (StreamReader reader = new StreamReader(serviceFile))
						server.Services = (WebRawDataServiceCollection) serializer.Deserialize(reader);

					this.Servers.Add(server);
				}

				return true;
			}
			catch (Exception)
			{
				return false;
			}
		}

		/// <summary>
		/// Save station and services from a given folder.
		/// </summary>
		/// <param name="folder">The target folder</param>
		/// <returns>false on failure</returns> 
		public bool Save(string folder)
		{
			try
			{
				//Save station subsets
				foreach(KeyValuePair<string, WebReferenceStationCollection> subset in stationSubsets)
				{
					// Saves only the subsets. Stations added to Stations directly, and not through
					// a subset, are not written.
					XmlSerializer serializer = new XmlSerializer(this.stations.GetType());
					// Existing files with the same name are overwritten.
					using (StreamWriter writer = new StreamWriter(Path.Combine(folder, subset.Key + WebReferenceStationNetwork.stationFileExtension)))
						serializer.Serialize(writer, subset.Value);
				}

				//Save servers
				foreach(WebRawDataServer server in this.Servers)
				{
					//Store web station configuration
					XmlSerializer serializer = new XmlSerializer(server.GetType());
					using (StreamWriter writer = new StreamWriter(Path.Combine(folder, server.Name + WebReferenceStationNetwork.serverFileExtension)))
						serializer.Serialize(writer, server);

					//Store services
					serializer = new XmlSerializer(server.Services.GetType());
					using (StreamWriter writer = new StreamWriter(Path.Combine(folder, server.Name + WebReferenceStationNetwork.serviceFileExtension)))
						serializer.Serialize(writer, server.Services);
				}

				return true;
			}
			catch (Exception)
			{
				return false;
			}
		}

		/// <summary>
		/// Find stations in the reference station collection which position's respect the distance condition related to the flight position.
		/// </summary>
		/// <param name="position">The center position targetted</param>
		/// <param name="radius">the distance radius to the target position</param>
		/// <returns>The nearby stations sorted by distance.</returns>
		public WebReferenceStationNearbyCollection GetStationsNearby(Position position, double radius)
		{
			WebReferenceStationNearbyCollection nearestStations = new WebReferenceStationNearbyCollection();
			
			foreach(WebReferenceStation station in this.Stations)
			{
				// Distance uses the station position against the flight position in the same
				// coordinate frame; stations exactly at the radius are kept.
				double distance = station.GetPosition().GetDistance(position);

				if(distance <= radius)
					nearestStations.Add(new WebReferenceStationNearby(station, distance));
			}
			
			// Sort stations in array list
			nearestStations.Sort();
			return nearestStations;
		}

		/// <summary>
		/// A few stations and server to test.
		/// </summary>
		public void LoadDemo()
		{
			// Replaces any loaded catalogue with the demo data.
			this.Stations.Clear();
			this.Servers.Clear();
			this.stationSubsets.Clear();
			
			/* RAW DATA - RGP SERVICE & STATIONS */
			WebRawDataServer server = new WebRawDataServer();

			server.Name = "RGP";
			server.Comment = "Réseau GPS Permanent";
			server.WebSiteLink = "http://rgp.ign.fr";
			server.Protocol = WebRawDataServer.ProtocolType.Ftp;
			server.Access = WebRawDataServer.AccessType.Public;
			server.Host = "rgpdata.ensg.ign.fr";
			this.Servers.Add(server);

			//RGP SERVICE WITH 1 second time frequency
			WebRawDataService rnfSoftService = new WebRawDataService();
			rnfSoftService.Name = "RGP Hourly 1 second Raw Data";
			rnfSoftService.Comment = "French RGP stations raw-data - 1 h files - 1 s sampling";
			// Sampling is in milliseconds and TimeSpan is in minutes: here 1 s sampling with 60
			// minute files.
			rnfSoftService.Sampling = 1000;

			rnfSoftService.ObservationFile.DataFormat = WebData.WebRawDataFile.FormatType.CRINEX;
			rnfSoftService.ObservationFile.TimeSpan = 60;
			rnfSoftService.ObservationFile.FileName = "[ssss][ddd][h].[yy]d";
			rnfSoftService.ObservationFile.RemotePath = "/pub/data/[yyyy]/[ddd]/data_1/[ssss][ddd][h].[yy]d.Z";
			rnfSoftService.ObservationFile.FileCompression = WebData.WebFileDecompression.CompressionType.TarZ;

			rnfSoftService.NavigationFile.DataFormat = WebData.WebRawDataFile.FormatType.RINEX;
			rnfSoftService.NavigationFile.TimeSpan = 60;
			rnfSoftService.NavigationFile.FileName = "[ssss][ddd][h].[yy]n";
			rnfSoftService.NavigationFile.RemotePath = "/pub/data/[yyyy]/[ddd]/data_1/[ssss][ddd][h].[yy]n.Z";
			rnfSoftService.NavigationFile.FileCompression = WebData.WebFileDecompression.CompressionType.TarZ;

			rnfSoftService.GlonassNavigationFile = new WebRawDataFile();
			rnfSoftService.GlonassNavigationFile.DataFormat = WebData.WebRawDataFile.FormatType.RINEX;
			rnfSoftService.GlonassNavigationFile.TimeSpan = 60;
			rnfSoftService.GlonassNavigationFile.FileName = "[ssss][ddd][h].[yy]g";
			rnfSoftService.GlonassNavigationFile.RemotePath = "/pub/data/[yyyy]/[ddd]/data_1/[ssss][ddd][h].[yy]g.Z";
			rnfSoftService.GlonassNavigationFile.FileCompression = WebData.WebFileDecompression.CompressionType.TarZ;

			server.Services.Add(rnfSoftService);

			// RGP SERVICE WITH 30 second time frequency
			WebRawDataService rgpService = new WebRawDataService();
			rgpService.Name = "RGP Daily 30 second Raw Data";
			rgpService.Comment = "French RGP stations raw-data - 24 h files - 30 s sampling";
			// 30 s sampling with 1440 minute (one day) files.
			rgpService.Sampling = 30000;

			rgpService.ObservationFile.DataFormat = WebData.WebRawDataFile.FormatType.CRINEX;
			rgpService.ObservationFile.TimeSpan = 1440;
			rgpService.ObservationFile.FileName = "[ssss][ddd]0.[yy]d";
			rgpService.ObservationFile.RemotePath = "/pub/data/[yyyy]/[ddd]/data_30/[ssss][ddd]0.[yy]d.Z";
			rgpService.ObservationFile.FileCompression = WebData.WebFileDecompression.CompressionType.TarZ;

			rgpService.NavigationFile.DataFormat = WebData.WebRawDataFile.FormatType.RINEX;
			rgpService.NavigationFile.TimeSpan = 1440;
			rgpService.NavigationFile.FileName = "brdc[ddd]0.[yy]n";
			rgpService.NavigationFile.RemotePath = "/pub/data/[yyyy]/[ddd]/data_30/brdc[ddd]0.[yy]n.Z";
			rgpService.NavigationFile.FileCompression = WebData.WebFileDecompression.CompressionType.TarZ;

			rgpService.GlonassNavigationFile = new WebRawDataFile();
			rgpService.GlonassNavigationFile.DataFormat = WebData.WebRawDataFile.FormatType.RINEX;
			rgpService.GlonassNavigationFile.TimeSpan = 1440;
			rgpService.GlonassNavigationFile.FileName = "brdc[ddd]0.[yy]g";
			rgpService.GlonassNavigationFile.RemotePath = "/pub/data/[yyyy]/[ddd]/data_30/brdc[ddd]0.[yy]g.Z";
			rgpService.GlonassNavigationFile.FileCompression = WebData.WebFileDecompression.CompressionType.TarZ;

			server.Services.Add(rgpService);

			// Reference stations

			WebReferenceStation station1 = new WebReferenceStation();
			station1.Name = "ange";
			station1.Comment = "Angers, France";
			// Station coordinates are Cartesian X, Y, Z values.
			station1.X = +4.319045081E+06;
			station1.Y = -41299.221;
			station1.Z = +4.677465152E+06;
			// Links the station to the server by name; the server name is also part of the
			// station's identity in Equals.
			station1.ServerNameList.Add(server.Name);
			this.Stations.Add(station1);

			WebReferenceStation station2 = new WebReferenceStation();
			station2.Name = "carq";
			station2.Comment = "Carquefou, France";
			station2.X = +4.331877345E+06;
			station2.Y = -114119.199;
			station2.Z = +4.664433734E+06;
			station2.ServerNameList.Add(server.Name);
			this.Stations.Add(station2);

			WebReferenceStation station3 = new WebReferenceStation();
			station3.Name = "renn";
			station3.Comment = "Rennes, France";
			station3.X = +4.264988985E+06;
			station3.Y = -124149.185;
			station3.Z = +4.725020079E+06;
			station3.ServerNameList.Add(server.Name);
			this.Stations.Add(station3);

			// The subset is the same collection object as Stations, so Save writes all demo
			// stations under "RGP.stations.xml".
			this.stationSubsets.Add("RGP", this.Stations);
		}
	}

	/// <summary>
	/// Reference to a GNSS ground station.
	/// </summary>
	public interface IReferenceStation
	{
		#region Abstract Properties
		/// <summary>
		/// The unique station identifier
		/// </summary>
		string Name
		{
			get;set;
		}

		/// <summary>
		/// A comment about the reference station 
		/// </summary>
		string Comment
		{
			get;set;
		}

		/// <summary>
		/// This is the height of the ground reference station above the Antenna Reference Point.
		/// Permit GPS Altitude conversion from above sea level to above ground level.
		/// Supposing the GPS recorded altitude of the aircraft from the sea level.
		/// </summary>
		double HeightToARP
		{
			get;set;
		}

		/// <summary>
		/// Names of the servers providing data for this station.
		/// </summary>
		List<string> ServerNameList
		{
			get;set;
		}

		#endregion

		#region Abstract methods

		/// <summary>
		/// Retrieve the current base station 3D position to compute distance from aircrafts.
		/// </summary>
		/// <returns>The station position.</returns>
		Position GetPosition();

		#endregion
	}
}
