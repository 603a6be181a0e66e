using System.Collections;

using GNSS;

namespace WebData
{
    /// <summary>
    /// Summary description for WebRawDataFileCollection.
    /// Only use for building session if uses a list of file to download; ignore it for Client Search.
    /// </summary>
    public class WebRawDataFileCollection : CollectionBase
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        public WebRawDataFileCollection()
        {
        }

        #region Methods

        public void Add(WebRawDataFile file)
        {
            List.Add(file);
        }

        public void Remove(WebRawDataFile file)
        {
            List.Remove(file);
        }

        #endregion

        #region Properties

        public WebRawDataFile this[int index]
        {
            get
            {
                // Throws if a non-WebRawDataFile item was put in through the untyped interface.
                return (WebRawDataFile)List[index];
            }
        }
        #endregion
    }
}
