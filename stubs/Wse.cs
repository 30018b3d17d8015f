// Stand-in for WSE 1.0 (Microsoft.Web.Services), which no registry serves: only the members the node
// calls, and a SoapExtension, registered in the site's web.config, that gives every SOAP request its
// own request and response SoapContext and reads and writes the DIME attachments they carry.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Web;
using System.Web.Services.Protocols;
using Microsoft.Web.Services.Dime;

namespace Microsoft.Web.Services
{
	public class SoapContext
	{
		private readonly List<DimeAttachment> attachments = new List<DimeAttachment>();

		public List<DimeAttachment> Attachments
		{
			get { return attachments; }
		}
	}

	public static class HttpSoapContext
	{
		public static SoapContext RequestContext
		{
			get { return Get("RequestContext"); }
		}

		public static SoapContext ResponseContext
		{
			get { return Get("ResponseContext"); }
		}

		private static SoapContext Get(string name)
		{
			HttpContext http = HttpContext.Current;
			return http == null ? null : (SoapContext)http.Items[typeof(HttpSoapContext).FullName + name];
		}

		internal static void Begin(HttpContext http)
		{
			http.Items[typeof(HttpSoapContext).FullName + "RequestContext"] = new SoapContext();
			http.Items[typeof(HttpSoapContext).FullName + "ResponseContext"] = new SoapContext();
		}
	}

	/// <summary>
	/// Adds nothing to SoapHttpClientProtocol in this stub, so a client has no request or response
	/// SoapContext. WSE's class carries both.
	/// </summary>
	public class WebServicesClientProtocol : SoapHttpClientProtocol
	{
	}

	/// <summary>
	/// On the server, a request of type application/dime goes on as its first record, the SOAP
	/// envelope, and its other records become the request's attachments; a response with attachments
	/// goes out as application/dime. Everything else, client calls included, passes as it is.
	/// </summary>
	public class SoapContextExtension : SoapExtension
	{
		private const string EnvelopeType = "http://schemas.xmlsoap.org/soap/envelope/";
		private Stream wire;
		private MemoryStream chained;

		public override object GetInitializer(Type serviceType)
		{
			return null;
		}

		public override object GetInitializer(LogicalMethodInfo methodInfo, SoapExtensionAttribute attribute)
		{
			return null;
		}

		public override void Initialize(object initializer)
		{
		}

		public override Stream ChainStream(Stream stream)
		{
			wire = stream;
			chained = new MemoryStream();
			return chained;
		}

		public override void ProcessMessage(SoapMessage message)
		{
			HttpContext http = message is SoapServerMessage ? HttpContext.Current : null;
			if (message.Stage == SoapMessageStage.BeforeDeserialize)
			{
				if (http != null)
					HttpSoapContext.Begin(http);
				if (http != null && http.Request.ContentType.StartsWith("application/dime"))
				{
					ReadRecords(HttpSoapContext.RequestContext);
					message.ContentType = "text/xml; charset=utf-8";
				}
				else
					wire.CopyTo(chained);
				chained.Position = 0;
			}
			else if (message.Stage == SoapMessageStage.AfterSerialize)
			{
				chained.Position = 0;
				if (http != null && HttpSoapContext.ResponseContext.Attachments.Count > 0)
				{
					http.Response.ContentType = "application/dime";
					WriteRecords(HttpSoapContext.ResponseContext.Attachments);
				}
				else
					chained.CopyTo(wire);
			}
		}

		private void ReadRecords(SoapContext context)
		{
			BinaryReader reader = new BinaryReader(wire);
			bool last = false;
			for (int n = 0; !last; n++)
			{
				byte[] header = reader.ReadBytes(12);
				if (header.Length < 12)
					throw new InvalidDataException("DIME record header is cut short");
				last = (header[0] & 0x02) != 0;
				int typeFormat = header[1] >> 4;
				ReadPadded(reader, Number(header, 2, 2));
				ReadPadded(reader, Number(header, 4, 2));
				string type = Encoding.ASCII.GetString(ReadPadded(reader, Number(header, 6, 2)));
				byte[] data = ReadPadded(reader, Number(header, 8, 4));
				if (n == 0)
					chained.Write(data, 0, data.Length);
				else
					context.Attachments.Add(new DimeAttachment(type, (TypeFormatEnum)typeFormat, new MemoryStream(data)));
			}
		}

		private void WriteRecords(List<DimeAttachment> attachments)
		{
			WriteRecord(2, EnvelopeType, chained, true, false);
			for (int i = 0; i < attachments.Count; i++)
			{
				using (Stream data = attachments[i].Stream)
					WriteRecord((int)attachments[i].TypeFormat, attachments[i].Type, data, false, i == attachments.Count - 1);
			}
		}

		private void WriteRecord(int typeFormat, string type, Stream data, bool first, bool last)
		{
			MemoryStream content = new MemoryStream();
			data.CopyTo(content);
			byte[] typeBytes = Encoding.ASCII.GetBytes(type);
			long length = content.Length;
			byte[] header = new byte[12];
			header[0] = (byte)(0x08 | (first ? 0x04 : 0) | (last ? 0x02 : 0));
			header[1] = (byte)(typeFormat << 4);
			header[6] = (byte)(typeBytes.Length >> 8);
			header[7] = (byte)typeBytes.Length;
			for (int i = 0; i < 4; i++)
				header[8 + i] = (byte)(length >> (24 - 8 * i));
			wire.Write(header, 0, 12);
			WritePadded(typeBytes, typeBytes.Length);
			WritePadded(content.GetBuffer(), (int)length);
		}

		private void WritePadded(byte[] bytes, int length)
		{
			wire.Write(bytes, 0, length);
			wire.Write(new byte[3], 0, (4 - length % 4) % 4);
		}

		private static int Number(byte[] bytes, int offset, int size)
		{
			int value = 0;
			for (int i = 0; i < size; i++)
				value = (value << 8) | bytes[offset + i];
			return value;
		}

		private static byte[] ReadPadded(BinaryReader reader, int length)
		{
			byte[] bytes = reader.ReadBytes(length);
			if (bytes.Length < length)
				throw new InvalidDataException("DIME record is cut short");
			reader.ReadBytes((4 - length % 4) % 4);
			return bytes;
		}
	}
}

namespace Microsoft.Web.Services.Dime
{
	public enum TypeFormatEnum
	{
		MediaType = 1,
		AbsoluteUri = 2
	}

	public class DimeAttachment
	{
		private readonly string path;
		private readonly Stream stream;

		public DimeAttachment(string type, TypeFormatEnum typeFormat, string path)
		{
			Type = type;
			TypeFormat = typeFormat;
			this.path = path;
		}

		internal DimeAttachment(string type, TypeFormatEnum typeFormat, Stream stream)
		{
			Type = type;
			TypeFormat = typeFormat;
			this.stream = stream;
		}

		internal string Type { get; private set; }

		internal TypeFormatEnum TypeFormat { get; private set; }

		public Stream Stream
		{
			get { return stream != null ? stream : File.OpenRead(path); }
		}
	}
}
