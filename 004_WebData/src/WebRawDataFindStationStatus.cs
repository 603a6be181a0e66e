/*
 * Reports one station found or updated during a station search to a handler. It carries the
 * station's place in the list being searched, the total, the observation indexes it covers and a
 * Cancel flag the handler can set. Several properties read straight through the wrapped station
 * and its session, so that station must be set.
 */
using System;
using System.Collections.Generic;


using GNSS;

namespace WebData
{
    /// <summary>
    /// Status for station being found using WebRawDataClient.FindStation (status is of type WebRawDataFindStationStatus)
    /// </summary>
    public class WebRawDataFindStationStatus
    {
        public enum ActionEnum { StationAdded, StationUpdated };

        private WebRawDataStation station;
        private int index = -1; //current index in list of stations to find
        private int count; //number of stations to find
        private List<int> observationIndexes;
        private ActionEnum action;
        private bool cancel;

        public WebRawDataFindStationStatus(WebRawDataStation station, int index, int count, List<int> observationIndexes, ActionEnum action)
        {
            this.station = station;
            this.index = index;
            this.count = count;
            this.observationIndexes = observationIndexes;
            // Sorts the caller's list in place, because the field keeps that same list object, so
            // the caller sees the new order; a null list throws here.
            this.observationIndexes.Sort(); //NOTE: sort, so that can later perform a binary search
            this.action = action;
        }

        #region Properties

        /// <summary>
        /// Typed as object, so callers cast it back to WebRawDataStation.
        /// </summary>
        public object Station
        {
            get
            {
                return station;
            }
        }

        public string Name
        {
            get
            {
                return station.Name;
            }
        }

        public string Description
        {
            get
            {
                return station.Comment;
            }
        }

        public string ServerName
        {
            get
            {
                // Reaches through the station's session, so a station without a session or server
                // fails here.
                return station.Session.Server.Name;
            }
        }

        public int DataInterval
        {
            get
            {
                return station.Session.Service.Sampling;
            }
        }

        public double MinDistance
        {
            get
            {
                return station.MinDistance;
            }
        }

        public double MaxDistance
        {
            get
            {
                return station.MaxDistance;
            }
        }

        public List<int> ObservationIndexes
        {
            get
            {
                return observationIndexes;
            }
        }

        public int Index
        {
            get
            {
                return index;
            }
        }

        public int Count
        {
            get
            {
                return count;
            }
        }

        public ActionEnum Action
        {
            get
            {
                return action;
            }
        }

        /// <summary>
        /// Writable so a handler can set it; nothing in this class reads it.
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
