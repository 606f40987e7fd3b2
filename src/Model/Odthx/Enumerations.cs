using System.Xml.Serialization;

namespace sydeTro.RevitPlugin.Model.Odthx
{
    public enum DatBIMvalueType
    {

        xtdReal = 1,

        xtdString = 2,

        xtdDate = 3,

        xtdBoolean = 4,

        xtdTime = 5,

        xtdDateTime = 6
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.81.0")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true, Namespace = "http://www.opendthx.org/open-dthx")]
    public enum PropertyTypeInheritance
    {
        inherited,

        overriden,

        none
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.81.0")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true, Namespace = "http://www.opendthx.org/open-dthx")]
    public enum RelationTypeType
    {
        includes,

        extends,

        replaces,
    }
}
