using System;
using System.Collections;
using System.Collections.Generic;
using System.Xml.Serialization;
using GNSS;

namespace WebData
{
	/// <summary>
	/// Represents a reference station (ground station) for GNSS.
	/// </summary>
	public class WebReferenceStation : IReferenceStation
	{
		#region Variables

		private string name = "";
		private string comment = "";
		private double heightToARP;
		private Position position;
		private List<string> serverNameList = new List<string>();

		#endregion

		#region Properties

		/// <summary>
		/// The unique station identifier
		/// </summary>
		[XmlAttribute("name")]
		public string Name
		{
			get{return name;}
			set{name = value;}
		}

		/// <summary>
		/// Station comments
		/// </summary>
		public string Comment
		{
			get{return comment;}
			set{comment = value;}
		}

		/// <summary>
		/// This is the height of the ground reference station above the Antenna Reference Point.
		/// Permit GPS Altitude conversion from above sea level to above ground level.
		/// Supposing the GPS recorded altitude of the aircraft from the sea level.
		/// </summary>
		public double HeightToARP
		{
			get{return this.heightToARP;}
			set {this.heightToARP = value;}
		}
		#endregion
		#region Methods

		/// <summary>
		/// Get the reference station 3D position.
		/// Desugar/Implement the IReferenceStation interface method.
		/// </summary>
		/// <returns>A Position create from X,Y,Z values.</returns>
		public Position GetPosition() 
		{
			return this.position;
		}

		#endregion

		#region Position esugarization

		public double X
		{
			get {return this.position.x;}
			set{this.position.x = value;}
		}

		public double Y
		{
			get {return this.position.y;}
			set{this.position.y = value;}
		}

		public double Z
		{
			get {return this.position.z;}
			set{this.position.z = value;}
		}

		#endregion

		public WebReferenceStation()
		{
		}

		#region Web server list

		[XmlIgnore]
		public List<string>ServerNameList
		{
			get {return serverNameList;}
			set {serverNameList = value;}
		}

		public string ServerNames
		{
			// Joins the names with commas. This is the form written to XML, since ServerNameList
			// is ignored by the serializer.
			get
			{
				string list = "";

				foreach(string s in ServerNameList)
				{
					if(!string.IsNullOrEmpty(list))
						list += ",";
					list += s;
				}
				return list;
			}
			set
			{
				// Appends to the existing list and does not clear it, so setting this twice keeps
				// both sets. An empty string adds one empty name.
				string[] tokens = value.Split(',');
				foreach(string s in tokens)
				{
					ServerNameList.Add(s);
				}
			}
		}

		#endregion

		#region Equals and hashcode

		public override bool Equals(object obj)
		{
			if(obj is WebReferenceStation)
			{
				WebReferenceStation station = obj as WebReferenceStation;
				// Equality and the hash both use the name together with the joined server names,
				// so a station listed under other servers counts as a different station.
				return (station.Name.Equals(this.Name) && station.ServerNames.Equals(this.ServerNames));
			}
			// Any other object falls back to reference equality.
			return base.Equals (obj);
		}

		public override int GetHashCode()
		{
			return (this.Name + this.ServerNames).GetHashCode ();
		}
		#endregion
	}

	/// <summary>
	/// Collection of WebReferenceStation instances.
	/// </summary>
	public class  WebReferenceStationCollection : CollectionBase
	{
		#region  Methods

		/// <summary>
		/// Add a new station to the collection.
		/// </summary>
		/// <param name="station">WebReferenceStation to add.</param>
		public  void Add(WebReferenceStation station) 
		{
			this.List.Add(station); 
		}

		/// <summary>
		/// Remove a station from the collection.
		/// </summary>
		/// <param name="station">WebReferenceStation to remove.</param>
		public  void Remove(WebReferenceStation station) 
		{
			this.List.Remove(station); 
		}
		#endregion

		#region Indexer

		/// <summary>
		/// Indexer of WebReferenceStationCollection.
		/// </summary>
		public WebReferenceStation this [int index] 
		{
			get{return (WebReferenceStation) List[index]; }
		}

		#endregion	
	}

	/// <summary>
	/// Extension of a station to provide its distance from a flight plan central point.
	/// </summary>
	public class WebReferenceStationNearby : ReferenceStation, IComparable
	{
		double distance;

		public WebReferenceStationNearby(IReferenceStation component, double distance) : base (component)
		{
			this.distance = distance;
		}
	
		/// <summary>
		/// Access to the flight plan central positio to below stations.
		/// </summary>
		public double Distance
		{
			get {return this.distance;}
		}

		#region IComparable Membres

		/// <summary>
		/// Compares the current instance with another object of the same type.
		/// </summary>
		/// <param name="obj">An object to compare with this instance.</param>
		/// <returns>
		/// A value that indicates the relative order of the objects being compared. 
		/// The return value has the following meanings:
		/// Less than 0: This instance precedes obj in the sort order. 
		/// Zero: This instance occurs in the same position in the sort order as obj. 
		/// Greater than zero: This instance follows obj in the sort order.
		/// </returns>
		public int CompareTo(object obj)
		{
			if(obj is WebReferenceStationNearby)
			{
				WebReferenceStationNearby station = obj as WebReferenceStationNearby;
				return this.Distance.CompareTo(station.Distance);
			}
			else
				return 0;
		}

		#endregion
	}

	/// <summary>
	/// Collection of WebReferenceStationNearby instances.
	/// </summary>
	public class WebReferenceStationNearbyCollection : CollectionBase
	{
		#region Methods
		public void Add(WebReferenceStationNearby station)
		{
			this.List.Add(station);
		}

		public void Remove(WebReferenceStationNearby station)
		{
			this.List.Remove(station);
		}

		/// <summary>
		/// Sorts the station array list using the CompareTo() method.
		/// </summary>
		public void Sort()
		{
			this.InnerList.Sort();
		}
		#endregion		
		
		#region Indexers
		/// <summary>
		/// Indexer of WebReferenceStationNearbyCollection.
		/// </summary>
		public WebReferenceStationNearby this[int index]
		{
			get{return (WebReferenceStationNearby)List[index];}
		}
		#endregion	
	}
}
