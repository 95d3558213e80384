/*
 * Deep-copies an object by writing it with DataContractSerializer to an in-memory stream and
 * reading it back. The serializer uses the object's runtime type and preserves object references,
 * so shared references and cycles in the graph are rebuilt in the copy.
 */
using System;
using System.IO;
using System.Windows.Markup;
using System.Runtime.Serialization;
using System.Windows;

namespace Common
{
    public class ObjectCloner
    {
        static public T Clone<T>(T source)
        {
            // The check is on T rather than on source, so it throws even when source is null.
            if (!typeof(T).IsSerializable)
            {
                throw new Exception("object must be serializable to be cloned");
            }

            // Don't serialize a null object, simply return the default for that object
            if (ReferenceEquals(source, null))
            {
                return default(T);
            }

            DataContractSerializer serializer = new DataContractSerializer(source.GetType(), new DataContractSerializerSettings { MaxItemsInObjectGraph = int.MaxValue, IgnoreExtensionDataObject = false, PreserveObjectReferences = true });
            using (Stream stream = new MemoryStream())
            {
                serializer.WriteObject(stream, source);
                stream.Seek(0, SeekOrigin.Begin);
                return (T)serializer.ReadObject(stream);
            }
        }
    }
}
