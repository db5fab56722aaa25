/*
 * Represents one attachment-style part: a file name, an optional file path, a content type, an
 * optional content id, raw bytes, two StreamHelper bodies, a description and a part type. The
 * constructors fill in whatever the caller leaves empty. The file name comes from the path, the
 * content type from the name's extension through the static table, and the part type from the
 * content type. After construction each setter replaces only its own field, so derived values are
 * not refreshed when the field they came from changes.
 */
namespace Ibe200.Database
{
    internal class MimePart : CloneableBase
    {
        static private System.Collections.Hashtable _contentTypes;
        /// <summary>
        /// Builds the extension table once for the type. Every key is lowercase because
        /// GetContentTypeFromExtension passes the name through Hl7Utilities.ToLowerInvariant before
        /// the lookup. Several extensions share one type; for example, "htm" and "html" both map to
        /// "text/html".
        /// </summary>
        static MimePart()
        {
            _contentTypes = new System.Collections.Hashtable();
            HashtableHelper.Put(_contentTypes, "avi", "video/avi");
            HashtableHelper.Put(_contentTypes, "bmp", "image/bmp");
            HashtableHelper.Put(_contentTypes, "com", "application/octet-stream");
            HashtableHelper.Put(_contentTypes, "css", "text/css");
            HashtableHelper.Put(_contentTypes, "doc", "application/msword");
            HashtableHelper.Put(_contentTypes, "exe", "application/octet-stream");
            HashtableHelper.Put(_contentTypes, "gif", "image/gif");
            HashtableHelper.Put(_contentTypes, "htm", "text/html");
            HashtableHelper.Put(_contentTypes, "html", "text/html");
            HashtableHelper.Put(_contentTypes, "jpg", "image/jpeg");
            HashtableHelper.Put(_contentTypes, "jpeg", "image/jpeg");
            HashtableHelper.Put(_contentTypes, "mid", "audio/midi");
            HashtableHelper.Put(_contentTypes, "midi", "audio/midi");
            HashtableHelper.Put(_contentTypes, "mjpg", "video/x-motion-jpeg");
            HashtableHelper.Put(_contentTypes, "mov", "video/quicktime");
            HashtableHelper.Put(_contentTypes, "mp2", "audio/mpeg");
            HashtableHelper.Put(_contentTypes, "mp3", "audio/mpeg");
            HashtableHelper.Put(_contentTypes, "mpeg", "video/mpeg");
            HashtableHelper.Put(_contentTypes, "mpg", "video/mpeg");
            HashtableHelper.Put(_contentTypes, "pdf", "application/pdf");
            HashtableHelper.Put(_contentTypes, "png", "image/png");
            HashtableHelper.Put(_contentTypes, "ppt", "application/mspowerpoint");
            HashtableHelper.Put(_contentTypes, "sgm", "text/sgml");
            HashtableHelper.Put(_contentTypes, "sgml", "text/sgml");
            HashtableHelper.Put(_contentTypes, "swf", "application/x-shockwave-flash");
            HashtableHelper.Put(_contentTypes, "tar", "application/x-tar");
            HashtableHelper.Put(_contentTypes, "tif", "image/tiff");
            HashtableHelper.Put(_contentTypes, "tiff", "image/tiff");
            HashtableHelper.Put(_contentTypes, "txt", "text/plain");
            HashtableHelper.Put(_contentTypes, "wav", "audio/wav");
            HashtableHelper.Put(_contentTypes, "wma", "audio/x-ms-wma");
            HashtableHelper.Put(_contentTypes, "wmv", "video/x-ms-wmv");
            HashtableHelper.Put(_contentTypes, "xml", "text/xml");
            HashtableHelper.Put(_contentTypes, "zip", "application/x-compressed");
        }

        /// <summary>
        /// Leaves every field at its initializer: empty name, path, id and description, empty
        /// content, content type "text/xml" and part type "Alternative". That is the same pair the
        /// derivation rule gives for XML.
        /// </summary>
        public MimePart()
        {
        }

        /// <summary>
        /// Passes null for the name and the content type so both are derived, the name from
        /// filePath and then the type from that name.
        /// </summary>
        public MimePart(string filePath)
            : this(null, filePath, null)
        {
        }

        /// <summary>
        /// The order of the assignments matters. The file name must be set before the content type
        /// is derived from it, and the part type is taken from the final content type. For example,
        /// ("a.xml", path, null) finds "text/xml" and so gets part type "Alternative", while a
        /// supplied "image/png" gives "Source".
        /// </summary>
        public MimePart(string fileName, string filePath, string contentType)
        {
            _filePath = filePath;
            _fileName = StringUtil.IsNullOrEmpty(fileName) ? GetFileNameFromPath(_filePath) : fileName;
            _contentType = StringUtil.IsNullOrEmpty(contentType) ? GetContentTypeFromExtension(_fileName) : contentType;
            _partType = GetPartTypeForContentType(_contentType);
        }

