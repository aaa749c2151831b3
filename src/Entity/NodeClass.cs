/*
 * Holds a node class's name and description, read from XML; if either attribute is missing,
 * reading Value throws.
 */
using System;
using System.Xml.Linq;

namespace Easy.OPC.UA.Entity
{
    public class NodeClass
    {
        public String Name { set; get; }
        public String Description { set; get; }

        public void LoadByXmlElement(XElement element)
        {
            Name = element.Attribute("Name").Value;
            Description = element.Attribute("Description").Value;
        }

    }
}
