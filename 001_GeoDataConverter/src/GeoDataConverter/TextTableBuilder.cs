/*
 * Flattens map data into delimited text rows that collect in Result, one row per point and one row
 * per vertex of lines and areas. BuildMap and the index-0 call of BuildLayer compose TableName,
 * and the first feature of each layer can add a header row. Cells are joined with ColumnSeparator,
 * and values containing it are wrapped in quotes. Numbers are formatted through the thread's
 * current culture, which BuildPoint and BuildLine switch to the invariant culture for the duration
 * of each call when UseCurrentCulture is false. Optional converted latitude and longitude columns
 * follow each raw X and Y value.
 */
namespace GeoDataConverter
{
	using GNSS;
	using System.Collections.Generic;
	using System.Globalization;
	using System.Text;
	using System.Threading;

	/// <summary>
	/// 以文本表格的格式生成数据
	/// </summary>
	public class TextTableBuilder : GeoDataBuilder
	{
		private bool useCurrentCulture = true;
		/// <summary>
		/// Captured once, at construction, from the culture current then, e.g. "," for en-US and
		/// ";" for cultures that use a decimal comma; later changes to UseCurrentCulture do not
		/// alter it.
		/// </summary>
		private string columnSeparator = CultureInfo.CurrentCulture.TextInfo.ListSeparator;
		private bool showColumnHeaders = false;
		private bool showGeometry = true;
		private string eastingColumnHeader = "X";
		private string northingColumnHeader = "Y";
		private bool addConvertedLatitudeLongitude = false;
		private string latitudeLongitudeUnitLabel = null;
		private string convertedLatitudeLongitudeUnitLabel = null;
		private string heightColumnHeader = "Z";

		/// <summary>
		/// Rows only accumulate: BuildMap resets the table name but not this list.
		/// </summary>
		protected List<string> rows = new List<string>();
		/// <summary>
		/// Built from the map name, then the folder segments and name of the first layer, joined
		/// with '.'.
		/// </summary>
		private StringBuilder tableName = new StringBuilder();
		/// <summary>
		/// Both converters are used only when AddConvertedLatitudeLongitude is set.
		/// </summary>
		private FieldLatConverter latitude = new FieldLatConverter();
		private FieldLongConverter longitude = new FieldLongConverter();

		/// <summary>
		/// 是否使用当前的语言设置
		/// </summary>
		public bool UseCurrentCulture
		{
			get { return this.useCurrentCulture; }
			set { this.useCurrentCulture = value; }
		}

		/// <summary>
		/// 单元格之间的分隔字符
		/// </summary>
		public string ColumnSeparator
		{
			get { return this.columnSeparator; }
			set { this.columnSeparator = value; }
		}

		/// <summary>
		/// 是否显示每一列的表头
		/// </summary>
		public bool ShowColumnHeaders
		{
			get { return this.showColumnHeaders; }
			set { this.showColumnHeaders = value; }
		}

		/// <summary>
		/// 是否显示图形数据
		/// </summary>
		public bool ShowGeometry
		{
			get { return this.showGeometry; }
			set { this.showGeometry = value; }
		}

		/// <summary>
		/// 横坐标数据列的表头
		/// </summary>
		public string EastingColumnHeader
		{
			get { return this.eastingColumnHeader; }
			set { this.eastingColumnHeader = value; }
		}

		/// <summary>
		/// 纵坐标数据列的表头
		/// </summary>
		public string NorthingColumnHeader
		{
			get { return this.northingColumnHeader; }
			set { this.northingColumnHeader = value; }
		}

		/// <summary>
		/// 是否添加转换后的经纬度列
		/// </summary>
		public bool AddConvertedLatitudeLongitude
		{
			get { return this.addConvertedLatitudeLongitude; }
			set { this.addConvertedLatitudeLongitude = value; }
		}

		/// <summary>
		/// 原始的经纬度的单位。
		/// </summary>
		public string LatitudeLongitudeUnitLabel
		{
			get { return this.latitudeLongitudeUnitLabel; }
			set { this.latitudeLongitudeUnitLabel = value; }
		}

		/// <summary>
		/// 转换之后的经纬度的单位。
		/// </summary>
		public string ConvertedLatitudeLongitudeUnitLabel
		{
			get { return this.convertedLatitudeLongitudeUnitLabel; }
			set { this.convertedLatitudeLongitudeUnitLabel = value; }
		}

		/// <summary>
		/// 高度数据列的表头
		/// </summary>
		public string HeightColumnHeader
		{
			get { return this.heightColumnHeader; }
			set { this.heightColumnHeader = value; }
		}

		/// <summary>
		/// 获取表格数据
		/// </summary>
		public List<string> Result
		{
			get { return this.rows; }
		}

		/// <summary>
		/// 获取表的名称
		/// </summary>
		public string TableName
		{
			get { return this.tableName.ToString(); }
		}

		#region Private Methods

