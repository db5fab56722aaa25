/*
 * Carries event data from the server component to application handlers. Each class is an EventArgs
 * whose values sit in internal fields, which code inside the assembly fills, and are exposed
 * through public properties. Most properties only have getters, so a handler can read them but not
 * change them. The properties with setters are Accept and the certificate fields of the TLS
 * connection request, and they are how a handler hands a decision back to the code that raised the
 * event. Byte-array values also have a string form that is decoded on every read through
 * TextConverter, using whatever the instance's internal Charset holds at that moment.
 */
using System;
using nsoftware.IPWorksEDI;
using System.ComponentModel;
using Core;

namespace nsoftware.IPWorksEDI {
  public class MllpserverAckInEventArgs : EventArgs {
    /// <summary>
    /// Inside this class nothing reads Charset. Only the string getters CertEncoded and data use
    /// it, and they decode the byte arrays with it.
    /// </summary>
    internal string Charset;
    internal string _ConnectionId;
    public string ConnectionId {
      get {
        return _ConnectionId;
      }
    }
    
    internal bool _Accepted;
    /// <summary>
    /// Accepted has only a getter, so a handler can see the outcome of an incoming acknowledgement
    /// but cannot change it. The outgoing counterpart below is different and exposes a settable
    /// Accept.
    /// </summary>
    public bool Accepted {
      get {
        return _Accepted;
      }
    }
    
    
    public MllpserverAckInEventArgs() {}
  }
  
  public class MllpserverAckOutEventArgs : EventArgs {
    internal string Charset;
    internal string _ConnectionId;
    public string ConnectionId {
      get {
        return _ConnectionId;
      }
    }
    
    internal bool _Accept;
    /// <summary>
    /// The setter writes the internal field directly, so after the handler returns, the raising
    /// code inside the assembly can read the value the handler assigned.
    /// </summary>
    public bool Accept {
      get {
        return _Accept;
      }
      set {
        _Accept = value;
      }
    }
    
    
    public MllpserverAckOutEventArgs() {}
  }
  
  public class MllpserverConnectedEventArgs : EventArgs {
    internal string Charset;
    internal string _ConnectionId;
    public string ConnectionId {
      get {
        return _ConnectionId;
      }
    }
    
    internal int _StatusCode;
    public int StatusCode {
      get {
        return _StatusCode;
      }
    }
    
    internal string _Description;
    public string Description {
      get {
        return _Description;
      }
    }
    
    
    public MllpserverConnectedEventArgs() {}
  }
  
  /// <summary>
  /// This event identifies the peer by Address and Port rather than by a ConnectionId, and a
  /// handler answers through the settable Accept property.
  /// </summary>
  public class MllpserverConnectionRequestEventArgs : EventArgs {
    internal string Charset;
    internal string _Address;
    public string Address {
      get {
        return _Address;
      }
    }
    
    internal int _Port;
    public int Port {
      get {
        return _Port;
      }
    }
    
    internal bool _Accept;
    public bool Accept {
      get {
        return _Accept;
      }
      set {
        _Accept = value;
      }
    }
    
    
    public MllpserverConnectionRequestEventArgs() {}
  }
  
  public class MllpserverDisconnectedEventArgs : EventArgs {
    internal string Charset;
    internal string _ConnectionId;
    public string ConnectionId {
      get {
        return _ConnectionId;
      }
    }
    
    internal int _StatusCode;
    public int StatusCode {
      get {
        return _StatusCode;
      }
    }
    
    internal string _Description;
    public string Description {
      get {
        return _Description;
      }
    }
    
    
    public MllpserverDisconnectedEventArgs() {}
  }
  
  public class MllpserverEndTransferEventArgs : EventArgs {
    internal string Charset;
    internal string _ConnectionId;
    public string ConnectionId {
      get {
        return _ConnectionId;
      }
    }
    
    
    public MllpserverEndTransferEventArgs() {}
  }
  
  public class MllpserverErrorEventArgs : EventArgs {
    internal string Charset;
    internal string _ConnectionId;
    public string ConnectionId {
      get {
        return _ConnectionId;
      }
    }
    
    /// <summary>
    /// ErrorCode is an int, paired with a text Description.
    /// </summary>
    internal int _ErrorCode;
    public int ErrorCode {
      get {
        return _ErrorCode;
      }
    }
    
    internal string _Description;
    public string Description {
      get {
        return _Description;
      }
    }
    
    
    public MllpserverErrorEventArgs() {}
  }
  
  public class MllpserverLogEventArgs : EventArgs {
    internal string Charset;
    internal string _ConnectionId;
    public string ConnectionId {
      get {
        return _ConnectionId;
      }
    }
    
    internal int _LogLevel;
    public int LogLevel {
      get {
        return _LogLevel;
      }
    }
    
    internal string _Message;
    public string Message {
      get {
        return _Message;
      }
    }
    
    internal string _LogType;
    public string LogType {
      get {
        return _LogType;
      }
    }
    
    
    public MllpserverLogEventArgs() {}
  }
  
  public class MllpserverSSLClientAuthenticationEventArgs : EventArgs {
    internal string Charset;
    internal string _ConnectionId;
    public string ConnectionId {
      get {
        return _ConnectionId;
      }
    }
    
