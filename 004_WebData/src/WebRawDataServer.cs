/*
 * Finds, downloads and assembles raw RINEX data for one station over a time window, from a remote
 * archive described by a WebRawDataService. Callers run QueryData first: it snaps the window to
 * the sampling grid, builds the expected observation, navigation and GLONASS navigation file lists
 * from the service patterns, and checks each file through the shared WebFileClient. GetData then
 * downloads those files into a temporary folder, merges and trims them with the RinexTool classes,
 * and copies the results into the target folder under fresh names. Each stage raises progress
 * events whose Cancel flag lets a subscriber stop the run, plus error events on failure.
 */
using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using System.Xml.Serialization;
using RinexTool;

namespace WebData
{
	using TimeSpan = System.TimeSpan;

	public class WebRawDataServer
	{
		public enum AccessType { Public, Restricted };
		public enum ProtocolType { Ftp, Http, File };
		
		string name = "";
		public string Name { get { return name; } set { name = value; } }
		
		string comment;
		public string Comment { get { return comment; } set { comment = value; } }
		
		string webSiteLink;
		public string WebSiteLink { get { return webSiteLink; } set { webSiteLink = value; } }
		
		ProtocolType protocol;
		public ProtocolType Protocol { get { return protocol; } set { protocol = value; } }
		
		string host = "";
		public string Host { get { return host; } set { host = value; } }
		
		AccessType access;
		public AccessType Access { get { return access; } set { access = value; } }
		
		string login = "";
		public string Login { get { return login; } set { login = value; } }
		
		string password = "";
		public string Password { get { return password; } set { password = value; } }
		
		/// <summary>
		/// Kept out of XML serialization by the attribute on the property; starts as an empty
		/// collection rather than null.
		/// </summary>
		WebRawDataServiceCollection services = new WebRawDataServiceCollection();
		[XmlIgnore()]
		public WebRawDataServiceCollection Services { get { return services; } set { services = value; } }
		
		/// <summary>
		/// One client serves every query and download of this server; QueryFile and GetFile
		/// overwrite its login and password before each use.
		/// </summary>
		WebFileClient webFileClient = new WebFileClient();
		
		/// <summary>
		/// Raised before each file is queried; a subscriber that sets Cancel on the status makes
		/// QueryData return Cancelled.
		/// </summary>
		public event WebRawDataQueryFileEventHandler QueryingFile;
		public event WebRawDataQueryFileEventHandler QueryingFileError;
		
		/// <summary>
		/// Raised by GetData before each download and also forwarded from the client's own download
		/// events; setting Cancel stops GetData.
		/// </summary>
		public event WebFileDownloadEventHandler DownloadingFile;
		public event WebFileDownloadEventHandler DownloadingFileError;
		
		/// <summary>
		/// Raised before each merge and copy step; setting Cancel makes that step return Cancelled.
		/// </summary>
		public event WebRawDataRenderFileEventHandler RenderingFile;
		public event WebRawDataRenderFileEventHandler RenderingFileError;
		
