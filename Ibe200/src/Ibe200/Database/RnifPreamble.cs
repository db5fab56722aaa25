/*
 * Builds and parses an RNIF Preamble header in one of two layouts, chosen by the inherited
 * version. Version 1 nests the authority code and version identifier inside standardName and
 * standardVersion, while version 0 writes flat DateTimeStamp, GlobalAdministeringAuthorityCode,
 * GlobalUsageCode and VersionIdentifier elements. BuildContent and ParseContent use the same
 * element paths.
 */
using System;

namespace Ibe200.Database {
internal class RnifPreamble : RnifDocument {
	private int usageCode;
	private TextBuffer authorityCode = new TextBuffer();
	private TextBuffer versionIdentifier = new TextBuffer();
	private TextBuffer dateTimeStamp = new TextBuffer();

	private bool includeXmlDeclaration = true;

	public RnifPreamble(Object context) : base(context, "Preamble") {
		ResetFields();
	}

	/// <summary>
	/// The setters mark the document dirty, so the first GetContent builds from these empty fields.
	/// Any EngineException from them is ignored, and base.Reset runs in every case.
	/// </summary>
	protected internal void ResetFields() {
		try {
			AuthorityCode("");
			VersionIdentifier("");
			UsageCode(0);
			DateTimeStamp("");
		} catch (EngineException) {
		} finally {
			base.Reset();
		}
	}

	/// <summary>
	/// Version 0 is matched through FormatDefault, which is also 0. With includeXmlDeclaration off,
	/// neither the XML declaration nor the DOCTYPE is written.
	/// </summary>
	protected internal override String BuildContent() {
		TextBuffer output = new TextBuffer();
		if (includeXmlDeclaration) {
			output.Append("<?xml version=\"1.0\" " +
			"encoding=\"UTF-8\" ?>\r\n");
			if (RnifVersion() == 1) {
				output.Append(
				"<!DOCTYPE Preamble " +
				"SYSTEM \"Preamble_MS_V02_00.dtd\">\r\n");
			} else if (RnifVersion() == FormatDefault) {
				output.Append(
				"<!DOCTYPE Preamble " +
				"SYSTEM \"PreamblePartMessage" +
				"Guideline.dtd\">\r\n");
			}
		}
		WriteStartTagWithBreak(output, "Preamble", 0, true);
		if (RnifVersion() == 1) {
			WriteNestedElement(output, "standardName", "GlobalAdministeringAuthorityCode",
			authorityCode, 1);
			WriteNestedElement(output, "standardVersion", "VersionIdentifier", versionIdentifier, 1);
		} else if (RnifVersion() == FormatDefault) {
			WriteElement(output, "DateTimeStamp", dateTimeStamp, 1);
			WriteElement(output, "GlobalAdministeringAuthorityCode", authorityCode, 1);
			// Usage 0 writes Test and 1 writes Production; any other code leaves GlobalUsageCode
			// out.
			switch (usageCode) {
				case 0:
					WriteElementText(output, "GlobalUsageCode", "Test", 1);
				break;
				case 1:
					WriteElementText(output, "GlobalUsageCode", "Production", 1);
				break;
			}
			WriteElement(output, "VersionIdentifier", versionIdentifier, 1);
		}
		WriteEndTag(output, "Preamble", 0);

		return output.GetText();
	}

	/// <summary>
	/// Every field is required, and GlobalUsageCode must read test or production in any letter
	/// case, or error 3008 follows.
	/// </summary>
	protected internal override void ParseContent() {
		if (RnifVersion() == 1) {
			ReadField(authorityCode, "/Preamble/standardName/GlobalAdministeringAuthorityCode",
			true);
			ReadField(versionIdentifier, "/Preamble/standardVersion/VersionIdentifier", true);
		} else if (RnifVersion() == FormatDefault) {
			ReadField(versionIdentifier, "/Preamble/VersionIdentifier",
			true);
			ReadField(dateTimeStamp, "/Preamble/DateTimeStamp", true);
			ReadField(authorityCode, "/Preamble/GlobalAdministeringAuthorityCode",
			true);
			TextBuffer usage = new TextBuffer();
			ReadField(usage, "/Preamble/GlobalUsageCode", true);
			if (usage.MatchesIgnoreCase("test")) {
				usageCode = 0;
			} else if (usage.MatchesIgnoreCase("production")) {
				usageCode = 1;
			} else {
				throw new EngineException(3008, "Unknown value for GlobalUsageCode.");
			}
		}
	}

	public bool IncludeXmlDeclaration() {
		return includeXmlDeclaration;
	}

	public String AuthorityCode() {
		return authorityCode.GetText();
	}

	public String VersionIdentifier() {
		return versionIdentifier.GetText();
	}

	public int UsageCode() {
		return usageCode;
	}

	public String DateTimeStamp() {
		return dateTimeStamp.GetText();
	}

	/// <summary>
	/// Does not mark the document dirty, so content already built keeps its earlier declaration
	/// until another setter causes a rebuild.
	/// </summary>
	public void IncludeXmlDeclaration(bool value) {
		includeXmlDeclaration = value;
	}

	public void AuthorityCode(String value) {
		SetText(authorityCode, value);
	}

	public void VersionIdentifier(String value) {
		SetText(versionIdentifier, value);
	}

	/// <summary>
	/// Sets dirty itself, because usageCode is a plain int rather than a TextBuffer written through
	/// SetText.
	/// </summary>
	public void UsageCode(int value) {
		usageCode = value;
		dirty = true;
	}

	public void DateTimeStamp(String value) {
		SetText(dateTimeStamp, value);
	}
}
}
