/*
 * A serializable message that carries a typed header object of reference type T together with
 * routing and transfer data: file name, compression flag, recipient, sender, chunk info, a string
 * property bag, and message and correlation identifiers. The field initializers give each new
 * instance a fresh message id, an empty property bag and a default ChunkInfo, whichever
 * constructor is used. The untyped Body property lets code that only knows IMessage read the
 * headers, and it refuses values that are not a T.
 */
using System;
using System.Collections.Specialized;

namespace Velderen.Communications
{
        /// <summary>
        /// Serialization copies every field, so any type stored in the fields must itself be
        /// serializable for a message to be passed by value, for example as the argument of the
        /// remoting call in RemotingHandler.Send.
        /// </summary>
        [Serializable]
        public class DicomMessage<T> : IMessage where T : class
        {
                private T headers;

                /// <summary>
                /// Null means the message answers no earlier message.
                /// </summary>
                private Guid? correlatedId;

                private string _filename;

                private bool _compressed;

                private DicomAddress _recipient;

                private string _sender;

                /// <summary>
                /// The header argument is not checked here, so a message can be built with null
                /// headers, although the Body setter rejects null.
                /// </summary>
                public DicomMessage(T headers): this()
                {
                        this.headers = headers;
                }

                #region IMessage Members
                
                /// <summary>
                /// Set at construction, so each instance has its own id; the setter lets a receiver
                /// give a message an existing id.
                /// </summary>
                private Guid _id = Guid.NewGuid();

                /// <summary>
                /// Readonly, so callers add entries to this one collection through Properties
                /// instead of replacing it.
                /// </summary>
                private readonly NameValueCollection _properties = new NameValueCollection();

                /// <summary>
                /// Starts non-null, but the ChunkInfo setter accepts null.
                /// </summary>
                private ChunkInfo _chunkInfo = new ChunkInfo();

                public DicomMessage()
                {

                }

                public object Body
                {
                        get
                        {
                                return headers;
                        }
                        set
                        {
                                // 'as T' gives null both for a null value and for an object of
                                // another type, so both cases throw below. For
                                // DicomMessage<string>, assigning 5 leaves headers null and
                                // throws; the previous headers are already lost when it throws.
                                headers = value as T;
                                if (headers == null)
                                {
                                        throw new ArgumentException("Wrong Type");
                                }
                        }
                }

                public string FileName
                {
                        get
                        {
                                return _filename;
                        }
                        set
                        {
                                _filename = value;
                        }
                }

                public bool Compressed
                {
                        get
                        {
                                return _compressed;
                        }
                        set
                        {
                                _compressed = value;
                        }
                }

                public DicomAddress Recipient
                {
                        get
                        {
                                return _recipient;
                        }
                        set
                        {
                                _recipient = value;
                        }
                }

                public string Sender
                {
                        get
                        {
                                return _sender;
                        }
                        set
                        {
                                _sender = value;
                        }
                }

                /// <summary>
                /// Getter only: the bag is changed in place, never swapped.
                /// </summary>
                public NameValueCollection Properties
                {
                        get
                        {
                                return _properties;
                        }
                }

                public ChunkInfo ChunkInfo
                {
                        get
                        {
                                return _chunkInfo;
                        }
                        set
                        {
                                _chunkInfo = value;
                        }
                }

                public Guid MessageId
                {
                        get
                        {
                                return _id;
                        }
                        set
                        {
                                _id = value;
                        }
                }

                public Guid? CorrelatedId
                {
                        get
                        {
                                return correlatedId;
                        }
                        set
                        {
                                correlatedId = value;
                        }
                }
                #endregion
        }
}
