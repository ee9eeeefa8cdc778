namespace ZendaTia.webupgrade.obranex.com {
    using System.Diagnostics;
    using System.Web.Services;
    using System.ComponentModel;
    using System.Web.Services.Protocols;
    using System;
    using System.Xml.Serialization;
    
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("SharpDevelop", "4.1.0.7794-beta-b0b8c13c")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Web.Services.WebServiceBindingAttribute(Name="upgrade_wsSoap", Namespace="http://tempuri.org/")]
    public class upgrade_ws : System.Web.Services.Protocols.SoapHttpClientProtocol {
        
        /// <remarks/>
        public upgrade_ws() {
            this.Url = "http://localhost:8080/upgrade_ws.asmx";
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/is_upgradeable", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public UpgradableResult is_upgradeable(string part_number, int serial_number, string hardware_version, string boot_loader_version, string app_version) {
            object[] results = this.Invoke("is_upgradeable", new object[] {
                        part_number,
                        serial_number,
                        hardware_version,
                        boot_loader_version,
                        app_version});
            return ((UpgradableResult)(results[0]));
        }
        
        /// <remarks/>
        public System.IAsyncResult Beginis_upgradeable(string part_number, int serial_number, string hardware_version, string boot_loader_version, string app_version, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("is_upgradeable", new object[] {
                        part_number,
                        serial_number,
                        hardware_version,
                        boot_loader_version,
                        app_version}, callback, asyncState);
        }
        
        /// <remarks/>
        public UpgradableResult Endis_upgradeable(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((UpgradableResult)(results[0]));
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/fetch_upgrade", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public UpgradableResult fetch_upgrade(string part_number, int serial_number, string hardware_version, string boot_loader_version, string app_version) {
            object[] results = this.Invoke("fetch_upgrade", new object[] {
                        part_number,
                        serial_number,
                        hardware_version,
                        boot_loader_version,
                        app_version});
            return ((UpgradableResult)(results[0]));
        }
        
        /// <remarks/>
        public System.IAsyncResult Beginfetch_upgrade(string part_number, int serial_number, string hardware_version, string boot_loader_version, string app_version, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("fetch_upgrade", new object[] {
                        part_number,
                        serial_number,
                        hardware_version,
                        boot_loader_version,
                        app_version}, callback, asyncState);
        }
        
        /// <remarks/>
        public UpgradableResult Endfetch_upgrade(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((UpgradableResult)(results[0]));
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/get_server_time", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string get_server_time() {
            object[] results = this.Invoke("get_server_time", new object[0]);
            return ((string)(results[0]));
        }
        
        /// <remarks/>
        public System.IAsyncResult Beginget_server_time(System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("get_server_time", new object[0], callback, asyncState);
        }
        
        /// <remarks/>
        public string Endget_server_time(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((string)(results[0]));
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("SharpDevelop", "4.1.0.7794-beta-b0b8c13c")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://tempuri.org/")]
    public class UpgradableResult {
        
        /// <remarks/>
        public bool upgradeable;
        
        /// <remarks/>
        public ulong rule_id;
        
        /// <remarks/>
        public string reason;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(DataType="base64Binary")]
        public byte[] data;
        
        /// <remarks/>
        public string available_app_version;
    }
}