		/// <summary>
		/// Widens the snapped window by extraEpochs sampling intervals on each side (10 epochs at
		/// 30000 ms give 5 minutes), builds the file lists and queries each file in order.
		/// Observation and navigation lists must be non-empty and each of their files must be
		/// found, else the first non-successful status is returned; GLONASS files are optional. The
		/// query keeps the snapped times, not the widened ones.
		/// </summary>
		public WebRawDataQuery QueryData(WebRawDataService service, string stationName, string longStationName, DateTime startTime, DateTime endTime, int extraEpochs)
		{
			// recalculate epochs
			
			MatchTimesWithEpochs(ref startTime, ref endTime, service.Sampling);
			
			// create query
			
			TimeSpan extraTimeSpan = new TimeSpan(0, 0, 0, 0, extraEpochs * service.Sampling);
			WebRawDataQuery query = new WebRawDataQuery(stationName, startTime, endTime, extraEpochs);
			// With no observation files there is nothing to fetch, so the query fails before the
			// server is contacted.
			ListRequiredFiles(query.ObservationFiles, service.ObservationFile, stationName, longStationName, startTime - extraTimeSpan, endTime + extraTimeSpan);
			if (query.ObservationFiles.Count == 0)
			{
				query.Status = WebRawDataQuery.StatusCode.Failed;
				return query;
			}
			ListRequiredFiles(query.NavigationFiles, service.NavigationFile, stationName, longStationName, startTime - extraTimeSpan, endTime + extraTimeSpan);
			if (query.NavigationFiles.Count == 0)
			{
				query.Status = WebRawDataQuery.StatusCode.Failed;
				return query;
			}
			// No count check follows: a null GLONASS pattern leaves this list empty and the query
			// goes on.
			ListRequiredFiles(query.GlonassNavigationFiles, service.GlonassNavigationFile, stationName, longStationName, startTime - extraTimeSpan, endTime + extraTimeSpan);
			
			// query files
			
			foreach (WebRawDataFile file in query.ObservationFiles)
			{
				WebRawDataQueryFileStatus status = new WebRawDataQueryFileStatus(stationName, file.RemotePath);
				this.OnQueryingFile(status);
				if (status.Cancel)
				{
					query.Status = WebRawDataQuery.StatusCode.Cancelled;
					return query;
				}
				query.Status = this.QueryFile(stationName, file);
				if (query.Status != WebRawDataQuery.StatusCode.Sucessful)
					return query;
			}
			
			// With a single archive only the observation files are queried; navigation and GLONASS
			// files are not checked on the server.
			if (!service.SingleArchive)
			{
				foreach (WebRawDataFile file in query.NavigationFiles)
				{
					WebRawDataQueryFileStatus status = new WebRawDataQueryFileStatus(stationName, file.RemotePath);
					this.OnQueryingFile(status);
					if (status.Cancel)
					{
						query.Status = WebRawDataQuery.StatusCode.Cancelled;
						return query;
					}
					query.Status = this.QueryFile(stationName, file);
					if (query.Status != WebRawDataQuery.StatusCode.Sucessful)
						return query;
				}
			}
			
			if (!service.SingleArchive)
			{
				foreach (WebRawDataFile file in query.GlonassNavigationFiles)
				{
					WebRawDataQueryFileStatus status = new WebRawDataQueryFileStatus(stationName, file.RemotePath);
					this.OnQueryingFile(status);
					if (status.Cancel)
					{
						query.Status = WebRawDataQuery.StatusCode.Cancelled;
						return query;
					}
					// A failed or cancelled GLONASS query marks that file missing and ends the
					// loop, so later GLONASS files are not queried at all.
					query.Status = this.QueryFile(stationName, file);
					if (query.Status != WebRawDataQuery.StatusCode.Sucessful)
					{
						// ignore empty glonass records
						
						file.MissingFile = true;
						query.Status = WebRawDataQuery.StatusCode.Sucessful;
						break;
					}
				}
			}
			
			// Reached only when no required file failed or was cancelled; also overrides whatever
			// the GLONASS loop left.
			query.Status = WebRawDataQuery.StatusCode.Sucessful;
			return query;
		}
		
