/*
 * SOAP RPC web service whose methods exercise the node's classes end to end. Query authorizes
 * through Security and then passes the request and two parameters to Database.SQLQuery. Submit,
 * Notify and TransactionTest build fixed test inputs and call Send, Retrieve and Send.GetStatus,
 * and TestToken calls the cdxSecurity client directly. Most methods return error text instead of
 * throwing, but Query raises a SoapException.
 */
using System;
using System.ComponentModel;
using System.Web;
using System.Web.Services;
using System.Web.Services.Protocols;
using System.Xml;
using System.Xml.Serialization;
using Microsoft.Web.Services.Dime;

namespace rallemex
{
	/// <summary>
	/// Environmental Information Exchange Network Node Test Strap
	/// </summary>
	[System.Web.Services.WebServiceAttribute(Namespace="http://node.agency.example/rallemex/test_v10.wsdl", Description="Lakeland Environmental Information Exchange Network Node Test Strap")]
	[System.Web.Services.WebServiceBindingAttribute(Name="NetworkNodeBinding", Namespace="http://www.ExchangeNetwork.net/schema/v0.9/cdx.wsdl")]
	[System.Web.Services.Protocols.SoapRpcServiceAttribute(RoutingStyle=SoapServiceRoutingStyle.RequestElement)]
	[System.Xml.Serialization.SoapInclude(typeof(cdxDocument))]
	public class test_v10 : System.Web.Services.WebService
	{
		/// <summary>
		/// Stays null unless designer code assigns it, so Dispose checks for null first.
		/// </summary>
		private System.ComponentModel.IContainer components = null;
	
		public test_v10()
		{
			//CODEGEN: This call is required by the ASP.NET Web Services Designer
			InitializeComponent();
		}

		#region Component Designer generated code
		
		//Required by the Web Services Designer 
	

