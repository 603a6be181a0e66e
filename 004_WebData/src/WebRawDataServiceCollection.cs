using System;
using System.Collections;

namespace WebData
{
	/// <summary>
	/// Collection of WebRawDataService instances.
	/// </summary>
	public class WebRawDataServiceCollection : CollectionBase
	{
		#region Methods
		/// <summary>
		/// Add a new service to the collection.
		/// </summary>
		/// <param name="service">WebRawDataService to add</param>
		public void Add(WebRawDataService service)
		{
			this.List.Add(service);
		}

		/// <summary>
		/// Remove a service from the collection.
		/// </summary>
		/// <param name="service">WebRawDataService to remove</param>
		public void Remove(WebRawDataService service)
		{
			this.List.Remove(service);
		}

		/// <summary>
		/// Sort the collection according the data interval specified.
		/// </summary>
		/// <param name="searchOrder">The sort criterion.</param>
		public void Sort(WebRawDataManager.SearchOrderEnum searchOrder)
		{
			// An unknown search order falls through to the data size ordering.
			switch(searchOrder)
			{
				default:
				case WebRawDataManager.SearchOrderEnum.MinimizeDataSize:
					InnerList.Sort(new MinimizeDataSizeComparer());
					break;
				case WebRawDataManager.SearchOrderEnum.BestDataInterval:
					InnerList.Sort(new BestDataIntervalComparer());
					break;
			}
		}

		/// <summary>
		/// Custom compare of Webservice according data size
		/// </summary>
		private class MinimizeDataSizeComparer : IComparer
		{
			public int Compare(Object x, Object y)
			{
				if(x is WebRawDataService && y is WebRawDataService)
				{
					WebRawDataService serviceX = x as WebRawDataService;
					WebRawDataService serviceY = y as WebRawDataService;

					// Supposing the same observation time interval
					int valueX = (serviceX.ObservationFile.TimeSpan * 60 * 1000) / serviceX.Sampling;
					int valueY = (serviceY.ObservationFile.TimeSpan * 60 * 1000) / serviceY.Sampling;

					// Subtraction gives ascending order, smallest number of epochs first.
					return valueX - valueY;
				}
				// Items that are not services compare as equal, so they keep no defined place.
				return 0;
			}
		}

		/// <summary>
		/// Custom compare of Webservice according best data interval
		/// </summary>
		private class BestDataIntervalComparer : IComparer
		{
			public int Compare(Object x, Object y)
			{
				if(x is WebRawDataService && y is WebRawDataService)
				{
					WebRawDataService serviceX = x as WebRawDataService;
					WebRawDataService serviceY = y as WebRawDataService;

					// Finest sampling first; with equal sampling, the shorter file comes first.
					if(serviceX.Sampling == serviceY.Sampling)
						return serviceX.ObservationFile.TimeSpan - serviceY.ObservationFile.TimeSpan;
					else
						return serviceX.Sampling - serviceY.Sampling;
				}
				return 0;
			}
		}
		#endregion

		#region Indexers
		/// <summary>
		/// Indexer of WebRawDataServiceCollection.
		/// </summary>
		public WebRawDataService this[int index]
		{
			get{return (WebRawDataService)List[index];}
		}
		#endregion
	}
}