		/// <summary>
		/// Expects a query that QueryData returned as successful, since it relies on each file's
		/// size and MissingFile flag. The first non-successful status is returned and also stored
		/// in query.Status; on success observationFileName holds the observation path written into
		/// targetFolder.
		/// </summary>
		public WebRawDataQuery.StatusCode GetData(WebRawDataService service, WebRawDataQuery query, string targetFolder, out string observationFileName)
		{
			observationFileName = "";
			
			// work on temporary folder, because some files are merged
			
			string tempFolder = Path.Combine(Path.GetTempPath(), "WebRawDataFiles");
			// The temporary folder has a fixed name, so files left by an earlier run are deleted
			// before downloading.
			if (Directory.Exists(tempFolder))
				Directory.Delete(tempFolder, true);
			Directory.CreateDirectory(tempFolder);
			
			// download files
			
			foreach (WebRawDataFile file in query.ObservationFiles)
			{
				WebFileDownloadStatus status = new WebFileDownloadStatus(file.RemotePath, file.FileSize);
				this.OnDownloadingFile(status);
				if (status.Cancel)
				{
					query.Status = WebRawDataQuery.StatusCode.Cancelled;
					return query.Status;
				}
				// Observation downloads pass the single-archive flag to choose how the archive is
				// unpacked; navigation downloads below always pass false.
				query.Status = this.GetFile(file, tempFolder, service.SingleArchive);
				if (query.Status != WebRawDataQuery.StatusCode.Sucessful)
					return query.Status;
			}
			
			if (!service.SingleArchive)
			{
				foreach (WebRawDataFile file in query.NavigationFiles)
				{
					WebFileDownloadStatus status = new WebFileDownloadStatus(file.RemotePath, file.FileSize);
					this.OnDownloadingFile(status);
					if (status.Cancel)
					{
						query.Status = WebRawDataQuery.StatusCode.Cancelled;
						return query.Status;
					}
					query.Status = this.GetFile(file, tempFolder, false);
					if (query.Status != WebRawDataQuery.StatusCode.Sucessful)
						return query.Status;
				}
			}
			
			if (!service.SingleArchive)
			{
				foreach (WebRawDataFile file in query.GlonassNavigationFiles)
				{
					WebFileDownloadStatus status = new WebFileDownloadStatus(file.RemotePath, file.FileSize);
					this.OnDownloadingFile(status);
					if (status.Cancel)
					{
						query.Status = WebRawDataQuery.StatusCode.Cancelled;
						return query.Status;
					}
					// A failed or cancelled GLONASS download is forgiven and ends the loop;
					// GetFile has already set that file's MissingFile, which makes TrimMergeFiles
					// stop its GLONASS list there.
					query.Status = this.GetFile(file, tempFolder, false);
					if (query.Status != WebRawDataQuery.StatusCode.Sucessful)
					{
						// ignore empty glonass records
						
						query.Status = WebRawDataQuery.StatusCode.Sucessful;
						break;
					}
				}
			}
			
			// get result file names
			
			string outNavigationFileName, outGlonassNavigationFileName;
			// Names are chosen before merging so the merged files in the temporary folder already
			// carry their final names; CopyFiles only changes the folder.
			this.GetResultFileNames(query.StationName, query.StartTime, targetFolder, out observationFileName, out outNavigationFileName, out outGlonassNavigationFileName);
			
			// trim observation files
			
			string uncompObservationFileName = Path.Combine(tempFolder, Path.GetFileName(observationFileName));
			string uncompNavigationFileName = Path.Combine(tempFolder, Path.GetFileName(outNavigationFileName));
			string uncompGlonassNavigationFileName = Path.Combine(tempFolder, Path.GetFileName(outGlonassNavigationFileName));
			
			// Trimming uses the same widened window as QueryData, rebuilt from the stored snapped
			// times and ExtraEpochs.
			TimeSpan extraTimeSpan = new TimeSpan(0, 0, 0, 0, query.ExtraEpochs * service.Sampling);
			// May clear the GLONASS path through its ref parameter when no GLONASS file is usable,
			// which tells CopyFiles to skip it.
			query.Status = this.TrimMergeFiles(query.ObservationFiles, query.NavigationFiles, query.GlonassNavigationFiles,
				tempFolder, query.StartTime - extraTimeSpan, query.EndTime + extraTimeSpan,
				ref uncompObservationFileName, ref uncompNavigationFileName, ref uncompGlonassNavigationFileName);
			if (query.Status != WebRawDataQuery.StatusCode.Sucessful)
				return query.Status;
			
			// copy, uncompact and rename files to destination folder
			
			query.Status = this.CopyFiles(uncompObservationFileName, observationFileName, uncompNavigationFileName, outNavigationFileName, uncompGlonassNavigationFileName, outGlonassNavigationFileName);
			if (query.Status != WebRawDataQuery.StatusCode.Sucessful)
				return query.Status;
			
			return WebRawDataQuery.StatusCode.Sucessful;
		}
		
