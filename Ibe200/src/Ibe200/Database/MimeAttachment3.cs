/*
 * Describes one MIME attachment on top of ContentTypeParser, holding its body, file name, content
 * type, description, transfer encoding and an optional output directory. Every constructor except
 * the (bool, RequestContextBase) one chains into the five-argument constructor, filling missing
 * arguments with empty bytes or empty strings. ResolveFilePath writes non-streamed content to a
 * temporary file and can copy it into the chosen directory before the base class resolves the
 * path.
 */
using System;
using System.IO;
using Core;
namespace Ibe200.Database {
internal class MimeAttachment3 : ContentTypeParser {
	private String description = "";
	private String transferEncoding = "";
	private String directory = "";

	public MimeAttachment3(bool inMemory, RequestContextBase owner) : base(inMemory, owner) {}

	public MimeAttachment3() : this(ReferenceBase.EmptyBytes, "", "", "", "") {}

	public MimeAttachment3(String fileName) :
	this(ReferenceBase.EmptyBytes, fileName, "", "", "") {}

	public MimeAttachment3(String fileName, String encoding) :
	this(ReferenceBase.EmptyBytes, fileName, encoding, "", "") {}

	public MimeAttachment3(String fileName, String encoding, String text) :
	this(ReferenceBase.EmptyBytes, fileName, encoding, text, "") {}

	public MimeAttachment3(String fileName, String encoding, String text, String type) :
	this(ReferenceBase.EmptyBytes, fileName, encoding, text, type) {}

	public MimeAttachment3(byte[] content) :
	this(content, "", "", "", "") {}

	public MimeAttachment3(byte[] content, String encoding) :
	this(content, "", encoding, "", "") {}

	public MimeAttachment3(byte[] content, String encoding, String text) :
	this(content, "", encoding, text, "") {}

	public MimeAttachment3(byte[] content, String encoding, String text, String type) :
	this(content, "", encoding, text, type) {}

	/// <summary>
	/// Sets encoding 2 and the "attachment" disposition. SetFileName runs again last, so the
	/// disposition file name is applied after the disposition is set.
	/// </summary>
	public MimeAttachment3(byte[] content, String fileName, String encoding, String text, String type) {
		SetData(content);
		SetFileName(fileName);
		ContentType(type);
		Description(text);
		TransferEncoding(encoding);
		SetEncoding(2);
		SetDisposition("attachment");
		SetFileName(fileName);
	}

	public void SetData(byte[] content) {
		SetBody(content);
	}

	public void Write(byte[] buffer, int offset, int count) {
		AppendContent(buffer, offset, count);
	}

	public byte[] GetBytes() {
		return GetContent();
	}

	public void Description(String value) {
		description = value;
	}

	public String Description() {
		return description;
	}

	/// <summary>
	/// Keeps the disposition file name equal to the part's file name.
	/// </summary>
	public override void SetFileName(String name) {
		base.SetFileName(name);
		SetDispositionFileName(name);
	}

	/// <summary>
	/// Resolves the path through the base class only, without writing or copying a temporary file.
	/// </summary>
	public String GetBaseFilePath() {
		return base.ResolveFilePath();
	}

	/// <summary>
	/// With directory "out" and fileName "a/report.pdf", the temporary file is copied to
	/// out/report.pdf and fileName becomes that absolute path. With an empty fileName, the
	/// temporary path itself supplies the name.
	/// </summary>
	public override String ResolveFilePath() {
		if (!IsStreamed) {
			String tempPath = WriteTempFile();
			if (fileName.Length == 0) {
				fileName = tempPath;
			}
			if (directory.Length > 0) {
				FilePath source = new FilePath(tempPath);
				FilePath target = new FilePath(Path.Combine(directory,
				new FilePath(fileName).GetName()));
				HashtableHelper.CopyFile(source, target);
				fileName = target.GetAbsolutePath();
			}
		}
		return base.ResolveFilePath();
	}

	public void TransferEncoding(String value) {
		transferEncoding = value;
	}

	public String TransferEncoding() {
		return transferEncoding;
	}

	public void ContentStream(StreamHelper stream) {
		SetContentStream(stream);
	}

	public StreamHelper ContentStream() {
		return GetContentStream();
	}

	public void ContentType(String value) {
		SetContentTypeHeader(value);
	}

	public String ContentType() {
		return GetContentTypeHeader();
	}

	public void Directory(String value) {
		directory = value;
	}

	public String Directory() {
		return directory;
	}

	public void EncodedStream(StreamHelper stream) {
		SetOutputStream(stream);
	}

	public StreamHelper EncodedStream() {
		return GetOutputStream();
	}
}
}
