/*
 * Serves the v1.0 network node web service. Each SOAP RPC method checks the caller's security
 * token through Security, hands the request to a helper class (Send, Retrieve, Database, Admin or
 * MapTransaction) and returns that helper's string or array. Failures leave as a SoapException
 * with a fault code: UnknownUser for a failed sign-in, TokenExpired for a rejected token,
 * TransactId for an unknown transaction, E_Query for any Query failure and the Server code for
 * other errors. Submit and Download share state through files on disk. Submit writes the first
 * DIME attachment under the transaction id it gets back, and Download later attaches that same
 * file to its response. Authenticate and NodePing run without a token.
 */
using System;
using System.ComponentModel;
using System.Web;
using System.Web.Services;
using System.Configuration;
using System.Web.Services.Protocols;
using System.IO;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using Microsoft.Web.Services;
using Microsoft.Web.Services.Dime;

namespace rallemex {
 /// <summary>
 /// The binding namespace is the v1.0 schema, while the service namespace is the node's own.
 /// SoapRpcService makes RPC encoding the default for every method.
 /// </summary>
 [WebServiceBindingAttribute(Name="NetworkNodeBinding", Namespace="http://www.ExchangeNetwork.net/schema/v1.0/cdx.wsdl")]
 [WebService (Description="Sample State Environmental Information Exchange Network Node", Namespace="http://node.example/rallemex/cdx_v10.wsdl")]
 [System.Xml.Serialization.SoapIncludeAttribute(typeof(NodeDocument))]
 [SoapRpcService]
  public class cdx_v10 : System.Web.Services.WebService {
    /// <summary>
    /// Designer container, disposed in Dispose when it is set.
    /// </summary>
    private System.ComponentModel.IContainer components = null;
    
    /// <summary>
    /// ASP.NET builds a new instance for each SOAP call, so no state survives between methods
    /// except the files that DocumentFile names.
    /// </summary>
    public cdx_v10() {
      InitializeComponent();
    }
    
    private void InitializeComponent() {
    }

    protected override void Dispose( bool disposing ) {
      if(disposing && components != null)
        {
          components.Dispose();
        }
       base.Dispose(disposing);        
    }

    [WebMethod(Description="Authenticates the web service consumer and returns a security token required for other operations")]
    [SoapRpcMethod(Action="http://node.example/rallemex/Authenticate", RequestNamespace="http://www.ExchangeNetwork.net/schema/v1.0/cdx.xsd", RequestElementName="Authenticate", ResponseNamespace="http://www.ExchangeNetwork.net/schema/v1.0/cdx.xsd", ResponseElementName="AuthenticateResponse")]
    [return: System.Xml.Serialization.SoapElementAttribute("return")]
    public string Authenticate(string userId, string credential, string authenticationMethod)
      {
        // This value is returned only when AuthorizeUser returns normally. Any exception it throws
        // becomes an UnknownUser fault that carries the same message.
        string tokenId = "";

        // Authenticate is the only method that asks Security to sign in a user. The others only
        // validate a token through authorize.
        Security security = new Security();
 
        try {
          tokenId = security.AuthorizeUser(userId, credential);
        }
        catch(Exception ex) {
          XmlQualifiedName faultCode = new XmlQualifiedName("UnknownUser");
          throw new SoapException(ex.Message, faultCode);
        }
 
        return tokenId;
      }

