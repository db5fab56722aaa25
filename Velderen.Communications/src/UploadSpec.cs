namespace Velderen.Communications
{
    /// <summary>
    /// An object containing information about a file to be uploaded as multipart/form-data
    /// </summary>
    public class UploadSpec
    {
        /// <summary>
        /// Constructor for an uploadspec, specifying all info necessary to post a file
        /// </summary>
        /// <param name="contents">The actual content of the file</param>
        /// <param name="fileName">The simple filename of the file</param>
        /// <param name="fieldName">The http field</param>
        public UploadSpec(byte[] contents, string fileName, string fieldName)
        { Contents = contents; FileName = fileName; FieldName = fieldName; header = string.Empty; }

        /// <summary>
        /// Constructor for an uploadspec that derives contents from pathname
        /// </summary>
        /// <param name="pathname">The filename of the file</param>
        /// <param name="fieldName">The http field</param>
        public UploadSpec(string pathname, string fieldName)
        { FileName = pathname; FieldName = fieldName; Contents = null; header = string.Empty; }

        /// <summary>
        /// The Contents of the file to send
        /// </summary>
        public byte[] Contents;

        /// <summary>
        /// The basename of the file to post
        /// </summary>
        public string FileName;

        /// <summary>
        /// The Http Form field corresponding to the file
        /// </summary>
        public string FieldName;

        /// <summary>
        /// A string containing all headers regarding this file
        /// </summary>
        public string header;
    }
}
