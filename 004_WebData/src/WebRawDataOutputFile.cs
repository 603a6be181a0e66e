/*
 * Pairs an output file name with a position; both are fixed by the constructor and exposed
 * read-only.
 */
using GNSS;

namespace WebData
{
    /// <summary>
    /// Summary description for WebRawDataOutputFile.
    /// </summary>
    public class WebRawDataOutputFile
    {
        private string fileName = "";
        /// <summary>
        /// The UnknownPosition initializer is always replaced by the constructor argument.
        /// </summary>
        private Position position = Position.UnknownPosition;

        public WebRawDataOutputFile(string fileName, Position position)
        {
            this.fileName = fileName;
            this.position = position;
        }

        #region Properties

        public string FileName
        {
            get
            {
                return fileName;
            }
        }

        public Position Position
        {
            get
            {
                return position;
            }
        }
        #endregion
    }
}
