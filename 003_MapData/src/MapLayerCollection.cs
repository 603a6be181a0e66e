/*
 * Keeps map layers in a list ordered by data type. Add and Sort rely on MapLayer.CompareTo, which
 * compares DataType values, so vector layers sit before raster layers.
 */
using System;
using System.Collections;

namespace MapData
{
	/// <summary>
	/// Summary description for MapLayerCollection.
	/// </summary>
	public class MapLayerCollection : CollectionBase
	{
		#region Collection methods
        public void Add( MapLayer layer )
		{
            for (int index = 0; index < Count; index++)
            {
                // The layer goes before the first one that sorts strictly later, so layers of the
                // same type keep arrival order; adding a vector to [vector, raster] puts it at
                // index 1.
                if (layer.CompareTo(this[index]) < 0)
                {
                    List.Insert(index, layer);
                    return;
                }
            }
            List.Add(layer);
		}

        public void Insert( MapLayer before, MapLayer layer )
		{
			for ( int index = 0 ; index < Count; index++ )
			{
				// The match is by reference, and the layer goes at that position whatever its
				// type.
				if ( before == this[index] )
				{
                    List.Insert(index, layer);
					return;
				}
			}
            // If before isn't in the list, the layer falls back to the ordered Add.
            Add(layer);
		}

        public void Remove( MapLayer layer )
		{
            List.Remove(layer);
		}

        public MapLayer this[ int index ]
		{
            get { return (MapLayer)List[index]; } 
		}

        public int IndexOf( MapLayer layer )
        {
            return this.List.IndexOf(layer);
        }

        #endregion

        public void Sort()
        {
            // ArrayList.Sort calls each layer's CompareTo, so types are regrouped, but order
            // within one type may change.
            InnerList.Sort();
        }
	}
}
