/*
 * Event argument classes that pass values from the profile manager's events to handlers: an error
 * code and description, a partner identifier and URL, a partner name and directory, and a property
 * name and value. Code in the same assembly fills the internal fields, and handlers read them
 * through the getters.
 */
using System;
using System.IO;
using nsoftware.IPWorksEDI;

namespace nsoftware.IPWorksEDI {
  public class As2profilemgrErrorEventArgs : EventArgs {
    internal string Charset; //unused if field is a string

    internal int _ErrorCode;
    internal string _Description;

    public int ErrorCode
    { get {
        return _ErrorCode;
      } }
    public string Description
    { get {
        return _Description;
      } }
    }

  public class As2profilemgrPartnerEventArgs : EventArgs {
    internal string Charset; //unused if field is a string

    internal string _partnerIdentifier;
    internal string _partnerURL;

    public string partnerIdentifier
    { get {
        return _partnerIdentifier;
      } }
    public string partnerURL
    { get {
        return _partnerURL;
      } }
    }

  public class As2profilemgrPartnerDirectoryEventArgs : EventArgs {
    internal string Charset; //unused if field is a string

    internal string _Name;
    internal string _Directory;

    public string Name
    { get {
        return _Name;
      } }
    public string Directory
    { get {
        return _Directory;
      }
      // Directory is the one property here with a setter, so a handler can replace the value the
      // event supplied.
      set {
        _Directory = value;
      }
    }
    }

  public class As2profilemgrPropertyEventArgs : EventArgs {
    internal string Charset; //unused if field is a string

    internal string _propName;
    internal string _propValue;

    public string propName
    { get {
        return _propName;
      } }
    public string propValue
    { get {
        return _propValue;
      } }
    }

  /// <summary>
  /// Holds the same error code and description as the error event arguments, but has no Charset
  /// field.
  /// </summary>
  public class As2profilemgrAsyncCompletedEventArgs : EventArgs {
    internal int _ErrorCode;
    internal string _Description;

    public int ErrorCode
    { get {
        return _ErrorCode;
      } }
    public string Description
    { get {
        return _Description;
      } }
    }
}
