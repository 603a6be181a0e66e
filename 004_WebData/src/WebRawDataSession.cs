using System;
using System.Collections;

namespace WebData
{
	/// <summary>
	/// A session defined by a server, a service and a query.
	/// </summary>
	public class WebRawDataSession
	{
		/// <summary>
		/// WebRawDataSession's constructor.
		/// </summary>
		public WebRawDataSession(WebRawDataServer server, WebRawDataService service, WebRawDataQuery query)
		{
			this.server = server;
			this.service = service;
			this.query = query;
		}

		private WebRawDataServer server;
		/// <summary>
		/// Get associated WebRawDataServer instance.
		/// </summary>
		public WebRawDataServer Server
		{
			get{return server;}
		}

		private WebRawDataService service;
		/// <summary>
		/// Get associated WebRawDataService instance.
		/// </summary>
		public WebRawDataService Service
		{
			get{return service;}
		}

		private WebRawDataQuery query;
		/// <summary>
		/// Get associated WebRawDataQuery instance.
		/// </summary>
		public WebRawDataQuery Query
		{
			get{return query;}
		}

		/// <summary>
		/// Update the session's query
		/// </summary>
		/// <param name="query">The new query.</param>
		public void UpdateQuery(WebRawDataQuery query)
		{
			this.query = query;
		}

		/// <summary>
		/// Get the data remote file.
		/// </summary>
		/// <param name="targetFolder">Local folder to copy retrieved file into.</param>
		/// <param name="observationFileName">Name of the downloaded observation data.</param>
		/// <returns>A status flag.</returns>
		public WebRawDataQuery.StatusCode GetData(string targetFolder, out string observationFileName)
		{
			return this.Server.GetData(this.Service, this.Query, targetFolder, out observationFileName);
		}
	}

	/// <summary>
	/// Collection of WebRawDataSession instances.
	/// </summary>
	public class WebRawDataSessionCollection : CollectionBase
	{
		#region Methods
		/// <summary>
		/// Add a new session to the collection.
		/// </summary>
		public void Add(WebRawDataSession session)
		{
			this.List.Add(session);
		}

		/// <summary>
		/// Remove a session from the collection.
		/// </summary>
		public void Remove(WebRawDataSession session)
		{
			this.List.Remove(session);
		}
		#endregion		
		
		#region Indexers
		/// <summary>
		/// Indexer of WebRawDataSessionCollection.
		/// </summary>
		public WebRawDataSession this[int index]
		{
			get{return (WebRawDataSession)List[index];}
		}
		#endregion	

	}

	/// <summary>
	/// A WebRawDataSessionSpanExtension extends a RINEX session time span.
	/// Caution: Comparable interface implementation used to compare local and remote data time span.
	/// </summary>
	public class WebRawDataSessionSpanExtension : IComparable
	{
		private WebRawDataSession session;
		private DateTime wantedStartTime;
		private DateTime wantedEndTime;
		private TimeSpan wastedTimeSpan = TimeSpan.Zero;

		public WebRawDataSessionSpanExtension(WebRawDataSession session, DateTime matchedStartTime, DateTime matchedEndTime)
		{
			this.session = session;
			// The wanted span is the union of the query span and the matched span: the earlier
			// start and the later end.
			this.wantedStartTime = (matchedStartTime < session.Query.StartTime) ? matchedStartTime : session.Query.StartTime;
			this.wantedEndTime = (matchedEndTime > session.Query.EndTime) ? matchedEndTime : session.Query.EndTime;

			// The wasted span is the gap between the two spans when they do not overlap, and zero
			// when they touch or overlap.
			if(matchedStartTime > session.Query.EndTime)
				this.wastedTimeSpan = matchedStartTime - session.Query.EndTime;
			else if(matchedEndTime < session.Query.StartTime)
				this.wastedTimeSpan = session.Query.StartTime - matchedEndTime;
			else
				this.wastedTimeSpan = TimeSpan.Zero;
		}

		public WebRawDataSession Session
		{
			get {return this.session;}
		}

		public DateTime WantedStartTime
		{
			get {return this.wantedStartTime;}
		}

		public DateTime WantedEndTime
		{
			get {return this.wantedEndTime;}
		}

		public TimeSpan WantedTimeSpan
		{
			get {return this.wantedEndTime - this.wantedStartTime;}
		}

		public TimeSpan WastedTimeSpan
		{
			get {return this.wastedTimeSpan;}
		}

		#region IComparable Membres

		/// <summary>
		/// Ordering uses only the wanted span, so a smaller union sorts first; the wasted span
		/// plays no part. Any other object compares as equal.
		/// </summary>
		public int CompareTo(object obj)
		{
			if(obj is WebRawDataSessionSpanExtension)
			{
				WebRawDataSessionSpanExtension other = obj as WebRawDataSessionSpanExtension;
				return this.WantedTimeSpan.CompareTo(other.WantedTimeSpan);
			}
			else
				return 0;
		}

		#endregion
	}
}
