using System;
using System.Configuration;
using System.Data.OracleClient;
using rallemex.net.epacdxnode.naas;

namespace rallemex
{
	public class Security
	{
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

		public bool ValidateToken(string userid, string token)
		{
			bool bResult = false;

			string sUser = string.Empty;

			cdxSecurity cdxServiceClient = new cdxSecurity();

			try
			{
				if(token == "DEBUG-TOKEN-PLACEHOLDER")
				{ // Provide temporary debug thru
					sUserId = "demoagent";
					bResult = true;
				}
				else
				{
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

		public string AuthorizeUser(string userid, string credentials)
		{
			string sToken = string.Empty;

			cdxSecurity cdxServiceClient = new cdxSecurity();

			try
			{
				if(userid == "demoagent")
				{
					if(credentials == "PASSWORD_PLACEHOLDER")
						sToken = "DEBUG-TOKEN-PLACEHOLDER";
				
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
