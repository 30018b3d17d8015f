/*
 * Submits documents as transactions and reports transaction status. Submit inserts a row with
 * status "1" and returns its id. GetStatus reads the stored status through MapTransaction and
 * turns the numeric code into a name. The connection string comes from the "dsn" setting, empty
 * when missing.
 */
using System;
using System.Configuration;
using System.Data.OracleClient;

namespace rallemex
{
	public class Send
	{
		public Send()
		{
		}

		public string Submit(string dataflow, string userid, NodeDocument[] documents)
		{

			rallemex.MapTransaction transclient = new MapTransaction();
			string sTransId = string.Empty;

			string sConnect= GetConnect();
			// The dataflow is stored as the dataflow column, with "SUBMIT" as both source and
			// request and status "1" (PENDING).
			sTransId = transclient.Add( sConnect,
				"SUBMIT",
				dataflow,
				"SUBMIT",
				"",
				userid,
				"1",
				documents) ;

			return sTransId;
		}

		public string GetStatus(string transid)
		{
			string sReturn = string.Empty;
			string sConnect = GetConnect();

			MapTransaction transclient = new MapTransaction();
			// ReadStatus rethrows database errors, so they reach the caller of GetStatus.
			string sStatus = transclient.ReadStatus(sConnect, transid);

			switch(sStatus)
			{
				case "0":
					sReturn = "RECEIVED";
					break;
				case "1":
					sReturn = "PENDING";
					break;
				case "2":
					sReturn = "PROCESSED";
					break;
				case "3":
					sReturn = "COMPLETED";
					break;
				case "8":
					sReturn = "FAILED";
					break;
				case "9":
					sReturn = "LOG ONLY";
					break;
				// Unmapped codes, including the "Not Found" result for an unknown id, give an
				// empty string.
				default:
					break;
			}

			return sReturn;
		}

		private string GetConnect()
		{
			string sReturn = string.Empty;

			try
			{
				sReturn = ConfigurationSettings.AppSettings["dsn"];
				if(sReturn == null)
					sReturn = string.Empty;
			}
			catch(Exception xe)
			{
				throw new Exception(xe.Message, xe.InnerException);
			}
			return sReturn;
		}
	}
}