      [WebMethod(Description="Submit method allows a array of NodeDocument and associated DIME attachments to be uploaded to the Network Node")]
      [SoapRpcMethod(Action="http://node.example/rallemex/Submit", RequestNamespace="http://www.ExchangeNetwork.net/schema/v1.0/cdx.xsd", RequestElementName="Submit", ResponseNamespace="http://www.ExchangeNetwork.net/schema/v1.0/cdx.xsd", ResponseElementName="SubmitResponse")]
      [return: System.Xml.Serialization.SoapElementAttribute("return")]
      public string Submit(string securityToken, string transactionId, string dataflow, NodeDocument[] documents)
      {
        string xmlRtn = string.Empty;
        string userId = string.Empty;

        try  {
          // A null WSE request context is refused with an UnknownMethod fault before the token is
          // checked, because the attachments below are read from that context.
          if (HttpSoapContext.RequestContext == null)  {
            XmlQualifiedName faultCode = new XmlQualifiedName("UnknownMethod");
            throw new SoapException("Only SOAP Requests Are Permitt.", faultCode);
          }

          // The token is checked before anything is read. The userId taken from the token is then
          // passed to Send.Submit.
          if (authorize(securityToken, out userId))  {
            string payload = "";

            // The payload is the first DIME attachment, read whole as text. The documents array
            // itself is handed to Send.Submit unchanged.
            StreamReader reader = new StreamReader(HttpSoapContext.RequestContext.Attachments[0].Stream);
  
            payload = reader.ReadToEnd();
            // Closing the reader also closes the attachment stream it wraps.
            reader.Close();

            Send delivery = new Send();
            // The string that Send.Submit returns is both the response and the transaction id that
            // names the document file. The file can only be written after this call.
            xmlRtn = delivery.Submit(dataflow, userId, documents);

            // The payload is kept in the transaction's document file, where Download finds it.
            File.WriteAllText(DocumentFile(xmlRtn), payload);
          }
          else {
            XmlQualifiedName faultCode = new XmlQualifiedName("TokenExpired");
            throw new SoapException("Token Expired", faultCode);
          }
        }
        catch(SoapException)  {
          throw;
        }
        catch(Exception e)  {
          // Any other exception is rewrapped here, so the client sees the Server fault code with the
          // original message, while the UnknownMethod and TokenExpired faults above keep their codes.
          // The other token-checked methods work the same way, except Query.
          throw new SoapException(e.Message, SoapException.ServerFaultCode);
        }
        return xmlRtn;
      }

      [WebMethod (Description="GetStatus returns the status of a specific transaction id.")]
      [SoapRpcMethod(Action="http://node.example/rallemex/GetStatus", RequestNamespace="http://www.ExchangeNetwork.net/schema/v1.0/cdx.xsd", RequestElementName="GetStatus", ResponseNamespace="http://www.ExchangeNetwork.net/schema/v1.0/cdx.xsd", ResponseElementName="GetStatusResponse")]
      [return: System.Xml.Serialization.SoapElementAttribute("return")]
      public string GetStatus(string securityToken, string transactionId)
      {
        string xmlRtn = string.Empty;

        try  {
          // Only token validity is checked here, and the transaction id goes to Send.GetStatus as
          // given.
          if (authorize(securityToken)) {
            Send delivery = new Send();
            xmlRtn = delivery.GetStatus(transactionId);
            // An empty status string from Send.GetStatus is how an unknown transaction id shows
            // up, and it becomes a TransactId fault.
            if (xmlRtn.Length == 0) {
              XmlQualifiedName faultCode = new XmlQualifiedName("TransactId");
              throw new SoapException("Invalid Transaction Id", faultCode); 
            } 
          }
          else {
            XmlQualifiedName faultCode = new XmlQualifiedName("TokenExpired");
            throw new SoapException("Token Expired", faultCode);
          }
        }
        catch(SoapException)  {
          throw;
        }
        catch(Exception e)  {
          throw new SoapException(e.Message, SoapException.ServerFaultCode);
        }    
        return xmlRtn;
      }

      [WebMethod(Description="Post Event, Status, and Document Notifications to Network Node's transaction log")]
      [SoapRpcMethod(Action="http://node.example/rallemex/Notify", RequestNamespace="http://www.ExchangeNetwork.net/schema/v1.0/cdx.xsd", RequestElementName="Notify", ResponseNamespace="http://www.ExchangeNetwork.net/schema/v1.0/cdx.xsd", ResponseElementName="NotifyResponse")]
      [return: System.Xml.Serialization.SoapElementAttribute("return")]
      public string Notify(string securityToken, string nodeAddress, string dataflow, NodeDocument[] documents)
      {
        string xmlRtn = string.Empty;
        string userId = string.Empty;

        try  {
          if (authorize(securityToken, out userId))  {
            Retrieve delivery = new Retrieve();
            // The caller's node address, dataflow and documents pass straight to Retrieve.Notify,
            // together with the user id taken from the token.
            xmlRtn = delivery.Notify(nodeAddress, dataflow, userId, documents);
          }
          else {
            XmlQualifiedName faultCode = new XmlQualifiedName("TokenExpired");
            throw new SoapException("Token Expired", faultCode);
          }
        }
        catch(SoapException)  {
          throw;
        }
        catch(Exception e)  {
          throw new SoapException(e.Message, SoapException.ServerFaultCode); 
        }
        return xmlRtn;
      }

