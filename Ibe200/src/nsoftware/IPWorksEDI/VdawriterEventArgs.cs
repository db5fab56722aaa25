/*
 * Holds the data passed to error, output, warning and async-completion events. Each class exposes
 * read-only public properties over internal fields, which code in the same assembly fills in
 * before raising the event. The output class keeps raw bytes and turns them into text only when
 * OutputData is read, using its internal Charset.
 */
using System;

namespace nsoftware.IPWorksEDI
{
    #region Event Args Classes

#pragma warning disable 1591, 0067

public class VdawriterErrorEventArgs : EventArgs {
  #region Private Data
  internal string Charset;
  #endregion Private Data

  #region Properties
  internal int _ErrorCode;
  /// <summary>
  /// Read-only to subscribers; the value comes from _ErrorCode as set inside the assembly.
  /// </summary>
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
  #endregion Properties

  #region Constructors
  /// <summary>
  /// The empty constructor leaves every field at its default (null or 0) until the raising code
  /// assigns it.
  /// </summary>
  public VdawriterErrorEventArgs() {
  }
  #endregion Constructors
}

public class VdawriterOutputEventArgs : EventArgs {
  #region Private Data
  internal string Charset;
  #endregion Private Data

  #region Properties
  /// <summary>
  /// The getter hands out the stored array reference itself, so any change a subscriber makes to it
  /// changes this object's data.
  /// </summary>
  internal byte[] _OutputDataB;
  public byte[] OutputDataB {
    get {
      return _OutputDataB;
    }
  }
  /// <summary>
  /// Nothing is cached: each read decodes OutputDataB again with Charset.
  /// </summary>
  public string OutputData {
    get {
      return Core.TextConverter.BytesToString(OutputDataB, Charset);
    }
  }
  #endregion Properties

  #region Constructors
  public VdawriterOutputEventArgs() {
  }
  #endregion Constructors
}

public class VdawriterWarningEventArgs : EventArgs {
  #region Private Data
  internal string Charset;
  #endregion Private Data

  #region Properties
  internal int _WarnCode;
  public int WarnCode {
    get {
      return _WarnCode;
    }
  }
  internal string _Message;
  public string Message {
    get {
      return _Message;
    }
  }
  internal int _SegmentNumber;
  /// <summary>
  /// An int field that is never assigned reads as 0.
  /// </summary>
  public int SegmentNumber {
    get {
      return _SegmentNumber;
    }
  }
  internal string _SegmentTag;
  public string SegmentTag {
    get {
      return _SegmentTag;
    }
  }
  internal string _SegmentErrorCode;
  public string SegmentErrorCode {
    get {
      return _SegmentErrorCode;
    }
  }
  internal string _ElementErrorCode;
  public string ElementErrorCode {
    get {
      return _ElementErrorCode;
    }
  }
  internal int _ElementPosition;
  public int ElementPosition {
    get {
      return _ElementPosition;
    }
  }
  #endregion Properties

  #region Constructors
  public VdawriterWarningEventArgs() {
  }
  #endregion Constructors
}

/// <summary>
/// Unlike the other classes, this one has no Charset field and carries only a code and a
/// description.
/// </summary>
public class VdawriterAsyncCompletedEventArgs : EventArgs {
  #region Properties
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
  #endregion Properties

  #region Constructors
  public VdawriterAsyncCompletedEventArgs() {
  }
  #endregion Constructors
}

#pragma warning restore 1591, 0067
#endregion Event Args Classes
}
