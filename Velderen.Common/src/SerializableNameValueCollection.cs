using System;
using System.Collections.Specialized;
using System.Runtime.Serialization;

namespace Velderen.Common
{
    [Serializable]
    public class SerializableNameValueCollection : NameValueCollection
    {
        public SerializableNameValueCollection()
        {
        }

        protected SerializableNameValueCollection(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
