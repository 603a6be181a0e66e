/*
 * Builds an in-memory KML object tree that is meant to be serialized as a KML document. Styles are
 * registered first, keyed by id, and BuildMap copies them into a new Document that becomes the
 * single feature of the root KmlType exposed by Result. BuildLayer creates Folders, and
 * BuildPoint, BuildLine and BuildArea wrap geometry in Placemarks. Every new node is placed
 * through AttachFeature into its parent's child array at the given index, so each parent must be
 * built with enough slots for its children.
 */
namespace GeoDataConverter
{
	using Kml.Data;
	using System.Collections.Generic;
	using System.Globalization;
	using System.Net;
	using System.Text;

	/// <summary>
	/// 以KML格式生成数据
	/// </summary>
	public class KmlBuilder : GeoDataBuilder
	{
		/// <summary>
		/// Root of the tree; Result hands out this same instance, and each BuildMap call replaces
		/// its single Item.
		/// </summary>
		private KmlType kmlContent = new KmlType();
		/// <summary>
		/// Styles keyed by id, waiting to be copied into the next Document built by BuildMap.
		/// </summary>
		private Dictionary<string, StyleType> styles = new Dictionary<string, StyleType>();

		public KmlBuilder()
		{
			// Marks Geographic84 as the coordinate kind this builder wants, through the field
			// inherited from GeoDataBuilder.
			this.wantedCoordinateKind = Geometry.CoordinateKindEnum.Geographic84;
		}

		/// <summary>
		/// Gets the KML object which contains all the data
		/// </summary>
		public KmlType Result
		{
			get { return this.kmlContent; }
		}

		/// <summary>
		/// 清空样式。
		/// </summary>
		public void ClearStyles()
		{
			this.styles.Clear();
		}

		/// <summary>
		/// 设置图标样式。
		/// </summary>
		/// <param name="id">图标ID。</param>
		/// <param name="href">图标图片超连接。</param>
		public void SetIconStyle(string id, string href)
		{
			// A duplicate id is ignored, so the first style registered under an id stays; call
			// ClearStyles to redefine it.
			if (this.styles.ContainsKey(id))
				return;

			var style = new StyleType();
			style.id = id;
			style.IconStyle = new IconStyleType();
			var icon = new IconStyleIconType();
			icon.href = href;
			style.IconStyle.Icon = icon;
			this.styles.Add(id, style);
		}

		/// <summary>
		/// 设置线条样式。
		/// </summary>
		/// <param name="id">线条ID。</param>
		/// <param name="color">线条颜色。</param>
		/// <param name="width">线条宽度。</param>
		public void SetLineStyle(string id, byte[] color, float width)
		{
			if (this.styles.ContainsKey(id))
				return;

			var style = new StyleType();
			style.id = id;
			style.LineStyle = new LineStyleType();

			style.LineStyle.color = color;
			style.LineStyle.width = width;

			this.styles.Add(id, style);
		}

		/// <summary>
		/// 设置面样式。
		/// </summary>
		/// <param name="id">面ID。</param>
		/// <param name="color">面颜色。</param>
		/// <param name="fill">是否填充。</param>
		/// <param name="outline">是否有边框。</param>
		public void SetPolygonStyle(string id, byte[] color, bool fill, bool outline)
		{
			if (this.styles.ContainsKey(id))
				return;

			var style = new StyleType();
			style.id = id;
			style.PolyStyle = new PolyStyleType();

			style.PolyStyle.color = color;
			style.PolyStyle.fill = fill;
			style.PolyStyle.outline = outline;

			this.styles.Add(id, style);
		}

		private void CreateStyles(FeatureType kmlFeature)
		{
			// Takes a snapshot of the styles registered so far; with none, Items stays unset and
			// no style elements are written.
			if (this.styles.Count > 0)
			{
				var count = 0;
				kmlFeature.Items = new StyleSelectorType[styles.Count];
				foreach (var style in this.styles.Values)
					kmlFeature.Items[count++] = style;
			}
		}

		/// <summary>
		/// 生成地图数据
		/// </summary>
		public override object BuildMap(string name, int size, bool hasLayers)
		{
			var kmlMap = new DocumentType();
			kmlMap.name = name;
			// Size is the number of child slots; with zero, Items1 stays null and no child can
			// later be attached to this Document.
			if (size > 0)
				kmlMap.Items1 = new FeatureType[size];

			// Styles must be registered before this call, because any added later never reach the
			// Document.
			this.CreateStyles(kmlMap);

			// A second BuildMap call replaces the previous Document as the root's only feature.
			this.AttachFeature(kmlContent, 0, kmlMap);

			return kmlMap;
		}

