using System;
using System.Collections;

namespace WebData
{
	/// <summary>
	/// A reference station with its download sessions and matched observations.
	/// </summary>
	public class WebRawDataStation : ReferenceStation
	{
		public WebRawDataStation(IReferenceStation station, WebRawDataSession session) : base (station)
		{
			// Every station is built with one session, so Session below always has a first entry
			// unless it is removed later.
			this.sessions.Add(session);
		}

		public WebRawDataStation(IReferenceStation station, WebRawDataServer server, WebRawDataService service, WebRawDataQuery query)
			: this (station, new WebRawDataSession(server, service, query))
		{
		}

		private double minDistance;
		private double maxDistance;

		/// <summary>
		/// User can target one session to a data downloading.
		/// </summary>
		private WebRawDataSessionCollection sessions = new WebRawDataSessionCollection();
		public WebRawDataSessionCollection Sessions
		{
			get {return this.sessions;}
		}

		/// <summary>
		/// The first session of the station.
		/// </summary>
		public WebRawDataSession Session
		{
			// Throws if the sessions collection has been emptied.
			get {return this.Sessions[0];}
		}

		/// <summary>
		/// User user when he draws a map and selects station to be used as reference on the Canvas.
		/// </summary>
		private bool selected = true;
		public bool Selected
		{
			set {this.selected = value;}
			get {return this.selected;}
		}

		private WebRawDataObservationCollection matchedObservations = new WebRawDataObservationCollection();
		public WebRawDataObservationCollection MatchedObservations
		{
			get {return this.matchedObservations;}
		}

		public double MinDistance
		{
			get{return this.minDistance;}
		}

		public double MaxDistance
		{
			get{return this.maxDistance;}
		}

		public void AddSession(WebRawDataSession session)
		{
			this.Sessions.Add(session);
		}

		/// <summary>
		/// Happens when a flight sample will match a session infos 
		/// to be added later with the station object instance.
		/// </summary>
		public void AddMatchedObservation(WebRawDataObservation observation, double distance)
		{
			this.MatchedObservations.Add(observation);

			// The first observation sets both bounds. After that, a distance below the minimum
			// cannot also be above the maximum, which is why the two checks can be chained with
			// else.
			if(MatchedObservations.Count == 1)
				this.minDistance = this.maxDistance = distance;
			else
			{
				if(distance < this.minDistance)	
					this.minDistance = distance;
			
				else if(distance > this.maxDistance)
					this.maxDistance = distance;
			}
		}
	}

	/// <summary>
	/// Collection of WebRawDataStation instances.
	/// </summary>
	public class WebRawDataStationCollection : CollectionBase
	{
		#region Methods
		public void Add(WebRawDataStation station)
		{
			this.List.Add(station);
		}

		public void Remove(WebRawDataStation station)
		{
			this.List.Remove(station);
		}

		public int IndexOf(WebRawDataStation station)
		{
			return this.List.IndexOf(station);
		}
		#endregion		
		
		#region Indexers
		/// <summary>
		/// Indexer of WebRawDataStationCollection.
		/// </summary>
		public WebRawDataStation this[int index]
		{
			get{return (WebRawDataStation)List[index];}
		}
		#endregion	
	}
}