        /// <summary>
        /// Keeps the byte array reference exactly as passed, null included, and leaves the file
        /// path empty. The file name is used as given and only feeds the type lookup when
        /// contentType is null or empty.
        /// </summary>
        public MimePart(string fileName, byte[] content, string contentType)
        {
            _content = content;
            _fileName = fileName;
            _contentType = StringUtil.IsNullOrEmpty(contentType) ? GetContentTypeFromExtension(_fileName) : contentType;
            _partType = GetPartTypeForContentType(_contentType);
        }

        public string GetFileName()
        {
            return _fileName;
        }

        public void SetFileName(string fileName)
        {
            _fileName = fileName;
        }

        public string GetFilePath()
        {
            return _filePath;
        }

        public void SetFilePath(string filePath)
        {
            _filePath = filePath;
        }

        public string GetContentType()
        {
            return _contentType;
        }

        /// <summary>
        /// Only the content type changes; the part type keeps whatever the constructor or
        /// SetPartType last stored.
        /// </summary>
        public void SetContentType(string contentType)
        {
            _contentType = contentType;
        }

        public string GetContentId()
        {
            return _contentId;
        }

        public void SetContentId(string contentId)
        {
            _contentId = contentId;
        }

        public string GetPartType()
        {
            return _partType;
        }

        public void SetPartType(string partType)
        {
            _partType = partType;
        }

        public byte[] GetContent()
        {
            return _content;
        }

        public void SetContent(byte[] content)
        {
            // A null argument is replaced by the shared ReferenceBase.EmptyBytes value, so GetContent
            // does not hand back null after this setter runs.
            _content = content == null ? ReferenceBase.EmptyBytes : content;
        }

        /// <summary>
        /// Replaces the content with whatever StringUtil.CopyRange returns for that offset and
        /// length of buffer.
        /// </summary>
        public void SetContentSegment(byte[] buffer, int offset, int length)
        {
            _content = StringUtil.CopyRange(buffer, offset, length);
        }

        public Core.StreamHelper GetPrimaryBody()
        {
            return _primaryBody;
        }

        public void SetPrimaryBody(Core.StreamHelper body)
        {
            _primaryBody = body;
        }

        public Core.StreamHelper GetAlternativeBody()
        {
            return _alternativeBody;
        }

        public void SetAlternativeBody(Core.StreamHelper body)
        {
            _alternativeBody = body;
        }

        public string GetDescription4() {
            return _description;
        }

        public void SetDescription(string description) {
            _description = description;
        }

        /// <summary>
        /// Returns path unchanged when it is null or empty; otherwise returns Core.FilePath's
        /// GetAbsolutePath result for it.
        /// </summary>
        private string GetFileNameFromPath(string path)
        {
            if (!StringUtil.IsNullOrEmpty(path))
            {
                return new Core.FilePath(path).GetAbsolutePath();
            }
            return path;
        }

        /// <summary>
        /// Takes the text after the last dot and looks it up in the table. For example, "photo.jpg"
        /// gives "jpg" and "image/jpeg", while "backup.tar.gz" gives "gz", which is not in the
        /// table. A null or empty name, a name with no dot, or an unknown extension all end at
        /// "application/octet-stream".
        /// </summary>
        private string GetContentTypeFromExtension(string fileName)
        {
            if (!StringUtil.IsNullOrEmpty(fileName))
            {
                fileName = Hl7Utilities.ToLowerInvariant(fileName);
                int dotIndex = fileName.LastIndexOf('.');
                if (dotIndex >= 0)
                {
                    string extension = StringUtil.Substring(fileName, dotIndex + 1);
                    if (HashtableHelper.Get(_contentTypes, extension) != null)
                    {
                        return (string)HashtableHelper.Get(_contentTypes, extension);
                    }
                }
            }
            return "application/octet-stream";
        }

        /// <summary>
        /// The comparison ignores case, so "TEXT/XML" also yields "Alternative"; any other content
        /// type yields "Source".
        /// </summary>
        private string GetPartTypeForContentType(string contentType)
        {
            if (StringUtil.EqualsIgnoreCase(contentType, "text/xml"))
            {
                return "Alternative";
            }
            return "Source";
        }

        private string _fileName = "";
        private string _filePath = "";
        private string _contentType = "text/xml";
        private string _contentId = "";
        private string _partType = "Alternative";
    private byte[] _content = ReferenceBase.EmptyBytes;
    private Core.StreamHelper _primaryBody = null;
    private Core.StreamHelper _alternativeBody = null;
        private string _description = "";
    }
}