		/// <summary>
		/// 格式化表头
		/// </summary>
		protected virtual string FormatColumnHeaders(Feature feature)
		{
			// Header cells follow the row layout; with converted columns and unit labels "deg" and
			// "dms" the geometry part reads "X (deg),X (dms),Y (deg),Y (dms)", then Z for 3-D
			// data.
			var builder = new StringBuilder();
			if (this.ShowGeometry)
			{
				if (this.addConvertedLatitudeLongitude)
				{
					if (!string.IsNullOrEmpty(this.latitudeLongitudeUnitLabel))
						builder.Append(string.Format("{0} ({1})", this.eastingColumnHeader, this.latitudeLongitudeUnitLabel));
					else
						builder.Append(this.eastingColumnHeader);

					builder.Append(this.columnSeparator);

					if (!string.IsNullOrEmpty(this.convertedLatitudeLongitudeUnitLabel))
						builder.Append(string.Format("{0} ({1})", this.eastingColumnHeader, this.convertedLatitudeLongitudeUnitLabel));
					else
						builder.Append(this.eastingColumnHeader);
				}
				else
				{
					builder.Append(this.eastingColumnHeader);
				}
				builder.Append(this.columnSeparator);
				if (addConvertedLatitudeLongitude)
				{
					if (!string.IsNullOrEmpty(this.latitudeLongitudeUnitLabel))
						builder.Append(string.Format("{0} ({1})", this.northingColumnHeader, this.latitudeLongitudeUnitLabel));
					else
						builder.Append(this.northingColumnHeader);

					builder.Append(this.columnSeparator);

					if (!string.IsNullOrEmpty(this.convertedLatitudeLongitudeUnitLabel))
						builder.Append(string.Format("{0} ({1})", this.northingColumnHeader, this.convertedLatitudeLongitudeUnitLabel));
					else
						builder.Append(this.northingColumnHeader);
				}
				else
				{
					builder.Append(this.northingColumnHeader);
				}

				// Whether a Z header appears depends only on this feature, while each data row
				// checks its own vertex.
				if (feature.Geometry.Dimension == 3)
				{
					builder.Append(this.columnSeparator);
					builder.Append(this.heightColumnHeader);
				}
				builder.Append(this.columnSeparator);
			}

			if (feature.CustomAttributes != null)
			{
				foreach (var attribute in feature.CustomAttributes)
				{
					// A nameless attribute still gets its separator, so the header keeps one cell
					// per attribute and stays aligned with FormatAttributes; names containing the
					// separator are quoted.
					if (!string.IsNullOrEmpty(attribute.Name))
					{
						if (attribute.Name.IndexOf(this.columnSeparator) != -1)
						{
							builder.Append('"');
							builder.Append(attribute.Name);
							builder.Append('"');
						}
						else
						{
							builder.Append(attribute.Name);
						}
					}
					builder.Append(this.columnSeparator);
				}
			}

			// Drops the last character so the row does not end with a separator; a one-character
			// separator such as ',' is removed whole.
			if (builder.Length > 0)
				builder.Remove(builder.Length - 1, 1);

			return builder.ToString();
		}

		/// <summary>
		/// 格式化一行的数据
		/// </summary>
		protected virtual IEnumerable<string> FormatItemRaws(Feature point)
		{
			// An iterator, so nothing is formatted until the caller enumerates it.
			if (this.ShowGeometry)
			{
				// With no attributes the row ends in the separator after the coordinates.
				yield return FormatCoordinates(point.Geometry) + this.columnSeparator + FormatAttributes(point);
			}
			else
			{
				yield return FormatAttributes(point);
			}
		}

		#endregion

		#region Public Methods


		/// <summary>
		/// 生成地图数据
		/// </summary>
		/// <param name="name">地图名称，无地图时为空（null）。</param>
		/// <param name="size">图层数量。</param>
		/// <param name="hasLayers">最外层是否有图层，如果没指明，则已经空目录。</param>
		public override object BuildMap(string name, int size, bool hasLayers)
		{
			// Starts a new table name, and returns the builder itself, so it is what later calls
			// receive as owner.
			if (string.IsNullOrEmpty(name))
				this.tableName = new StringBuilder();
			else
				this.tableName = new StringBuilder(name);

			return this;
		}

		/// <summary>
		/// 生成图层数据
		/// </summary>
		/// <param name="owner">上一级节点对象。</param>
		/// <param name="index">当前图层的下标。</param>
		/// <param name="name">图层的名称，如果没指明则为空。</param>
		/// <param name="folder">图层所在的文件路径。都用/分隔，如果没指明，则为空。</param>
		/// <param name="size">当前图层的数据项数量。</param>
		public override object BuildLayer(object owner, int index, string name, string folder, int size)
		{
			// Only the first layer names the table, e.g. map "M", folder "a//b\c" and layer "L"
			// give "M.a.b.c.L", with empty segments skipped.
			if (index == 0)
			{
				if (!string.IsNullOrEmpty(folder))
				{
					var folders = folder.Split('/', '\\');
					foreach (var f in folders)
					{
						if (string.IsNullOrEmpty(f))
							continue;

						if (this.tableName.Length > 0)
							this.tableName.Append('.');

						this.tableName.Append(f);
					}
				}

				if (!string.IsNullOrEmpty(name))
				{
					if (this.tableName.Length > 0)
						this.tableName.Append('.');

					this.tableName.Append(name);
				}
			}

			// The index stands in for the layer object, which this builder never needs.
			return index;
		}

