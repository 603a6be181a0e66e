/*
 * Data holders for raw-data work: observation sessions, typed collections, per-station queries and
 * status reports. An observation keeps a fixed name, site, position and time window, and collects
 * matching stations after it is built. Observation collections can be sorted by start time and
 * mapped to positions in another collection. A query holds one station name, a time window, a
 * count of extra epochs and three replaceable file lists, with a settable outcome. Each status
 * object fixes its state when built and leaves only Cancel writable, so any holder of the same
 * instance can set it.
 */
using System;
using System.Collections.Generic;

using GNSS;

namespace WebData
{
    /// <summary>
    /// Instances order by StartTime through CompareTo, which is what
    /// WebRawDataObservationCollection.Sort relies on.
    /// </summary>
    public class WebRawDataObservation : System.IComparable
    {
        private string name = "";
        private string site = "";
        /// <summary>
        /// The constructor assigns every field above, so these initial values never survive
        /// construction.
        /// </summary>
        private Position position = Position.UnknownPosition;
        private System.DateTime startTime;
        private System.DateTime endTime;
        /// <summary>
        /// New observations start selected.
        /// </summary>
        private bool selected = true;
        /// <summary>
        /// The candidate list can be swapped whole through its setter, while the matching list is
        /// never replaced and only grows through AddMatchingStation.
        /// </summary>
        private WebReferenceStationNearbyCollection candidateStations = new WebReferenceStationNearbyCollection();
        private WebRawDataStationCollection matchingStations = new WebRawDataStationCollection();

        public WebRawDataObservation(
            string name,
            string site,
            Position position,
            System.DateTime startTime,
            System.DateTime endTime)
        {
            this.name      = name;
            this.site      = site;
            this.position  = position;
            this.startTime = startTime;
            this.endTime   = endTime;
        }

        public string Name
        {
            get { return name; }
        }
        public string Site
        {
            get { return site; }
        }
        public Position Position
        {
            get { return position; }
        }
        public System.DateTime StartTime
        {
            get { return startTime; }
        }
        public System.DateTime EndTime
        {
            get { return endTime; }
        }
        /// <summary>
        /// Nothing checks that endTime is after startTime, so this span can be negative.
        /// </summary>
        public System.TimeSpan TimeSpan
        {
            get { return endTime - startTime; }
        }
        public bool Selected
        {
            get { return selected; }
            set { selected = value; }
        }
        public WebReferenceStationNearbyCollection CandidateStations
        {
            get { return candidateStations; }
            set { candidateStations = value; }
        }
        public WebRawDataStationCollection MatchingStations
        {
            get { return matchingStations; }
        }
        /// <summary>
        /// Becomes true as soon as one station has been added to MatchingStations.
        /// </summary>
        public bool Matched
        {
            get { return matchingStations.Count > 0; }
        }

        public void AddMatchingStation(WebRawDataStation station)
        {
            this.matchingStations.Add(station);
        }
        #region IComparable Members

        /// <summary>
        /// Anything that is not an observation, null included, compares as equal (0) to this one
        /// instead of raising an error.
        /// </summary>
        public int CompareTo(object obj)
        {
            if (obj is WebRawDataObservation)
            {
                WebRawDataObservation observation = obj as WebRawDataObservation;
                return this.StartTime.CompareTo(observation.StartTime);
            }
            return 0;
        }

        #endregion
    }

    /// <summary>
    /// Typed wrapper over CollectionBase; items are stored as object and cast back on indexing.
    /// </summary>
    public class WebRawDataObservationCollection : System.Collections.CollectionBase
    {
        public void Add(WebRawDataObservation observation)
        {
            List.Add( observation );
        }
        public void Remove(WebRawDataObservation observation)
        {
            List.Remove( observation );
        }
        public WebRawDataObservation this[int index]
        {
            get { return ( (WebRawDataObservation) List[index] ); }
        }
        public int IndexOf(WebRawDataObservation observation)
        {
            return List.IndexOf(observation);
        }
        /// <summary>
        /// ArrayList.Sort uses each item's CompareTo, giving ascending StartTime; the sort is not
        /// stable, so items with equal start times may change relative order.
        /// </summary>
        public void Sort()
        {
            InnerList.Sort();
        }
        /// <summary>
        /// Gives, for each item of other in its order, that item's position in this collection or
        /// -1 when absent; with no Equals override, matching is by reference. For this = [A,B,C]
        /// and other = [C,X], the result is [2,-1].
        /// </summary>
        public List<int> IndexesOf(WebRawDataObservationCollection other)
        {
            List<int> indexes = new List<int>(other.Count);
            foreach (WebRawDataObservation item in other)
                indexes.Add(this.IndexOf(item));
            return indexes;
        }
    }

    /// <summary>
    /// Typed list of output files offering only add, remove and indexed read.
    /// </summary>
    public class WebRawDataOutputFileCollection : System.Collections.CollectionBase
    {
        public void Add(WebRawDataOutputFile file)
        {
            List.Add( file );
        }
        public void Remove(WebRawDataOutputFile file)
        {
            List.Remove( file );
        }
        public WebRawDataOutputFile this[int index]
        {
            get { return ( (WebRawDataOutputFile) List[index] ); }
        }

    }

