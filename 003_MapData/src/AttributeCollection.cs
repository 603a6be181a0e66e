/*
 * Keeps one feature's attribute values in a dictionary keyed by attribute index; each Set stores
 * or replaces the value at its index, whatever kind it held before.
 */
using System;
using System.Collections.Generic;

namespace MapData
{
    /// <summary>
    /// Attribute values of one feature by attribute index. A value never set reads as empty text,
    /// 0, false or DateTime(1, 1, 1).
    /// </summary>
    public class AttributeCollection
    {
        private Dictionary<int, object> values = new Dictionary<int, object>();

        private T Get<T>(int index, T empty)
        {
            object value;
            // The is check turns a wrong-kind read into the empty value: after SetNumber(2, 5.0),
            // IsTrue(2) is false and GetDate(2) is DateTime(1, 1, 1).
            return values.TryGetValue(index, out value) && value is T ? (T)value : empty;
        }

        public void SetText(int index, string value) { values[index] = value; }
        public string GetText(int index) { return Get(index, ""); }
        public void SetNumber(int index, double value) { values[index] = value; }
        public double GetNumber(int index) { return Get(index, 0.0); }
        public void SetTrue(int index, bool value) { values[index] = value; }
        public bool IsTrue(int index) { return Get(index, false); }
        public void SetDate(int index, DateTime value) { values[index] = value; }
        public DateTime GetDate(int index) { return Get(index, new DateTime(1, 1, 1)); }
    }
}
