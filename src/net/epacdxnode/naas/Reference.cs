/*
 * Holds two SOAP client proxies for the same network security service: one is built on the WSE
 * WebServicesClientProtocol and one on the plain SoapHttpClientProtocol. Both offer Authenticate,
 * CentralAuth and Validate, each as a blocking call and as a Begin/End pair for asynchronous use.
 * Every call packs its arguments, in declared order, into an object array for Invoke or
 * BeginInvoke, and the first element of the result array is the string answer. Both proxies read
 * their endpoint from the same app setting.
 */
namespace rallemex.net.epacdxnode.naas {
    using System;
    using System.Web.Services;
    using System.Diagnostics;
    using Microsoft.Web.Services;
    using System.ComponentModel;
    using System.Web.Services.Protocols;
    using System.Xml.Serialization;

    /// <summary>
    /// DebuggerStepThrough makes the debugger step over these members. The code designer category
    /// makes the class open as code rather than in a designer.
    /// </summary>
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Web.Services.WebServiceBindingAttribute(Name="NetworkSecurityBinding", Namespace="http://neien.org/schema/cdxSecurity.wsdl")]
    public class cdxSecurityWse : Microsoft.Web.Services.WebServicesClientProtocol {
        
        /// <summary>
        /// The endpoint comes from the app setting rallemex.net.epacdxnode.naas.cdxSecurity where one
        /// is set, else it is the fixed address; set Url on the instance to reach another server.
        /// </summary>
        public cdxSecurityWse() {
            // Only a null setting selects the fixed address. An empty setting would be used as the
            // Url as it is.
            string urlSetting = System.Configuration.ConfigurationSettings.AppSettings["rallemex.net.epacdxnode.naas.cdxSecurity"];
            if ((urlSetting != null)) {
                this.Url = urlSetting;
            }
            else {
                this.Url = "https://naas.epacdxnode.net/xml/auth.wsdl";
            }
        }
        
        /// <summary>
        /// The returned value is the token from the authToken element of the response. A SOAP fault
        /// from the server surfaces as a SoapException thrown by Invoke.
        /// </summary>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://neien.org/schema/cdxSecurity.xsd", ResponseNamespace="http://neien.org/schema/cdxSecurity.xsd")]
        [return: System.Xml.Serialization.SoapElementAttribute("authToken")]
        public string Authenticate(string userId, string credential, AuthMethod authenticationMethod) {
            // The method name given to Invoke selects the operation, and the array order must
            // match the parameter order of the service's message.
            object[] results = this.Invoke("Authenticate", new object[] {
                        userId,
                        credential,
                        authenticationMethod});
            // results[0] holds the single return part of the response, cast to a string.
            return ((string)(results[0]));
        }
        
        /// <summary>
        /// Starts the same call without waiting. callback runs when the reply arrives, and
        /// asyncState is handed back through the IAsyncResult.
        /// </summary>
        public System.IAsyncResult BeginAuthenticate(string userId, string credential, AuthMethod authenticationMethod, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("Authenticate", new object[] {
                        userId,
                        credential,
                        authenticationMethod}, callback, asyncState);
        }
        
        /// <summary>
        /// Pass the IAsyncResult from BeginAuthenticate. EndInvoke waits if the call has not
        /// finished and rethrows any fault the call produced.
        /// </summary>
        public string EndAuthenticate(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((string)(results[0]));
        }
        
        /// <summary>
        /// CentralAuth adds the client host to the Authenticate arguments and also returns the
        /// token from an authToken element.
        /// </summary>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://neien.org/schema/cdxSecurity.xsd", ResponseNamespace="http://neien.org/schema/cdxSecurity.xsd")]
        [return: System.Xml.Serialization.SoapElementAttribute("authToken")]
        public string CentralAuth(string uid, string cred, AuthMethod authMethod, string clientHost) {
            object[] results = this.Invoke("CentralAuth", new object[] {
                        uid,
                        cred,
                        authMethod,
                        clientHost});
            return ((string)(results[0]));
        }
        
        public System.IAsyncResult BeginCentralAuth(string uid, string cred, AuthMethod authMethod, string clientHost, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("CentralAuth", new object[] {
                        uid,
                        cred,
                        authMethod,
                        clientHost}, callback, asyncState);
        }
        
        /// <summary>
        /// Returns the token from the finished CentralAuth call that BeginCentralAuth started.
        /// </summary>
        public string EndCentralAuth(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((string)(results[0]));
        }
        
        /// <summary>
        /// Validate sends a token together with a resource URI and a client host. Its answer comes
        /// from a return element, not from authToken.
        /// </summary>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://neien.org/schema/cdxSecurity.xsd", ResponseNamespace="http://neien.org/schema/cdxSecurity.xsd")]
        [return: System.Xml.Serialization.SoapElementAttribute("return")]
        public string Validate(string authToken, string resourceURI, string clientHost) {
            object[] results = this.Invoke("Validate", new object[] {
                        authToken,
                        resourceURI,
                        clientHost});
            return ((string)(results[0]));
        }
        
        /// <summary>
        /// Begins Validate without blocking; EndValidate then returns its string.
        /// </summary>
        public System.IAsyncResult BeginValidate(string authToken, string resourceURI, string clientHost, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("Validate", new object[] {
                        authToken,
                        resourceURI,
                        clientHost}, callback, asyncState);
        }
        
        public string EndValidate(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((string)(results[0]));
        }
    }

    /// <summary>
    /// Offers the same operations, messages and endpoint as cdxSecurityWse, but without WSE, so it
    /// has no WSE request or response SOAP context.
    /// </summary>
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Web.Services.WebServiceBindingAttribute(Name = "NetworkSecurityBinding", Namespace = "http://neien.org/schema/cdxSecurity.wsdl")]
    public class cdxSecurity : System.Web.Services.Protocols.SoapHttpClientProtocol {

        /// <summary>
        /// Uses the same endpoint lookup and setting key as cdxSecurityWse, so one app setting
        /// moves both proxies.
        /// </summary>
        public cdxSecurity() {
            string urlSetting = System.Configuration.ConfigurationSettings.AppSettings["rallemex.net.epacdxnode.naas.cdxSecurity"];
            if ((urlSetting != null)) {
                this.Url = urlSetting;
            }
            else {
                this.Url = "https://naas.epacdxnode.net/xml/auth.wsdl";
            }
        }
        
        /// <summary>
        /// The synchronous Authenticate returns the authToken element of the reply as a string.
        /// </summary>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://neien.org/schema/cdxSecurity.xsd", ResponseNamespace="http://neien.org/schema/cdxSecurity.xsd")]
        [return: System.Xml.Serialization.SoapElementAttribute("authToken")]
        public string Authenticate(string userId, string credential, AuthMethod authenticationMethod) {
            object[] results = this.Invoke("Authenticate", new object[] {
                        userId,
                        credential,
                        authenticationMethod});
            return ((string)(results[0]));
        }
        
        /// <summary>
        /// Asynchronous start of Authenticate; finish it with EndAuthenticate on this same
        /// instance.
        /// </summary>
        public System.IAsyncResult BeginAuthenticate(string userId, string credential, AuthMethod authenticationMethod, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("Authenticate", new object[] {
                        userId,
                        credential,
                        authenticationMethod}, callback, asyncState);
        }
        
        public string EndAuthenticate(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((string)(results[0]));
        }
        
        /// <summary>
        /// CentralAuth passes uid, cred, authMethod and clientHost, in that order.
        /// </summary>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://neien.org/schema/cdxSecurity.xsd", ResponseNamespace="http://neien.org/schema/cdxSecurity.xsd")]
        [return: System.Xml.Serialization.SoapElementAttribute("authToken")]
        public string CentralAuth(string uid, string cred, AuthMethod authMethod, string clientHost) {
            object[] results = this.Invoke("CentralAuth", new object[] {
                        uid,
                        cred,
                        authMethod,
                        clientHost});
            return ((string)(results[0]));
        }
        
        public System.IAsyncResult BeginCentralAuth(string uid, string cred, AuthMethod authMethod, string clientHost, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("CentralAuth", new object[] {
                        uid,
                        cred,
                        authMethod,
                        clientHost}, callback, asyncState);
        }
        
        public string EndCentralAuth(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((string)(results[0]));
        }
        
        /// <summary>
        /// Validate answers from the return element as a string.
        /// </summary>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://neien.org/schema/cdxSecurity.xsd", ResponseNamespace="http://neien.org/schema/cdxSecurity.xsd")]
        [return: System.Xml.Serialization.SoapElementAttribute("return")]
        public string Validate(string authToken, string resourceURI, string clientHost) {
            object[] results = this.Invoke("Validate", new object[] {
                        authToken,
                        resourceURI,
                        clientHost});
            return ((string)(results[0]));
        }
        
        public System.IAsyncResult BeginValidate(string authToken, string resourceURI, string clientHost, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("Validate", new object[] {
                        authToken,
                        resourceURI,
                        clientHost}, callback, asyncState);
        }
        
        /// <summary>
        /// EndValidate blocks until the Validate call started by BeginValidate completes.
        /// </summary>
        public string EndValidate(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((string)(results[0]));
        }
    }
}
