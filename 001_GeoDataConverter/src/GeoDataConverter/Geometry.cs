namespace GeoDataConverter
{
	/// <summary>
	/// A point, or a run of vertices for a line or an area. X, Y and Z of a run are those of its
	/// first vertex; X is longitude or easting and Y latitude or northing.
	/// </summary>
	public class Geometry
	{
		public enum CoordinateKindEnum
		{
			Local,
			Geographic84
		}

		private double x;
		private double y;
		private double z;
		private int dimension;
		private CoordinateKindEnum coordinateKind;
		private Geometry[] vertices;

		/// <summary>
		/// The origin point of the given dimension.
		/// </summary>
		public Geometry(int dimension)
		{
			this.dimension = dimension;
		}

		public Geometry(double x, double y, double z) : this(x, y, z, CoordinateKindEnum.Local)
		{
		}

		public Geometry(double x, double y, CoordinateKindEnum coordinateKind) : this(2)
		{
			this.x = x;
			this.y = y;
			this.coordinateKind = coordinateKind;
		}

		public Geometry(double x, double y, double z, CoordinateKindEnum coordinateKind) : this(x, y, coordinateKind)
		{
			this.z = z;
			this.dimension = 3;
		}

		public Geometry(Geometry[] vertices)
		{
			this.vertices = vertices;
		}

		public double X { get { return vertices == null ? x : vertices[0].X; } }
		public double Y { get { return vertices == null ? y : vertices[0].Y; } }
		public double Z { get { return vertices == null ? z : vertices[0].Z; } }
		public int Dimension { get { return vertices == null ? dimension : vertices[0].Dimension; } }
		public CoordinateKindEnum CoordinateKind { get { return vertices == null ? coordinateKind : vertices[0].CoordinateKind; } }

		/// <summary>
		/// The vertex count, 1 for a point.
		/// </summary>
		public int Length { get { return vertices == null ? 1 : vertices.Length; } }

		/// <summary>
		/// Vertex i; a point gives itself at 0.
		/// </summary>
		public Geometry this[int index]
		{
			get
			{
				if (vertices != null)
					return vertices[index];
				if (index != 0)
					throw new System.IndexOutOfRangeException();
				return this;
			}
		}
	}
}
