/*
 * Defines the contract for a store of vector features, reached by record index: each feature has
 * point or line geometry and an attribute record. The contract also covers creating or opening the
 * store, reading its bounds and feature count, and describing its attribute schema. Coordinates,
 * bounds and attribute names come back through ref parameters, and most getters and setters return
 * a bool.
 */
using System;

namespace MapData
{
    /// <summary>
    /// Provides interface for a generic collection of vector data (e.g. a shapefile)
    /// </summary>
    public interface VectorStorage
    {
        string GetFilePath();

        /// <summary>
        /// Unlike Open, creation takes the geometry type and dimension up front.
        /// </summary>
        bool Create(GeometryType type, MapData.Dimension dm);
        bool Open();

        GeometryType GetGeometryType();

        void GetBounds(ref MapRectangle rect);  // Gets geometry bounds
        int GetFeatureCount();                  // Gets number of records

        bool GetPoint(int index, ref MapPoint point);
        bool GetPoint(int index, ref double x, ref double y);
        /// <summary>
        /// This overload adds z beside the x and y of the two-coordinate form.
        /// </summary>
        bool GetPoint(int index, ref double x, ref double y, ref double z);

        bool SetPoint(int index, MapPoint point);
        bool SetPoint(int index, double x, double y);
        bool SetPoint(int index, double x, double y, double z);

        /// <summary>
        /// The Line is passed without ref, so the caller supplies the instance, which NewLine can
        /// provide.
        /// </summary>
        bool GetLine(int index, Line line);
        bool SetLine(int index, Line line);
        Line NewLine(); 

        bool AddPoint(double x, double y, AttributeCollection attributes);   // Adds new point
        bool AddPoint(double x, double y, double z, AttributeCollection attributes);

        bool AddLine(Line line, AttributeCollection attributes);

        int GetAttributeCount();
        AttributeType GetAttributeType(int index);
        void GetAttributeName(int index, ref string name, int size);

        /// <summary>
        /// Here the type is an int, while GetAttributeType reports an AttributeType.
        /// </summary>
        bool AddAttribute(int type, string name, int width, int precision);
        bool AddAttribute(int type, string name, int width);

        int GetAttributeMaxTextLength(int index);
        void GetAttributeMinMaxValues(int index, ref double minValue, ref double maxValue);
        int GetAttributePrecision(int index);

        bool GetAttributes(int index, ref AttributeCollection attributes);     // Record index is zero-based
        bool SetAttributes(int index, AttributeCollection attributes); 
        
        /// <summary>
        /// Returns a Converter delegate that turns an attribute value object into a string for the
        /// attribute at that index.
        /// </summary>
        Converter<object, string> GetAttributeValueFormatter(int index);

        // Queries
        object GetFeature(int index);
        string GetFeatureLabel(int index);
        void QueryData();
        bool HasKnownDimension();
        MapData.Dimension GetDimension();

        bool CreateSimilar(VectorStorage other);
    }
}
