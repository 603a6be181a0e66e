/*
 * Carries one progress or error report from WebFileClient to its event handlers: which step is
 * running, the file, the expected and received byte counts with a derived percentage, and a Cancel
 * flag the handler can set to stop the copy loop. Progress reports keep Code at Running, while
 * error reports come from the last constructor and carry no sizes.
 */
namespace WebData
{
    /// <summary>
    /// Summary description for WebFileDownloadStatus.
    /// </summary>
    public class WebFileDownloadStatus
    {
        public enum OperationStep { Downloading, Decompressing };
        public enum StatusCode { Successful = 0, Running, DownloadFailed, DecompressionFailed };

        private OperationStep currentOperation;
        private StatusCode code = StatusCode.Running;
        private string fileName;
        /// <summary>
        /// -1 marks an unknown size and also stays in error reports.
        /// </summary>
        private long fileSize = -1; //[bytes]
        private long bytesReceived;
        /// <summary>
        /// -1 when no percentage can be worked out.
        /// </summary>
        private int progressPercentage = -1; //[%]
        private bool cancel;

        public WebFileDownloadStatus(string fileName, long fileSize)
            : this(OperationStep.Downloading, fileName, fileSize, 0)
        {
        }

        public WebFileDownloadStatus(string fileName, long fileSize, long bytesReceived)
            : this(OperationStep.Downloading, fileName, fileSize, bytesReceived)
        {
        }

        public WebFileDownloadStatus(OperationStep operation, string fileName, long fileSize)
            : this(operation, fileName, fileSize, 0)
        {
        }

        public WebFileDownloadStatus(OperationStep operation, string fileName, long fileSize, long bytesReceived)
        {
            this.currentOperation = operation;
            this.fileName = fileName;
            this.fileSize = fileSize;
            this.bytesReceived = bytesReceived;
            // Long arithmetic happens before the int cast: 1500 of 4000 bytes gives 150000 / 4000
            // = 37, truncated, and an unknown or zero size gives -1.
            this.progressPercentage = (fileSize > 0 && bytesReceived >= 0 ? (int)(100 * bytesReceived / fileSize) : -1);
        }

        /// <summary>
        /// Error report: bytesReceived stays 0, and the size and percentage stay -1.
        /// </summary>
        public WebFileDownloadStatus(OperationStep operation, string fileName, StatusCode error)
        {
            this.currentOperation = operation;
            this.code = error;
            this.fileName = fileName;
        }

        #region Properties

        public OperationStep CurrentOperation
        {
            get
            {
                return currentOperation;
            }
        }

        public StatusCode Code
        {
            get
            {
                return code;
            }
        }

        public string FileName
        {
            get
            {
                return fileName;
            }
        }

        public long FileSize
        {
            get
            {
                return fileSize;
            }
        }

        public long BytesReceived
        {
            get
            {
                return bytesReceived;
            }
        }

        public int ProgressPercentage
        {
            get
            {
                return progressPercentage;
            }
        }

        /// <summary>
        /// Written by handlers and read by the client after the event returns.
        /// </summary>
        public bool Cancel
        {
            get
            {
                return cancel;
            }
            set
            {
                cancel = value;
            }
        }
        #endregion
    }
}
