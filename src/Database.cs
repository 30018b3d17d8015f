/*
 * Runs facility queries and records each one as a transaction. SQLQuery fetches a DataSet through
 * MapFRS.GetFacilityView, inserts a transaction row through MapTransaction, and writes the DataSet
 * to an XML file whose name contains the new transaction id. It then returns the same data as an
 * XML string. Solicit only inserts a transaction row and returns its id. The connection string
 * comes from the "dsn" setting; an empty value makes the mapper classes fall back to their
 * built-in default connection.
 */
using System;
using System.Configuration;
using System.Data;
using System.Data.OracleClient;
using System.IO;
using System.Text;
using System.Xml;
using Microsoft.Web.Services.Dime;

namespace rallemex
{

	public class Database
	{
		public Database()
		{}

		//SQLQuery System Method Returns String 
	
		public string SQLQuery(string userid, string logic, string[] sqlParam)
		{
			string sReturn = string.Empty;
			// Empty when the "dsn" setting is missing, which MapFRS and MapTransaction treat as
			// "use the default connection".
			string sConnect = GetConnect();

			rallemex.MapFRS frsclient = new rallemex.MapFRS();
			System.Data.DataSet dQueryResult = new DataSet("FacilitySiteList");

			// sqlParam must not be null, because GetFacilityView reads its Length. The DataSet
			// built above is replaced by the one GetFacilityView returns, which is also named
			// FacilitySiteList and has every table renamed FacilitySiteDetails. An unrecognized
			// logic value gives an empty DataSet, not null, so execution continues with no rows.
			dQueryResult = frsclient.GetFacilityView(sConnect, logic, sqlParam);

			if(dQueryResult == null)
			{
				return sReturn;
			}

			rallemex.MapTransaction transclient = new rallemex.MapTransaction();
			string sTransId = string.Empty;

			string sParameters = string.Join(",",sqlParam);

			// The row is inserted only after the query has succeeded, with source "QUERY",
			// dataflow "XML" and status "3", which Send.GetStatus reports as COMPLETED. The
			// returned GUID becomes part of the output file name, so this call must come before
			// GetFileName.
			sTransId = transclient.Add(sConnect,
                "QUERY",
                "XML",
                logic,
                sParameters,
                userid,
                "3");
 
			// For logic "GetFacilityById" with the default directory, this gives
			// d:/xml/FacilitySiteList_ById_<transaction id>.xml.
			string sSaveToThisFile = GetFileName("FacilitySiteList", logic, sTransId);

			// A failed save is only logged to the console; the caller still receives the XML
			// below.
			if(!SaveToXml(sSaveToThisFile, dQueryResult))
			{
				Console.WriteLine(".rallemex.Database.SQLQuery: " + sSaveToThisFile + " Not Saved." );
			}

			// Writes output to memory strinwriter for return to caller
			StringWriter fsWriter = new StringWriter();
			// The string is produced separately from the file, so it does not depend on whether
			// the save worked.
			dQueryResult.WriteXml(fsWriter);
				
			sReturn = fsWriter.ToString();
				
			return sReturn;

		}

		public string SQLExecute(string logic, string[] sqlParam, string user, string passwd)
		{
			string sReturn = "0";

			return sReturn;
		}

		/// <summary>
		/// Runs no query: it only records the request, with returnURL stored as the source,
		/// "SOLICIT" as the dataflow and status "0" (RECEIVED in Send.GetStatus), and returns the
		/// new transaction id.
		/// </summary>
		public string Solicit(string userid, string returnURL, string request, string[] sqlParam)
		{

			rallemex.MapTransaction transclient = new rallemex.MapTransaction();
			string sTransId = string.Empty;

			string parameters = string.Join(",",sqlParam);
			string sConnect= GetConnect();

			sTransId = transclient.Add(sConnect,
				returnURL,
				"SOLICIT",
				request,
				parameters,
				userid,
				"0" );
			return sTransId;
		}

		public string SQLTest(string ConnectString)
		{
			rallemex.MapFRS frsclient = new MapFRS();
			string message = frsclient.TestConnection(ConnectString);
            return message;
		}

		//----------------------

		private string GetFileName(string schema, string logic, string transid)
		{
			string result = string.Empty;

			string outdir;

			string [] nameParts = new string[6];
			nameParts[0] = schema.Trim();
			nameParts[1] = "_";
			// Drops the first 11 characters of logic, so "GetFacilityById" contributes "ById". A
			// logic string shorter than 11 characters makes Substring throw.
			nameParts[2] = logic.Substring(11).Trim();
			nameParts[3] = "_";
			nameParts[4] = transid.Trim();
			nameParts[5] = ".xml";
			result = nameParts[0] + nameParts[1] + nameParts[2] + nameParts[3] + nameParts[4] + nameParts[5];

			// Falls back to d:/xml when no "outdir" setting exists. The directory is not created
			// here, so a missing directory makes SaveToXml fail.
			outdir = ConfigurationSettings.AppSettings["outdir"];
			if(outdir == null)
				outdir = "d:/xml";

			result = outdir.Trim() + "/" + result;
			return result;
		}

		/// <summary>
		/// FileMode.Create overwrites an existing file. The file is written in UTF-16
		/// (Encoding.Unicode). Any exception is caught, its message is printed, and false is
		/// returned.
		/// </summary>
		private bool SaveToXml(string filename, DataSet dataset)
		{
			bool bResult = false;
			try
			{
				///create a filestream object
				using(FileStream outstream = new FileStream(filename,FileMode.Create))
				{
					///create an xmlTextWriter object in unicode format
					XmlTextWriter xml_stream = new XmlTextWriter(outstream,Encoding.Unicode);
					///write out the dataset to the Xml persistent media
					dataset.WriteXml(xml_stream);
					///close the XmlTextWriter object
					xml_stream.Close();
				}
				bResult = true;
			}
			catch(Exception oe)
			{
				Console.WriteLine(oe.Message);
				bResult = false;
			}
			return bResult;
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
				// Rethrows with the original message and the caught exception's inner exception.
				throw new Exception(xe.Message, xe.InnerException);
			}
			return sReturn;

		}


   	}


}
