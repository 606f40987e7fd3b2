using System.IO;
using System.Xml.Serialization;

namespace sydeTro.RevitPlugin.Model.Odthx
{
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.81.0")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true, Namespace = "http://www.opendthx.org/open-dthx")]
    [System.Xml.Serialization.XmlRootAttribute(Namespace = "http://www.opendthx.org/open-dthx", IsNullable = false)]
    public class opendthx
    {
        [System.Xml.Serialization.XmlArrayItemAttribute("entity", IsNullable = false)]
        public EntityType[] entities { get; set; }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.81.0")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://www.opendthx.org/open-dthx")]
    public class EntityType
    {
        [System.Xml.Serialization.XmlArrayItemAttribute("class", IsNullable = false)]
        public EntityTypeClass[] classes { get; set; }

        [System.Xml.Serialization.XmlArrayItemAttribute("property", IsNullable = false)]
        public PropertyType[] properties { get; set; }

        [System.Xml.Serialization.XmlArrayItemAttribute("relation", IsNullable = false)]
        public RelationType[] relations { get; set; }

        [System.Xml.Serialization.XmlArrayItemAttribute("media", IsNullable = false)]
        public MediaType[] medias { get; set; }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string id { get; set; }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.81.0")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true, Namespace = "http://www.opendthx.org/open-dthx")]
    public class EntityTypeClass
    {
        [System.Xml.Serialization.XmlTextAttribute()]
        public string Value { get; set; }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.81.0")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://www.opendthx.org/open-dthx")]
    public class PropertyType
    {
        /// <summary>
        /// Holds either the plain value (a string) or a PropertyTypeText.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute("value", typeof(string))]
        [System.Xml.Serialization.XmlElementAttribute("text", typeof(PropertyTypeText))]
        public object[] Items { get; set; }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string key { get; set; }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string name { get; set; }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string type { get; set; }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string unit { get; set; }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public PropertyTypeInheritance inheritance { get; set; }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool inheritanceSpecified { get; set; }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.81.0")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true, Namespace = "http://www.opendthx.org/open-dthx")]
    public class PropertyTypeText
    {
        [System.Xml.Serialization.XmlTextAttribute()]
        public string Value { get; set; }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.81.0")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://www.opendthx.org/open-dthx")]
    public class RelationType
    {
        [System.Xml.Serialization.XmlAttributeAttribute("ref")]
        public string Ref { get; set; }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public RelationTypeType type { get; set; }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool typeSpecified { get; set; }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.81.0")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://www.opendthx.org/open-dthx")]
    public class MediaType
    {
        [System.Xml.Serialization.XmlAttributeAttribute("type")]
        public string Type { get; set; }

        [System.Xml.Serialization.XmlAttributeAttribute("name")]
        public string Name { get; set; }

        [System.Xml.Serialization.XmlAttributeAttribute("format")]
        public string Format { get; set; }

        [System.Xml.Serialization.XmlTextAttribute()]
        public string Value { get; set; }
    }

    public static class OdthxSerialization
    {
        private static readonly XmlSerializer serializer = new XmlSerializer(typeof(opendthx));

        public static opendthx LoadOdthx(Stream xml)
        {
            return (opendthx)serializer.Deserialize(xml);
        }
    }
}
