using System;
using System.Collections;
using System.Collections.Specialized;
using System.Globalization;
using System.Reflection;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;

namespace Velderen.Communications
{
    /// <summary>
    /// Lets a BinaryFormatter make only the types of the messages that MessagingManager sends (a DicomMessage
    /// and what its fields hold, NameValueCollection's comparers among them); any other type is refused.
    /// </summary>
    internal sealed class MessageBinder : SerializationBinder
    {
        private static readonly Type[] allowed =
        {
            typeof(DicomMessage<byte[]>), typeof(DicomMessage<object>), typeof(DicomAddress), typeof(ChunkInfo),
            typeof(Guid), typeof(Guid?), typeof(NameValueCollection), typeof(ArrayList),
            typeof(IHashCodeProvider), typeof(IComparer), typeof(CaseInsensitiveHashCodeProvider), typeof(CaseInsensitiveComparer),
            typeof(CompareInfo), typeof(TextInfo), typeof(SortVersion)
        };

        public static BinaryFormatter CreateFormatter()
        {
            BinaryFormatter formatter = new BinaryFormatter();
            formatter.Binder = new MessageBinder();
            return formatter;
        }

        public override Type BindToType(string assemblyName, string typeName)
        {
            string assembly = new AssemblyName(assemblyName).Name;
            foreach (Type type in allowed)
            {
                if (type.FullName == typeName && type.Assembly.GetName().Name == assembly)
                {
                    return type;
                }
            }
            throw new SerializationException(string.Format("Type {0} is not part of a message.", typeName));
        }
    }
}