    /// <summary>
    /// CertEncodedB hands back the stored array itself, not a copy. A handler that writes to its
    /// elements changes the bytes that later reads of CertEncodedB and CertEncoded return.
    /// </summary>
    internal byte[] _CertEncodedB;
    public byte[] CertEncodedB {
      get {
        return _CertEncodedB;
      }
    }
    /// <summary>
    /// The string is rebuilt from CertEncodedB each time it is read, and nothing is cached. If
    /// Charset changes between two reads, the two strings can differ.
    /// </summary>
    public string CertEncoded {
      get {
        return TextConverter.BytesToString(CertEncodedB, Charset);
      }
    }
    
    internal string _CertSubject;
    public string CertSubject {
      get {
        return _CertSubject;
      }
    }
    
    internal string _CertIssuer;
    public string CertIssuer {
      get {
        return _CertIssuer;
      }
    }
    
    internal string _Status;
    public string Status {
      get {
        return _Status;
      }
    }
    
    /// <summary>
    /// Accept is the only value in this class that a handler can change. The certificate details
    /// and Status are read-only inputs to that decision.
    /// </summary>
    internal bool _Accept;
    public bool Accept {
      get {
        return _Accept;
      }
      set {
        _Accept = value;
      }
    }
    
    
    public MllpserverSSLClientAuthenticationEventArgs() {}
  }
  
  public class MllpserverSSLConnectionRequestEventArgs : EventArgs {
    internal string Charset;
    internal string _ConnectionId;
    public string ConnectionId {
      get {
        return _ConnectionId;
      }
    }
    
    /// <summary>
    /// The two supported lists are read-only strings as stored, and no splitting or parsing happens
    /// here.
    /// </summary>
    internal string _SupportedCipherSuites;
    public string SupportedCipherSuites {
      get {
        return _SupportedCipherSuites;
      }
    }
    
    internal string _SupportedSignatureAlgs;
    public string SupportedSignatureAlgs {
      get {
        return _SupportedSignatureAlgs;
      }
    }
    
    /// <summary>
    /// CertStoreType, CertStore, CertPassword and CertSubject all have setters. A handler returns
    /// certificate store details through the same instance it received, and assembly code can read
    /// them back from the internal fields.
    /// </summary>
    internal int _CertStoreType;
    public int CertStoreType {
      get {
        return _CertStoreType;
      }
      set {
        _CertStoreType = value;
      }
    }
    
    internal string _CertStore;
    public string CertStore {
      get {
        return _CertStore;
      }
      set {
        _CertStore = value;
      }
    }
    
    internal string _CertPassword;
    public string CertPassword {
      get {
        return _CertPassword;
      }
      set {
        _CertPassword = value;
      }
    }
    
    internal string _CertSubject;
    public string CertSubject {
      get {
        return _CertSubject;
      }
      set {
        _CertSubject = value;
      }
    }
    
    
    public MllpserverSSLConnectionRequestEventArgs() {}
  }
  
  public class MllpserverSSLStatusEventArgs : EventArgs {
    internal string Charset;
    internal string _ConnectionId;
    public string ConnectionId {
      get {
        return _ConnectionId;
      }
    }
    
    internal string _Message;
    public string Message {
      get {
        return _Message;
      }
    }
    
    
    public MllpserverSSLStatusEventArgs() {}
  }
  
  public class MllpserverStartTransferEventArgs : EventArgs {
    internal string Charset;
    internal string _ConnectionId;
    public string ConnectionId {
      get {
        return _ConnectionId;
      }
    }
    
    
    public MllpserverStartTransferEventArgs() {}
  }
  
  public class MllpserverTransferEventArgs : EventArgs {
    internal string Charset;
    internal string _ConnectionId;
    public string ConnectionId {
      get {
        return _ConnectionId;
      }
    }
    
    /// <summary>
    /// BytesTransferred is a long, so counts larger than the int range fit.
    /// </summary>
    internal long _BytesTransferred;
    public long BytesTransferred {
      get {
        return _BytesTransferred;
      }
    }
    
    /// <summary>
    /// As with the certificate bytes, the getter returns the stored array reference, not a copy.
    /// </summary>
    internal byte[] _dataB;
    public byte[] dataB {
      get {
        return _dataB;
      }
    }
    /// <summary>
    /// data decodes dataB with Charset on each read, so it always reflects the current bytes and
    /// charset and never a cached string.
    /// </summary>
    public string data {
      get {
        return TextConverter.BytesToString(dataB, Charset);
      }
    }
    
    
    public MllpserverTransferEventArgs() {}
  }
  
  /// <summary>
  /// Unlike every other class here, this one has no ConnectionId and no Charset. It reports only an
  /// error code and a description.
  /// </summary>
  public class MllpserverAsyncCompletedEventArgs : EventArgs {
    internal int _ErrorCode;
    public int ErrorCode {
      get {
        return _ErrorCode;
      }
    }
    
    internal string _Description;
    public string Description {
      get {
        return _Description;
      }
    }
    
    
    public MllpserverAsyncCompletedEventArgs() {}
  }
}