      /// <summary>
      /// Download puts nothing in the SOAP return itself. The document goes back as a DIME
      /// attachment, and documents comes back through the ref parameter.
      /// </summary>
      [SoapRpcMethod(Action="http://node.example/rallemex/Download", RequestNamespace="http://www.ExchangeNetwork.net/schema/v1.0/cdx.xsd", RequestElementName="Download", ResponseNamespace="http://www.ExchangeNetwork.net/schema/v1.0/cdx.xsd", ResponseElementName="DownloadResponse")]
      [WebMethod (Description="Download method allows the downloading of documents from the Network Node")]
      public void Download(string securityToken, string transactionId, string dataflow, ref NodeDocument[] documents)
      {
        string xmlRtn = string.Empty;
        
        try  {
          if (authorize(securityToken))  {
            Retrieve obj = new Retrieve();
            xmlRtn = obj.Download(transactionId, documents);

            // Attachments added to the response context go back as DIME records next to the SOAP
            // reply. The file is the transaction's document file, as Submit saves to it.
            SoapContext ctx = HttpSoapContext.ResponseContext;
            string file = DocumentFile(transactionId);
            // A missing file means no payload is stored under this id, so the caller gets a
            // TransactId fault instead of an empty attachment.
            if (!File.Exists(file)) {
              XmlQualifiedName faultCode = new XmlQualifiedName("TransactId");
              throw new SoapException("Invalid Transaction Id", faultCode);
            }
            // The attachment is built from the file path with media type text/xml, which matches
            // the text that Submit wrote.
            DimeAttachment attachment = new DimeAttachment("text/xml", TypeFormatEnum.MediaType, file);
            ctx.Attachments.Add(attachment);
          }
          else  {
            XmlQualifiedName faultCode = new XmlQualifiedName("TokenExpired");
            throw new SoapException("Token Expired", faultCode);
          }
        }
        catch(SoapException)  {
          throw;
        }
        catch(Exception e)  {
          throw new SoapException(e.Message, SoapException.ServerFaultCode);
        }
      }

      [WebMethod(Description="Query method extracts data from database and returns XML payload.")]
      [SoapRpcMethod(Action="http://node.example/rallemex/Query", RequestNamespace="http://www.ExchangeNetwork.net/schema/v1.0/cdx.xsd", RequestElementName="Query", ResponseNamespace="http://www.ExchangeNetwork.net/schema/v1.0/cdx.xsd", ResponseElementName="QueryResponse")]
      [return: System.Xml.Serialization.SoapElementAttribute("return")]
      public QueryResult Query(string securityToken, string request, [System.Xml.Serialization.SoapElementAttribute(DataType="integer")] string rowId, [System.Xml.Serialization.SoapElementAttribute(DataType="integer")] string maxRows, string[] parameters)
      {
        string xmlRtn = string.Empty;
        string userId = string.Empty;
        QueryResult qResults = new QueryResult();
 
        try {
          if (authorize(securityToken, out userId))
          {
            Database obj = new Database();
            xmlRtn = obj.SQLQuery(userId, request, parameters);
            // The XML text from SQLQuery is wrapped in QueryResult, so the response carries it as
            // a results element.
            qResults.results = xmlRtn;
          }
          else
          {
             XmlQualifiedName faultCode = new XmlQualifiedName("TokenExpired");
             throw new SoapException("Token Expired", faultCode); 
          }
        }
        catch(Exception e)
        {
          // This catch also takes the TokenExpired SoapException thrown above. A rejected token
          // therefore reaches the client with the E_Query code and the message Token Expired.
          XmlQualifiedName faultCode = new XmlQualifiedName("E_Query");
          throw new SoapException(e.Message, faultCode);
        }
      return qResults;
      }

