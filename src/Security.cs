/*
 * Checks and issues access tokens, either through the cdxSecurity client or, for a configured
 * debug token and demo user, from application settings. AuthorizeUser returns the "debugtoken"
 * setting for user "demoagent" when the "demopassword" setting matches, and ValidateToken accepts
 * that same value as user "demoagent", so the two work as a pair. ValidateToken stores the user id
 * on the instance, and GetUserId returns it, so ValidateToken must be called first on the same
 * instance. The "host" setting, or a built-in default, is passed to every remote call.
 */
using System;
using System.Configuration;
using System.Data.OracleClient;
using rallemex.net.epacdxnode.naas;

namespace rallemex
{
	public class Security
	{
		/// <summary>
		/// Set only by ValidateToken; it stays empty until a token is validated.
		/// </summary>
		private string sUserId = string.Empty;
		private string sHost = string.Empty;

		public Security()
		{
			try
			{
				sHost = ConfigurationSettings.AppSettings["host"];
				if(sHost == null)
					sHost = "203.0.113.10";
			}
			catch(Exception)
			{
				sHost = "203.0.113.10";
			}
		}

		/// <summary>
		/// The userid argument is not consulted; the user id comes from the token. Any exception,
		/// including a remote failure, yields false and leaves sUserId unchanged.
		/// </summary>
		public bool ValidateToken(string userid, string token)
		{
			bool bResult = false;

			string sUser = string.Empty;

			cdxSecurity cdxServiceClient = new cdxSecurity();

			try
			{
				string sDebugToken = ConfigurationSettings.AppSettings["debugtoken"];
				if(sDebugToken != null && token == sDebugToken)
				{ // Provide temporary debug thru, where the settings name a debug token
					sUserId = "demoagent";
					bResult = true;
				}
				else
				{
					// sUser is always empty here.
					sUserId = cdxServiceClient.Validate(token, sHost, sUser);
					bResult = true;
				}
			}
			catch(Exception)
			{
				bResult = false;
			}
			return bResult;
		}

		public string GetUserId()
		{
			return sUserId;
		}

		/// <summary>
		/// Any failure is rethrown to the caller, including a wrong demo password.
		/// </summary>
		public string AuthorizeUser(string userid, string credentials)
		{
			string sToken = string.Empty;

			cdxSecurity cdxServiceClient = new cdxSecurity();

			try
			{
				if(userid == "demoagent")
				{
					string sPassword = ConfigurationSettings.AppSettings["demopassword"];
					if(sPassword != null && credentials == sPassword)
						sToken = ConfigurationSettings.AppSettings["debugtoken"];
					else
						throw new Exception("Unknown user id or wrong password");
				}
				else
					sToken = cdxServiceClient.CentralAuth(userid, credentials, 

						AuthMethod.password,
						sHost);
	            
			}
			catch(Exception ex)
			{
				throw ex;
			}
			
			return sToken;
		}
	}
}