		#region Helper functions
		
		/// <summary>
		/// Remote paths are appended directly to this scheme-plus-host string in ListRequiredFiles.
		/// </summary>
		private string GetHostURL()
		{
			string url = "";
			switch (this.Protocol)
			{
			case ProtocolType.Ftp:
				url = "ftp://";
				break;
			case ProtocolType.Http:
				url = "http://";
				break;
			case ProtocolType.File:
				url = "file://";
				break;
			}
			url += this.Host;
			return url;
		}
		
		/// <summary>
		/// Snaps the window to the sampling grid counted from midnight of the start day: start is
		/// floored to a whole epoch, so 10:00:45 at 30000 ms becomes 10:00:30. End becomes start
		/// plus the original span rounded up to whole epochs: for start 10:00:30 and end 10:15:10,
		/// 880000 ms is 29.33 epochs, rounded up to 30, so end is 10:15:30. A sampling of zero or
		/// less leaves both times unchanged.
		/// </summary>
		private void MatchTimesWithEpochs(ref DateTime startTime, ref DateTime endTime, int sampling)
		{
			if (sampling > 0)
			{
				DateTime dayStart = new DateTime(startTime.Year, startTime.Month, startTime.Day);
				TimeSpan timeSpanOffsetStart = startTime - dayStart;
				int epochsOffsetStart = (int)timeSpanOffsetStart.TotalMilliseconds / sampling;
				TimeSpan timeSpanTotal = endTime - startTime;
				int epochsCount = (int)Math.Ceiling(timeSpanTotal.TotalMilliseconds / sampling);
				startTime = dayStart + new TimeSpan(0, 0, 0, 0, epochsOffsetStart * sampling);
				endTime = startTime + new TimeSpan(0, 0, 0, 0, epochsCount * sampling);
			}
		}
		
		/// <summary>
		/// Emits one file per period of pattern.TimeSpan minutes, aligned to midnight of the start
		/// day, from the period holding startTime to the last period starting at or before endTime.
		/// With a 60-minute pattern, 10:25 to 12:00 yields files for 10:00, 11:00 and 12:00. A null
		/// pattern adds nothing; pattern.TimeSpan must be positive because it divides.
		/// </summary>
		private void ListRequiredFiles(WebRawDataFileCollection files, WebRawDataFile pattern, string stationName, string longStationName, DateTime startTime, DateTime endTime)
		{
			if (pattern == null)
				return;
			
			string hostUrl = this.GetHostURL();
			
			int currentMinutes = startTime.Hour * 60 + startTime.Minute;
			int firstMinutes = currentMinutes / pattern.TimeSpan * pattern.TimeSpan;
			for (DateTime currentTime = new DateTime(startTime.Year, startTime.Month, startTime.Day, firstMinutes / 60, firstMinutes % 60, 0); currentTime <= endTime; currentTime = currentTime.AddMinutes(pattern.TimeSpan))
			{
				WebRawDataFile file = new WebRawDataFile();
				file.RemotePath = hostUrl + WebRawDataFile.Substitute(pattern.RemotePath, stationName, longStationName, currentTime);
				file.FileName = WebRawDataFile.Substitute(pattern.FileName, stationName, longStationName, currentTime);
				file.DataFormat = pattern.DataFormat;
				file.FileCompression = pattern.FileCompression;
				file.TimeSpan = pattern.TimeSpan;
				files.Add(file);
			}
		}
		