      [SoapRpcMethod(Action="http://node.example/rallemex/Solicit", RequestNamespace="http://www.ExchangeNetwork.net/schema/v1.0/cdx.xsd", RequestElementName="Solicit", ResponseNamespace="http://www.ExchangeNetwork.net/schema/v1.0/cdx.xsd", ResponseElementName="SolicitResponse")]
      [WebMethod (Description="Solicit method post an asynchronous request to the transaction log and returns a transaction id. An off-line asychronous process will fill the request.")]
      [return: System.Xml.Serialization.SoapElementAttribute("return")]
      public string Solicit(string securityToken, string returnURL, string request, string[] parameters)
      {
        string xmlRtn = string.Empty;
        string userId = string.Empty;

        try  {
          if (authorize(securityToken, out userId)) {
            Database obj = new Database();
            // Database.Solicit gets the return URL along with the request, and the string it
            // returns is passed back unchanged.
            xmlRtn = obj.Solicit(userId, returnURL, request, parameters);
          }
          else
          {
            XmlQualifiedName faultCode = new XmlQualifiedName("TokenExpired");
            throw new SoapException("Token Expired", faultCode);
          }  
        }
        catch(SoapException)
        {
          throw;
        }
        catch(Exception e)
        {
          throw new SoapException(e.Message, SoapException.ServerFaultCode);
        }

        return xmlRtn;
      }
     
      [WebMethod(Description="Execute method is intended for Non-Query service requests but is not implemented since all of these types of request must be processed by the Example Agency’s enSite system.")]
      [SoapRpcMethod(Action="http://node.example/rallemex/Execute", RequestNamespace="http://www.ExchangeNetwork.net/schema/v1.0/cdx.xsd", RequestElementName="Execute", ResponseNamespace="http://www.ExchangeNetwork.net/schema/v1.0/cdx.xsd", ResponseElementName="ExecuteResponse")]
      [return: System.Xml.Serialization.SoapElementAttribute("return")]
      public string Execute(string securityToken, string request, string[] parameters)
      {
        // The initial 0 is never returned as it is. A valid token replaces it with the result of
        // SQLExecute, and every other path throws.
        string xmlRtn = "0";
        string userId = string.Empty;

        try  {
          if (authorize(securityToken, out userId))  {
            Database obj = new Database();
            // The fourth argument to SQLExecute is an empty string here.
            xmlRtn = obj.SQLExecute(request, parameters, userId, "");
          }
          else
          {
            XmlQualifiedName faultCode = new XmlQualifiedName("TokenExpired");
            throw new SoapException("Token Expired", faultCode);
          } 
        }
        catch(SoapException)
        {
          throw;
        }
        catch(Exception e)
        {
          throw new SoapException(e.Message, SoapException.ServerFaultCode);
        }
        return xmlRtn;
      }

      [WebMethod(Description="NodePing method verifies node is available")]
      [SoapRpcMethod(Action="http://node.example/rallemex/NodePing", RequestNamespace="http://www.ExchangeNetwork.net/schema/v1.0/cdx.xsd", RequestElementName="NodePing", ResponseNamespace="http://www.ExchangeNetwork.net/schema/v1.0/cdx.xsd", ResponseElementName="NodePingResponse")]
      [return: System.Xml.Serialization.SoapElementAttribute("return")]
      public string NodePing(string Hello)
      {
        string xmlRtn = "Ready";
       
        // Only the exact value Connect tests the database, using the connection string in the dsn
        // app setting. Any other value, null included, answers Ready without touching the
        // database, and no token is asked for.
        if (Hello == "Connect") {
          string cstr = ConfigurationSettings.AppSettings["dsn"];  
          MapTransaction mapper = new MapTransaction();
          if (mapper.TestConnect(cstr) == false) xmlRtn = "Unavailable";
        }

        return xmlRtn;
      }
  
