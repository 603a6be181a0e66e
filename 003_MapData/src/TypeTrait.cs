namespace MapData
{
    /// <summary>
    /// Translates mapping between OGR geometry types and Shpdbf entities
    /// </summary>
    class TypeTrait
    {
        /// <summary>
        /// Gets the ShpLib entity corresponding to an OGR geometry type
        /// </summary>
        /// <param name="type">geometry type</param>
        /// <param name="dm">dimension</param>
        /// <param name="withMeasurement">true if needs measurement value (M)</param>
        /// <returns>Shplib entity</returns>
        static public ShpDbfProxy.ShapefileTypeEnum GetShpFileType(GeometryType type, Dimension dm, bool withMeasurement)
        {
            switch (type)
            {
                case GeometryType.point:
                    // Three-dimensional types always map to the H variant and ignore
                    // withMeasurement.
                    if (dm == Dimension.two)
                    return withMeasurement ?
                        ShpDbfProxy.ShapefileTypeEnum.PointM : ShpDbfProxy.ShapefileTypeEnum.Point;
                else if (dm == Dimension.three)
                    return ShpDbfProxy.ShapefileTypeEnum.PointH;
                        // Unsupported dimensions fall out of the switch and yield NullShape.
                        break;
                case GeometryType.line:
                    if (dm == Dimension.two)
                    return withMeasurement ?
                        ShpDbfProxy.ShapefileTypeEnum.PolyLineM : ShpDbfProxy.ShapefileTypeEnum.PolyLine;
                else if (dm == Dimension.three)
                    return ShpDbfProxy.ShapefileTypeEnum.PolyLineH;
                    break;
                case GeometryType.area:
                    if (dm == Dimension.two)
                        return withMeasurement ?
                            ShpDbfProxy.ShapefileTypeEnum.PolygonM : ShpDbfProxy.ShapefileTypeEnum.Polygon;
                    else if (dm == Dimension.three)
                        return ShpDbfProxy.ShapefileTypeEnum.PolygonH;
                    break;
            }
            // NullShape is returned for unknown geometry types or dimensions. Callers passing it
            // to the proxy get a null-shape line.
            return ShpDbfProxy.ShapefileTypeEnum.NullShape;
        }

        /// <summary>
        /// Gets the geometry type corresponding to an ShpLib entity
        /// </summary>
        /// <param name="type">entity type</param>
        /// <returns>the OGR geometry type</returns>
        static public GeometryType GetGeometryType(ShpDbfProxy.ShapefileTypeEnum type)
        {
            switch (type)
            {
                case ShpDbfProxy.ShapefileTypeEnum.Point:
                case ShpDbfProxy.ShapefileTypeEnum.PointH:
                case ShpDbfProxy.ShapefileTypeEnum.PointM:
                    return GeometryType.point;
                
                case ShpDbfProxy.ShapefileTypeEnum.PolyLine:
                case ShpDbfProxy.ShapefileTypeEnum.PolyLineH:
                case ShpDbfProxy.ShapefileTypeEnum.PolyLineM:
                    return GeometryType.line;
                
                case ShpDbfProxy.ShapefileTypeEnum.Polygon:
                case ShpDbfProxy.ShapefileTypeEnum.PolygonH:
                case ShpDbfProxy.ShapefileTypeEnum.PolygonM:
                    return GeometryType.area;

                default:
                    break;

            }
            // Any type not listed, including NullShape and multipoint-like types, maps to unknown,
            // so IsSupported rejects it.
            return GeometryType.unknown;
        }

        /// <summary>
        /// True if the type is supported
        /// </summary>
        /// <param name="type">ShpLib entity</param>
        /// <returns>true if supported</returns>
        static public bool IsSupported(ShpDbfProxy.ShapefileTypeEnum type)
        {
            GeometryType gt = GetGeometryType(type);
            return gt != GeometryType.unknown;
        }
    }
}
