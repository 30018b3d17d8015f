/*
 * Starts the node once by running start-node and keeps the two service URLs it prints for every
 * test in the "node" collection. Tests build SOAP-encoded requests with S, Strings and Envelope
 * and send them with Post, directly or through V10Call, Call and Test. Return then gives the
 * result element or throws Fault. Sql and Transaction read the node's SQLite files through the
 * sqlite3 tool, so tests can seed rows and check what an operation logged.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Security;
using System.Text;
using System.Xml;
using Xunit;

/// <summary>The node as start-node runs it, shared by every test and stopped after the last one.</summary>
public sealed class Node : IDisposable
{
	public const string V10 = "http://www.ExchangeNetwork.net/schema/v1.0/cdx.xsd";
	public const string V09 = "http://www.ExchangeNetwork.net/schema/v0.9/cdx.xsd";
	public const string Cdx = "http://ExchangeNetwork.net/schema/cdx.xsd";
	/// <summary>
	/// FindRoot walks up from the test binaries to the first folder that holds start-node.
	/// </summary>
	public static readonly string Root = FindRoot(AppDomain.CurrentDomain.BaseDirectory);
	public readonly string CdxUrl, TestUrl;
	private readonly Process process;

	public Node()
	{
		ProcessStartInfo start = new ProcessStartInfo("bash", "start-node");
		start.WorkingDirectory = Root;
		start.UseShellExecute = false;
		start.RedirectStandardOutput = true;
		process = Process.Start(start);
		// start-node must print the cdx URL first and the test URL second. ReadLine gives null
		// once output ends, so checking TestUrl also covers a missing first line.
		CdxUrl = process.StandardOutput.ReadLine();
		TestUrl = process.StandardOutput.ReadLine();
		if (TestUrl == null)
			throw new InvalidOperationException("start-node printed no service URLs");
	}

	public void Dispose()
	{
		// Sends kill with its default signal to the started bash process, then waits up to 30
		// seconds for it to end.
		Process.Start("kill", process.Id.ToString()).WaitForExit();
		process.WaitForExit(30000);
	}

	private static string FindRoot(string dir)
	{
		// The trailing slash is trimmed because GetDirectoryName of "/a/b/" is "/a/b", which would
		// never move up. If no ancestor holds start-node, the walk ends in an exception.
		return File.Exists(Path.Combine(dir, "start-node")) ? dir : FindRoot(Path.GetDirectoryName(dir.TrimEnd('/')));
	}

	public static string S(string name, string value)
	{
		// Escapes the value: S("userId", "a<b") gives the element text a&lt;b. Its xsi and xsd
		// prefixes are declared by Envelope.
		return "<" + name + " xsi:type=\"xsd:string\">" + SecurityElement.Escape(value) + "</" + name + ">";
	}

	public static string Strings(string name, params string[] values)
	{
		// The count in arrayType follows the values, so Strings("parameters") gives xsd:string[0]
		// and no item elements.
		return "<" + name + " xsi:type=\"soapenc:Array\" soapenc:arrayType=\"xsd:string[" + values.Length + "]\">"
			+ string.Concat(values.Select(v => S("item", v))) + "</" + name + ">";
	}

	public static string Envelope(string ns, string method, string[] parts)
	{
		// Declares the soap, soapenc, xsi and xsd prefixes the parts rely on and puts the parts
		// inside the method element of namespace ns.
		return "<?xml version=\"1.0\" encoding=\"utf-8\"?><soap:Envelope xmlns:soap=\"http://schemas.xmlsoap.org/soap/envelope/\""
			+ " xmlns:soapenc=\"http://schemas.xmlsoap.org/soap/encoding/\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\""
			+ " xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" soap:encodingStyle=\"http://schemas.xmlsoap.org/soap/encoding/\">"
			+ "<soap:Body><q:" + method + " xmlns:q=\"" + ns + "\">" + string.Concat(parts) + "</q:" + method + "></soap:Body></soap:Envelope>";
	}

	/// <summary>A cdx_v10 operation's return element.</summary>
	public XmlElement V10Call(string method, params string[] parts)
	{
		return Return(Post(CdxUrl, "http://node.example/rallemex/" + method, "text/xml; charset=utf-8",
			Encoding.UTF8.GetBytes(Envelope(V10, method, parts))).Item2);
	}

	public string Call(string method, params string[] parts)
	{
		return V10Call(method, parts).InnerText;
	}

	/// <summary>A test_v10 operation's return value.</summary>
	public string Test(string ns, string method, params string[] parts)
	{
		return Return(Post(TestUrl, "", "text/xml; charset=utf-8", Encoding.UTF8.GetBytes(Envelope(ns, method, parts))).Item2).InnerText;
	}

	/// <summary>Posts a request and answers the response's content type and body.</summary>
	public static Tuple<string, byte[]> Post(string url, string action, string contentType, byte[] body)
	{
		HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
		request.Method = "POST";
		request.ContentType = contentType;
		request.Headers["SOAPAction"] = "\"" + action + "\"";
		using (Stream stream = request.GetRequestStream())
			stream.Write(body, 0, body.Length);
		HttpWebResponse response;
		try
		{
			// A SOAP fault arrives with an error status, which GetResponse throws as WebException.
			// Its Response still holds the fault body, so it is read the same way.
			response = (HttpWebResponse)request.GetResponse();
		}
		catch (WebException e)
		{
			response = (HttpWebResponse)e.Response;
		}
		using (response)
		using (MemoryStream content = new MemoryStream())
		{
			response.GetResponseStream().CopyTo(content);
			return Tuple.Create(response.ContentType, content.ToArray());
		}
	}

	/// <summary>The return element of a SOAP reply, followed where it is a reference; a fault throws.</summary>
	public static XmlElement Return(byte[] reply)
	{
		XmlDocument doc = new XmlDocument();
		doc.Load(new MemoryStream(reply));
		XmlElement fault = (XmlElement)doc.SelectSingleNode("//*[local-name()='Fault']");
		if (fault != null)
			throw new Fault(fault["faultcode"].InnerText, fault["faultstring"].InnerText);
		// This is the first child of the operation's response element.
		XmlElement result = (XmlElement)doc.SelectSingleNode("//*[local-name()='Body']/*[1]/*[1]");
		string href = result.GetAttribute("href");
		// A SOAP-encoded reply may point to its value: href="#id1" is followed to the element
		// whose id is id1.
		return href == "" ? result : (XmlElement)doc.SelectSingleNode("//*[@id='" + href.Substring(1) + "']");
	}

	/// <summary>Runs SQL on the node's database, TEMPO attached, and answers what sqlite3 prints.</summary>
	public static string Sql(string sql)
	{
		ProcessStartInfo start = new ProcessStartInfo("sqlite3", "DB_USER_PLACEHOLDER.db");
		start.WorkingDirectory = Path.Combine(Root, "site", "NODEDB.EXAMPLE");
		start.UseShellExecute = false;
		start.RedirectStandardInput = true;
		start.RedirectStandardOutput = true;
		using (Process sqlite = Process.Start(start))
		{
			// Closing input ends the sqlite3 session. Output is read to its end before waiting, so
			// a full pipe cannot stall the tool.
			sqlite.StandardInput.Write("ATTACH 'TEMPO.db' AS TEMPO;\n" + sql + ";\n");
			sqlite.StandardInput.Close();
			// sqlite3 joins each row's columns with '|' by default, the shape Transaction answers;
			// a query with no rows gives an empty string.
			string output = sqlite.StandardOutput.ReadToEnd().Trim();
			sqlite.WaitForExit();
			return output;
		}
	}

	/// <summary>The transaction row of an id, its columns joined with '|'.</summary>
	public static string Transaction(string id)
	{
		return Sql("SELECT NODE_TRANS_SOURCE, NODE_TRANS_DATAFLOW, NODE_TRANS_REQUEST, NODE_TRANS_PARAM, NODE_TRANS_UID,"
			+ " NODE_TRANS_STATUS_ID FROM NODE_TRANSACTION WHERE NODE_TRANS_ID = '" + id + "'");
	}

	public static string Tag()
	{
		// Ten hex characters of a new GUID keep each test's rows and values apart in the shared
		// database.
		return Guid.NewGuid().ToString("N").Substring(0, 10);
	}
}

public sealed class Fault : Exception
{
	public readonly string Code;

	public Fault(string code, string message) : base(message)
	{
		Code = code;
	}
}

/// <summary>
/// xUnit creates one Node for the whole "node" collection and disposes it after the last test.
/// Classes in one collection don't run in parallel, so they take turns with the node.
/// </summary>
[CollectionDefinition("node")]
public class NodeCollection : ICollectionFixture<Node>
{
}
