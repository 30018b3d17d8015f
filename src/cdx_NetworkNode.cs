using System.Web.Services;
using System.Web.Services.Protocols;
using System.Xml.Serialization;

/// <summary>
/// SoapInclude registers cdxDocument with the SOAP serializer, so the arrays of it in Submit,
/// Notify and Download can be encoded.
/// </summary>
[WebServiceBindingAttribute(Name="NetworkNodeBinding", Namespace="http://www.neien.org/schema/v0.9/cdx.wsdl")]
[System.Xml.Serialization.SoapIncludeAttribute(typeof(cdxDocument))]
public abstract class NetworkNode : System.Web.Services.WebService {
    [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://www.neien.org/schema/v0.9/cdx.xsd", ResponseNamespace="http://www.neien.org/schema/v0.9/cdx.xsd")]
    [WebMethod]
    [return: System.Xml.Serialization.SoapElementAttribute("return")]
    public abstract string Authenticate(string uid, string cred, string authMethod);
    
    /// <summary>
    /// Query carries a user name and password beside the token, so a caller passes both kinds of
    /// credential in one call.
    /// </summary>
    [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://www.neien.org/schema/v0.9/cdx.xsd", ResponseNamespace="http://www.neien.org/schema/v0.9/cdx.xsd")]
    [WebMethod]
    [return: System.Xml.Serialization.SoapElementAttribute("return")]
    public abstract string Query(string authToken, string source, string request, string[] parameters, string uname, string pass);
    
    [WebMethod]
    [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://www.neien.org/schema/v0.9/cdx.xsd", ResponseNamespace="http://www.neien.org/schema/v0.9/cdx.xsd")]
    [return: System.Xml.Serialization.SoapElementAttribute("return")]
    public abstract string Submit(string authToken, DataFlow dataflow, cdxDocument[] documents);
    
    [WebMethod]
    [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://www.neien.org/schema/v0.9/cdx.xsd", ResponseNamespace="http://www.neien.org/schema/v0.9/cdx.xsd")]
    [return: System.Xml.Serialization.SoapElementAttribute("return")]
    public abstract string GetStatus(string authToken, string transid);
    
    [WebMethod]
    [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://www.neien.org/schema/v0.9/cdx.xsd", ResponseNamespace="http://www.neien.org/schema/v0.9/cdx.xsd")]
    [return: System.Xml.Serialization.SoapElementAttribute("return")]
    public abstract string Notify(string authToken, DataFlow dataflow, cdxDocument[] documents);
    
    /// <summary>
    /// Download has no return element. The documents come back through the ref array, which the
    /// caller passes in and reads after the call.
    /// </summary>
    [WebMethod]
    [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://www.neien.org/schema/v0.9/cdx.xsd", ResponseNamespace="http://www.neien.org/schema/v0.9/cdx.xsd")]
    public abstract void Download(string authToken, string transid, ref cdxDocument[] documents, DataFlow dataflow);
    
    /// <summary>
    /// Execute takes the same arguments, in the same order, as Query.
    /// </summary>
    [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://www.neien.org/schema/v0.9/cdx.xsd", ResponseNamespace="http://www.neien.org/schema/v0.9/cdx.xsd")]
    [WebMethod]
    [return: System.Xml.Serialization.SoapElementAttribute("return")]
    public abstract string Execute(string authToken, string source, string request, string[] parameters, string uname, string pass);
    
    [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://www.neien.org/schema/v0.9/cdx.xsd", ResponseNamespace="http://www.neien.org/schema/v0.9/cdx.xsd")]
    [WebMethod]
    [return: System.Xml.Serialization.SoapElementAttribute("return")]
    public abstract string NodePing (string Hello);
    
    /// <summary>
    /// Unlike the other methods, GetServices returns a string array and takes a ServiceType rather
    /// than a string.
    /// </summary>
    [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://www.neien.org/schema/v0.9/cdx.xsd", ResponseNamespace="http://www.neien.org/schema/v0.9/cdx.xsd")]
    [WebMethod]
    [return: System.Xml.Serialization.SoapElementAttribute("return")]
    public abstract string[] GetServices(string authToken, ServiceType serviceType);
}

/// <summary>
/// Has the same shape as NodeDocument in cdx_v10, but it is typed by DocumentType rather than a
/// string and is mapped to the v0.9 namespace.
/// </summary>
[System.Xml.Serialization.SoapTypeAttribute("cdxDocument", "http://www.neien.org/schema/v0.9/cdx.xsd")]
public class cdxDocument {
    public string name;
    public DocumentType type;
    
    /// <summary>
    /// Encoded as base64 text inside the SOAP body, so raw bytes need no escaping.
    /// </summary>
    [System.Xml.Serialization.SoapElementAttribute(DataType="base64Binary")]
    public byte[] content;
}
