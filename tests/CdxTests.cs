/*
 * Exercises the v1.0 endpoint through the shared Node fixture. Most tests sign in with
 * Authenticate, call one operation and check its return value or fault. Where an operation logs to
 * the node's database, the returned id is read back with Transaction. Query rows are seeded into
 * TEMPO under a fresh Tag so that runs sharing the database stay apart. Submit and Download go as
 * hand-built DIME messages, which Record writes and the Download test parses.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using Xunit;
using static Node;

/// <summary>cdx_v10, the v1.0 node endpoint.</summary>
[Collection("node")]
public class CdxTests
{
	private readonly Node node;

	public CdxTests(Node node)
	{
		this.node = node;
	}

	/// <summary>
	/// Answers the token that Authenticate returns; a refused sign-in comes back as a SOAP fault,
	/// which Node.Return throws as Fault.
	/// </summary>
	private string SignIn(string user, string password)
	{
		return node.Call("Authenticate", S("userId", user), S("credential", password), S("authenticationMethod", "password"));
	}

	private string Demo()
	{
		return SignIn("demoagent", "PASSWORD_PLACEHOLDER");
	}

	private string[] Services(string token, string type)
	{
		return node.V10Call("GetServices", S("securityToken", token), S("serviceType", type))
			.ChildNodes.Cast<XmlNode>().Select(n => n.InnerText).ToArray();
	}

	[Fact]
	public void NodePingAnswersReadyAndTestsTheDatabaseOnConnect()
	{
		Assert.Equal("Ready", node.Call("NodePing", S("Hello", "connect")));
		Assert.Equal("Ready", node.Call("NodePing", S("Hello", "Connect")));
	}

	[Fact]
	public void DemoAccountGetsTheDebugToken()
	{
		Assert.Equal("DEBUG-TOKEN-PLACEHOLDER", Demo());
	}

	[Fact]
	public void GetServicesListsAdminsServicesAndNothingForAnUnknownType()
	{
		string token = Demo();
		Assert.Equal(new[] { "ServiceType", "Interfaces", "Query", "Execute" }, Services(token, "ServiceTypes"));
		Assert.Equal(new[] { "GetFacilityById", "GetFacilityByName", "GetFacilityByLocalityName", "GetFacilityByStateId",
			"GetFacilityByChangeDate" }, Services(token, "Query"));
		Assert.Empty(Services(token, "Execute"));
	}

	[Fact]
	public void ExecuteAnswersZero()
	{
		Assert.Equal("0", node.Call("Execute", S("securityToken", Demo()), S("request", "Anything"), Strings("parameters", "a")));
	}

	[Fact]
	public void RefusedTokenFaults()
	{
		// A token that was never issued is refused by both operations: Execute reports it in the
		// fault string, Query through the fault code.
		Fault fault = Assert.Throws<Fault>(() => node.Call("Execute", S("securityToken", "no-such-token"), S("request", "x"), Strings("parameters")));
		Assert.Contains("Token Expired", fault.Message);
		fault = Assert.Throws<Fault>(() => node.Call("Query", S("securityToken", "no-such-token"), S("request", "GetFacilityByChangeDate"),
			"<rowId xsi:type=\"xsd:integer\">0</rowId>", "<maxRows xsi:type=\"xsd:integer\">0</maxRows>", Strings("parameters")));
		Assert.Equal("E_Query", fault.Code);
	}

	[Theory]
	[InlineData("GetFacilityById", 1, "id")]
	[InlineData("GetFacilityByName", 1, "name")]
	[InlineData("GetFacilityByLocalityName", 1, "town")]
	[InlineData("GetFacilityByStateId", 0, "state")]
	[InlineData("GetFacilityByChangeDate", 1, "2026-06-01")]
	public void QueryReturnsLogsAndSavesTheFacilities(string request, int index, string column)
	{
		// The first row carries the tag in every column and must be found; the second shares only
		// the tag and must be left out. The tag also makes the parameter string unique, so the
		// NODE_TRANSACTION lookup below finds only this run's row.
		string tag = Tag();
		Sql("INSERT INTO TEMPO.V_FRS_FACILITYINFO VALUES ('id" + tag + "', 'name" + tag + "', 'town" + tag + "', 'state" + tag + "', '2026-12-01'),"
			+ " ('other" + tag + "', 'mill" + tag + "', 'elsewhere', 'XX', '2026-01-01')");
		// Trace: GetFacilityByStateId with index 0 gives {"state"+tag, tag}, and GetFacilityById
		// with index 1 gives {"", "id"+tag}.
		string[] parameters = { "", tag };
		parameters[index] = column + tag;

		XmlElement result = node.V10Call("Query", S("securityToken", Demo()), S("request", request),
			"<rowId xsi:type=\"xsd:integer\">0</rowId>", "<maxRows xsi:type=\"xsd:integer\">0</maxRows>", Strings("parameters", parameters));

		XmlDocument facilities = new XmlDocument();
		// The results element holds the facility document as escaped text, so its InnerText is
		// parsed as a second XML document.
		facilities.LoadXml(result["results"].InnerText);
		Assert.Equal("FacilitySiteList", facilities.DocumentElement.Name);
		Assert.Contains("name" + tag, facilities.SelectNodes("//FacilitySiteDetails/FACILITYSITENAME").Cast<XmlNode>().Select(n => n.InnerText));
		Assert.Null(facilities.SelectSingleNode("//FACILITYSITENAME[.='mill" + tag + "']"));
		// The parameters joined with commas are stored as NODE_TRANS_PARAM, which locates the
		// transaction this query logged.
		string id = Sql("SELECT NODE_TRANS_ID FROM NODE_TRANSACTION WHERE NODE_TRANS_PARAM = '" + string.Join(",", parameters) + "'");
		Assert.Equal("QUERY|XML|" + request + "|" + string.Join(",", parameters) + "|demoagent|3", Transaction(id));
		// Substring(11) drops the leading "GetFacility", so GetFacilityById is saved as
		// FacilitySiteList_ById_ followed by the transaction id and .xml.
		string saved = Path.Combine(Root, "site", "xml", "FacilitySiteList_" + request.Substring(11) + "_" + id + ".xml");
		Assert.Contains("name" + tag, File.ReadAllText(saved));
	}

	[Fact]
	public void SignedInAccountsTokenIsAcceptedAndLoggedBySolicit()
	{
		string token = SignIn("nodeuser", "nodepass");
		Assert.Equal(new[] { "Admin", "Send", "Database", "Retrieve" }, Services(token, "Interfaces"));

		string id = node.Call("Solicit", S("securityToken", token), S("returnURL", "http://client.example/back"),
			S("request", "GetFacilityByStateId"), Strings("parameters", "MN", "x"));

		// Solicit logs the return URL as the source and the comma-joined parameters, with status
		// 0.
		Assert.Equal("http://client.example/back|SOLICIT|GetFacilityByStateId|MN,x|nodeuser|0", Transaction(id));
	}

	[Fact]
	public void WrongPasswordIsAnUnknownUser()
	{
		// A wrong password gives the same fault code as an unknown user id, for the demo account
		// too.
		Assert.Equal("UnknownUser", Assert.Throws<Fault>(() => SignIn("nodeuser", "wrong")).Code);
		Assert.Equal("UnknownUser", Assert.Throws<Fault>(() => SignIn("demoagent", "wrong")).Code);
	}

	[Fact]
	public void NotifyIsLoggedAsReceived()
	{
		string token = Demo();
		string id = node.Call("Notify", S("securityToken", token), S("nodeAddress", "http://other.example/node"),
			S("dataflow", "http://flows.example/FRS"));

		Assert.Equal("http://other.example/node|http://flows.example/FRS|Notify|FRS|demoagent|0", Transaction(id));
		Assert.Equal("RECEIVED", node.Call("GetStatus", S("securityToken", token), S("transactionId", id)));
	}

	[Fact]
	public void GetStatusOfAnUnknownIdFaults()
	{
		Fault fault = Assert.Throws<Fault>(() => node.Call("GetStatus", S("securityToken", Demo()), S("transactionId", Guid.NewGuid().ToString())));
		Assert.Contains("Invalid Transaction Id", fault.Message);
	}

	/// <summary>
	/// Lays out one DIME record the way SoapContextExtension.WriteRecord does. The 12-byte header
	/// has flag byte 0x08, plus 0x04 on the first record and 0x02 on the last, and the type format
	/// in the high four bits of byte 1. Bytes 2 to 5 are zero, followed by big-endian type and data
	/// lengths. The type and the data follow, each zero-padded to a multiple of 4; a 23-byte body
	/// gets one pad byte.
	/// </summary>
	private static byte[] Record(bool first, bool last, int typeFormat, string type, byte[] data)
	{
		MemoryStream record = new MemoryStream();
		byte[] typeBytes = Encoding.ASCII.GetBytes(type);
		record.Write(new byte[] { (byte)(0x08 | (first ? 4 : 0) | (last ? 2 : 0)), (byte)(typeFormat << 4), 0, 0, 0, 0,
			(byte)(typeBytes.Length >> 8), (byte)typeBytes.Length, (byte)(data.Length >> 24), (byte)(data.Length >> 16),
			(byte)(data.Length >> 8), (byte)data.Length }, 0, 12);
		record.Write(typeBytes, 0, typeBytes.Length);
		record.Write(new byte[3], 0, (4 - typeBytes.Length % 4) % 4);
		record.Write(data, 0, data.Length);
		record.Write(new byte[3], 0, (4 - data.Length % 4) % 4);
		return record.ToArray();
	}

	/// <summary>
	/// The envelope record is also the last one when no attachments are given; otherwise the last
	/// attachment carries that flag. The reply is read like any SOAP reply, so a fault throws.
	/// </summary>
	private string Submit(params byte[][] attachments)
	{
		byte[] envelope = Encoding.UTF8.GetBytes(Envelope(V10, "Submit", new[] { S("securityToken", Demo()),
			S("transactionId", ""), S("dataflow", "FRS") }));
		byte[] message = Record(true, attachments.Length == 0, 2, "http://schemas.xmlsoap.org/soap/envelope/", envelope)
			.Concat(attachments.SelectMany((a, i) => Record(false, i == attachments.Length - 1, 1, "text/xml", a))).ToArray();
		return Return(Post(node.CdxUrl, "http://node.example/rallemex/Submit", "application/dime", message).Item2).InnerText;
	}

	[Fact]
	public void SubmitWithAnAttachmentIsPending()
	{
		string id = Submit(Encoding.UTF8.GetBytes("<Facility>one</Facility>"));

		Assert.Equal("SUBMIT|FRS|SUBMIT||demoagent|1", Transaction(id));
		Assert.Equal("PENDING", node.Call("GetStatus", S("securityToken", Demo()), S("transactionId", id)));
	}

	[Fact]
	public void SubmitWithoutAnAttachmentFaults()
	{
		Assert.Throws<Fault>(() => Submit());
	}

	[Fact]
	public void DownloadSendsTheSubmittedDocumentAsTheSecondDimeRecord()
	{
		byte[] file = Encoding.UTF8.GetBytes("<FacilitySiteList>" + Tag() + "</FacilitySiteList>");
		string id = Submit(file);

		Tuple<string, byte[]> reply = Post(node.CdxUrl, "http://node.example/rallemex/Download", "text/xml; charset=utf-8",
			Encoding.UTF8.GetBytes(Envelope(V10, "Download", new[] { S("securityToken", Demo()), S("transactionId", id), S("dataflow", "FRS") })));

		Assert.Equal("application/dime", reply.Item1);
		byte[] message = reply.Item2;
		// 0x0C is 0x08 with the first flag and no last flag, so at least one more record must
		// follow.
		Assert.Equal(0x0C, message[0]);
		int typeLength = message[6] << 8 | message[7], envelopeLength = message[8] << 24 | message[9] << 16 | message[10] << 8 | message[11];
		// The envelope type is 41 characters, which Padded rounds to 44, so the second record
		// starts at 12 + 44 + the padded envelope length.
		int second = 12 + Padded(typeLength) + Padded(envelopeLength);
		Assert.Equal("http://schemas.xmlsoap.org/soap/envelope/", Encoding.ASCII.GetString(message, 12, typeLength));
		XmlDocument envelope = new XmlDocument();
		envelope.Load(new MemoryStream(message, 12 + Padded(typeLength), envelopeLength));
		Assert.Equal("DownloadResponse", envelope.SelectSingleNode("//*[local-name()='Body']/*").LocalName);
		// 0x0A marks the second record as last and not first, and 0x10 is type format 1 in the
		// high bits. Its type length is read from byte 7 alone, which suffices for "text/xml".
		Assert.Equal(0x0A, message[second]);
		Assert.Equal(0x10, message[second + 1]);
		Assert.Equal("text/xml", Encoding.ASCII.GetString(message, second + 12, message[second + 7]));
		// Take(file.Length) leaves out the padding after the data.
		Assert.Equal(file, message.Skip(second + 12 + Padded(message[second + 7])).Take(file.Length).ToArray());
	}

	private static int Padded(int length)
	{
		// Rounds up to a multiple of 4: 41 gives 44, and 8 stays 8.
		return (length + 3) / 4 * 4;
	}
}
