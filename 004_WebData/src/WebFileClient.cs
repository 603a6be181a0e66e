/*
 * Looks up the size of remote HTTP or FTP files and downloads them to disk, optionally
 * decompressing as the bytes arrive or in a second pass. GetFileInfo fills a WebFileInfo,
 * consulting and then filling a static WebFileCache so repeated lookups skip the network, failures
 * included. DownloadFile takes that info and a WebFileDecompression whose streaming mode picks the
 * route. Both copy loops raise DownloadingFile after every read, a handler stops the transfer by
 * setting Cancel on the status it receives, and failures raise DownloadingFileError instead.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Net;

using GNSS;

namespace WebData
{
    /// To cache file names in order to reduce web queries (usable inside a search session). Used by WebFileClient.GetFileInfo.
    public class WebFileCache
    {
        /// <summary>
        /// Keyed by the exact URI string, so two spellings of one address are separate entries; a
        /// later SetFileInfo for the same key replaces the earlier one.
        /// </summary>
        private Dictionary<string, WebFileInfo> fileInfoCache = new Dictionary<string, WebFileInfo>();

        public WebFileCache()
        {
        }

        public void SetFileInfo(string uriString, WebFileInfo info)
        {
            fileInfoCache[uriString] = info;
        }

        public bool GetFileInfo(string uriString, out WebFileInfo info)
        {
            return fileInfoCache.TryGetValue(uriString, out info);
        }

        public void ClearFileInfo()
        {
            fileInfoCache.Clear();
        }
    }

	/// <summary>
	/// Result of a size lookup; fileSize -1 means the size is unknown, and searchFailed records
	/// that the lookup threw so a cached failure can be replayed.
	/// </summary>
	public struct WebFileInfo
	{
		public string uriString;
		public long fileSize;				//[bytes]
		public bool searchFailed;			//cached searchFailed

		public WebFileInfo(string uriString)
		{
			this.uriString = uriString;
			this.fileSize = -1;
            this.searchFailed = false;
		}

        public WebFileInfo(string uriString, long fileSize)
        {
            this.uriString = uriString;
            this.fileSize = fileSize;
            this.searchFailed = false;
        }
	}

	/// <summary>
	/// Summary description for WebFileClient.
	/// </summary>
	public class WebFileClient
	{
		public enum StatusCode {Failed = 0, Sucessful, Cancelled};

        private string login = "";
        private string password = "";

		/// <summary>
		/// Static, so every client shares one cache; it stays null, with caching off, until a
		/// caller assigns FileCache, and ClearFileInfo on it starts a fresh session.
		/// </summary>
		private static WebFileCache fileCache;

		public WebFileClient()
		{
		}

		static WebFileClient()
		{
		}

		#region Properties

        public string Login
        {
            get
            {
                return login;
            }
            set
            {
                login = value;
            }
        }

        public string Password
        {
            get
            {
                return password;
            }
            set
            {
                password = value;
            }
        }
		public static WebFileCache FileCache
		{
			get
			{
				return fileCache;
			}
			set
			{
				fileCache = value;
			}
		}
		#endregion

        public StatusCode GetFileInfo(string uriString, out WebFileInfo fileInfo)
        {
			// A cached entry answers without any request, giving Failed when the cached lookup
			// failed.
			if (fileCache != null && fileCache.GetFileInfo(uriString, out fileInfo))
			{
				return (!fileInfo.searchFailed ? StatusCode.Sucessful : StatusCode.Failed);
			}

			//otherwise proceed normally
			
			//init file info
            fileInfo.uriString = uriString;
            // Assigning every field makes the out struct fully set before the request, with -1
            // left standing for an unknown size if the request fails.
            fileInfo.fileSize = -1;
            fileInfo.searchFailed = false;
          
            try
            {
                WebRequest req = HttpWebRequest.Create(uriString);
                req.Proxy = null;
                if (req.RequestUri.Scheme == Uri.UriSchemeFtp)
                {
                    // For FTP, SIZE asks the server for the file length, which then comes back as
                    // ContentLength; other schemes keep their default method.
                    req.Method = "SIZE"; //get file size               
                }
                // Credentials are attached only when a login was set, so with an empty login
                // requests go without credentials.
                if (!String.IsNullOrEmpty(Login))
                {
                    req.Credentials = new NetworkCredential(Login, Password);
                }
                WebResponse resp = req.GetResponse();
                fileInfo.fileSize = resp.ContentLength;
                fileInfo.searchFailed = false;
                resp.Close();
            }
            catch (Exception)
            {
                // Any error, including a malformed URI, a refused connection or a missing file, is
                // folded into searchFailed and then cached like a success.
                fileInfo.searchFailed = true;
            }

			if (fileCache != null)
			{
				fileCache.SetFileInfo(uriString, fileInfo);
			}
			
			return (!fileInfo.searchFailed ? StatusCode.Sucessful : StatusCode.Failed);
        }

        public StatusCode DownloadFile(WebFileInfo fileInfo, string downloadedFileName)
        {
			// Without a decompression step, a Null decompression targeting the same path makes the
			// download stream straight into downloadedFileName.
			return DownloadFile(fileInfo, downloadedFileName, WebFileDecompression.Create(
                                                            WebFileDecompression.CompressionType.Null,
                                                            Path.GetDirectoryName(downloadedFileName),
                                                            Path.GetFileName(downloadedFileName)));
        }

		public StatusCode DownloadFile(WebFileInfo fileInfo, string downloadedFileName, WebFileDecompression decompression)
		{
			StatusCode statusCode = StatusCode.Failed;
			WebResponse resp = null;
			BinaryReader reader = null;
			BinaryWriter writer = null;
			try //to open source file
			{
				//open web stream
                WebRequest   req    = HttpWebRequest.Create(fileInfo.uriString);
                req.Proxy = null;
                if (req.RequestUri.Scheme == Uri.UriSchemeFtp)
                {
                    req.Method = "RETR"; //retrieve file               
                }
                if (!String.IsNullOrEmpty(Login))
                {
                    req.Credentials = new NetworkCredential(Login, Password);
                }
				resp   = req.GetResponse();
				Stream       stream = resp.GetResponseStream();
				// In StreamToStream mode the response is read through the decompression's wrapper
				// and written to its WritingStream, so downloadedFileName is not used; otherwise
				// raw bytes go to downloadedFileName for a later pass.
				reader = new BinaryReader(decompression.StreamingMode == WebFileDecompression.StreamingType.StreamToStream
                                                    ? decompression.GetDecompressedStream(stream)
													: stream);

				//open target file
				writer = new BinaryWriter(decompression.StreamingMode == WebFileDecompression.StreamingType.StreamToStream
                                                    ? decompression.WritingStream
                                                    : File.Open(downloadedFileName, FileMode.Create));
				statusCode = DoDownloadFile(fileInfo, reader, writer);
                if (statusCode == StatusCode.Cancelled)
                {
                    // On cancel the request is aborted before the streams are closed, so the rest
                    // of the transfer is not pulled through.
                    req.Abort();
                }

                writer.Close();
				reader.Close();
				resp.Close();
			}
			catch (Exception)
			{
				statusCode = StatusCode.Failed;
				// A failure part way leaves no file, reader or response open.
				if (writer != null)
					writer.Close();
				if (reader != null)
					reader.Close();
				if (resp != null)
					resp.Close();
			}

			if (statusCode != StatusCode.Sucessful)
			{
                if (statusCode == StatusCode.Failed)
                {
                    OnDownloadingFileError(new WebFileDownloadStatus(WebFileDownloadStatus.OperationStep.Downloading, fileInfo.uriString, WebFileDownloadStatus.StatusCode.DownloadFailed));
                }
                return statusCode;
			}

            if (decompression.StreamingMode != WebFileDecompression.StreamingType.StreamToStream)
            {
                // Announces the decompression pass with zero bytes done before it starts; the file
                // saved to disk is then decompressed from there.
                OnDownloadingFile(new WebFileDownloadStatus(WebFileDownloadStatus.OperationStep.Decompressing, downloadedFileName, fileInfo.fileSize));
                statusCode = DecompressFile(fileInfo, downloadedFileName, decompression);
                if (statusCode == StatusCode.Failed)
                {
                    OnDownloadingFileError(new WebFileDownloadStatus(WebFileDownloadStatus.OperationStep.Decompressing, downloadedFileName, WebFileDownloadStatus.StatusCode.DecompressionFailed));
                }
            }

			return statusCode;
		}

		/// <summary>
		/// Second pass for modes that need the whole file first: Unsupported hands the file to
		/// Decompress, and FileToStream copies a decompressed stream over the file into
		/// WritingStream.
		/// </summary>
		private StatusCode DecompressFile(WebFileInfo fileInfo, string downloadedFileName, WebFileDecompression decompression)
		{
			StatusCode statusCode = StatusCode.Failed;
			BinaryReader reader = null;
			BinaryWriter writer = null;
			try
			{
				switch (decompression.StreamingMode)
				{
                    case WebFileDecompression.StreamingType.Unsupported:
                        statusCode = (decompression.Decompress(downloadedFileName) ? StatusCode.Sucessful : StatusCode.Failed);
                        break;
                    
                    case WebFileDecompression.StreamingType.FileToStream:
					{
						reader = new BinaryReader(decompression.GetDecompressedStream(downloadedFileName));
						writer = new BinaryWriter(decompression.WritingStream);
						statusCode = DoDecompressFile(downloadedFileName, fileInfo.fileSize, reader, writer);
						writer.Close();
						reader.Close();
						break;
					}
                    
					case WebFileDecompression.StreamingType.StreamToStream:
					{
						// StreamToStream was already inflated during the download, and
						// DownloadFile never calls this method for that mode.
						return StatusCode.Failed;   //done earlier
					}
				}
			}
			catch (Exception)
			{
				if (writer != null)
					writer.Close();
				if (reader != null)
					reader.Close();
				// Any exception, including the not-implemented ones that decompressors throw when
				// called in the wrong mode, turns into Failed.
				return StatusCode.Failed;
			}

			return statusCode;
		}

		/// <summary>
		/// Copies in 4096-byte chunks and raises DownloadingFile after every read, including the
		/// last zero-byte read, so listeners see the final total; with reads of 4096, 4096, 1808
		/// and 0 bytes they get 4096, 8192, 10000 and 10000.
		/// </summary>
		private StatusCode DoDownloadFile(WebFileInfo fileInfo, BinaryReader reader, BinaryWriter writer)
		{
			const int BUFFER_SIZE = 4096;

			byte[] buffer = new byte[BUFFER_SIZE];

			long bytesReceived = 0;
            int bytesRead;
			do
			{
				bytesRead = reader.Read(buffer, 0, BUFFER_SIZE);
				if (bytesRead > 0) //not EOF
				{
					writer.Write(buffer, 0, bytesRead);
					bytesReceived += bytesRead;
				}
				WebFileDownloadStatus status = new WebFileDownloadStatus(fileInfo.uriString, fileInfo.fileSize, bytesReceived);
				OnDownloadingFile(status);
				// A handler sets Cancel on the very status object it was given, and the flag is
				// checked right after the event returns.
				if (status.Cancel)
				{
					return StatusCode.Cancelled;
				}
            }
            while (bytesRead != 0);

            return StatusCode.Sucessful;
        }

        /// <summary>
        /// Same loop as DoDownloadFile but reports the Decompressing step; fileSize is the
        /// downloaded size, so the percentage compares output bytes with compressed bytes and can
        /// pass 100.
        /// </summary>
        private StatusCode DoDecompressFile(string downloadedFileName, long fileSize, BinaryReader reader, BinaryWriter writer)
        {
            const int BUFFER_SIZE = 4096;

            byte[] buffer = new byte[BUFFER_SIZE];

            long bytesReceived = 0;
            int bytesRead;
            do
            {
                bytesRead = reader.Read(buffer, 0, BUFFER_SIZE);
                if (bytesRead > 0) //not EOF
                {
                    writer.Write(buffer, 0, bytesRead);
                    bytesReceived += bytesRead;
                }
                WebFileDownloadStatus status = new WebFileDownloadStatus(WebFileDownloadStatus.OperationStep.Decompressing, downloadedFileName, fileSize, bytesReceived);
                OnDownloadingFile(status);
                if (status.Cancel)
                {
                    return StatusCode.Cancelled;
                }
            }
            while (bytesRead != 0);

            return StatusCode.Sucessful;
        }

        protected void OnDownloadingFile(WebFileDownloadStatus status)
        {
            if (DownloadingFile != null)
            {
                DownloadingFile(status);
            }
        }

        protected void OnDownloadingFileError(WebFileDownloadStatus status)
        {
            if (DownloadingFileError != null)
            {
                DownloadingFileError(status);
            }
        }

        public event WebFileDownloadEventHandler DownloadingFile;
        public event WebFileDownloadEventHandler DownloadingFileError;		
	}
}