		/// <summary>
		/// Starting at 1, raises the index until none of the observation, navigation and GLONASS
		/// names (letters o, n and g in slot {1}) exists in targetFolder. The three names therefore
		/// always share one index, and results already in the folder are not reused.
		/// </summary>
		private void GetResultFileNames(string stationName, DateTime startTime, string targetFolder, out string observationFileName, out string navigationFileName, out string glonassNavigationFileName)
		{
			observationFileName = "";
			navigationFileName = "";
			glonassNavigationFileName = "";
			
			string pattern = WebRawDataFile.Substitute("[ssss][ddd]{0}.[yy]{1}", stationName, string.Empty, startTime);
			int index = 0;
			do
			{
				index++;
				observationFileName = Path.Combine(targetFolder, string.Format(pattern, index, 'o'));
				navigationFileName = Path.Combine(targetFolder, string.Format(pattern, index, 'n'));
				glonassNavigationFileName = Path.Combine(targetFolder, string.Format(pattern, index, 'g'));
			}
			while (File.Exists(observationFileName) || File.Exists(navigationFileName) || File.Exists(glonassNavigationFileName)); 
		}
		#endregion
		
		#region Query process
		
		/// <summary>
		/// Success stores the size and clears MissingFile. Failure sets the size to -1, marks the
		/// file missing and raises QueryingFileError with FileNotFound. Cancellation sets the size
		/// to -1 without marking the file missing and raises no error event.
		/// </summary>
		private WebRawDataQuery.StatusCode QueryFile(string stationName, WebRawDataFile file)
		{
			if (this.Access == AccessType.Restricted)
			{
				this.webFileClient.Login = this.Login;
				this.webFileClient.Password = this.Password;
			}
			else
				this.webFileClient.Login = this.webFileClient.Password = "";
			WebFileInfo fileInfo;
			WebFileClient.StatusCode status = this.webFileClient.GetFileInfo(file.RemotePath, out fileInfo);
			WebRawDataQuery.StatusCode result = WebRawDataQuery.StatusCode.Failed;
			switch (status)
			{
			case WebFileClient.StatusCode.Sucessful:
				file.FileSize = fileInfo.fileSize;
				file.MissingFile = false;
				result = WebRawDataQuery.StatusCode.Sucessful;
				break;
			case WebFileClient.StatusCode.Failed:
				file.FileSize = -1;
				file.MissingFile = true;
				result = WebRawDataQuery.StatusCode.Failed;
				break;
			case WebFileClient.StatusCode.Cancelled:
				file.FileSize = -1;
				file.MissingFile = false;
				result = WebRawDataQuery.StatusCode.Cancelled;
				break;
			}
			
			if (result == WebRawDataQuery.StatusCode.Failed)
				this.OnQueryingFileError(new WebRawDataQueryFileStatus(stationName, file.RemotePath, WebRawDataQueryFileStatus.StatusCode.FileNotFound));
			
			return result;
		}

		/// <summary>
		/// The file is saved in targetFolder under the last segment of its remote path. Failure or
		/// cancellation sets MissingFile, so later stages skip the file.
		/// </summary>
		private WebRawDataQuery.StatusCode GetFile(WebRawDataFile file, string targetFolder, bool singleArchive)
		{
			// if file is missing, there is nothing to do (skip)
			
			if (file.MissingFile)
				return WebRawDataQuery.StatusCode.Failed;
			
			// download and decompress file
			
			if (this.Access == AccessType.Restricted)
			{
				this.webFileClient.Login = this.Login;
				this.webFileClient.Password = this.Password;
			}
			else
				this.webFileClient.Login = this.webFileClient.Password = "";
			// The handlers are removed before they are added, so each client event reaches this
			// server's handlers once, however many downloads it made.
			this.webFileClient.DownloadingFile -= OnDownloadingFile;
			this.webFileClient.DownloadingFileError -= OnDownloadingFileError;
			this.webFileClient.DownloadingFile += OnDownloadingFile;
			this.webFileClient.DownloadingFileError += OnDownloadingFileError;
			// Without a single archive the decompressed content is given the file's own FileName,
			// which is the name TrimMergeFiles looks for in the source folder.
			WebFileClient.StatusCode status = this.webFileClient.DownloadFile(
				new WebFileInfo(file.RemotePath, file.FileSize),
				Path.Combine(targetFolder, Path.GetFileName(file.RemotePath)),
				singleArchive ? WebFileDecompression.Create(file.FileCompression, targetFolder) :
				                WebFileDecompression.Create(file.FileCompression, targetFolder,  file.FileName));
			WebRawDataQuery.StatusCode result = WebRawDataQuery.StatusCode.Failed;
			switch (status)
			{
			case WebFileClient.StatusCode.Sucessful:
				file.MissingFile = false;
				result = WebRawDataQuery.StatusCode.Sucessful;
				break;
			case WebFileClient.StatusCode.Failed:
				file.MissingFile = true;
				result = WebRawDataQuery.StatusCode.Failed;
				break;
			case WebFileClient.StatusCode.Cancelled:
				file.MissingFile = true;
				result = WebRawDataQuery.StatusCode.Cancelled;
				break;
			}
			return result;
		}
		
