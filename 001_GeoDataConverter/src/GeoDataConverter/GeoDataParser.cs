namespace GeoDataConverter
{
	/// <summary>
	/// Reads a file and hands its features to the builder.
	/// </summary>
	public abstract class GeoDataParser
	{
		protected GeoDataBuilder builder;

		protected GeoDataParser(GeoDataBuilder builder)
		{
			this.builder = builder;
		}

		/// <summary>
		/// Set by a caller to stop Parse.
		/// </summary>
		public bool Cancelled { get; set; }

		/// <summary>
		/// From 0 to 1, set while parsing.
		/// </summary>
		public float Progress { get; set; }

		public abstract void Parse();
	}
}