		private void InitializeComponent()
		{
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if(disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}		
		#endregion

		
		[SoapRpcMethod("", RequestNamespace="http://www.ExchangeNetwork.net/schema/v0.9/cdx.xsd", ResponseNamespace="http://www.ExchangeNetwork.net/schema/v0.9/cdx.xsd")]
		[System.Web.Services.WebMethodAttribute(Description="Query method extracts data from database and returns XML file.")]
		[return: SoapElement("return")]
		public string Query(string request, int rowId, int maxRows, string param1, string param2) 
		{
			string xml = string.Empty;
			string userid=string.Empty;
				
			try
			{
				// The token passed is the configured "debugtoken" value, which ValidateToken
				// accepts as user "demoagent" when the setting exists. If authorization fails, the
				// method returns an empty string without querying.
				if (authorize(System.Configuration.ConfigurationSettings.AppSettings["debugtoken"], ref userid ) )
				{
					// Index 0 is param1 and index 1 is param2; GetFacilityView binds index 1 for
					// most requests and index 0 for GetFacilityByStateId.
					string[] sParams = new string[2];
					sParams[0] = param1;
					sParams[1] = param2;
					Database dataQuery = new Database();
					xml = dataQuery.SQLQuery(userid,request,sParams);
				}
			}
			catch(Exception ex)
			{
				// Any failure, including a database error, reaches the client as a SoapException
				// with code E_Query.
				XmlQualifiedName qname = new XmlQualifiedName("E_Query");
				throw new SoapException (ex.Message,qname);
			}
			return xml;
		}

		[System.Web.Services.WebMethodAttribute(Description="Test Database Connection")]
		[SoapRpcMethod("", RequestNamespace="http://ExchangeNetwork.net/schema/cdx.xsd", ResponseNamespace="http://ExchangeNetwork.net/schema/cdx.xsd")]
		[return: SoapElement("return")]

		public string SQLTest(string ConnectString)
		{
			// Uses the "dsn" setting; if it is missing, the null value reaches TestConnection,
			// which only defaults an empty string.
			string connection = System.Configuration.ConfigurationSettings.AppSettings["dsn"];
			MapFRS frsclient = new MapFRS();
			string message = frsclient.TestConnection(connection);
			return message;
		}

		[System.Web.Services.WebMethodAttribute(Description="Test Transaction")]
		[SoapRpcMethod("", RequestNamespace="http://ExchangeNetwork.net/schema/cdx.xsd", ResponseNamespace="http://ExchangeNetwork.net/schema/cdx.xsd")]
		[return: SoapElement("return")]

		public string TransactionTest(string TestType)
		{
			string result = string.Empty;
			string transid = string.Empty;

			if(TestType == "GetStatus")
			{
				// A freshly generated id normally has no row, so ReadStatus returns "Not Found"
				// and GetStatus maps it to an empty result. Any other TestType also returns an
				// empty string.
				transid = System.Guid.NewGuid().ToString();
				Send submitclient = new Send();
			    result = submitclient.GetStatus(transid);
			}

			return result;
		}

		[System.Web.Services.WebMethodAttribute(Description="Submit method allows a array of cdxDocument date type to be uploaded - not supported at this time")]
		[SoapRpcMethod("", RequestNamespace="http://www.ExchangeNetwork.net/schema/v0.9/cdx.xsd", ResponseNamespace="http://www.ExchangeNetwork.net/schema/v0.9/cdx.xsd")]
		[return: SoapElement("return")]
		
		public string Submit(string documentname) 
		{
			Send client = new Send();
			string result = string.Empty;
			NodeDocument[] documents;
				
			try
			{
				// The single array element stays null.
				documents = new NodeDocument[1];
				result = client.Submit("FRS", "test_v099", documents);
				return result;
			} 
			catch(Exception ex)
			{
				result = ex.Message; 
				return result;
			}
		}

		[System.Web.Services.WebMethodAttribute(Description="Notify Node of Event, Status, or available documents")]
		[SoapRpcMethod("", RequestNamespace="http://www.ExchangeNetwork.net/schema/v0.9/cdx.xsd", ResponseNamespace="http://www.ExchangeNetwork.net/schema/v0.9/cdx.xsd")]
		[return: SoapElement("return")]
		public string Notify(string nodeAddress, string dataflow ) 
		{
			string notifyresult = string.Empty;
			string userid = "test_v09";
			// A one-element array holding a single fixed test document.
			NodeDocument[] documents = new NodeDocument[1];
			
			try
			{
				NodeDocument document = new NodeDocument();
				document.name = "Test Document One";
				document.type = "XML";
				documents[0] = document;

				Retrieve retclient = new Retrieve();
				// Retrieve.Notify writes through the default connection, not the "dsn" setting;
				// errors come back as the message text.
				notifyresult = retclient.Notify(nodeAddress, dataflow, userid, documents);
			}
			catch(Exception ex)
			{
				notifyresult = ex.Message;
			}
			return notifyresult;
		}

		[SoapRpcMethod("", RequestNamespace="http://www.ExchangeNetwork.net/schema/v0.9/cdx.xsd", ResponseNamespace="http://www.ExchangeNetwork.net/schema/v0.9/cdx.xsd")]
		[System.Web.Services.WebMethodAttribute(Description="Notify Node of Event, Status, or available documents")]
		[return: SoapElement("return")]
		public string TestToken(string userid, string credentials ) 
		{
			string token = string.Empty;	
			string result = string.Empty;
			// The fixed host is used for both calls, independent of the "host" setting that
			// Security reads.
			string nodeAddress = "203.0.113.10";
			string sUserId = string.Empty;

			try
			{
				rallemex.net.epacdxnode.naas.cdxSecurity security = new rallemex.net.epacdxnode.naas.cdxSecurity();
				token = security.CentralAuth( userid, credentials, rallemex.net.epacdxnode.naas.AuthMethod.password, nodeAddress );

				// Returns whatever Validate returns for the new token; only SoapException is
				// turned into message text.
				result = security.Validate( token, nodeAddress, sUserId );
                          
			}
			catch(SoapException sxc)
			{
				result = sxc.Message;
			}

			return result;
        
		}

		/// <summary>
		/// Validates the token with an empty user id and copies the user id that ValidateToken
		/// stored into userid. Exceptions are rewrapped with their message and inner exception.
		/// </summary>
		private bool authorize(string authToken, ref string userid)
		{
			bool result = false;

			try
			{
				Security security = new Security();
				result = security.ValidateToken(string.Empty, authToken);
				userid = security.GetUserId();
			}
			catch(Exception ex)
			{
				throw new Exception(ex.Message, ex.InnerException);
			}
			return result;
		}

	}

}
