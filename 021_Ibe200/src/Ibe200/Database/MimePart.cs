namespace Ibe200.Database
{
    internal class MimePart : CloneableBase
    {
        /// <summary>
        /// Extension-to-content-type map filled once by the static constructor. Keys are lower-case
        /// extensions without the dot; lookups lower-case the file name first, so keys must stay
        /// lower-case.
        /// </summary>
        static private System.Collections.Hashtable _contentTypes;
        static MimePart()
        {
            _contentTypes = new System.Collections.Hashtable();
            HashtableHelper._nhe(_contentTypes, "avi", "video/avi");
            HashtableHelper._nhe(_contentTypes, "bmp", "image/bmp");
            HashtableHelper._nhe(_contentTypes, "com", "application/octet-stream");
            HashtableHelper._nhe(_contentTypes, "css", "text/css");
            HashtableHelper._nhe(_contentTypes, "doc", "application/msword");
            HashtableHelper._nhe(_contentTypes, "exe", "application/octet-stream");
            HashtableHelper._nhe(_contentTypes, "gif", "image/gif");
            HashtableHelper._nhe(_contentTypes, "htm", "text/html");
            HashtableHelper._nhe(_contentTypes, "html", "text/html");
            HashtableHelper._nhe(_contentTypes, "jpg", "image/jpeg");
            HashtableHelper._nhe(_contentTypes, "jpeg", "image/jpeg");
            HashtableHelper._nhe(_contentTypes, "mid", "audio/midi");
            HashtableHelper._nhe(_contentTypes, "midi", "audio/midi");
            HashtableHelper._nhe(_contentTypes, "mjpg", "video/x-motion-jpeg");
            HashtableHelper._nhe(_contentTypes, "mov", "video/quicktime");
            HashtableHelper._nhe(_contentTypes, "mp2", "audio/mpeg");
            HashtableHelper._nhe(_contentTypes, "mp3", "audio/mpeg");
            HashtableHelper._nhe(_contentTypes, "mpeg", "video/mpeg");
            HashtableHelper._nhe(_contentTypes, "mpg", "video/mpeg");
            HashtableHelper._nhe(_contentTypes, "pdf", "application/pdf");
            HashtableHelper._nhe(_contentTypes, "png", "image/png");
            HashtableHelper._nhe(_contentTypes, "ppt", "application/mspowerpoint");
            HashtableHelper._nhe(_contentTypes, "sgm", "text/sgml");
            HashtableHelper._nhe(_contentTypes, "sgml", "text/sgml");
            HashtableHelper._nhe(_contentTypes, "swf", "application/x-shockwave-flash");
            HashtableHelper._nhe(_contentTypes, "tar", "application/x-tar");
            HashtableHelper._nhe(_contentTypes, "tif", "image/tiff");
            HashtableHelper._nhe(_contentTypes, "tiff", "image/tiff");
            HashtableHelper._nhe(_contentTypes, "txt", "text/plain");
            HashtableHelper._nhe(_contentTypes, "wav", "audio/wav");
            HashtableHelper._nhe(_contentTypes, "wma", "audio/x-ms-wma");
            HashtableHelper._nhe(_contentTypes, "wmv", "video/x-ms-wmv");
            HashtableHelper._nhe(_contentTypes, "xml", "text/xml");
            HashtableHelper._nhe(_contentTypes, "zip", "application/x-compressed");
        }

        public MimePart()
        {
        }

        public MimePart(string filePath)
            : this(null, filePath, null)
        {
        }

        /// <summary>
        /// Builds a part backed by a file on disk. An empty file name falls back to the last
        /// segment of the path, and an empty content type falls back to the extension lookup on
        /// that resolved name. The fallbacks run in this order because the content type depends on
        /// the resolved file name.
        /// </summary>
        public MimePart(string fileName, string filePath, string contentType)
        {
            _filePath = filePath;
            // When both fileName and filePath are empty, the name stays empty and the content type
            // later resolves to application/octet-stream.
            _fileName = StringUtil._DRA(fileName) ? GetFileNameFromPath(_filePath) : fileName;
            _contentType = StringUtil._DRA(contentType) ? GetContentTypeFromExtension(_fileName) : contentType;
            // The part type follows the content type: "text/xml" gives "Alternative", anything
            // else gives "Source".
            _partType = GetPartTypeForContentType(_contentType);
        }

        /// <summary>
        /// Builds a part from in-memory bytes. There is no path here, so an empty fileName is kept
        /// as given, and only the content type falls back to the extension.
        /// </summary>
        public MimePart(string fileName, byte[] content, string contentType)
        {
            _content = content;
            _fileName = fileName;
            _contentType = StringUtil._DRA(contentType) ? GetContentTypeFromExtension(_fileName) : contentType;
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
            // A null argument is replaced by the shared ReferenceBase._3dD value, so GetContent
            // does not hand back null after this setter runs.
            _content = content == null ? ReferenceBase._3dD : content;
        }

        public void SetContentSegment(byte[] buffer, int offset, int length)
        {
            _content = StringUtil._UGD(buffer, offset, length);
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

        private string GetFileNameFromPath(string path)
        {
            if (!StringUtil._DRA(path))
            {
                return new Core.FilePath(path)._1d();
            }
            return path;
        }

        /// <summary>
        /// Only the text after the last dot is used. For example, "Report.Final.PDF" becomes "pdf"
        /// and maps to application/pdf. A name with no dot, an unknown extension, or an empty name
        /// gives application/octet-stream.
        /// </summary>
        private string GetContentTypeFromExtension(string fileName)
        {
            if (!StringUtil._DRA(fileName))
            {
                fileName = Hl7Utilities.ToLowerInvariant(fileName);
                int dotIndex = fileName.LastIndexOf('.');
                if (dotIndex >= 0)
                {
                    string extension = StringUtil._3VA(fileName, dotIndex + 1);
                    // The table is read twice. The first read only checks that the extension is
                    // present, because a missing key returns null.
                    if (HashtableHelper._trD(_contentTypes, extension) != null)
                    {
                        return (string)HashtableHelper._trD(_contentTypes, extension);
                    }
                }
            }
            return "application/octet-stream";
        }

        private string GetPartTypeForContentType(string contentType)
        {
            if (StringUtil._YKe(contentType, "text/xml"))
            {
                return "Alternative";
            }
            return "Source";
        }

        /// <summary>
        /// These defaults cover the parameterless constructor: text/xml content with the matching
        /// "Alternative" part type and empty strings.
        /// </summary>
        private string _fileName = "";
        private string _filePath = "";
        private string _contentType = "text/xml";
        private string _contentId = "";
        private string _partType = "Alternative";
    private byte[] _content = ReferenceBase._3dD;
    private Core.StreamHelper _primaryBody = null;
    private Core.StreamHelper _alternativeBody = null;
        private string _description = "";
    }
}
