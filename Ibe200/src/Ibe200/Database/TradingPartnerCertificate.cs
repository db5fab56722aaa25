using System;
using System.Globalization;
using Core;

namespace Ibe200.Database
{
#if EDI_AS2
	internal class TradingPartnerCertificate : CloneableBase
	{
		public const int UsageNone = 0;
		public const int UsageTlsClient = 1;
		public const int UsageTlsServer = 2;
		public const int UsageKeyEncipherment = 4;
		public const int UsageDigitalSignature = 8;
		public const int UsageAll = 15;
		public const int StatusNone = 0;
		public const int StatusAccepted = 1;
		public const int StatusRejected = 2;
		private int responseStatus;
		private int dataFormat;
		public TradingPartnerCertificate() : this(true)
		{
		}
		private TextBuffer issuerName = new TextBuffer();
		private TextBuffer serialNumber = new TextBuffer();
		private byte[] rawP7b = new byte[0];
		private TextBuffer contentId = new TextBuffer();
		private TextBuffer respondByDate = new TextBuffer();
		private TextBuffer responseUrl = new TextBuffer();
		/// <summary>
		/// By default all four usage bits are set, which is the value 15, the same as UsageAll.
		/// </summary>
		private int certUsage = UsageNone | UsageTlsClient | UsageTlsServer | UsageDigitalSignature | UsageKeyEncipherment;
		private TextBuffer rejectionReason = new TextBuffer();
		/// <summary>
		/// The default source is the text "MY" with data format 0, not certificate bytes. How that
		/// is read depends on CertificateHandle.
		/// </summary>
		private byte[] certBytes = StringUtil.GetBytes("MY");
		private string certPassword = "";
		private string certFilter = "";
		/// <summary>
		/// Pass false when the content ID will come from parsed XML, so no ID is generated
		/// needlessly.
		/// </summary>
		public TradingPartnerCertificate(bool generateContentId)
		{
			if (generateContentId)
			{
				contentId.SetValue(CertificateExchangeDocument.GenerateRequestId() + ".p7b");
			}
		}
		public string GetIssuerName()
		{
			return issuerName.GetValue();
		}
		public string GetSerialNumber()
		{
			return serialNumber.GetValue();
		}
		public byte[] GetRawP7b()
		{
			return rawP7b;
		}
		public string GetContentId()
		{
			return contentId.GetValue();
		}
		public string GetRespondByDate()
		{
			return respondByDate.GetValue();
		}
		public string GetResponseUrl()
		{
			return responseUrl.GetValue();
		}
		public int GetCertUsage()
		{
			return certUsage;
		}
		public int GetResponseStatus()
		{
			return responseStatus;
		}
		public string GetRejectionReason()
		{
			return rejectionReason.GetValue();
		}
		public bool IsAccepted()
		{
			return GetResponseStatus() == StatusAccepted;
		}
		public int GetDataFormat()
		{
			return dataFormat;
		}
		public byte[] GetCertBytes()
		{
			return certBytes;
		}
		public string GetCertPassword()
		{
			return certPassword;
		}
		public string GetCertFilter()
		{
			return certFilter;
		}
		public void SetIssuerName(string value)
		{
			issuerName.SetValue(value);
		}
		public void SetSerialNumber(string value)
		{
			serialNumber.SetValue(value);
		}
		/// <summary>
		/// Looks through a received P7B bundle for the certificate whose serial number and issuer
		/// match this entry, writes that certificate to outputPath, and then points this entry at
		/// the written file. Throws EngineException 508 listing every candidate when nothing
		/// matches.
		/// </summary>
		public void SelectCertificateFromP7b(byte[] p7b, string outputPath)
		{
			rawP7b = p7b;
			// The "*" filter with format 12 loads every certificate in the bundle, so each one can
			// be compared.
			certFilter = "*";
			certBytes = rawP7b;
			dataFormat = 12;
			certPassword = "";
			CertificateHandle handle = new CertificateHandle(dataFormat, certBytes, certPassword, certFilter);
			CertificateHandle[] candidates = handle.GetCertificates();
			bool found = false;
			string summary = "";
			for (int i = 0; i < candidates.Length; i++)
			{
				string serial = HexToDecimalString(candidates[i].GetSerialNumber());
				string issuer = candidates[i].GetIssuer();
				// The summary of every candidate is collected only for the error message thrown
				// when no certificate matches.
				summary = summary + " Cert " + i + " (Serial=\"" + serial + "\" Issuer=\"" + issuer + "\").";
				if (SerialNumbersMatch(serial, GetSerialNumber()) && DistinguishedNamesMatch(issuer, GetIssuerName()))
				{
					found = true;
					// Reloads the bundle filtered by the matched subject, so only that certificate
					// is exported.
					certFilter = candidates[i].GetSubject();
					handle = new CertificateHandle(dataFormat, certBytes, certPassword, certFilter);
					// If the write fails, the loop stops with the match recorded, so no exception
					// is thrown and this entry keeps the bundle settings of format 12, the raw
					// bytes and the subject filter.
					if (!WriteFile(outputPath, handle.ExportToBytes()))
					{
						break;
					}
					// After a successful write, format 8 with certBytes holding the path points
					// this entry at the file that was just written.
					dataFormat = 8;
					certBytes = StringUtil.GetBytes(outputPath);
					certFilter = "*";
					break;
				}
			}
			if (!found)
			{
				string message = "CEM Error: Cannot find the certificate (Serial=\"" + GetSerialNumber() + "\" Issuer=\"" + GetIssuerName() + "\") in P7B file. P7B contains certificates: " + summary;
				throw new EngineException(508, message);
			}
		}
		public void SetContentId(string value)
		{
			contentId.SetValue(value);
		}
		public void SetRespondByDate(string value)
		{
			respondByDate.SetValue(value);
		}
		public void SetResponseUrl(string value)
		{
			responseUrl.SetValue(value);
		}
		public void SetCertUsage(int value)
		{
			certUsage = value;
		}
		public void SetResponseStatus(int value)
		{
			responseStatus = value;
		}
		public void SetRejectionReason(string value)
		{
			rejectionReason.SetValue(value);
		}
		public void SetAccepted(bool accepted)
		{
			if (accepted)
			{
				SetResponseStatus(StatusAccepted);
				return;
			}
			SetResponseStatus(StatusRejected);
		}
		public void SetDataFormat(int value)
		{
			dataFormat = value;
		}
		public void SetCertBytes(byte[] value)
		{
			certBytes = value;
		}
		public void SetCertBytesRange(byte[] value, int offset, int length)
		{
			certBytes = StringUtil.CopyRange(value, offset, length);
		}
		public void SetCertPassword(string value)
		{
			certPassword = value;
		}
		public void SetCertFilter(string value)
		{
			certFilter = value;
		}
		/// <summary>
		/// Loads the certificate details before writing, so this throws EngineException 508 when no
		/// usable certificate is configured. Field values go into the XML without escaping.
		/// </summary>
		public string BuildTrustRequestXml(bool normalizeNames)
		{
			LoadCertificateInfo(normalizeNames);
			TextBuilder builder = new TextBuilder();
			builder.Append("  <TrustRequest>\r\n");
			builder.Append(BuildCertUsageXml());
			builder.Append("    <RespondByDate>" + respondByDate.GetValue() + "</RespondByDate>\r\n");
			builder.Append("    <ResponseURL>" + responseUrl.GetValue() + "</ResponseURL>\r\n");
			builder.Append("    <EndEntity>\r\n");
			builder.Append("      <CertificateIdentifier>\r\n");
			builder.Append("        <ds:X509IssuerName>" + issuerName.GetValue() + "</ds:X509IssuerName>\r\n");
			builder.Append("        <ds:X509SerialNumber>" + serialNumber.GetValue() + "</ds:X509SerialNumber>\r\n");
			builder.Append("      </CertificateIdentifier>\r\n");
			builder.Append("      <CertificateContentID>\r\n");
			builder.Append("        " + contentId.GetValue() + "\r\n");
			builder.Append("      </CertificateContentID>\r\n");
			builder.Append("    </EndEntity>\r\n");
			builder.Append("  </TrustRequest>\r\n");
			return builder.ToText();
		}
		public string BuildTrustResponseXml(bool normalizeNames)
		{
			TextBuilder builder = new TextBuilder();
			LoadMissingCertificateInfo(normalizeNames);
			builder.Append("  <TrustResponse>\r\n");
			builder.Append(BuildCertStatusXml());
			builder.Append("    <CertificateReference>\r\n");
			builder.Append("      <ds:X509IssuerName>" + issuerName.GetValue() + "</ds:X509IssuerName>\r\n");
			builder.Append("      <ds:X509SerialNumber>" + serialNumber.GetValue() + "</ds:X509SerialNumber>\r\n");
			builder.Append("    </CertificateReference>\r\n");
			builder.Append("  </TrustResponse>\r\n");
			return builder.ToText();
		}
		public void ParseTrustRequest(string xml)
		{
			ElementTree tree = new ElementTree(null, new object());
			tree.SetIgnorePrefixes(true);
			tree.Parse(xml);
			ParseCertUsage(tree);
			tree.ReadText("/TrustRequest/RespondByDate", respondByDate);
			tree.ReadText("/TrustRequest/ResponseURL", responseUrl);
			tree.ReadText("/TrustRequest/EndEntity/CertificateIdentifier/X509IssuerName", issuerName);
			tree.ReadText("/TrustRequest/EndEntity/CertificateIdentifier/X509SerialNumber", serialNumber);
			tree.ReadText("/TrustRequest/EndEntity/CertificateContentID", contentId);
		}
		public void ParseTrustResponse(string xml)
		{
			ElementTree tree = new ElementTree(null, new object());
			tree.SetIgnorePrefixes(true);
			tree.Parse(xml);
			ParseCertStatus(tree);
			tree.ReadText("/TrustResponse/CertificateReference/X509IssuerName", issuerName);
			tree.ReadText("/TrustResponse/CertificateReference/X509SerialNumber", serialNumber);
			tree.ReadText("/TrustResponse/ReasonForRejection", rejectionReason);
		}
		/// <summary>
		/// Writes one CertUsage element for each set flag, in the fixed order tlsClient, tlsServer,
		/// keyEncipherment, digitalSignature.
		/// </summary>
		private string BuildCertUsageXml()
		{
			TextBuilder builder = new TextBuilder();
			if ((certUsage & UsageTlsClient) == UsageTlsClient)
			{
				builder.Append("    <CertUsage>tlsClient</CertUsage>\r\n");
			}
			if ((certUsage & UsageTlsServer) == UsageTlsServer)
			{
				builder.Append("    <CertUsage>tlsServer</CertUsage>\r\n");
			}
			if ((certUsage & UsageKeyEncipherment) == UsageKeyEncipherment)
			{
				builder.Append("    <CertUsage>keyEncipherment</CertUsage>\r\n");
			}
			if ((certUsage & UsageDigitalSignature) == UsageDigitalSignature)
			{
				builder.Append("    <CertUsage>digitalSignature</CertUsage>\r\n");
			}
			return builder.ToText();
		}
		/// <summary>
		/// A reason for rejection is written only with the Rejected status, and only when it is not
		/// empty. A status outside 0 to 2 writes no CertStatus element at all.
		/// </summary>
		private string BuildCertStatusXml()
		{
			TextBuilder builder = new TextBuilder();
			if (responseStatus == StatusNone)
			{
				builder.Append("    <CertStatus></CertStatus>\r\n");
			}
			if (responseStatus == StatusAccepted)
			{
				builder.Append("    <CertStatus>Accepted</CertStatus>\r\n");
			}
			if (responseStatus == StatusRejected)
			{
				builder.Append("    <CertStatus>Rejected</CertStatus>\r\n");
				if (rejectionReason.GetLength() > 0)
				{
					builder.Append("    <ReasonForRejection>" + rejectionReason.GetValue() + "</ReasonForRejection>\r\n");
				}
			}
			return builder.ToText();
		}
		/// <summary>
		/// Starts from no usage bits. The certUsage default of all four bits therefore does not
		/// survive a parse, and a request without CertUsage elements ends with 0. Unknown usage
		/// names are ignored.
		/// </summary>
		private void ParseCertUsage(ElementTree tree)
		{
			string path = "/TrustRequest";
			certUsage = 0;
			if (tree.Exists(path))
			{
				tree.SelectXPath(path);
				for (int count = tree.GetChildCount(), i = 0; i < count; i++)
				{
					XmlNode node = (XmlNode)tree.GetChildren().Get(i);
					if (StringUtil.EqualsIgnoreCase(node.GetName(), "CertUsage"))
					{
						string usage = node.GetText();
						if (StringUtil.EqualsIgnoreCase(usage, "tlsClient"))
						{
							certUsage |= UsageTlsClient;
						}
						else if (StringUtil.EqualsIgnoreCase(usage, "tlsServer"))
						{
							certUsage |= UsageTlsServer;
						}
						else if (StringUtil.EqualsIgnoreCase(usage, "keyEncipherment"))
						{
							certUsage |= UsageKeyEncipherment;
						}
						else if (StringUtil.EqualsIgnoreCase(usage, "digitalSignature"))
						{
							certUsage |= UsageDigitalSignature;
						}
					}
				}
			}
		}
		/// <summary>
		/// Any status other than Accepted or Rejected, including a missing one, parses as
		/// StatusNone. The comparison is whatever TextBuffer.EqualsText does.
		/// </summary>
		private void ParseCertStatus(ElementTree tree)
		{
			TextBuffer status = new TextBuffer();
			tree.ReadText("/TrustResponse/CertStatus", status);
			responseStatus = StatusNone;
			if (status.EqualsText("Accepted"))
			{
				responseStatus = StatusAccepted;
				return;
			}
			if (status.EqualsText("Rejected"))
			{
				responseStatus = StatusRejected;
			}
		}
		/// <summary>
		/// Fills in the issuer, serial number and encoded bytes from the loaded certificate,
		/// replacing any values already set. A request therefore always describes the certificate
		/// that is actually attached. Any failure to load becomes EngineException 508.
		/// </summary>
		private void LoadCertificateInfo(bool normalizeNames)
		{
			try
			{
				CertificateHandle handle = new CertificateHandle(dataFormat, certBytes, certPassword, certFilter);
				rawP7b = handle.GetEncoded();
				issuerName.SetValue(normalizeNames ? NormalizeDistinguishedName(handle.GetIssuer()) : handle.GetIssuer());
				serialNumber.SetValue(HexToDecimalString(handle.GetSerialNumber()));
			}
			catch (Exception ex)
			{
				throw new EngineException(508, "Failed to initialize certificate information: " + EngineException.GetMessage(ex));
			}
			// A content ID made here has no ".p7b" suffix, unlike the one made by the default
			// constructor.
			if (contentId.GetLength() == 0)
			{
				contentId.SetValue(CertificateExchangeDocument.GenerateRequestId());
			}
		}
		/// <summary>
		/// Unlike LoadCertificateInfo, this keeps the issuer and serial number already set, for
		/// example from a parsed request. It loads the certificate only when one of them is empty,
		/// and at most once.
		/// </summary>
		private void LoadMissingCertificateInfo(bool normalizeNames)
		{
			try
			{
				CertificateHandle handle = null;
				if (issuerName.GetLength() == 0)
				{
					handle = new CertificateHandle(dataFormat, certBytes, certPassword, certFilter);
					issuerName.SetValue(normalizeNames ? NormalizeDistinguishedName(handle.GetIssuer()) : handle.GetIssuer());
				}
				if (serialNumber.GetLength() == 0)
				{
					if (handle == null)
					{
						handle = new CertificateHandle(dataFormat, certBytes, certPassword, certFilter);
					}
					serialNumber.SetValue(HexToDecimalString(handle.GetSerialNumber()));
				}
			}
			catch (Exception ex)
			{
				throw new EngineException(508, "Failed to initialize certificate information: " + EngineException.GetMessage(ex));
			}
			if (contentId.GetLength() == 0)
			{
				contentId.SetValue(CertificateExchangeDocument.GenerateRequestId());
			}
		}
		/// <summary>
		/// Rewrites the short attribute names E, S and T as EMAIL, ST and TITLE and keeps the other
		/// names as they were. Parts that do not split into exactly one key and one value are
		/// dropped, but their separating comma is still written.
		/// </summary>
		private string NormalizeDistinguishedName(string name)
		{
			string[] parts = StringUtil.Split(name, ",", true, false);
			TextBuilder builder = new TextBuilder();
			for (int i = 0; i < parts.Length; i++)
			{
				if (i > 0)
				{
					builder.Append(",");
				}
				string[] pair = StringUtil.Split(parts[i], "=", true, false);
				if (pair.Length == 2)
				{
					string key = pair[0].Trim().ToUpper(CultureInfo.InvariantCulture);
					if (key.Equals("E"))
					{
						builder.Append("EMAIL");
					}
					else if (key.Equals("S"))
					{
						builder.Append("ST");
					}
					else if (key.Equals("T"))
					{
						builder.Append("TITLE");
					}
					else
					{
						builder.Append(pair[0]);
					}
					builder.Append("=");
					builder.Append(pair[1]);
				}
			}
			return builder.ToText();
		}
		/// <summary>
		/// Converts a hex serial number to its decimal text. Fewer than 16 hex digits fit in a long
		/// and are parsed directly, e.g. "1F" gives "31". Longer values are handled as an unsigned
		/// big-endian byte array so they cannot overflow. Any failure becomes EngineException 508
		/// carrying the input.
		/// </summary>
		public static string HexToDecimalString(string hex)
		{
			try
			{
				if (hex.Length < 16)
				{
					return string.Concat(StringUtil.HexToLong(hex)) ?? "";
				}
				// Pads odd-length input with a leading zero so it splits into whole bytes, e.g.
				// "ABC" becomes "0ABC" and yields the bytes 0x0A, 0xBC.
				if (hex.Length % 2 != 0)
				{
					hex = "0" + hex;
				}
				ByteBuffer buffer = new ByteBuffer();
				byte[] bytes = new byte[1];
				// Takes two hex digits at a time from the right, so the buffer collects the bytes
				// least significant first.
				while (hex.Length > 0)
				{
					string pair = StringUtil.Substring(hex, hex.Length - 2);
					hex = StringUtil.Substring(hex, 0, hex.Length - 2);
					bytes[0] = (byte) StringUtil.HexToInt(pair);
					buffer.Append(bytes);
				}
				// Reverses the bytes into big-endian order behind an extra leading zero byte, so a
				// top byte of 0x80 or higher is still read as positive rather than as a
				// two's-complement negative.
				bytes = new byte[buffer.GetLength() + 1];
				bytes[0] = 0;
				for (int i = 1; i < bytes.Length; i++)
				{
					bytes[i] = buffer.GetByte(buffer.GetLength() - i);
				}
				return new BigDecimalText(bytes).ToString();
			}
			catch (Exception)
			{
				throw new EngineException(508, "Failed to convert hex string to decimal string (hex=" + hex + ").");
			}
		}
		/// <summary>
		/// Compares decimal serial strings after trimming them and left-padding the shorter one
		/// with zeros, so "0123" and "123" match.
		/// </summary>
		private bool SerialNumbersMatch(string first, string second)
		{
			first = first.Trim();
			second = second.Trim();
			while (first.Length < second.Length)
			{
				first = "0" + first;
			}
			while (second.Length < first.Length)
			{
				second = "0" + second;
			}
			return StringUtil.EqualsIgnoreCase(first, second);
		}
		/// <summary>
		/// Compares two distinguished names with the RDN order ignored. Each part of the first must
		/// match some part of the second by exact value and by attribute name, with the short and
		/// long aliases treated as equal. The part counts must be the same. Only one direction is
		/// checked, so repeated parts can let two different names match. A part without "=" makes
		/// pair[1] throw.
		/// </summary>
		private bool DistinguishedNamesMatch(string first, string second)
		{
			string[] firstParts = StringUtil.Split(first, ",", true, false);
			string[] secondParts = StringUtil.Split(second, ",", true, false);
			if (firstParts.Length != secondParts.Length)
			{
				return false;
			}
			string[] firstKeys = new string[firstParts.Length];
			string[] firstValues = new string[firstParts.Length];
			string[] secondKeys = new string[secondParts.Length];
			string[] secondValues = new string[secondParts.Length];
			for (int i = 0; i < firstParts.Length; i++)
			{
				string[] pair = StringUtil.Split(firstParts[i], "=", true, false);
				firstKeys[i] = pair[0];
				firstValues[i] = pair[1];
			}
			for (int j = 0; j < secondParts.Length; j++)
			{
				string[] pair = StringUtil.Split(secondParts[j], "=", true, false);
				secondKeys[j] = pair[0];
				secondValues[j] = pair[1];
			}
			for (int i = 0; i < firstParts.Length; i++)
			{
				bool matched = false;
				for (int j = 0; j < secondParts.Length; j++)
				{
					if (firstValues[i].Equals(secondValues[j]) && AttributeNamesMatch(firstKeys[i], secondKeys[j]))
					{
						matched = true;
						break;
					}
				}
				if (!matched)
				{
					return false;
				}
			}
			return true;
		}
		private static bool AttributeNamesMatch(string first, string second)
		{
			first = first.ToUpper(CultureInfo.InvariantCulture);
			second = second.ToUpper(CultureInfo.InvariantCulture);
			if (first.Equals(second))
			{
				return true;
			}
			if (first.Equals("EMAIL") && second.Equals("E"))
			{
				return true;
			}
			if (first.Equals("E") && second.Equals("EMAIL"))
			{
				return true;
			}
			if (first.Equals("S") && second.Equals("ST"))
			{
				return true;
			}
			if (first.Equals("ST") && second.Equals("S"))
			{
				return true;
			}
			if (first.Equals("T") && second.Equals("TITLE"))
			{
				return true;
			}
			if (first.Equals("TITLE") && second.Equals("T"))
			{
				return true;
			}
			return false;
		}
		/// <summary>
		/// Returns false on any write failure and does not let an exception escape. A stream that
		/// failed to close is dropped silently.
		/// </summary>
		private bool WriteFile(string path, byte[] data)
		{
			FileOutputStream stream = null;
			try
			{
				stream = new FileOutputStream(path);
				stream.Write(data);
				stream.Flush();
				stream.Close();
				stream = null;
				return true;
			}
			catch (Exception)
			{
				if (stream != null)
				{
					try
					{
						stream.Close();
						stream = null;
					}
					catch (Exception)
					{
					}
				}
			}
			return false;
		}
		/// <summary>
		/// Returns false instead of throwing when the configured source cannot be loaded or encodes
		/// to zero bytes.
		/// </summary>
		public bool HasValidCertificate()
		{
			try
			{
				CertificateHandle handle = new CertificateHandle(dataFormat, certBytes, certPassword, certFilter);
				return handle.GetEncoded().Length != 0;
			}
			catch (Exception)
			{
				return false;
			}
		}
		public bool HasCertificateInfo()
		{
			if (HasValidCertificate())
			{
				return true;
			}
			return issuerName.GetLength() > 0 && serialNumber.GetLength() > 0;
		}
		/// <summary>
		/// Copies through a new default instance, which generates a content ID that is then
		/// overwritten. rawP7b is not copied. If copying throws, this falls back to base.Clone().
		/// </summary>
		public override object Clone()
		{
			try
			{
				TradingPartnerCertificate copy = new TradingPartnerCertificate();
				copy.issuerName.SetValue(issuerName.GetValue());
				copy.serialNumber.SetValue(serialNumber.GetValue());
				copy.contentId.SetValue(contentId.GetValue());
				copy.respondByDate.SetValue(respondByDate.GetValue());
				copy.responseUrl.SetValue(responseUrl.GetValue());
				copy.rejectionReason.SetValue(rejectionReason.GetValue());
				copy.certUsage = certUsage;
				copy.responseStatus = responseStatus;
				copy.dataFormat = dataFormat;
				copy.certBytes = StringUtil.CloneBytes(certBytes);
				copy.certPassword = certPassword;
				copy.certFilter = certFilter;
				return copy;
			}
			catch (Exception)
			{
			}
			return base.Clone();
		}
	}
#endif

#if EDI_AS2
	internal class CertificateExchangeDocument
	{
		public const int KindNone = 0;
		public const int KindRequest = 1;
		public const int KindResponse = 2;
		public void Reset()
		{
			requestId.Clear();
			partnerName.Clear();
			messageOriginated.Clear();
			certificates.Clear();
		}
		/// <summary>
		/// Creates and keeps a request ID on first use, so the request and response built from this
		/// document share the same ID.
		/// </summary>
		public string GetRequestId()
		{
			if (requestId.GetLength() == 0)
			{
				requestId.SetValue(GenerateRequestId());
			}
			return requestId.GetValue();
		}
		public string GetPartnerName()
		{
			return partnerName.GetValue();
		}
		public string GetMessageOriginated()
		{
			return messageOriginated.GetValue();
		}
		public ObjectList GetCertificates()
		{
			return certificates;
		}
		public bool GetIncludeDetails()
		{
			return includeDetails;
		}
		public void SetRequestId(string value)
		{
			requestId.SetValue(value);
		}
		public void SetPartnerName(string value)
		{
			partnerName.SetValue(value);
		}
		public void SetMessageOriginated(string value)
		{
			messageOriginated.SetValue(value);
		}
		public void SetIncludeDetails(bool value)
		{
			includeDetails = value;
		}
		/// <summary>
		/// includeDetails is passed as normalizeNames, so it controls whether E, S and T are
		/// rewritten in issuer names.
		/// </summary>
		public string BuildRequestXml()
		{
			TextBuilder builder = new TextBuilder();
			builder.Append("<?xml version=\"1.0\" standalone=\"yes\"?>\r\n");
			builder.Append("<EDIINTCertificateExchangeRequest\r\n");
			builder.Append("   xmlns=\"urn:ietf:params:xml:ns:ediintcertificateexchange\"\r\n");
			builder.Append("   xmlns:ds=\"http://www.w3.org/2000/09/xmldsig#\"\r\n");
			builder.Append("   xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"\r\n");
			builder.Append("   requestId=\"" + GetRequestId() + "\">\r\n");
			builder.Append("  <TradingPartnerInfo>\r\n");
			builder.Append("    <Name qualifier=\"AS2\">" + partnerName.GetValue() + "</Name>\r\n");
			builder.Append("    <MessageOriginated>\r\n");
			builder.Append("      " + GetOrCreateMessageOriginated() + "\r\n");
			builder.Append("    </MessageOriginated>\r\n");
			builder.Append("  </TradingPartnerInfo>\r\n");
			for (int i = 0; i < certificates.Size(); i++)
			{
				builder.Append(((TradingPartnerCertificate)certificates.Get(i)).BuildTrustRequestXml(includeDetails));
			}
			builder.Append("</EDIINTCertificateExchangeRequest>");
			return builder.ToText();
		}
		public string BuildResponseXml()
		{
			TextBuilder builder = new TextBuilder();
			builder.Append("<?xml version=\"1.0\"?>\r\n");
			builder.Append("<EDIINTCertificateExchangeResponse\r\n");
			builder.Append("   xmlns=\"urn:ietf:params:xml:ns:ediintcertificateexchange\"\r\n");
			builder.Append("   xmlns:ds=\"http://www.w3.org/2000/09/xmldsig#\"\r\n");
			builder.Append("   xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"\r\n");
			builder.Append("   requestId=\"" + GetRequestId() + "\">\r\n");
			builder.Append("  <TradingPartnerInfo>\r\n");
			builder.Append("    <Name qualifier=\"AS2\">" + partnerName.GetValue() + "</Name>\r\n");
			builder.Append("    <MessageOriginated>\r\n");
			builder.Append("      " + GetOrCreateMessageOriginated() + "\r\n");
			builder.Append("    </MessageOriginated>\r\n");
			builder.Append("  </TradingPartnerInfo>\r\n");
			for (int i = 0; i < certificates.Size(); i++)
			{
				builder.Append(((TradingPartnerCertificate)certificates.Get(i)).BuildTrustResponseXml(includeDetails));
			}
			builder.Append("</EDIINTCertificateExchangeResponse>\r\n");
			return builder.ToText();
		}
		/// <summary>
		/// The request root is checked before the response root. The return value is KindNone when
		/// neither root is found. Parsed certificates are added to the existing list, so call Reset
		/// first to avoid keeping old entries.
		/// </summary>
		public int ParseDocument(string xml)
		{
			ElementTree tree = new ElementTree(null, new object());
			tree.SetIgnorePrefixes(true);
			tree.Parse(xml);
			if (tree.Exists("/EDIINTCertificateExchangeRequest"))
			{
				ParseRequest(tree);
				return KindRequest;
			}
			if (tree.Exists("/EDIINTCertificateExchangeResponse"))
			{
				ParseResponse(tree);
				return KindResponse;
			}
			return KindNone;
		}
		/// <summary>
		/// Strips optional angle brackets from a MIME Content-ID before matching it without regard
		/// to case. Only the first matching entry is used. Throws EngineException 508 when no entry
		/// matches.
		/// </summary>
		public void ApplyCertificateByContentId(string contentId, byte[] p7b, string outputPath)
		{
			if (contentId.StartsWith("<", StringComparison.Ordinal))
			{
				contentId = StringUtil.Substring(contentId, 1);
			}
			if (contentId.EndsWith(">", StringComparison.Ordinal))
			{
				contentId = StringUtil.Substring(contentId, 0, contentId.Length - 1);
			}
			for (int i = 0; i < certificates.Size(); i++)
			{
				TradingPartnerCertificate certificate = (TradingPartnerCertificate)certificates.Get(i);
				if (StringUtil.EqualsIgnoreCase(contentId, certificate.GetContentId()))
				{
					certificate.SelectCertificateFromP7b(p7b, outputPath);
					return;
				}
			}
			throw new EngineException(508, "CEM Error: The certificate's ContentId cannot be found in the CEM XML. ContentId=" + contentId);
		}
		private void ParseRequest(ElementTree tree)
		{
			tree.ReadAttribute("/EDIINTCertificateExchangeRequest", "requestId", requestId);
			tree.ReadText("/EDIINTCertificateExchangeRequest/TradingPartnerInfo/Name", partnerName);
			tree.ReadText("/EDIINTCertificateExchangeRequest/TradingPartnerInfo/MessageOriginated", messageOriginated);
			string path = "/EDIINTCertificateExchangeRequest";
			if (tree.Exists(path))
			{
				tree.SelectXPath(path);
				for (int count = tree.GetChildCount(), i = 0; i < count; i++)
				{
					XmlNode node = (XmlNode)tree.GetChildren().Get(i);
					if (StringUtil.EqualsIgnoreCase(node.GetName(), "TrustRequest"))
					{
						// Each TrustRequest is parsed again from its own source text, so the paths
						// in ParseTrustRequest start at /TrustRequest.
						string fragment = tree.GetSourceText(node.StartOffset, node.EndOffset);
						certificates.Add(new TradingPartnerCertificate(false));
						((TradingPartnerCertificate)certificates.Get(certificates.Size() - 1)).ParseTrustRequest(fragment);
					}
				}
			}
		}
		private void ParseResponse(ElementTree tree)
		{
			tree.ReadAttribute("/EDIINTCertificateExchangeResponse", "requestId", requestId);
			tree.ReadText("/EDIINTCertificateExchangeResponse/TradingPartnerInfo/Name", partnerName);
			tree.ReadText("/EDIINTCertificateExchangeResponse/TradingPartnerInfo/MessageOriginated", messageOriginated);
			string path = "/EDIINTCertificateExchangeResponse";
			if (tree.Exists(path))
			{
				tree.SelectXPath(path);
				for (int count = tree.GetChildCount(), i = 0; i < count; i++)
				{
					XmlNode node = (XmlNode)tree.GetChildren().Get(i);
					if (StringUtil.EqualsIgnoreCase(node.GetName(), "TrustResponse"))
					{
						string fragment = tree.GetSourceText(node.StartOffset, node.EndOffset);
						certificates.Add(new TradingPartnerCertificate(false));
						((TradingPartnerCertificate)certificates.Get(certificates.Size() - 1)).ParseTrustResponse(fragment);
					}
				}
			}
		}
		/// <summary>
		/// Stamps the current local time with its zone offset once and then reuses it, so repeated
		/// builds give the same value.
		/// </summary>
		private string GetOrCreateMessageOriginated()
		{
			if (messageOriginated.GetLength() == 0)
			{
				DateStamper stamper = new DateStamper();
				string stamp = stamper.Format("yyyy-MM-dd'T'HH:mm:ss") + stamper.GetTimeZoneOffset();
				messageOriginated.SetValue(stamp);
				return messageOriginated.GetValue();
			}
			return messageOriginated.GetValue();
		}
		public static string GenerateRequestId()
		{
			return StringUtil.NewUniqueId();
		}
		private TextBuffer requestId = new TextBuffer();
		private TextBuffer partnerName = new TextBuffer();
		private TextBuffer messageOriginated = new TextBuffer();
		private ObjectList certificates = new ObjectList();
		private bool includeDetails = true;
		public CertificateExchangeDocument()
		{
		}
	}
#endif

	/// <summary>
	/// A composite data element that groups child schema nodes. Its kind code is 2.
	/// </summary>
	internal class CompositeNode : SchemaNode3
	{
		public override int GetElementKind()
		{
			return 2;
		}
		/// <summary>
		/// Counts the leaf nodes under this one by summing over the children, not the number of
		/// direct children.
		/// </summary>
		public override int GetMaxLength()
		{
			int count = 0;
			for (int i = 0; i < children.Size(); i++)
			{
				SchemaNode3 child = (SchemaNode3)children.Get(i);
				count += child.GetMaxLength();
			}
			return count;
		}
		public int GetChildCount()
		{
			return children.Size();
		}
		/// <summary>
		/// Returns null for an index past the end. A negative index is passed straight to the list.
		/// </summary>
		public SchemaNode3 GetChild(int index)
		{
			if (index >= children.Size())
			{
				return null;
			}
			return (SchemaNode3)children.Get(index);
		}
		public void AddChild(SchemaNode3 child)
		{
			children.Add(child);
		}
		public void AddSimpleElement(int dataType, int minLength, int maxLength, bool optional)
		{
			AddNamedElement(dataType, minLength, maxLength, optional, "");
		}
		/// <summary>
		/// Names each child after this node with a position that starts at 1, e.g. "C001.3" for the
		/// third child of "C001". Adding children out of order changes their names.
		/// </summary>
		public void AddNamedElement(int dataType, int minLength, int maxLength, bool optional, string label)
		{
			ElementDefinition element = new ElementDefinition();
			element.SetName(GetName() + "." + (GetChildCount() + 1));
			element.SetDataType(dataType);
			element.SetMinLength(minLength);
			element.SetMaxLength(maxLength);
			element.SetDescription(label);
			if (optional)
			{
				element.SetMinOccurs(0);
			}
			AddChild(element);
		}
		public void AddHandler(ElementEventHandler handler)
		{
			handlers.Add(handler);
		}
		public void SetHandlers(ObjectList value)
		{
			handlers = value;
		}
		public void NotifyHandlers(RepeatingElementBase element, int position, string value, int segmentIndex, int elementIndex, int componentIndex, IRecordSink sink)
		{
			for (int i = 0; i < handlers.Size(); i++)
			{
				((ElementEventHandler)handlers.Get(i)).Validate(element, position, value, segmentIndex, elementIndex, componentIndex, sink);
			}
		}
		/// <summary>
		/// The kind check comes before the cast, so a node of another kind returns false instead of
		/// throwing. Handlers are not compared.
		/// </summary>
		public override bool IsSameAs(SchemaNode3 other)
		{
			if (other.GetElementKind() != 2)
			{
				return false;
			}
			if (!base.IsSameAs(other))
			{
				return false;
			}
			CompositeNode composite = (CompositeNode)other;
			ObjectList mine = children;
			ObjectList theirs = composite.children;
			if (mine == null)
			{
				mine = new ObjectList();
			}
			if (theirs == null)
			{
				theirs = new ObjectList();
			}
			if (mine.Size() != theirs.Size())
			{
				return false;
			}
			for (int i = 0; i < mine.Size(); i++)
			{
				SchemaNode3 left = (SchemaNode3)mine.Get(i);
				SchemaNode3 right = (SchemaNode3)theirs.Get(i);
				if (left.GetElementKind() != right.GetElementKind() || !left.IsSameAs(right))
				{
					return false;
				}
			}
			return true;
		}
		public override XmlNode ToDescriptor()
		{
			ObjectList attributes = new ObjectList();
			attributes.Add(XmlNodeFactory.CreateAttribute("name", GetName()));
			attributes.Add(XmlNodeFactory.CreateIntAttribute("minOccurs", GetMinOccurs()));
			attributes.Add(XmlNodeFactory.CreateIntAttribute("maxOccurs", GetMaxOccurs()));
			XmlNode node = XmlNodeFactory.CreateNode("cde", attributes, "");
			for (int i = 0; i < GetChildCount(); i++)
			{
				SchemaNode3 child = GetChild(i);
				node.AddChild(child.ToDescriptor());
			}
			for (int i = 0; i < handlers.Size(); i++)
			{
				ElementEventHandler handler = (ElementEventHandler)handlers.Get(i);
				node.AddChild(handler.ToDescriptor());
			}
			return node;
		}
		/// <summary>
		/// The children and handlers are shared by reference with the source, not deep-copied.
		/// </summary>
		public virtual void CopyFrom(CompositeNode source)
		{
			base.CopyFrom(source);
			children.Clear();
			handlers.Clear();
			for (int i = 0; i < source.children.Size(); i++)
			{
				children.Add(source.children.Get(i));
			}
			for (int i = 0; i < source.handlers.Size(); i++)
			{
				handlers.Add(source.handlers.Get(i));
			}
		}
		private ObjectList children = new ObjectList();
		private ObjectList handlers = new ObjectList();
		public CompositeNode()
		{
		}
	}

#if EDI_TRANSPORT || EDI_RNIF
	internal class DeliveryHeaderDocument : RnifDocument
	{
		private TextBuffer domainFreeText = new TextBuffer();
		private TextBuffer secureTransportRequired = new TextBuffer();
		private TextBuffer messageDateTime = new TextBuffer();
		private TextBuffer receiverDomain = new TextBuffer();
		private TextBuffer receiverIdentifier = new TextBuffer();
		private TextBuffer receiverLocation = new TextBuffer();
		private TextBuffer senderDomain = new TextBuffer();
		private TextBuffer senderIdentifier = new TextBuffer();
		private TextBuffer senderLocation = new TextBuffer();
		private TextBuffer messageTrackingId = new TextBuffer();
		private bool writeXmlDeclaration = true;
		public DeliveryHeaderDocument(object owner) : base(owner, "Delivery")
		{
			InitializeDefaults();
		}
		/// <summary>
		/// Resetting the modified flag in finally means the defaults never count as user changes,
		/// even when a setter throws.
		/// </summary>
		protected internal void InitializeDefaults()
		{
			try
			{
				SetSecureTransportRequired(true);
				SetMessageDateTime("");
				SetReceiverDomain("DUNS");
				SetReceiverIdentifier("");
				SetReceiverLocation("");
				SetSenderDomain("DUNS");
				SetSenderIdentifier("");
				SetSenderLocation("");
				SetMessageTrackingId("");
				return;
			}
			catch (EngineException)
			{
				return;
			}
			finally
			{
				base.Reset();
			}
		}
		/// <summary>
		/// Forces both domains back to DUNS before writing, since ParseContent rejects any other
		/// value.
		/// </summary>
		protected internal override string BuildContent()
		{
			TextBuffer output = new TextBuffer();
			SetText(receiverDomain, "DUNS");
			SetText(senderDomain, "DUNS");
			if (writeXmlDeclaration)
			{
				output.Append("<?xml version=\"1.0\" encoding=\"UTF-8\" ?>\r\n");
				output.Append("<!DOCTYPE DeliveryHeader SYSTEM \"DeliveryHeader_MS_V02_00.dtd\">\r\n");
			}
			WriteStartTagWithBreak(output, "DeliveryHeader", 0, true);
			WriteNestedElement(output, "isSecureTransportRequired", "AffirmationIndicator", secureTransportRequired, 2);
			WriteNestedElement(output, "messageDateTime", "DateTimeStamp", messageDateTime, 1);
			WritePartnerIdentification("messageReceiverIdentification", output, receiverDomain, receiverIdentifier, receiverLocation);
			WritePartnerIdentification("messageSenderIdentification", output, senderDomain, senderIdentifier, senderLocation);
			WriteNestedElement(output, "messageTrackingID", "InstanceIdentifier", messageTrackingId, 1);
			WriteEndTag(output, "DeliveryHeader", 0);
			return output.GetValue();
		}
		/// <summary>
		/// The domain element is written only when the domain is not empty, and it uses
		/// domainFreeText as its attribute value. The location is written only when it is not
		/// empty.
		/// </summary>
		private void WritePartnerIdentification(string tag, TextBuffer output, TextBuffer domain, TextBuffer identifier, TextBuffer location)
		{
			WriteStartTagWithBreak(output, tag, 1, true);
			WriteStartTagWithBreak(output, "PartnerIdentification", 2, true);
			if (domain.GetLength() > 0)
			{
				WriteNestedElementWithAttribute(output, "domain", "FreeFormText", domainFreeText.GetValue(), domain, 3);
			}
			WriteElement(output, "GlobalBusinessIdentifier", identifier, 3);
			if (location.GetLength() > 0)
			{
				WriteNestedElement(output, "locationID", "Value", location, 3);
			}
			WriteEndTag(output, "PartnerIdentification", 2);
			WriteEndTag(output, tag, 1);
		}
		protected internal override void ParseContent()
		{
			ReadField(secureTransportRequired, "/DeliveryHeader/isSecureTransportRequired/AffirmationIndicator", true);
			ReadFieldWithCheck(messageDateTime, "/DeliveryHeader/messageDateTime/DateTimeStamp", "../..", true);
			ReadPartnerIdentification("messageReceiverIdentification", receiverDomain, receiverIdentifier, receiverLocation);
			if (!receiverDomain.EqualsText("DUNS"))
			{
				throw new EngineException(3008, "Unknown value for message receiver domain.");
			}
			ReadPartnerIdentification("messageSenderIdentification", senderDomain, senderIdentifier, senderLocation);
			if (!senderDomain.EqualsText("DUNS"))
			{
				throw new EngineException(3008, "Unknown value for message sender domain.");
			}
			ReadField(messageTrackingId, "/DeliveryHeader/messageTrackingID/InstanceIdentifier", true);
		}
		/// <summary>
		/// A missing domain element defaults to DUNS. The final step moves the read position back
		/// up two levels for the next block.
		/// </summary>
		private void ReadPartnerIdentification(string tag, TextBuffer domain, TextBuffer identifier, TextBuffer location)
		{
			ReadFieldIfPresent(tag + "/PartnerIdentification", true);
			if (ReadFieldIfPresent("domain", false))
			{
				ReadFieldWithCheck(domain, "FreeFormText/", "../..", true);
			}
			else
			{
				domain.SetValue("DUNS");
			}
			ReadFieldWithCheck(identifier, "GlobalBusinessIdentifier", "..", true);
			if (ReadFieldIfPresent("locationID", false))
			{
				ReadFieldWithCheck(location, "Value/", "../..", true);
			}
			ReadFieldIfPresent("../..", true);
		}
		public string GetDomainFreeText()
		{
			return domainFreeText.GetValue();
		}
		public bool GetWriteXmlDeclaration()
		{
			return writeXmlDeclaration;
		}
		public string GetMessageDateTime()
		{
			return messageDateTime.GetValue();
		}
		public string GetReceiverIdentifier()
		{
			return receiverIdentifier.GetValue();
		}
		public string GetReceiverDomain()
		{
			return receiverDomain.GetValue();
		}
		public string GetReceiverLocation()
		{
			return receiverLocation.GetValue();
		}
		public string GetSenderIdentifier()
		{
			return senderIdentifier.GetValue();
		}
		public string GetSenderDomain()
		{
			return senderDomain.GetValue();
		}
		public string GetSenderLocation()
		{
			return senderLocation.GetValue();
		}
		public string GetMessageTrackingId()
		{
			return messageTrackingId.GetValue();
		}
		public bool IsSecureTransportRequired()
		{
			return ParseBoolean(secureTransportRequired);
		}
		public void SetDomainFreeText(string value)
		{
			SetText(domainFreeText, value);
		}
		public void SetWriteXmlDeclaration(bool value)
		{
			writeXmlDeclaration = value;
		}
		public void SetMessageDateTime(string value)
		{
			SetText(messageDateTime, value);
		}
		public void SetReceiverIdentifier(string value)
		{
			SetText(receiverIdentifier, value);
		}
		public void SetReceiverDomain(string value)
		{
			SetText(receiverDomain, value);
		}
		public void SetReceiverLocation(string value)
		{
			SetText(receiverLocation, value);
		}
		public void SetSenderIdentifier(string value)
		{
			SetText(senderIdentifier, value);
		}
		public void SetSenderDomain(string value)
		{
			SetText(senderDomain, value);
		}
		public void SetSenderLocation(string value)
		{
			SetText(senderLocation, value);
		}
		public void SetMessageTrackingId(string value)
		{
			SetText(messageTrackingId, value);
		}
		public void SetSecureTransportRequired(bool value)
		{
			SetBoolean(secureTransportRequired, value);
		}
	}
#endif
}
