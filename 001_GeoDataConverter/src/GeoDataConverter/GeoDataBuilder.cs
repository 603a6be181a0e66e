namespace GeoDataConverter
{
	/// <summary>
	/// Receives a map, its layers and their features from a parser or a caller; each call returns
	/// the object that later calls take as their owner.
	/// </summary>
	public abstract class GeoDataBuilder
	{
		protected Geometry.CoordinateKindEnum wantedCoordinateKind;

		public abstract object BuildMap(string name, int size, bool hasLayers);
		public abstract object BuildLayer(object owner, int index, string name, string folder, int size);
		public abstract object BuildPoint(object owner, int index, Feature point);
		public abstract object BuildLine(object owner, int index, Feature line);
		public abstract object BuildArea(object owner, int index, Feature area);
	}
}
