/*
 * Reads facility data into DataSets, mostly from the view TEMPO.V_FRS_FACILITYINFO. Each method
 * opens its own connection through GetConnection, which swaps in a built-in default connection
 * string when given an empty one and returns the connection already open. Callers therefore close
 * it in finally. GetFacilityList and GetFacilityView rethrow OracleException to the caller, while
 * TestConnection returns the error message as its result.
 */
using System;
using System.Data;
using System.Data.OracleClient;

namespace rallemex
{
	public class MapFRS
	{
		public MapFRS()
		{
		}

		public DataSet GetFacilityList(string sConnect, string facproc, string[] facparms)
		{
			// Starts as an unopened connection so the finally block can check State safely even if
			// GetConnection throws.
			OracleConnection oraconn = new OracleConnection();
			DataSet dsFac = new DataSet();

			try
			{

				string sFac = string.Empty;
				string sTable = string.Empty;
				string sWhere = string.Empty;

				// Missing trailing parameters stay empty rather than throwing.
				if(facparms.Length > 0) 
					sFac = facparms[0];
				if(facparms.Length > 1) 
					sTable = facparms[1];
				if(facparms.Length > 2) 
					sWhere = facparms[2];

				oraconn = this.GetConnection(sConnect);
				OracleCommand oracmd = oraconn.CreateCommand();

				// Only "GetFacilityById" runs anything: the stored procedure takes facparms[0] and
				// returns its rows through the output cursor. Any other facproc returns an empty
				// DataSet.
				if(facproc.Equals("GetFacilityById"))
				{
					oracmd.CommandText = "Get_Facility.Get_Facility_By_ID";
					oracmd.CommandType = CommandType.StoredProcedure;
					oracmd.Parameters.Add("v_Facility_in",OracleType.VarChar).Value = sFac;
					oracmd.Parameters.Add("facility_out_cur",OracleType.Cursor).Direction = ParameterDirection.Output;
					OracleDataAdapter oraDA=new OracleDataAdapter(oracmd);    	
					oraDA.Fill(dsFac);
				}

				oraconn.Close();

			}
			catch(OracleException oe)
			{
				throw oe;
			}
			finally
			{
				if(oraconn.State == ConnectionState.Open)
					oraconn.Close();

			}

			return dsFac;
		}

		public DataSet GetFacilityView(string sConnect, string facproc, string[] facparms)
		{

			string sFac = string.Empty;
			string sParm2 = string.Empty;
			string sParm3 = string.Empty;
			string sQuery = string.Empty;
			// Stays null for an unknown facproc, in which case no query runs and no parameter is
			// bound.
			string sBind = null;

			OracleConnection conn = new OracleConnection();
			DataSet dsFac = new DataSet("FacilitySiteList");

			try
			{
				if(facparms.Length > 0) 
					sFac = facparms[0];
				if(facparms.Length > 1) 
					sParm2 = facparms[1];
				if(facparms.Length > 2) 
					sParm3 = facparms[2];

				// Opened before the switch, so even an unknown facproc opens and then closes a
				// connection.
				conn = this.GetConnection(sConnect);

				switch(facproc)
				{
					// Every case except GetFacilityByStateId binds the second parameter. In the
					// web service Query call that is param2; GetFacilityByStateId binds param1.
					case "GetFacilityById":
						sQuery = "SELECT * FROM TEMPO.V_FRS_FACILITYINFO ";
						sQuery = sQuery + "WHERE STATEFACILITYIDENTIFIER = :pValue";
						sBind = sParm2.Trim();
						break;
					case "GetFacilityByName":
						sQuery = "SELECT * FROM TEMPO.V_FRS_FACILITYINFO ";
						// LIKE matches exactly the bound text; wildcards such as % must be
						// supplied by the caller.
						sQuery = sQuery + "WHERE FACILITYSITENAME LIKE :pValue";
						sBind = sParm2.Trim();
						break;
					case "GetFacilityByLocalityName":
						sQuery = "SELECT * FROM TEMPO.V_FRS_FACILITYINFO ";
						sQuery = sQuery + "WHERE LOCALITYNAME = :pValue";
						sBind = sParm2.Trim();
						break;
					case "GetFacilityByStateId":
						sQuery = "SELECT * FROM TEMPO.V_FRS_FACILITYINFO ";
						sQuery = sQuery + "WHERE STATEUSPSCODE = :pValue";
						sBind = sFac.Trim();
						break;
					case "GetFacilityByChangeDate":
						sQuery = "SELECT * FROM TEMPO.V_FRS_FACILITYINFO ";
						// The value is bound as VarChar, so the comparison with CHANGEDATE depends
						// on the database's implicit conversion of that string.
						sQuery = sQuery + "WHERE CHANGEDATE >= :pValue";
						sBind = sParm2.Trim();
						break;
					default:
						break;
				}

				if(!sQuery.Equals(string.Empty))
				{
					OracleDataAdapter oraDA = new OracleDataAdapter();    	
					oraDA.SelectCommand = new OracleCommand(sQuery, conn );
					if(sBind != null)
						oraDA.SelectCommand.Parameters.Add("pValue", OracleType.VarChar).Value = sBind;
					oraDA.Fill(dsFac);
					conn.Close();
	            
					// Renaming every table gives the XML a fixed element name under the
					// FacilitySiteList root, whatever the query returned.
					foreach(System.Data.DataTable dt in dsFac.Tables)
					{
						dt.TableName = "FacilitySiteDetails";
					}
				}

			}
			catch(OracleException oe)
			{
				throw oe;
			}
			finally
			{
				if(conn.State == ConnectionState.Open)
					conn.Close();
			}
            
			return dsFac;

		}

		// After a valid connection string will test facility table
		public string TestConnection( string sConnection ) 
		{
			string sResult = string.Empty;
			OracleConnection tconn = null;
			OracleDataReader dr = null;


			// An empty string selects the built-in default connection; null does not, and is
			// passed to OracleConnection unchanged.
			if(sConnection == "")
				sConnection = "Data Source=NODEDB.EXAMPLE;User ID=DB_USER_PLACEHOLDER;Password=DB_PASSWORD_PLACEHOLDER";

			try
			{

				tconn = new OracleConnection( sConnection );

				string sSql = "SELECT * FROM TEMPO.V_FRS_FACILITYINFO WHERE STATEFACILITYIDENTIFIER = 2299";

				OracleCommand osql = new OracleCommand( sSql, tconn );
				tconn.Open();
				dr = osql.ExecuteReader();
				// Keeps the second column of the last row read; if there are no rows the result
				// stays empty.
				while ( dr.Read() )
				{
					sResult = dr.GetString(1);
				}
            
			}
			catch(OracleException oe)
			{
				// Only OracleException becomes the returned text; other exceptions, such as a
				// failed GetString, propagate.
				sResult = oe.Message;
			}
			finally
			{
				if(dr != null)
					dr.Close();
				if(tconn != null)
					tconn.Close();
			}

			return sResult;
		}

		/// <summary>
		/// Returns an already-open connection; the caller owns it and must close it.
		/// </summary>
		private OracleConnection GetConnection(string sConnection)
		{
			OracleConnection oc = null;

			if(sConnection == "")
				sConnection = "Data Source=NODEDB.EXAMPLE;User ID=DB_USER_PLACEHOLDER;Password=DB_PASSWORD_PLACEHOLDER";

			oc = new OracleConnection( sConnection );
			oc.Open();
			return oc;
		}


		private string TestOraSP(string sParm)
		{
			string sReturn = "";
			return sReturn ;
		}
	}
}