      [WebMethod(Description="GetServices method returns list of Service Types, Interfaces, and Query Request supported by the Network Node.")]
      [SoapRpcMethod(Action="http://node.example/rallemex/GetServices", RequestNamespace="http://www.ExchangeNetwork.net/schema/v1.0/cdx.xsd", RequestElementName="GetServices", ResponseNamespace="http://www.ExchangeNetwork.net/schema/v1.0/cdx.xsd", ResponseElementName="GetServicesResponse")]
      [return: System.Xml.Serialization.SoapElementAttribute("return")]
      public string[] GetServices(string securityToken, string serviceType)
      {
        string[] rtnList = new string[] {};

        try  {
          // GetServices uses the token check that does not read a user id.
          if (authorize(securityToken))  {
            Admin obj = new Admin();
            // Admin.GetServices picks the list from serviceType. An unrecognized type gives an
            // empty array rather than a fault.
            rtnList = obj.GetServices(serviceType);
          }
          else
          {
            XmlQualifiedName faultCode = new XmlQualifiedName("TokenExpired");
            throw new SoapException("Token Not Valid or Expired", faultCode); 
          }
        }
        catch(SoapException)
        {
          throw;
        }
        catch(Exception e)
        {
          throw new SoapException(e.Message, SoapException.ServerFaultCode);
        }
        
        return rtnList;
      }

      /// <summary>
      /// The file where Submit keeps a transaction's document and Download finds it:
      /// the transaction id with .xml, in the outdir folder; the id is kept to a file name inside that folder.
      /// </summary>
      private string DocumentFile(string transactionId)
      {
        // Without an outdir setting the folder falls back to d:/xml. For example, with outdir set
        // to d:/out and the id ../42, the path is d:/out/42.xml, because GetFileName drops the
        // directory part of the id.
        string outdir = ConfigurationSettings.AppSettings["outdir"];
        if(outdir == null)
          outdir = "d:/xml";
        return outdir.Trim() + "/" + Path.GetFileName(transactionId) + ".xml";
      }

      /// <summary>
      /// Validates the token with an empty resource name and returns the Security result. Any
      /// exception becomes a plain Exception that keeps the same message and the caught exception's
      /// inner exception, and the web methods then turn it into a Server fault.
      /// </summary>
      private bool authorize(string securityToken)
      {
        bool valid = false;

        try  {
          Security security = new Security();
          valid = security.ValidateToken(string.Empty, securityToken);
        }
        catch(Exception e)  {
          throw new Exception(e.Message, e.InnerException);
        }

        return valid;
      }

      /// <summary>
      /// Makes the same check and also reads the user id from Security after validation. GetUserId
      /// is called even when the token is not valid, and callers use the id only when the result is
      /// true.
      /// </summary>
      private bool authorize(string securityToken, out string userid)
      {
        bool valid = false;

        try  {
          Security security = new Security();
          valid = security.ValidateToken(string.Empty, securityToken);
          userid = security.GetUserId();
        }
        catch(Exception e)  {
          throw new Exception(e.Message, e.InnerException);
        }

        return valid;
      }  

  }
    
    /// <summary>
    /// The document entry used by Submit, Notify and Download. Here type is a plain string, and
    /// content travels as base64 in the SOAP body.
    /// </summary>
    [System.Xml.Serialization.SoapTypeAttribute("NodeDocument", "http://www.ExchangeNetwork.net/schema/v1.0/cdx.xsd")]
    public class NodeDocument {
        public string name;
        public string type;
        
        [System.Xml.Serialization.SoapElementAttribute(DataType="base64Binary")]
        public byte[] content;
    }

    /// <summary>
    /// The wrapper for Query's result. results holds the XML text from Database.SQLQuery.
    /// </summary>
    [System.Xml.Serialization.SoapTypeAttribute("QueryResult", "http://www.ExchangeNetwork.net/schema/v1.0/cdx.xsd")]
    public class QueryResult {
        public string results;
    }
}
