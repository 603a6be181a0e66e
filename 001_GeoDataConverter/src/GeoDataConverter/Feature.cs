using System.Collections.Generic;

namespace GeoDataConverter
{
	/// <summary>
	/// One map element: its name, style, geometry and attributes.
	/// </summary>
	public class Feature
	{
		public string Name { get; set; }
		public string Style { get; set; }
		public Geometry Geometry { get; set; }
		public KnownAttributeSet KnownAttributes { get; set; }

		/// <summary>
		/// Null unless the caller sets it.
		/// </summary>
		public List<CustomAttribute> CustomAttributes { get; set; }
	}

	/// <summary>
	/// A named attribute of the caller's; a null Value has no value.
	/// </summary>
	public class CustomAttribute
	{
		public CustomAttribute(string name, object value)
		{
			Name = name;
			Value = value;
		}

		public string Name { get; set; }
		public object Value { get; set; }
		public bool HasValue { get { return Value != null; } }

		public override string ToString()
		{
			return HasValue ? Value.ToString() : string.Empty;
		}
	}
}
