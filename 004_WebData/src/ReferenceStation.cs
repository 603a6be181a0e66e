/*
 * Wraps another reference station and forwards every property and GetPosition to it, so wrappers
 * can be stacked and a subclass can override the virtual GetPosition. Equals and GetHashCode also
 * defer to the wrapped station, so a wrapper matches what it wraps.
 */
using System;
using System.Collections.Generic;

using GNSS;

namespace WebData
{
	/// <summary>
	/// Summary description for ReferenceStation.
	/// </summary>
	public class ReferenceStation : IReferenceStation
	{
		/// <summary>
		/// The wrapped station; it may itself be a ReferenceStation, which is how chains of
		/// wrappers form.
		/// </summary>
		protected IReferenceStation component;

		/// <summary>
		/// Constructor.
		/// </summary>
		public ReferenceStation(IReferenceStation component)
		{
			this.component = component;
		}
		
		#region Properties

        /// <summary>
        /// Checks only the wrapped object, never this wrapper, and recurses while the wrapped
        /// object is another ReferenceStation; an interface type never matches, because GetType
        /// gives a concrete class and IsSubclassOf ignores interfaces.
        /// </summary>
        public IReferenceStation GetComponent(Type type)
        {
            if (component == null)
            {
                return null;
            }

            Type t = component.GetType();
            if (t == type || t.IsSubclassOf(type))
            {
                return component;
            }
            else if (component is ReferenceStation)
            {
                return ((ReferenceStation)component).GetComponent(type);
            }

            return null;
        }

        public string Name
        {
            get
            {
                return component.Name;
            }
            set
            {
                component.Name = value;
            }
        }

        public string Comment
        {
            get
            {
                return component.Comment;
            }
            set
            {
                component.Comment = value;
            }
        }

		public System.Double HeightToARP
		{
			get
			{
				return component.HeightToARP;
			}
			set
			{
				component.HeightToARP = value;
			}
		}

        public List<string> ServerNameList
        {
            get
            {
                return component.ServerNameList;
            }
            set
            {
                component.ServerNameList = value;
            }
        }

		#endregion

		/// <summary>
		/// Returns the position of the wrapped station.
		/// </summary>
		/// <returns></returns>
		public virtual Position GetPosition()
		{
			return component.GetPosition();
		}

		/// <summary>
		/// Overriden method equals.
		/// </summary>
		/// <param name="obj"></param>
		/// <returns></returns>
		public override bool Equals(object obj)
		{			
			// Peels one wrapper off the argument and retries; the fallback below does the same on
			// this side, so the innermost stations end up being compared.
			if (obj is ReferenceStation)
			{
                ReferenceStation st = (obj as ReferenceStation);
				return this.Equals(st.component);
			}
			
			return component.Equals(obj);
		}

        public override int GetHashCode()
        {
            return component.GetHashCode();
        }
	}
}