		#endregion
		
		#region Render process
		
		/// <summary>
		/// Each merged product is built from the files before the first missing one in its list, in
		/// list order. The observation merge is trimmed to the window and must succeed, else the
		/// method returns at once. The navigation and GLONASS merges run afterwards without early
		/// return. An empty observation list fails because result starts as Failed; an empty
		/// navigation list leaves the observation success in place.
		/// </summary>
		private WebRawDataQuery.StatusCode TrimMergeFiles(WebRawDataFileCollection observationFiles, WebRawDataFileCollection navigationFiles, WebRawDataFileCollection glonassNavigationFiles,
			string sourceFolder, DateTime startTime, DateTime endTime, ref string observationFileName, ref string navigationFileName, ref string glonassNavigationFileName)
		{
			WebRawDataQuery.StatusCode result = WebRawDataQuery.StatusCode.Failed;
			
			// merge observation files
			
			WebRawDataRenderFileStatus status = new WebRawDataRenderFileStatus(WebRawDataRenderFileStatus.OperationStep.Merging, WebRawDataRenderFileStatus.DataType.Observation, observationFileName);
			this.OnRenderingFile(status);
			if (status.Cancel)
				return WebRawDataQuery.StatusCode.Cancelled;
			
			List<string> files = new List<string>();
			foreach (WebRawDataFile file in observationFiles)
			{
				// Stopping at the first missing file leaves out any files after a gap.
				if (file.MissingFile)
					break;
				files.Add(Path.Combine(sourceFolder, file.FileName));
			}
			if (files.Count > 0)
			{
				// merge using rinex tool
				
				Rinex rinexFile = new Rinex();
				// The format comes from the first file alone: compact RINEX goes through
				// UnCompactFiles, plain RINEX through TrimMergeFiles, and any other format fails.
				switch (observationFiles[0].DataFormat)
				{
				case WebRawDataFile.FormatType.CRINEX:
					result = rinexFile.UnCompactFiles(files, observationFileName, startTime, endTime) ? WebRawDataQuery.StatusCode.Sucessful : WebRawDataQuery.StatusCode.Failed;
					break;
				case WebRawDataFile.FormatType.RINEX:
					result = rinexFile.TrimMergeFiles(files, observationFileName, startTime, endTime) ? WebRawDataQuery.StatusCode.Sucessful : WebRawDataQuery.StatusCode.Failed;
					break;
				default:
					result = WebRawDataQuery.StatusCode.Failed;
					break;
				}
			}
			if (result != WebRawDataQuery.StatusCode.Sucessful)
			{
				this.OnRenderingFileError(new WebRawDataRenderFileStatus(WebRawDataRenderFileStatus.OperationStep.Merging, WebRawDataRenderFileStatus.DataType.Observation, observationFileName, WebRawDataRenderFileStatus.StatusCode.MergeFailed));
				return result;
			}
			
			// merge navigation files
			
			status = new WebRawDataRenderFileStatus(WebRawDataRenderFileStatus.OperationStep.Merging, WebRawDataRenderFileStatus.DataType.Navigation, navigationFileName);
			this.OnRenderingFile(status);
			if (status.Cancel)
				return WebRawDataQuery.StatusCode.Cancelled;
			files = new List<string>();
			foreach (WebRawDataFile file in navigationFiles)
			{
				if (file.MissingFile)
					break;
				files.Add(Path.Combine(sourceFolder, file.FileName));
			}
			if (files.Count > 0)
			{
				// merge using rinex tool
				
				Nav navFile = new Nav();
				result = navFile.MergeFiles(files, navigationFileName) ? WebRawDataQuery.StatusCode.Sucessful : WebRawDataQuery.StatusCode.Failed;
			}
			if (result != WebRawDataQuery.StatusCode.Sucessful)
			{
				this.OnRenderingFileError(new WebRawDataRenderFileStatus(WebRawDataRenderFileStatus.OperationStep.Merging, WebRawDataRenderFileStatus.DataType.Navigation, navigationFileName, WebRawDataRenderFileStatus.StatusCode.MergeFailed));
			}
			
			// merge glonass navigation files
			
			status = new WebRawDataRenderFileStatus(WebRawDataRenderFileStatus.OperationStep.Merging, WebRawDataRenderFileStatus.DataType.Navigation, glonassNavigationFileName);
			this.OnRenderingFile(status);
			if (status.Cancel)
				return WebRawDataQuery.StatusCode.Cancelled;
			files = new List<string>();
			foreach (WebRawDataFile file in glonassNavigationFiles)
			{
				if (file.MissingFile)
					break;
				files.Add(Path.Combine(sourceFolder, file.FileName));
			}
			// With no usable GLONASS file the path is cleared through the ref parameter, which
			// CopyFiles reads as nothing to copy.
			if (files.Count > 0)
			{
				// merge using rinex tool
				
				Nav navFile = new Nav();
				result = navFile.MergeFiles(files, glonassNavigationFileName) ? result : WebRawDataQuery.StatusCode.Failed;
			}
			else
				glonassNavigationFileName = string.Empty;
			// A successful GLONASS merge keeps the navigation result, so a navigation failure
			// still fails the whole step.
			if (result != WebRawDataQuery.StatusCode.Sucessful)
			{
				this.OnRenderingFileError(new WebRawDataRenderFileStatus(WebRawDataRenderFileStatus.OperationStep.Merging, WebRawDataRenderFileStatus.DataType.Navigation, glonassNavigationFileName, WebRawDataRenderFileStatus.StatusCode.MergeFailed));
			}
			
			return result;
		}