		/// <summary>
		/// 生成图层数据
		/// </summary>
		public override object BuildLayer(object owner, int index, string name, string folder, int size)
		{
			var kmlLayer = new FolderType();
			kmlLayer.name = name;
			if (size > 0)
				kmlLayer.Items1 = new FeatureType[size];

			// Index must be below the size the owner was built with, or the assignment into the
			// owner's array fails.
			this.AttachFeature(owner, index, kmlLayer);

			return kmlLayer;
		}

		/// <summary>
		/// 生成点数据
		/// </summary>
		public override object BuildPoint(object owner, int index, Feature point)
		{
			var kmlPoint = new PointType();
			kmlPoint.coordinates = this.GetCoordinates(point.Geometry);

			return this.BuildPlacemark(owner, index, point, kmlPoint);
		}

		/// <summary>
		/// 生成线数据
		/// </summary>
		public override object BuildLine(object owner, int index, Feature line)
		{
			var kmlLine = new LineStringType();
			kmlLine.coordinates = this.GetCoordinates(line.Geometry);

			return this.BuildPlacemark(owner, index, line, kmlLine);
		}

		/// <summary>
		/// 生成面数据
		/// </summary>
		public override object BuildArea(object owner, int index, Feature area)
		{
			var kmlPolygon = new PolygonType();
			kmlPolygon.outerBoundaryIs = new boundaryType();

			var kmlLinearRing = new LinearRingType();
			// The feature's vertex list becomes the outer ring as given; no inner boundary is ever
			// added.
			kmlLinearRing.coordinates = this.GetCoordinates(area.Geometry);

			kmlPolygon.outerBoundaryIs.LinearRing = kmlLinearRing;

			return this.BuildPlacemark(owner, index, area, kmlPolygon);
		}

		private string GetCoordinates(Geometry geometry)
		{
			var builder = new StringBuilder();
			// Each vertex becomes "x,y,z " or "x,y ", so vertices are separated by spaces and the
			// text ends with one, e.g. (116.4, 39.9) gives "116.4,39.9 " with a '.' decimal point
			// in every culture.
			for (var i = 0; i < geometry.Length; i++)
				if (geometry[i].Dimension == 3)
					builder.Append(string.Format(NumberFormatInfo.InvariantInfo, "{0},{1},{2} ",
						geometry[i].X, geometry[i].Y, geometry[i].Z));
				else
					builder.Append(string.Format(NumberFormatInfo.InvariantInfo, "{0},{1} ",
						geometry[i].X, geometry[i].Y));

			return builder.ToString();
		}

		private string GetAttributes(Feature feature)
		{
			// Without attributes the description is empty; with an empty attribute list it is
			// still an empty table.
			if (feature.CustomAttributes == null)
				return "";

			var builder = new StringBuilder();
			builder.Append("<table>");

			foreach (var attribute in feature.CustomAttributes)
				if (attribute.HasValue)
					builder.AppendFormat("<tr><th>{0}</th><td>{1}</td></tr>",
						WebUtility.HtmlEncode(attribute.Name), WebUtility.HtmlEncode(attribute.ToString()));

			builder.Append("</table>");

			return builder.ToString();
		}

		private object BuildPlacemark(object owner, int index, Feature feature, GeometryType kmlGeometry)
		{
			var kmlPlacemark = new PlacemarkType();
			kmlPlacemark.name = feature.Name;
			// Points at a style id defined in the Document, so feature.Style should match an id
			// passed to one of the Set…Style methods.
			kmlPlacemark.styleUrl = "#" + feature.Style;
			kmlPlacemark.htmlDescription = this.GetAttributes(feature);
			kmlPlacemark.Item1 = kmlGeometry;

			this.AttachFeature(owner, index, kmlPlacemark);

			return kmlPlacemark;
		}

		private void AttachFeature(object owner, int index, FeatureType kmlFeature)
		{
			// An owner of any other type is silently not attached, though the caller still returns
			// the new feature.
			if (owner is KmlType)
			{
				var kmlParent = owner as KmlType;
				kmlParent.Item = kmlFeature;
				return;
			}

			if (owner is DocumentType)
			{
				var kmlParent = owner as DocumentType;
				kmlParent.Items1[index] = kmlFeature;
				return;
			}

			if (owner is FolderType)
			{
				var kmlParent = owner as FolderType;
				kmlParent.Items1[index] = kmlFeature;
				return;
			}
		}
	}
}