    public class WebRawDataQuery
    {
        private string stationName = "";
        private System.DateTime startTime;
        private System.DateTime endTime;
        /// <summary>
        /// Overwritten by the constructor, so 10 applies to no instance.
        /// </summary>
        private int extraEpochs = 10;
        /// <summary>
        /// Until Status is set, this holds Failed, the enum's first (zero) member.
        /// </summary>
        private StatusCode status;
        /// <summary>
        /// Each file list starts empty and can be replaced through its property.
        /// </summary>
        private WebRawDataFileCollection observationFiles = new WebRawDataFileCollection();
        private WebRawDataFileCollection navigationFiles = new WebRawDataFileCollection();
        private WebRawDataFileCollection glonassNavigationFiles = new WebRawDataFileCollection();

        public WebRawDataQuery(string stationName,
                                System.DateTime startTime,
                                System.DateTime endTime,
                                int extraEpochs)
        {
            this.stationName     = stationName;
            this.startTime       = startTime;
            this.endTime         = endTime;
            this.extraEpochs     = extraEpochs;
        }

        public string StationName
        {
            get { return stationName; }
        }
        public System.DateTime StartTime
        {
            get { return startTime; }
        }
        public System.DateTime EndTime
        {
            get { return endTime; }
        }
        public System.TimeSpan TimeSpan
        {
            get { return endTime - startTime; }
        }
        public int ExtraEpochs
        {
            get { return extraEpochs; }
        }
        public WebRawDataFileCollection ObservationFiles
        {
            get { return observationFiles; }
            set { observationFiles = value; }
        }
        public WebRawDataFileCollection NavigationFiles
        {
            get { return navigationFiles; }
            set { navigationFiles = value; }
        }
        public WebRawDataFileCollection GlonassNavigationFiles
        {
            get { return glonassNavigationFiles; }
            set { glonassNavigationFiles = value; }
        }
        public StatusCode Status
        {
            get { return status; }
            set { status = value; }
        }
        /// <summary>
        /// Failed must stay first for the default above to remain Failed.
        /// </summary>
        public enum StatusCode { Failed, Sucessful, Cancelled }; 
    }

    /// <summary>
    /// Status of one file lookup for one station.
    /// </summary>
    public class WebRawDataQueryFileStatus
    {
        private string stationName;
        private string fileName;
        /// <summary>
        /// The two-argument constructor leaves this as Running; the three-argument one sets it
        /// explicitly.
        /// </summary>
        private StatusCode code = StatusCode.Running;
        private bool cancel = false;
        public enum StatusCode { Successful, Running, FileNotFound };

        public WebRawDataQueryFileStatus(string stationName,
                                    string fileName)
        {
            this.stationName = stationName;
            this.fileName = fileName;
        }
        /// <summary>
        /// Used to report a final state such as Successful or FileNotFound at creation.
        /// </summary>
        public WebRawDataQueryFileStatus(string stationName,
                                    string fileName,
                                    StatusCode error)
        {
            this.stationName = stationName;
            this.fileName = fileName;
            this.code = error;
        }

        public StatusCode Code
        {
            get { return code; }
        }
        public string StationName
        {
            get { return stationName; }
        }
        public string FileName
        {
            get { return fileName; }
        }
        /// <summary>
        /// The only member that can change after construction.
        /// </summary>
        public bool Cancel
        {
            get { return cancel; }
            set { cancel = value; }
        }
    }

    /// <summary>
    /// Status of one merge or copy step applied to an observation or navigation file.
    /// </summary>
    public class WebRawDataRenderFileStatus
    {
        private OperationStep currentOperation;
        /// <summary>
        /// Running unless the four-argument constructor supplies another code.
        /// </summary>
        private StatusCode code = StatusCode.Running;
        private DataType fileContent;
        private string fileName = "";
        private bool cancel = false;
        public enum StatusCode { Successful, Running, MergeFailed, CopyFailed };
        public enum DataType { Observation, Navigation }
        /// <summary>
        /// Names the step in progress; the status codes MergeFailed and CopyFailed pair with
        /// Merging and Copying.
        /// </summary>
        public enum OperationStep { Merging, Copying }

        public WebRawDataRenderFileStatus(OperationStep operation,
                                                DataType content,
                                                string fileName)
        {
            this.currentOperation = operation;
            this.fileContent = content;
            this.fileName = fileName;
        }
        /// <summary>
        /// Same as the constructor above, plus an explicit status code.
        /// </summary>
        public WebRawDataRenderFileStatus(OperationStep operation,
                                                DataType content,
                                                string fileName,
                                                StatusCode error)
        {
            this.currentOperation = operation;
            this.code = error;
            this.fileContent = content;
            this.fileName = fileName;
        }

        public OperationStep CurrentOperation
        {
            get { return currentOperation; }
        }
        public StatusCode Code
        {
            get { return code; }
        }
        public DataType FileContent
        {
            get { return fileContent; }
        }
        public string FileName
        {
            get { return fileName; }
        }
        /// <summary>
        /// Like the query status, only this flag can be changed after construction.
        /// </summary>
        public bool Cancel
        {
            get { return cancel; }
            set { cancel = value; }
        }
    }
}
