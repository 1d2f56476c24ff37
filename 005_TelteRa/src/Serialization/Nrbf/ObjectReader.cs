/*
 * Parses a binary serialization stream into records keyed by object id, then builds objects from
 * those records on demand. Read must run first: it checks the stream header, collects each record
 * until the message-end marker, and leaves the stream open. Deserialize(ObjectId) then looks up a
 * record, builds its object and caches it, so later requests for the same id return the same
 * instance. Class records are passed to the formatter's TryConstruct to be built.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;

namespace TelteRa.Serialization.Nrbf
{
    class ObjectReader
    {
        public SerializationHeaderRecord Header;
        public readonly BinaryFormatter Formatter;

        /// <summary>
        /// Holds every parsed record by id. Add throws on a repeated id, and
        /// BinaryFormatter.Deserialize rethrows that as a SerializationException.
        /// </summary>
        readonly SortedList<ObjectId, ISerializationRecord> Records = new SortedList<ObjectId, ISerializationRecord>(capacity: 8);
        /// <summary>
        /// Cache of built objects, filled only by Deserialize(ObjectId).
        /// </summary>
        readonly Dictionary<ObjectId, object> Objects = new Dictionary<ObjectId, object>(capacity: 16);

        void Add(ObjectId id, ISerializationRecord record) => Records.Add(id, record);
        public object this[ObjectId id] => Records[id];

        public ObjectReader(BinaryFormatter formatter) => Formatter = formatter;

        /// <summary>
        /// Maps a primitive type code to its CLR type. Any code not listed here throws
        /// InvalidDataException.
        /// </summary>
        internal static Type Deserialize(PrimitiveType primitiveType) => primitiveType switch
        {
            PrimitiveType.Boolean => typeof(bool),        
            PrimitiveType.Byte => typeof(byte),        
            PrimitiveType.Char => typeof(char),        
            PrimitiveType.Decimal => typeof(decimal),        
            PrimitiveType.Double => typeof(double),        
            PrimitiveType.Int16 => typeof(short),        
            PrimitiveType.Int32 => typeof(int),        
            PrimitiveType.Int64 => typeof(long),        
            PrimitiveType.SByte => typeof(sbyte),        
            PrimitiveType.Single => typeof(float),        
            PrimitiveType.TimeSpan => typeof(TimeSpan),        
            PrimitiveType.DateTime => typeof(DateTime),        
            PrimitiveType.UInt16 => typeof(ushort),        
            PrimitiveType.UInt32 => typeof(uint),        
            PrimitiveType.UInt64 => typeof(ulong),        
            _ => throw new InvalidDataException()
        };

        internal object Deserialize(ObjectId id)
        {
            // Returning the cached instance makes every reference to one id resolve to the same
            // object.
            if (Objects.TryGetValue(id, out var o)) return o;

            // An id with no record makes the lookup throw KeyNotFoundException.
            switch (Records[id])
            {
                case ClassWithMembersAndTypesRecord s:
                    // The record's type and member values go to the formatter. A null result
                    // becomes NotSupportedException, which is also what the base formatter's
                    // TryConstruct throws.
                    o = Formatter.TryConstruct(s.DeserializeType(this), s.DeserializeValues(this)) ?? throw new NotSupportedException();
                    break;
                case BinaryObjectStringRecord s:
                    o = s.Deserialize(this);
                    break;
                case BinaryLibraryRecord s:
                    o = s.Deserialize(this);
                    break;
                case ArraySinglePrimitiveRecord s:
                    o = s.Deserialize(this);
                    break;
            }

            Objects.Add(id, o);
            return o;
        }

        public void Read(Stream stream)
        {
            // leaveOpen keeps the caller's stream usable after reading. The encoding throws on
            // invalid UTF-8 bytes instead of substituting characters.
            using (var reader = new BinaryReader(stream, new System.Text.UTF8Encoding(false, true), leaveOpen: true))
            {
                if (reader.ReadRecordType() != RecordType.SerializedStreamHeader) throw new InvalidDataException();
                if (!Header.Read(reader)) throw new InvalidDataException();
                // The root id must be above NoObjectId and the header id must equal NoHeaderId.
                // Only version 1.0 streams are accepted.
                if (Header.TopId <= ObjectId.NoObjectId) throw new InvalidDataException();
                if (Header.HeaderId != ObjectId.NoHeaderId) throw new InvalidDataException();
                if (Header.MajorVersion != 1) throw new InvalidDataException();
                if (Header.MinorVersion != 0) throw new InvalidDataException();

                while (true)
                {
                    ISerializationRecord record = null;

                    // Each record is read as its type tag, then its id, then its body. Only these
                    // four kinds are understood, and MessageEnd ends the read.
                    switch (reader.ReadRecordType())
                    {
                        case RecordType.ClassWithMembersAndTypes: record = new ClassWithMembersAndTypesRecord(); break;
                        case RecordType.BinaryObjectString: record = new BinaryObjectStringRecord(); break;
                        case RecordType.BinaryLibrary: record = new BinaryLibraryRecord(); break;
                        case RecordType.ArraySinglePrimitive: record = new ArraySinglePrimitiveRecord(); break;
                        case RecordType.MessageEnd: return;
                        default: throw new InvalidDataException();
                    }

                    var id = reader.ReadObjectId();
                    if (!record.Read(reader)) throw new InvalidDataException();
                    Add(id, record);
                }
            }
        }

    }
}
