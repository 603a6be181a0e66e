namespace Kml.Data {
    using System.Xml.Serialization;
    
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.42")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://earth.google.com/kml/2.1")]
    [System.Xml.Serialization.XmlRootAttribute("kml", Namespace="http://earth.google.com/kml/2.1", IsNullable=false)]
    public class KmlType {
        
        private NetworkLinkControlType networkLinkControlField;
        
        private FeatureType itemField;
                
        /// <remarks/>
        public NetworkLinkControlType NetworkLinkControl {
            get {
                return this.networkLinkControlField;
            }
            set {
                this.networkLinkControlField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("ScreenOverlay", typeof(ScreenOverlayType))]
        [System.Xml.Serialization.XmlElementAttribute("Document", typeof(DocumentType))]
        [System.Xml.Serialization.XmlElementAttribute("Folder", typeof(FolderType))]
        [System.Xml.Serialization.XmlElementAttribute("GroundOverlay", typeof(GroundOverlayType))]
        [System.Xml.Serialization.XmlElementAttribute("NetworkLink", typeof(NetworkLinkType))]
        [System.Xml.Serialization.XmlElementAttribute("Placemark", typeof(PlacemarkType))]
        public FeatureType Item {
            get {
                return this.itemField;
            }
            set {
                this.itemField = value;
            }
        }
    }
}
