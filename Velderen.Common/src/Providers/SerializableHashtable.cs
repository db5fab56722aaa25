using System;
using System.Collections;
using System.Runtime.Serialization;

namespace Velderen.Common.Providers
{
    [Serializable]
    public class SerializableHashtable : Hashtable
    {
        public SerializableHashtable()
        {
        }

        protected SerializableHashtable(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
