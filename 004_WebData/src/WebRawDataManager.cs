/*
 * Finds reference stations whose raw GNSS data covers the time windows of submitted observations,
 * then downloads that data into a target folder. Search sets up a queue of nearby candidate
 * stations for each selected observation and takes candidates from it one at a time. For each
 * candidate it reuses a station already found, widens one of its sessions, or queries the servers
 * for a new session. Found stations go into MatchingStations. Download walks the selected stations
 * and stores each session's file in OutputFiles. A shared cancel flag is checked in every loop;
 * callers set it directly, and event handlers set it through status.Cancel. The stepsToGo counter
 * is shared by the candidate set-up, the candidate queue and the search loop.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using GNSS;
using TransfoProxy;

namespace WebData
{
    public class WebRawDataManager
    {
        /// <summary>
        /// Radius passed to GetStationsNearby when the filter is ByCount. It is static, so every
        /// manager instance uses the same value.
        /// </summary>
        public static double maxDistanceToStation = 500000;

        /// <summary>
        /// ByCount ends the search once matchingStations reaches searchCount and searches within
        /// maxDistanceToStation. ByDistance ignores the count, uses searchDistance as the radius,
        /// and runs until every candidate has been used.
        /// </summary>
        public enum SearchFilterEnum
        {
            ByCount,
            ByDistance
        }

        /// <summary>
        /// Passed to server.Services.Sort in QuerySessionData, so it decides which service of a
        /// server is tried first.
        /// </summary>
        public enum SearchOrderEnum
        {
            MinimizeDataSize,
            BestDataInterval
        }

        private SearchFilterEnum searchFilter = SearchFilterEnum.ByCount;
        /// <summary>
        /// Read only when the filter is ByDistance. With the default of 0 the radius is zero.
        /// </summary>
        private double searchDistance = 0;
        private SearchOrderEnum searchOrder = SearchOrderEnum.MinimizeDataSize;

        /// <summary>
        /// Limits how long a widened session may get in CheckStation. A longer session is still
        /// allowed if it wastes no time.
        /// </summary>
        private TimeSpan sessionTimeLimit = new TimeSpan(24, 0, 0);
        /// <summary>
        /// Passed unchanged to every server.QueryData call.
        /// </summary>
        private int extraEpochs = 10;

        private string targetFolder = "";
        private int searchCount = 3;
        private WebRawDataObservationCollection submittedObservations = new WebRawDataObservationCollection();
        private WebRawDataStationCollection matchingStations = new WebRawDataStationCollection();
        private WebRawDataOutputFileCollection outputFiles = new WebRawDataOutputFileCollection();
        /// <summary>
        /// Reset at the start of Search and Download. After that it only turns true, either through
        /// the Cancelled setter or through status.Cancel in the event relays.
        /// </summary>
        private bool cancelled = false;

        private WebReferenceStationNetwork network;
        private MCoordSystemEx coordSystem;
        /// <summary>
        /// Number of candidate stations not yet taken from the observations' queues. CanSearch
        /// needs it to be above zero.
        /// </summary>
        private int stepsToGo;
        
        /// <summary>
        /// Only servers already in network.Servers at this point are subscribed. Their progress
        /// events are passed on by this manager's events, and their cancel requests reach the
        /// shared flag.
        /// </summary>
        public WebRawDataManager(WebReferenceStationNetwork network, MCoordSystemEx coordSystem, string targetFolder)
        {
            this.network = network;
            this.coordSystem = coordSystem;
            this.targetFolder = targetFolder;

            foreach (WebRawDataServer server in this.network.Servers)
            {
                server.QueryingFile += OnQueryingFile;
                server.QueryingFileError += OnQueryingFileError;
                server.DownloadingFile += OnDownloadingFile;
                server.DownloadingFileError += OnDownloadingFileError;
                server.RenderingFile += OnRenderingFile;
                server.RenderingFileError += OnRenderingFileError;
            }
        }

        public TimeSpan SessionTimeLimit
        {
            get { return sessionTimeLimit; }
            set { sessionTimeLimit = value; }
        }

        public int ExtraEpochs
        {
            get { return extraEpochs; }
            set { extraEpochs = value; }
        }

        public string TargetFolder
        {
            get { return targetFolder; }
        }

        public SearchFilterEnum SearchFilter
        {
            get { return searchFilter; }
            set { searchFilter = value; }
        }

        public int SearchCount
        {
            get { return searchCount; }
            set { searchCount = value; }
        }

        public double SearchDistance
        {
            get { return searchDistance; }
            set { searchDistance = value; }
        }

        public SearchOrderEnum SearchOrder
        {
            get { return searchOrder; }
            set { searchOrder = value; }
        }

        public WebRawDataObservationCollection SubmittedObservations
        {
            get { return submittedObservations; }
        }

        /// <summary>
        /// Filtered again on every enumeration, so changes to Selected take effect at once.
        /// </summary>
        public IEnumerable<WebRawDataObservation> SelectedObservations
        {
            get
            {
                foreach (WebRawDataObservation observation in SubmittedObservations)
                {
                    if (observation.Selected)
                    {
                        yield return observation;
                    }
                }
            }
        }

        /// <summary>
        /// Subset of SelectedObservations, so an observation that is matched but not selected is
        /// left out.
        /// </summary>
        public IEnumerable<WebRawDataObservation> MatchedObservations
        {
            get
            {
                foreach (WebRawDataObservation observation in SelectedObservations)
                {
                    if (observation.Matched)
                    {
                        yield return observation;
                    }
                }
            }
        }

        public WebRawDataStationCollection MatchingStations
        {
            get { return matchingStations; }
        }

        public IEnumerable<WebRawDataStation> SelectedStations
        {
            get
            {
                foreach (WebRawDataStation station in MatchingStations)
                {
                    if (station.Selected)
                    {
                        yield return station;
                    }
                }
            }
        }

        public WebRawDataOutputFileCollection OutputFiles
        {
            get { return outputFiles; }
        }

        public bool Cancelled
        {
            get { return cancelled; }
            set { cancelled = value; }
        }

        public event WebRawDataQueryFileEventHandler QueryingFile;

        public event WebRawDataQueryFileEventHandler QueryingFileError;

        public event WebRawDataFindStationEventHandler FindingStation;

        public event WebFileDownloadEventHandler DownloadingFile;

        public event WebFileDownloadEventHandler DownloadingFileError;

        public event WebRawDataRenderFileEventHandler RenderingFile;

        public event WebRawDataRenderFileEventHandler RenderingFileError;

        public void AddSubmittedObservation(WebRawDataObservation observation)
        {
            submittedObservations.Add(observation);
        }

        /// <summary>
        /// Runs in two phases. The first finds stations, limited by CanSearch. The second attaches
        /// each observation's remaining candidates to stations that were already found. It resets
        /// the cancel flag, replaces the shared WebFileClient cache, and clears the previous
        /// results before starting.
        /// </summary>
        public void Search()
        {
            Cancelled = false;

            // Make local file cache for the search
            WebFileClient.FileCache = new WebFileCache();

            // Clear the last search, if any
            ClearSearch();

            // Assign the candidate stations to all observations
            SetCandidateStations();

            // Find the first matching station for each submitted observation
            while (!Cancelled && CanSearch())
            {
                // Each pass of the outer while gives every selected observation one turn. In its
                // turn the observation takes candidates until one matches or its queue is empty.
                // So under ByCount the station limit is shared in turns rather than used up by the
                // first observation. Passes repeat until candidates run out or the limit is
                // reached.
                foreach (WebRawDataObservation observation in SelectedObservations)
                {
                    if (Cancelled || !CanSearch())
                    {
                        break;
                    }

                    WebRawDataStation matchingStation = null;
                    bool newMatching = false;
                    // Candidates that fail are used up for good. The one that matches is also
                    // removed, so phase two never sees it for this observation.
                    IEnumerator<WebReferenceStationNearby> candidates = GetCandidateStations(observation).GetEnumerator();
                    while (!Cancelled && matchingStation == null && candidates.MoveNext())
                    {
                        matchingStation = CheckStation(candidates.Current, observation, out newMatching);
                    }

                    if (matchingStation != null)
                    {
                        // candidates.Current is still the candidate that produced the match, so
                        // its distance is the one recorded.
                        matchingStation.AddMatchedObservation(observation, candidates.Current.Distance);
                        observation.AddMatchingStation(matchingStation);

                        // True only when CheckStation queried a station that was not already in
                        // the list, which keeps duplicates out of matchingStations.
                        if (newMatching)
                        {
                            matchingStations.Add(matchingStation);
                        }

                        // The status carries the station's index, the current station count, the
                        // positions of its observations within SubmittedObservations, and whether
                        // the station was added or updated.
                        WebRawDataFindStationStatus status = new WebRawDataFindStationStatus(matchingStation,
                            matchingStations.IndexOf(matchingStation), matchingStations.Count,
                            SubmittedObservations.IndexesOf(matchingStation.MatchedObservations),
                            newMatching ? WebRawDataFindStationStatus.ActionEnum.StationAdded : WebRawDataFindStationStatus.ActionEnum.StationUpdated);
                        OnFindingStation(status);
                    }
                }
            }

            // Check if the observations are covered by any matching station
            foreach (WebRawDataObservation observation in SelectedObservations)
            {
                if (Cancelled)
                {
                    break;
                }

                // Phase two adds no new stations. It empties each observation's remaining queue,
                // which also lowers stepsToGo, and attaches the observation to any already-found
                // station that appears in it.
                IEnumerator<WebReferenceStationNearby> candidates = GetCandidateStations(observation).GetEnumerator();
                while (!Cancelled && candidates.MoveNext())
                {
                    WebReferenceStationNearby station = candidates.Current;
                    foreach (WebRawDataStation matchingStation in MatchingStations)
                    {
                        if (Cancelled)
                        {
                            break;
                        }

                        // The match is by station identity, but CheckStation may still widen a
                        // session or create one for this observation. The observation is attached
                        // only if that succeeds.
                        if (matchingStation.Equals(station) && CheckStation(matchingStation, observation) != null)
                        {
                            matchingStation.AddMatchedObservation(observation, station.Distance);
                            observation.AddMatchingStation(matchingStation);

                            WebRawDataFindStationStatus status = new WebRawDataFindStationStatus(matchingStation,
                                matchingStations.IndexOf(matchingStation), matchingStations.Count,
                                SubmittedObservations.IndexesOf(matchingStation.MatchedObservations),
                                WebRawDataFindStationStatus.ActionEnum.StationUpdated);
                            OnFindingStation(status);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Clear the search results
        /// </summary>
        public void ClearSearch()
        {
            // Also empties the candidate queues and sets stepsToGo to zero, so no old candidates
            // carry over into the next search.
            outputFiles.Clear();

            foreach (WebRawDataObservation observation in SubmittedObservations)
            {
                observation.CandidateStations.Clear();
                observation.MatchingStations.Clear();
            }

            matchingStations.Clear();
            stepsToGo = 0;
        }

        /// <summary>
        /// Each call starts a fresh OutputFiles. If a cancel request arrives, even the files from
        /// stations already done are discarded, so the caller gets either a complete result or
        /// nothing.
        /// </summary>
        public void Download()
        {
            WebRawDataOutputFileCollection downloadedFiles;

            Cancelled = false;
            outputFiles.Clear();
            foreach (WebRawDataStation station in SelectedStations)
            {
                downloadedFiles = DownloadStationData(station);
                foreach (WebRawDataOutputFile file in downloadedFiles)
                {
                    outputFiles.Add(file);
                }

                if (Cancelled)
                {
                    outputFiles.Clear();
                    return;
                }
            }
        }

        /// <summary>
        /// Example: three selected observations with 4, 2 and 5 nearby stations give stepsToGo =
        /// 11. Observations that are not selected get no new candidate list.
        /// </summary>
        private void SetCandidateStations()
        {
            stepsToGo = 0;

            // Get the candidate stations
            foreach (WebRawDataObservation observation in SelectedObservations)
            {
                observation.CandidateStations = network.GetStationsNearby(observation.Position,
                    (searchFilter == SearchFilterEnum.ByDistance ? searchDistance : maxDistanceToStation));
                stepsToGo += observation.CandidateStations.Count;
            }
        }

        /// <summary>
        /// Taking a candidate removes it from the front of the list before it is yielded, so each
        /// candidate is tried at most once across both phases. The decrement keeps stepsToGo equal
        /// to the number still waiting. The order is whatever GetStationsNearby returned.
        /// </summary>
        private IEnumerable<WebReferenceStationNearby> GetCandidateStations(WebRawDataObservation observation)
        {
            while (observation.CandidateStations.Count > 0)
            {
                WebReferenceStationNearby candidate = observation.CandidateStations[0];
                observation.CandidateStations.RemoveAt(0);

                stepsToGo--;

                yield return candidate;
            }
        }

        /// <summary>
        /// Example: ByCount with searchCount 3 stops once three stations are found, even if
        /// candidates remain. ByDistance stops only when stepsToGo reaches 0.
        /// </summary>
        private bool CanSearch()
        {
            return stepsToGo > 0 && (searchFilter == SearchFilterEnum.ByDistance || matchingStations.Count < searchCount);
        }

        /// <summary>
        /// A station already in MatchingStations is checked against its existing sessions, and
        /// newMatching stays false. Any other station is queried for a new session covering the
        /// whole observation. newMatching is true only when that query succeeds. The result is null
        /// when the station cannot serve the observation.
        /// </summary>
        private WebRawDataStation CheckStation(WebReferenceStationNearby station, WebRawDataObservation observation, out bool newMatching)
        {
            newMatching = false;

            // Check if we have the station somewhere in our matching list
            foreach (WebRawDataStation matchingStation in MatchingStations)
            {
                if (matchingStation.Equals(station))
                {
                    return CheckStation(matchingStation, observation);
                }
            }

            // If station is not present in our matching list then query the station.
            WebRawDataStation newStation = QueryStationData(station, observation.StartTime, observation.EndTime);
            if (newStation != null)
            {
                newMatching = true;
            }
            return newStation;
        }

        /// <summary>
        /// Tries three things in turn and returns the station after the first that succeeds. First,
        /// an existing session already covers the window. Second, an existing session can be
        /// widened to cover it. Third, a new session can be queried. It returns null if none works
        /// or a cancel request arrives.
        /// </summary>
        private WebRawDataStation CheckStation(WebRawDataStation station, WebRawDataObservation observation)
        {
            //
            // Find an existing session in the station that satisfies the observation range
            //
            foreach (WebRawDataSession session in station.Sessions)
            {
                // Covered means the session's query starts no later than the observation and ends
                // no earlier. The edges count as covered.
                if (session.Query.StartTime <= observation.StartTime && session.Query.EndTime >= observation.EndTime)
                {
                    return station;
                }
            }

            // If we've got this far then none of the existing sessions cover the full observation range.

            //
            // Extend an existing session in the station to satisfies the observation range
            //

            // First we sort the existing sessions on how well they cover the observation range.
            List<WebRawDataSessionSpanExtension> sessionSpans = new List<WebRawDataSessionSpanExtension>(station.Sessions.Count);
            foreach (WebRawDataSession session in station.Sessions)
            {
                sessionSpans.Add(new WebRawDataSessionSpanExtension(session, observation.StartTime, observation.EndTime));
            }
            // Uses the ordering defined by WebRawDataSessionSpanExtension, so sessions earlier in
            // that order are tried first.
            sessionSpans.Sort();

            // Second, we try to extend the session data request in order from candidate sessions
            foreach (WebRawDataSessionSpanExtension s in sessionSpans)
            {
                if (Cancelled)
                {
                    return null;
                }

                // Skip the entire session if there is a complete overlapping
                if (s.WastedTimeSpan < s.Session.Service.ObservationTimeSpan)
                {
                    // Skip the session if the maximum data limit is reached and there is overlapping
                    if (s.WantedTimeSpan <= SessionTimeLimit || s.WastedTimeSpan == TimeSpan.Zero)
                    {
                        // Reached only when the time wasted is shorter than the service's
                        // observation span, and the widened span is within SessionTimeLimit or
                        // nothing is wasted. Example with a 24 h limit: a 30 h span that wastes
                        // nothing is allowed, but a 30 h span that wastes 1 h is skipped.
                        WebRawDataSession updatedSession = QuerySessionData(station, s.Session.Server, s.Session.Service, s.WantedStartTime, s.WantedEndTime);
                        if (updatedSession != null)
                        {
                            // The existing session takes the widened query in place, so the
                            // station keeps the same number of sessions.
                            s.Session.UpdateQuery(updatedSession.Query);
                            return station;
                        }
                    }
                }
            }

            //
            // Create a new session in the station that satisfies the observation range
            //
            WebRawDataSession newSession = null;
            // Searches all of the station's servers and services again. This is not limited to the
            // servers of the existing sessions.
            newSession = QuerySessionData(station, observation.StartTime, observation.EndTime);
            if (newSession != null)
            {
                station.AddSession(newSession);
                return station;
            }

            // The station is not usable
            return null;
        }

        /// <summary>
        /// Wraps the first successful session into a new station record. The result is null when no
        /// server or service could supply the window.
        /// </summary>
        private WebRawDataStation QueryStationData(IReferenceStation station, DateTime startTime, DateTime endTime)
        {
            WebRawDataSession session = QuerySessionData(station, startTime, endTime);
            if (session != null)
            {
                return new WebRawDataStation(station, session);
            }
            return null;
        }

        /// <summary>
        /// Tries the station's server names in order and skips names that network.Servers does not
        /// know. Sorting changes the order of that server's own service list, and the first
        /// successful query wins.
        /// </summary>
        private WebRawDataSession QuerySessionData(IReferenceStation station, DateTime startTime, DateTime endTime)
        {
            foreach (string serverName in station.ServerNameList)
            {
                WebRawDataServer server = network.Servers.GetByName(serverName);
                if (server != null)
                {
                    // Sort services by the search order
                    server.Services.Sort(SearchOrder);
                    foreach (WebRawDataService service in server.Services)
                    {
                        if (Cancelled)
                        {
                            return null;
                        }

                        WebRawDataSession session = QuerySessionData(station, server, service, startTime, endTime);
                        if (session != null)
                        {
                            return session;
                        }
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Only the Sucessful status counts. Any other status from QueryData is treated as no data
        /// and gives null.
        /// </summary>
        private WebRawDataSession QuerySessionData(IReferenceStation station, WebRawDataServer server, WebRawDataService service, DateTime startTime, DateTime endTime)
        {
            WebRawDataQuery query = server.QueryData(service, station.Name, station.Comment, startTime, endTime, extraEpochs);
            if (query.Status == WebRawDataQuery.StatusCode.Sucessful)
            {
                return new WebRawDataSession(server, service, query);
            }
            return null;
        }

        /// <summary>
        /// The position written into the header is raised along the local vertical by HeightToARP.
        /// It is converted to latitude, longitude and height, HeightToARP is added, and it is
        /// converted back. If either conversion fails, or the height is zero, or there is no
        /// coordinate system, the position from GetPosition is kept.
        /// </summary>
        private WebRawDataOutputFileCollection DownloadStationData(WebRawDataStation station)
        {
            // Calculate the position of the station to be used in the header
            Position position = station.GetPosition();
            if (station.HeightToARP != 0 && coordSystem != null)
            {
                double x = position.x;
                double y = position.y;
                double z = position.z;
                double lat = 0;
                double lon = 0;
                double height = 0;
                if (coordSystem.WgsToLgh(x, y, z, ref lat, ref lon, ref height))
                {
                    if (coordSystem.LghToWgs(lat, lon, height + station.HeightToARP, ref x, ref y, ref z))
                    {
                        position = new Position(x, y, z);
                    }
                }
            }

            // Download data from each session
            WebRawDataOutputFileCollection outputFiles = new WebRawDataOutputFileCollection();
            // Sessions whose download fails are left out without notice. A cancel request returns
            // an empty collection, which Download then also treats as cancelled.
            foreach (WebRawDataSession session in station.Sessions)
            {
                if (Cancelled)
                {
                    outputFiles.Clear();
                    return outputFiles;
                }

                WebRawDataOutputFile outputFile = DownloadSessionData(session, position);
                if (outputFile != null)
                {
                    outputFiles.Add(outputFile);
                }
            }
            return outputFiles;
        }

        /// <summary>
        /// GetData writes into targetFolder and reports the written path. Only a successful status
        /// produces an output file.
        /// </summary>
        private  WebRawDataOutputFile DownloadSessionData(WebRawDataSession session, Position position)
        {
            string compressedPath;
            if (session.GetData(targetFolder, out compressedPath) == WebRawDataQuery.StatusCode.Sucessful)
            {
                return new WebRawDataOutputFile(compressedPath, position);
            }

            return null;
        }

        
        protected void OnQueryingFile(WebRawDataQueryFileStatus status)
        {
            if (QueryingFile != null)
            {
                QueryingFile(status);
            }
            // The handler may set status.Cancel, and copying it here is how the loops in Search
            // and Download learn of the request. It is ORed, so a later status without Cancel
            // keeps a cancel set earlier.
            Cancelled |= status.Cancel;  // Syncronize the cancel flag
        }

        /// <summary>
        /// The error relays pass the status on but do not read status.Cancel, so a handler cannot
        /// cancel from here.
        /// </summary>
        protected void OnQueryingFileError(WebRawDataQueryFileStatus status)
        {
            if (QueryingFileError != null)
            {
                QueryingFileError(status);
            }
        }

        /// <summary>
        /// Any handler can stop the search between stations by setting status.Cancel.
        /// </summary>
        protected void OnFindingStation(WebRawDataFindStationStatus status)
        {
            if (FindingStation != null)
            {
                FindingStation(status);
            }
            Cancelled |= status.Cancel;  // Syncronize the cancel flag
        }

        /// <summary>
        /// Lets a handler stop downloading while a file is in progress. The flag is checked between
        /// sessions and between stations.
        /// </summary>
        protected void OnDownloadingFile(WebFileDownloadStatus status)
        {
            if (DownloadingFile != null)
            {
                DownloadingFile(status);
            }
            Cancelled |= status.Cancel;  // Syncronize the cancel flag
        }

        protected void OnDownloadingFileError(WebFileDownloadStatus status)
        {
            if (DownloadingFileError != null)
            {
                DownloadingFileError(status);
            }
        }

        /// <summary>
        /// Same cancel relay as the query and download events, so rendering progress can also stop
        /// the search or the download.
        /// </summary>
        protected void OnRenderingFile(WebRawDataRenderFileStatus status)
        {
            if (RenderingFile != null)
            {
                RenderingFile(status);
            }
            Cancelled |= status.Cancel;  // Syncronize the cancel flag
        }

        protected void OnRenderingFileError(WebRawDataRenderFileStatus status)
        {
            if (RenderingFileError != null)
            {
                RenderingFileError(status);
            }
        }

    }
}
