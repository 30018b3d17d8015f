/*
 * Maintains rows in the NODE_TRANSACTION table, one for each request the node handles. Add inserts
 * a row keyed by a new GUID and returns that id, which ReadStatus and Update then use to read or
 * change the row's status. Each call opens and closes its own connection, and an empty connection
 * string selects the built-in default. Status ids are stored as strings such as "0" to "9", and
 * Send.GetStatus maps them to names.
 */
using System;
using System.Data;
using System.Data.OracleClient;

namespace rallemex
{
	public class MapTransaction
	{
		public MapTransaction()
		{
		}

		/// <summary>
		/// Arguments are stored in the order source, dataflow, request, parameters, userid,
		/// statusid; callers such as Database.SQLQuery rely on that order.
		/// </summary>
		public string Add(string sConnect, string source, string dataflow, string request, 
							string parameters, string userid, string statusid)
		{
			string result = string.Empty;
			result = InsertTransaction(sConnect, source, dataflow, request,
                parameters, userid, statusid); 
			return result;
		}

		public string Add(string sConnect, string source, string dataflow, string request, 
			string parameters, string userid, string statusid, NodeDocument[] documents)
		{
			string result = string.Empty;
			result = InsertTransaction(sConnect, source, dataflow, request,
				parameters, userid, statusid); 
			return result;
		}

		/// <summary>
		/// Returns "Not Found" when no row matches; if several rows match, the last one read wins.
		/// OracleException is rethrown to the caller.
		/// </summary>
		public string ReadStatus(string sConnect, string transid)
		{
			string result = string.Empty;
			string sSql = string.Empty;
			OracleConnection ora = new OracleConnection();
			OracleDataReader odr = null;
			try
			{
				result = "Not Found";
				// The connection opens inside the try block, so the finally block's State check
				// also covers a failed open.
				ora = this.GetConnection(sConnect);
				sSql = "SELECT NODE_TRANS_STATUS_ID FROM NODE_TRANSACTION";
				sSql = sSql + " WHERE NODE_TRANS_ID = :transid";

				OracleCommand orasql = new OracleCommand(sSql, ora);
				orasql.Parameters.Add("transid", OracleType.VarChar).Value = transid.Trim();
				odr = orasql.ExecuteReader();					
				
				while (odr.Read())
					result = odr.GetString(0);
			}
			catch(OracleException oe)
			{
				result = oe.Message;
				throw oe;
			}
			finally
			{
				if(ora.State == ConnectionState.Open)
					ora.Close();
			}
			return result;
		}

		/// <summary>
		/// Returns the affected row count as text, for example "1", or "0" when no row has that id.
		/// </summary>
		public string Update(string sConnect, string sTransId, string sStatusId)
		{
			OracleConnection ora = new OracleConnection();

			string sSql = string.Empty;
			string sResult = string.Empty;

			try
			{
				ora = this.GetConnection(sConnect);

				sSql = "UPDATE NODE_TRANSACTION";
				sSql = sSql + " SET NODE_TRANS_STATUS_ID = :statusid";
				sSql = sSql + " WHERE NODE_TRANS_ID = :transid";

				OracleCommand ossql = new OracleCommand(sSql, ora);
				ossql.Parameters.Add("statusid", OracleType.VarChar).Value = sStatusId.Trim();
				ossql.Parameters.Add("transid", OracleType.VarChar).Value = sTransId.Trim();
				sResult = ossql.ExecuteNonQuery().ToString();

			}
			catch(OracleException oe)
			{
				sResult = oe.Message;
				throw oe;
			}
			finally
			{
				if(ora.State == ConnectionState.Open)
					ora.Close();
			}
			return sResult;
		}

		/// <summary>
		/// Returns true only if a connection could be opened. Only OracleException is turned into
		/// false; other errors propagate.
		/// </summary>
		public bool TestConnect(string sConnection)
		{
			bool bResult = false;
			OracleConnection oc = null;

			if(sConnection == "")
				sConnection = "Data Source=NODEDB.EXAMPLE;User ID=DB_USER_PLACEHOLDER;Password=DB_PASSWORD_PLACEHOLDER";

			try
			{
				oc = this.GetConnection(sConnection);
				bResult = true;
				oc.Close();
			}
			catch(OracleException)
			{
				bResult = false;
			}
			return bResult;
		}

		private OracleConnection GetConnection(string sConnection)
		{
			OracleConnection oc = null;

			if(sConnection == "")
				sConnection = "Data Source=NODEDB.EXAMPLE;User ID=DB_USER_PLACEHOLDER;Password=DB_PASSWORD_PLACEHOLDER";

			oc = new OracleConnection( sConnection );
			oc.Open();
			return oc;
		}

		private string InsertTransaction(string sConnect, string source, string dataflow, 
							string request, string parameters, string userid, string statusid)
		{
			OracleConnection ora = new OracleConnection();
			string transid = string.Empty;
			string sSql = string.Empty;

			try
			{
				// The id is generated on the client before the insert, so the caller gets it back
				// without a second query.
				transid = System.Guid.NewGuid().ToString();

				ora = this.GetConnection(sConnect);

				sSql = "INSERT INTO NODE_TRANSACTION " + 
					"(NODE_TRANS_ID, NODE_TRANS_SOURCE, NODE_TRANS_DATAFLOW, NODE_TRANS_REQUEST, NODE_TRANS_PARAM, NODE_TRANS_UID, NODE_TRANS_STATUS_ID) ";

				sSql = sSql + "VALUES (:transid";
				sSql = sSql + ", :source";
				sSql = sSql + ", :dataflow";
				sSql = sSql + ", :request";
				sSql = sSql + ", :parameters";
				sSql = sSql + ", :userid";
				sSql = sSql + ", :statusid)";


				OracleCommand orasql = new OracleCommand(sSql, ora);	
				// Every value is trimmed, so a null argument throws NullReferenceException, which
				// the OracleException handler below does not catch.
				orasql.Parameters.Add("transid", OracleType.VarChar).Value = transid.Trim();
				orasql.Parameters.Add("source", OracleType.VarChar).Value = source.Trim();
				orasql.Parameters.Add("dataflow", OracleType.VarChar).Value = dataflow.Trim();
				orasql.Parameters.Add("request", OracleType.VarChar).Value = request.Trim();
				orasql.Parameters.Add("parameters", OracleType.VarChar).Value = parameters.Trim();
				orasql.Parameters.Add("userid", OracleType.VarChar).Value = userid.Trim();
				orasql.Parameters.Add("statusid", OracleType.VarChar).Value = statusid.Trim();
				orasql.ExecuteNonQuery();
			}
			catch(OracleException oe)
			{
				// Callers receive a plain Exception that carries only the database error message.
				throw new Exception(oe.Message);
			}
			finally
			{
				if(ora.State == ConnectionState.Open)
					ora.Close();
			}
			return transid;
		}
		

	}
}
