/*
 * Records an incoming notification as a transaction and returns its id. Notify also derives a
 * short flow name from the dataflow and stores it in the parameters column.
 */
using System;
using System.Data.OracleClient;

namespace rallemex
{
	public class Retrieve
	{
		public Retrieve()
		{
		}

		public string Notify(string nodeAddress, string dataflow, string userid, NodeDocument[] documents)
		{
			string sFlowName = string.Empty;

			int startindex = 0;

			// Takes the text after the last slash, so "a/b/FRS" gives "FRS" and a trailing slash
			// gives an empty name. Without a slash, only the exact value "test" maps to "Test";
			// anything else maps to "Other". A null dataflow throws.
			startindex = dataflow.LastIndexOf("/");
			if(startindex != -1)
			{
				startindex = startindex + 1;
				sFlowName = dataflow.Substring(startindex);
			}
			else if(dataflow == "test")
				sFlowName = "Test"; 
			else
				sFlowName = "Other"; 


			rallemex.MapTransaction transclient = new MapTransaction();
			string sTransId = string.Empty;

			// The empty connection string makes MapTransaction use its built-in default connection
			// rather than the "dsn" setting. Status "0" is reported as RECEIVED by Send.GetStatus.
			sTransId = transclient.Add("",
										nodeAddress,
										dataflow,
										"Notify",
										sFlowName,
										userid,
										"0",
										documents);
			return sTransId;
		}

		public string Download(string transid, NodeDocument[] documents)
		{
			string sReturn = string.Empty;

			sReturn = "Under Construction";
			return sReturn;
		}
	}

}
