/*
 * Wraps ObjectWriter and ObjectReader, and turns any failure in either direction into a
 * SerializationException with the original exception as its inner exception. Subclasses must build
 * objects from member dictionaries in TryConstruct and split them apart in TryDeconstruct, because
 * the base versions of both throw NotSupportedException.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;


namespace TelteRa.Serialization.Nrbf
{
    class BinaryFormatter
    {
        // constructor
        public BinaryFormatter() { }

        public void Serialize(Stream stream, object graph)
        {
            try
            {
                var writer = new ObjectWriter(this) { Header = new SerializationHeaderRecord(1, 0) };
                // The root's id is stored in the header before Write runs, so the header that gets
                // written points at the top object.
                writer.Header.TopId = writer.Serialize(graph);
                writer.Write(stream);
            }
            catch (Exception ex)
            {
                throw new SerializationException("Failed to serialize", ex);
            }
        }

        public object Deserialize(Stream stream)
        {
            try
            {
                var reader = new ObjectReader(this);
                reader.Read(stream);
                return reader.Deserialize(reader.Header.TopId);
            }
            catch (Exception ex)
            {
                throw new SerializationException("Failed to deserialize", ex);
            }
        }

        public virtual Type TryDeconstruct(object serializable, out IReadOnlyDictionary<string, object> members) => throw new NotSupportedException();

        public virtual object TryConstruct(Type type, in IReadOnlyDictionary<string, object> members) => throw new NotSupportedException();
    }
}
