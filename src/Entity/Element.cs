/*
 * Reads the definition of one node attribute from an XML element into string properties.
 */
using System;
using System.Xml.Linq;

namespace Easy.OPC.UA.Entity
{
    /// <summary>
    ///  节点的属性元素
    /// </summary>
    public class Element
    {
        public String Name { set; get; }
        public String Description { set; get; }
        public String DataType { set; get; }
        public String Writable { set; get; }
        public String Array { set; get; }
        public String DefaultValue { set; get; }


        /// <summary>
        /// Name, DataType, Writable and Array must be present, or reading Value on the missing
        /// attribute throws NullReferenceException. Description and DefaultValue fall back to the
        /// empty string. No value is parsed; all stay raw strings.
        /// </summary>
        public void LoadByXmlElement(XElement element)
        {
            Name = element.Attribute("Name").Value;
            Description = element.Attribute("Description") == null ? "": element.Attribute("Description").Value;
            DataType = element.Attribute("DataType").Value;
            Writable = element.Attribute("Writable").Value;
            Array = element.Attribute("Array").Value;
            DefaultValue = element.Attribute("DefaultValue")==null?"": element.Attribute("DefaultValue").Value;
        }
    }
}