		/// <summary>
		/// 生成点数据
		/// </summary>
		/// <param name="owner">上一级节点对象。</param>
		/// <param name="index">当前点在图层中的下标。</param>
		/// <param name="point">当前的点数据。</param>
		public override object BuildPoint(object owner, int index, Feature point)
		{
			// A header row is added for the first feature of every layer, built from that
			// feature's attributes and dimension.
			if (index == 0 && this.ShowColumnHeaders)
				this.rows.Add(this.FormatColumnHeaders(point));

			// The previous culture is restored in finally, even when formatting throws.
			var culture = Thread.CurrentThread.CurrentCulture;
			if (!this.useCurrentCulture)
				Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;

			try
			{
				// AddRange enumerates the lazy iterator here, inside try, so formatting happens
				// under the switched culture.
				this.rows.AddRange(this.FormatItemRaws(point));
			}
			finally
			{
				Thread.CurrentThread.CurrentCulture = culture;
			}
			return point;
		}

		/// <summary>
		/// 生成线数据
		/// </summary>
		/// <param name="owner">上一级节点对象。</param>
		/// <param name="index">当前线在图层中的下标。</param>
		/// <param name="line">当前的线数据。</param>
		public override object BuildLine(object owner, int index, Feature line)
		{
			if (index == 0 && this.ShowColumnHeaders)
				this.rows.Add(this.FormatColumnHeaders(line));

			var culture = Thread.CurrentThread.CurrentCulture;
			if (!this.useCurrentCulture)
				Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;

			try
			{
				// Attributes are formatted once and repeated on each vertex row, so a three-vertex
				// line gives three rows with identical attribute cells.
				var attrs = this.FormatAttributes(line);
				if (this.ShowGeometry)
				{
					for (var i = 0; i < line.Geometry.Length; i++)
					{
						this.rows.Add(this.FormatCoordinates(line.Geometry[i]) + this.columnSeparator + attrs);
					}
				}
				else
				{
					this.rows.Add(attrs);
				}
			}
			finally
			{
				Thread.CurrentThread.CurrentCulture = culture;
			}

			return line;
		}

		/// <summary>
		/// 生成面数据
		/// </summary>
		/// <param name="owner">上一级节点对象。</param>
		/// <param name="index">当前面在图层中的下标。</param>
		/// <param name="area">当前的面数据。</param>
		public override object BuildArea(object owner, int index, Feature area)
		{
			// Areas use the line layout, one row per vertex of their geometry.
			return this.BuildLine(owner, index, area);
		}

		private string FormatCoordinates(Geometry position)
		{
			var builder = new StringBuilder();
			// The value is appended through the thread's current culture, which is why callers
			// switch it when UseCurrentCulture is false.
			builder.Append(position.X);
			if (this.addConvertedLatitudeLongitude)
			{
				builder.Append(columnSeparator);
				// The converted longitude comes from X and the latitude from Y, and the degree
				// sign is replaced by a space before it goes into the cell.
				builder.Append(this.longitude.ConvertToString(position.X).Replace('°', ' '));
			}

			builder.Append(columnSeparator);
			builder.Append(position.Y);
			if (this.addConvertedLatitudeLongitude)
			{
				builder.Append(columnSeparator);
				builder.Append(this.latitude.ConvertToString(position.Y).Replace('°', ' '));
			}

			// The Z cell is added per vertex, so rows in one table can differ in cell count.
			if (position.Dimension == 3)
			{
				builder.Append(columnSeparator);
				builder.Append(position.Z);
			}

			return builder.ToString();
		}

		private string FormatAttributes(Feature feature)
		{
			if (feature.CustomAttributes == null)
				return string.Empty;

			var builder = new StringBuilder();
			foreach (var attribute in feature.CustomAttributes)
			{
				// A string value containing the separator is quoted, a test made before HasValue
				// is checked.
				if (attribute.Value is string && (attribute.Value as string).IndexOf(this.columnSeparator) != -1)
				{
					builder.Append('"');
					builder.Append(attribute.Value);
					builder.Append('"');
				}
				else if (attribute.HasValue)
				{
					builder.Append(attribute.Value);
				}

				// The separator is appended even for an attribute without a value, leaving an
				// empty cell so later columns stay in place.
				builder.Append(this.columnSeparator);
			}

			if (builder.Length > 0)
				builder.Remove(builder.Length - 1, 1);

			return builder.ToString();
		}

		#endregion
	}
}
