// Stand-in for the central security service, a sign-in service on another network: CentralAuth and
// Validate on the binding of the node's cdxSecurity proxy, served at /naas/auth.asmx. Its accounts are
// the "account:<user id>" settings, valued with the password, of its own web.config (stubs/naas/).
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Web.Services;
using System.Web.Services.Protocols;
using System.Xml.Serialization;

namespace Naas
{
	[WebService(Namespace = "http://neien.org/schema/cdxSecurity.wsdl")]
	[WebServiceBinding(Name = "NetworkSecurityBinding", Namespace = "http://neien.org/schema/cdxSecurity.wsdl")]
	[SoapRpcService(RoutingStyle = SoapServiceRoutingStyle.RequestElement)]
	public class CentralSecurity : WebService
	{
		private const string Schema = "http://neien.org/schema/cdxSecurity.xsd";
		private static readonly Dictionary<string, string> issued = new Dictionary<string, string>();

		/// <summary>Issues a new token for a known user id and its password.</summary>
		[WebMethod]
		[SoapRpcMethod("", RequestNamespace = Schema, ResponseNamespace = Schema)]
		[return: SoapElement("authToken")]
		public string CentralAuth(string uid, string cred, AuthMethod authMethod, string clientHost)
		{
			string password = ConfigurationManager.AppSettings["account:" + uid];
			if (password == null || password != cred)
				throw new SoapException("Unknown user id or wrong password", SoapException.ClientFaultCode);
			string token = Guid.NewGuid().ToString();
			lock (issued)
				issued[token] = uid;
			return token;
		}

		/// <summary>Answers the user id that the token was issued to.</summary>
		[WebMethod]
		[SoapRpcMethod("", RequestNamespace = Schema, ResponseNamespace = Schema)]
		[return: SoapElement("return")]
		public string Validate(string authToken, string resourceURI, string clientHost)
		{
			string uid;
			lock (issued)
			{
				if (authToken != null && issued.TryGetValue(authToken, out uid))
					return uid;
			}
			throw new SoapException("Token not issued here", SoapException.ClientFaultCode);
		}
	}

	[SoapType("AuthMethod", "http://neien.org/schema/cdxSecurity.xsd")]
	public enum AuthMethod
	{
		password,
		digest,
		certificate,
		SAML
	}
}
