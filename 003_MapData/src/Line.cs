/*
 * Declares indexed point access in 2D and 3D overloads, appending, part ranges, bounds and file
 * save and load for a line or area.
 */
using System;

namespace MapData
{
    /// <summary>
    /// A line or area buffer, as VectorStorage.NewLine returns it.
    /// </summary>
    public interface Line
    {
        void GetBounds(ref MapRectangle rect);
        int GetPointCount();
        int GetPartCount();
        /// <summary>
        /// begin and end come back through ref, so callers must pass variables already assigned.
        /// </summary>
        void GetPartIndexes(int index, ref int begin, ref int end);
        bool GetPoint(int index, ref MapPoint point);
        bool GetPoint(int index, ref double x, ref double y);
        bool GetPoint(int index, ref double x, ref double y, ref double z);
        bool SetPoint(int index, double x, double y);
        bool SetPoint(int index, double x, double y, double z);
        int AddPoint(double x, double y);
        int AddPoint(double x, double y, double z);
        bool Save(string filePath);
        bool Load(string filePath);
    }
}