		/// <summary>
		/// Copies each product from the temporary folder to its final path, overwriting any file
		/// there. Only the observation and navigation copies raise RenderingFile and can be
		/// cancelled. The GLONASS copy runs only when a source path is given. Any exception becomes
		/// an error event and a Failed result, and later copies are skipped.
		/// </summary>
		private WebRawDataQuery.StatusCode CopyFiles(string sourceObservationFileName, string targetObservationFileName, string sourceNavigationFileName, string targetNavigationFileName, string sourceGlonassNavigationFileName, string targetGlonassNavigationFileName)
		{
			// copy observation files
			
			WebRawDataRenderFileStatus status = new WebRawDataRenderFileStatus(WebRawDataRenderFileStatus.OperationStep.Copying, WebRawDataRenderFileStatus.DataType.Observation, targetObservationFileName);
			this.OnRenderingFile(status);
			if (status.Cancel)
				return WebRawDataQuery.StatusCode.Cancelled;
			try
			{
				File.Copy(sourceObservationFileName, targetObservationFileName, true);
			}
			catch (Exception)
			{
				this.OnRenderingFileError(new WebRawDataRenderFileStatus(WebRawDataRenderFileStatus.OperationStep.Copying, WebRawDataRenderFileStatus.DataType.Observation, targetObservationFileName, WebRawDataRenderFileStatus.StatusCode.CopyFailed));
				return WebRawDataQuery.StatusCode.Failed;
			}
			
			// copy navigation file
			
			status = new WebRawDataRenderFileStatus(WebRawDataRenderFileStatus.OperationStep.Copying, WebRawDataRenderFileStatus.DataType.Navigation, targetNavigationFileName);
			this.OnRenderingFile(status);
			if (status.Cancel)
				return WebRawDataQuery.StatusCode.Cancelled;
			try
			{
				File.Copy(sourceNavigationFileName, targetNavigationFileName, true);
			}
			catch (Exception)
			{
				this.OnRenderingFileError(new WebRawDataRenderFileStatus(WebRawDataRenderFileStatus.OperationStep.Copying, WebRawDataRenderFileStatus.DataType.Navigation, targetNavigationFileName, WebRawDataRenderFileStatus.StatusCode.CopyFailed));
				return WebRawDataQuery.StatusCode.Failed;
			}
			
			// copy glonass navigation file
			
			if (!String.IsNullOrEmpty(sourceGlonassNavigationFileName))
			{
				try
				{
					File.Copy(sourceGlonassNavigationFileName, targetGlonassNavigationFileName, true);
				}
				catch (Exception)
				{
					this.OnRenderingFileError(new WebRawDataRenderFileStatus(WebRawDataRenderFileStatus.OperationStep.Copying, WebRawDataRenderFileStatus.DataType.Navigation, targetGlonassNavigationFileName, WebRawDataRenderFileStatus.StatusCode.CopyFailed));
					return WebRawDataQuery.StatusCode.Failed;
				}
			}
			
			return WebRawDataQuery.StatusCode.Sucessful;
		}
		
