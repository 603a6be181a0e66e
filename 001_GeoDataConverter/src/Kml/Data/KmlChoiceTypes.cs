namespace Kml.Data {
    using System.Xml.Serialization;

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.42")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(IncludeInSchema=false, Namespace="http://earth.google.com/kml/2.1")]
    public enum Item1ChoiceType {
        
        /// <remarks/>
        Link,
        
        /// <remarks/>
        Url,
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.42")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(IncludeInSchema=false, Namespace="http://earth.google.com/kml/2.1")]
    public enum ItemChoiceType {
        
        /// <remarks/>
        bgColor,
        
        /// <remarks/>
        color,
    }
}
