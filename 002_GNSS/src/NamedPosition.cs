using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using System.IO;


namespace GNSS
{
    /// <summary>
    /// Named position
    /// </summary>
    public class NamedPosition
    {
        public String name;
        public Position position;

        public NamedPosition()
        {
            this.name = "";
            this.position = Position.UnknownPosition;
        }
        public NamedPosition(String name, Position position)
        {
            this.name = name;
            this.position = position;
        }

        public NamedPosition(String name, double x, double y, double z)
        {
            this.name = name;
            // Position is a struct, so its fields can be set directly on the default (0, 0, 0)
            // value.
            this.position.x = x;
            this.position.y = y;
            this.position.z = z;
        }
    }

    /// <summary>
    /// A list of known stations
    /// </summary>
    public class NamedPositionList : List<NamedPosition>
    {

        /// <summary>
        /// Searches for a name and returns the position of the station in ECEF
        /// </summary>
        /// <param name="name">name of station</param>
        /// <returns>position in ECEF</returns>
        public NamedPosition Find(String name)
        {
            // The match ignores case through ToLower and returns the first station found. It
            // returns null if there is none, and it throws if name is null.
            String s = name.ToLower();
            foreach (NamedPosition p in this)
            {
                if(p.name.ToLower() == s)
                    return p;
            }
            return null;
        }

        /// <summary>
        /// Loads the list from a xml file
        /// </summary>
        public Boolean Load(String xmlFilePath)
        {
            // The list is cleared first, so a failed load leaves it empty and returns false.
            this.Clear();
            try
            {
                XmlSerializer serializer = new XmlSerializer(this.GetType());

                NamedPositionList list;
                using (StreamReader reader = new StreamReader(xmlFilePath))
                {
                    // A new list is deserialized and its items are copied in, because the
                    // serializer cannot fill this instance.
                    list = (NamedPositionList)serializer.Deserialize(reader);
                }
                foreach (NamedPosition np in list)
                {
                    this.Add(np);
                }
                return true;
            }
            catch
            {
                return false;
            }        
        }

        /// <summary>
        /// Saves the list into a xml file
        /// </summary>
        public Boolean Save(String xmlFilePath)
        {
            try
            {
                // Any failure, such as an unwritable path, is reported as false instead of
                // throwing.
                XmlSerializer serializer = new XmlSerializer(this.GetType());

                using (StreamWriter writer = new StreamWriter(xmlFilePath))
                    serializer.Serialize(writer, this);
                return true;
            }
            catch
            {
                return false;
            }
        }
    }
}
