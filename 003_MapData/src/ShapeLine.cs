/*
 * Adapts a ShpDbfProxy CPolyLine to the Line type by forwarding each call to the wrapped object.
 * The shape type is fixed once, at construction, from the geometry type and dimension, with no
 * measurement value.
 */
using System;
using ShpDbfProxy;

namespace MapData
{
    /// <summary>
    /// A 2D polyline derived from an ShpLib line (PolyLine)
    /// </summary>
    class ShapeLine: Line
    {
        protected CPolyLine polyLine;
       
        public ShapeLine(GeometryType type, Dimension dim)
        {
            // With withMeasurement false, GetShpFileType gives PolyLine for a two-dimensional
            // line, PolyLineH for a three-dimensional one and NullShape for other types; the enum
            // reaches CPolyLine as its int value.
            polyLine = new CPolyLine((int)TypeTrait.GetShpFileType(type, dim, false));
        }

        public void GetBounds(ref MapRectangle rect)
        {
            // Indices 0 to 3 are read in the order XMin, YMin, XMax, YMax, overwriting each field
            // of the caller's rectangle.
            rect.XMin = polyLine.GetBounds(0);
            rect.YMin = polyLine.GetBounds(1);
            rect.XMax = polyLine.GetBounds(2);
            rect.YMax = polyLine.GetBounds(3);
        }

        public int GetPointCount()
        {
            return polyLine.GetPointCount();
        }

        public int GetPartCount()
        {
            return polyLine.GetPartCount();
        }

        /// <summary>
        /// begin and end receive the point index range of the part at index, for use with GetPoint.
        /// </summary>
        public void GetPartIndexes(int index, ref int begin, ref int end)
        {
            polyLine.GetPartIndexes(index, ref begin, ref end);
        }

        public bool GetPoint(int index, ref MapPoint point)
        {
            // Only x and y go into the MapPoint fields; the result is true whatever the wrapped
            // call does, so it says nothing about success.
            polyLine.GetPoint(index, ref point.x, ref point.y);
            return true;
        }

        public bool GetPoint(int index, ref double x, ref double y)
        {
            polyLine.GetPoint(index, ref x, ref y);
            return true;
        }

        public bool GetPoint(int index, ref double x, ref double y, ref double z)
        {
            polyLine.GetPoint(index, ref x, ref y, ref z);
            return true;
        }

        public bool SetPoint(int index, double x, double y)
        {
            polyLine.SetPoint(index,x,y);
            return true;
        }

        public bool SetPoint(int index, double x, double y, double z)
        {
            polyLine.SetPoint(index, x, y, z);
            return true;
        }

        public int AddPoint(double x, double y)
        {
            return polyLine.AddPoint(x, y);
        }

        public int AddPoint(double x, double y, double z)
        {
            return polyLine.AddPoint(x, y, z);
        }

        public bool Save(string filePath)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        public bool Load(string filePath)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        /// <summary>
        /// Exposes the wrapped polyline field for operations this class doesn't forward.
        /// </summary>
        public CPolyLine Polyline
        {
            get { return this.polyLine; }
        }

    }
}