		#endregion
		
		#region Event handling
		
		/// <summary>
		/// Each On method raises its event only when handlers are attached; callers read Cancel
		/// from the same status object afterwards.
		/// </summary>
		protected void OnQueryingFile(WebRawDataQueryFileStatus status)
		{
			if (this.QueryingFile != null)
				this.QueryingFile(status);
		}

		protected void OnQueryingFileError(WebRawDataQueryFileStatus status)
		{
			if (this.QueryingFileError != null)
				this.QueryingFileError(status);
		}

		/// <summary>
		/// GetFile also attaches this method to the shared client's event, so client progress
		/// reaches this server's subscribers.
		/// </summary>
		protected void OnDownloadingFile(WebFileDownloadStatus status)
		{
			if (this.DownloadingFile != null)
				this.DownloadingFile(status);
		}

		protected void OnDownloadingFileError(WebFileDownloadStatus status)
		{
			if (this.DownloadingFileError != null)
				this.DownloadingFileError(status);
		}
		
		protected void OnRenderingFile(WebRawDataRenderFileStatus status)
		{
			if (this.RenderingFile != null)
				this.RenderingFile(status);
		}

		protected void OnRenderingFileError(WebRawDataRenderFileStatus status)
		{
			if (this.RenderingFileError != null)
				this.RenderingFileError(status);
		}
		
		#endregion
	}
	
	#region Provide collection class
	
	public class WebRawDataServerCollection : CollectionBase
	{
		public void Add(WebRawDataServer server)
		{
			List.Add(server);
		}
		
		public void Remove(WebRawDataServer server)
		{
			List.Remove(server);
		}
		
		public WebRawDataServer this[int index]
		{
			get { return (WebRawDataServer)List[index]; }
		}
		
		/// <summary>
		/// Returns the first server whose name matches, ignoring case, or null when none does.
		/// </summary>
		public WebRawDataServer GetByName(string name)
		{
			foreach (WebRawDataServer server in this)
			{
				if (String.Compare(server.Name, name, true) == 0)
					return server;
			}
			return null;
		}
	}
	
	#endregion
}
