/// <summary>
/// This module holds the Enumerations for the Network Web Services
/// </summary>

/// <remarks>
/// Network Enumerations
/// </remarks>
[System.Xml.Serialization.SoapTypeAttribute("DocumentType","http://www.neien.org/schema/v0.9/cdx.xsd")]
public enum DocumentType
{
	/// <summary>
	/// The member names are the values sent over SOAP, so renaming one changes what clients see.
	/// </summary>
	XML,
	FLAT,
	BIN,
	ZIP,
	OTHER
}
[System.Xml.Serialization.SoapTypeAttribute("ServiceType","http://www.neien.org/schema/v0.9/cdx.xsd")]
public enum ServiceType
{
	ServiceTypes,
	Interfaces,
	Query,
	Execute,
	DataFlows
}
[System.Xml.Serialization.SoapTypeAttribute("DataFlow","http://www.neien.org/schema/v0.9/cdx.xsd")]
public enum DataFlow
{
	TEST,
	FRS,
	NEI
}

namespace rallemex.net.epacdxnode.naas {
	/// <summary>
	/// The shown calls pass only password, from AuthorizeUser and TestToken.
	/// </summary>
	[System.Xml.Serialization.SoapTypeAttribute("AuthMethod","http://neien.org/schema/cdxSecurity.xsd")]
	public enum AuthMethod
	{
		password,
		digest,
		certificate,
		SAML
	}
}
