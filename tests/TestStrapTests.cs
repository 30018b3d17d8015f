/*
 * Calls the test strap through Node.Test under the v0.9 or cdx namespace and checks its answers
 * against rows put into TEMPO or logged in NODE_TRANSACTION.
 */
using System;
using Xunit;
using static Node;

/// <summary>test_v10, the node's test strap.</summary>
[Collection("node")]
public class TestStrapTests
{
	private readonly Node node;

	public TestStrapTests(Node node)
	{
		this.node = node;
	}

	[Fact]
	public void QueryReturnsTheFacilities()
	{
		string tag = Tag();
		Sql("INSERT INTO TEMPO.V_FRS_FACILITYINFO VALUES ('s" + tag + "', 'Works " + tag + "', 'Lakeland', 'st" + tag + "', '2026-12-01')");

		// The seeded state id goes in param1; param2 is sent empty.
		string xml = node.Test(V09, "Query", S("request", "GetFacilityByStateId"), "<rowId xsi:type=\"xsd:int\">0</rowId>",
			"<maxRows xsi:type=\"xsd:int\">0</maxRows>", S("param1", "st" + tag), S("param2", ""));

		Assert.Contains("<FACILITYSITENAME>Works " + tag + "</FACILITYSITENAME>", xml);
	}

	[Fact]
	public void SQLTestReadsFacility2299OfTheConfiguredDatabase()
	{
		string name = "Station " + Tag();
		// The row is replaced first, so exactly one facility 2299 exists whatever earlier runs
		// left.
		Sql("DELETE FROM TEMPO.V_FRS_FACILITYINFO WHERE STATEFACILITYIDENTIFIER = '2299';"
			+ " INSERT INTO TEMPO.V_FRS_FACILITYINFO VALUES ('2299', '" + name + "', 'Lakeland', 'MN', '2026-12-01')");

		Assert.Equal(name, node.Test(Cdx, "SQLTest", S("ConnectString", "")));
		// A connect string naming no existing database yields the same name, so the answer comes
		// from the configured database either way.
		Assert.Equal(name, node.Test(Cdx, "SQLTest", S("ConnectString", "Data Source=NO_SUCH_DB;User ID=NOBODY;Password=x")));
	}

	[Fact]
	public void TransactionTestFindsNoStatusForANewId()
	{
		Assert.Equal("", node.Test(Cdx, "TransactionTest", S("TestType", "GetStatus")));
	}

	[Fact]
	public void SubmitAndNotifyAreLogged()
	{
		Assert.Equal("SUBMIT|FRS|SUBMIT||test_v099|1", Transaction(node.Test(V09, "Submit", S("documentname", "doc"))));
		Assert.Equal("http://other.example/node|test|Notify|Test|test_v09|0",
			Transaction(node.Test(V09, "Notify", S("nodeAddress", "http://other.example/node"), S("dataflow", "test"))));
	}

	[Fact]
	public void TestTokenAnswersTheUserOrTheFault()
	{
		Assert.Equal("nodeuser", node.Test(V09, "TestToken", S("userid", "nodeuser"), S("credentials", "nodepass")));
		// A refused sign-in is answered as text containing the fault, not as a SOAP fault.
		Assert.Contains("wrong password", node.Test(V09, "TestToken", S("userid", "nodeuser"), S("credentials", "bad")));
	}
}
