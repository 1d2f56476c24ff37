/*
 * Serializes an object graph into the format's records. Serialize builds and numbers records
 * depth-first, with one record per object instance and one library record per assembly name. Write
 * then emits the header, every record in ascending id order, and the end marker. Write sends
 * Header as it stands and does not set TopId from any id handed out.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;

namespace TelteRa.Serialization.Nrbf
{
    /// <summary>
    /// Turns an object graph into records, then writes them after the header in id order. Members
    /// get their ids before the object holding them, so the root id is the last one given out and
    /// every referenced record and library is written before the record that refers to it.
    /// </summary>
    class ObjectWriter
    {
        public SerializationHeaderRecord Header;
        public readonly BinaryFormatter Formatter;

        readonly SortedList<ObjectId, ISerializationRecord> Records = new SortedList<ObjectId, ISerializationRecord>(capacity: 8);
        /// <summary>
        /// Objects already written, by reference, so an object met twice is written once.
        /// </summary>
        readonly Dictionary<object, ObjectId> Ids = new Dictionary<object, ObjectId>(new ReferenceComparer());
        /// <summary>
        /// Maps an assembly's full name to its library record's id, so each assembly is written
        /// once.
        /// </summary>
        readonly Dictionary<string, ObjectId> Libraries = new Dictionary<string, ObjectId>();
        int LastId;

        public ObjectWriter(BinaryFormatter formatter) => Formatter = formatter;

        /// <summary>
        /// Maps a CLR type to its primitive type code; null for a type that is not a primitive.
        /// </summary>
        internal static PrimitiveType? Serialize(Type type)
        {
            // Only exact types match. An enum, or a nullable array element type, returns null and
            // takes the class path.
            if (type == typeof(bool)) return PrimitiveType.Boolean;
            if (type == typeof(byte)) return PrimitiveType.Byte;
            if (type == typeof(char)) return PrimitiveType.Char;
            if (type == typeof(decimal)) return PrimitiveType.Decimal;
            if (type == typeof(double)) return PrimitiveType.Double;
            if (type == typeof(short)) return PrimitiveType.Int16;
            if (type == typeof(int)) return PrimitiveType.Int32;
            if (type == typeof(long)) return PrimitiveType.Int64;
            if (type == typeof(sbyte)) return PrimitiveType.SByte;
            if (type == typeof(float)) return PrimitiveType.Single;
            if (type == typeof(TimeSpan)) return PrimitiveType.TimeSpan;
            if (type == typeof(DateTime)) return PrimitiveType.DateTime;
            if (type == typeof(ushort)) return PrimitiveType.UInt16;
            if (type == typeof(uint)) return PrimitiveType.UInt32;
            if (type == typeof(ulong)) return PrimitiveType.UInt64;
            return null;
        }

        /// <summary>
        /// Strings and one-dimensional primitive arrays get their own records; any other object is
        /// taken apart by the formatter's TryDeconstruct.
        /// </summary>
        public ObjectId Serialize(object graph)
        {
            if (Ids.TryGetValue(graph, out var known)) return known;

            ISerializationRecord record;
            if (graph is string text)
                record = new BinaryObjectStringRecord(text);
            else if (graph is Array array && array.Rank == 1 && Serialize(array.GetType().GetElementType()) is PrimitiveType primitive)
                record = new ArraySinglePrimitiveRecord(primitive, array);
            else
                record = SerializeClass(graph);

            // The id is taken only after SerializeClass has serialized every member, so members
            // get lower ids. For example, take an object A in assembly L with one string member:
            // the string gets 1, L's library gets 2, and A gets 3.
            var id = NextId();
            Ids.Add(graph, id);
            Records.Add(id, record);
            return id;
        }

        ClassWithMembersAndTypesRecord SerializeClass(object graph)
        {
            // TryDeconstruct supplies the type used for the class name, plus the member names and
            // values; their order becomes the record's member order.
            var type = Formatter.TryDeconstruct(graph, out var members);
            var count = members.Count;
            var record = new ClassWithMembersAndTypesRecord
            {
                Name = type.FullName,
                MemberNames = members.Keys.ToArray(),
                MemberTypes = new BinaryType[count],
                AdditionalInfos = new object[count],
                Values = new object[count],
            };

            int i = 0;
            foreach (var value in members.Values)
            {
                var valueType = value?.GetType();
                // A null member is marked Object and keeps a null value, which the record writes
                // as an ObjectNull marker.
                if (value is null)
                    record.MemberTypes[i] = BinaryType.Object;
                else if (Serialize(valueType) is PrimitiveType primitive)
                {
                    record.MemberTypes[i] = BinaryType.Primitive;
                    record.AdditionalInfos[i] = primitive;
                    record.Values[i] = value;
                }
                else
                {
                    record.Values[i] = Serialize(value);
                    if (value is string)
                        record.MemberTypes[i] = BinaryType.String;
                    else if (Records[(ObjectId)record.Values[i]] is ArraySinglePrimitiveRecord array)
                    {
                        record.MemberTypes[i] = BinaryType.PrimitiveArray;
                        record.AdditionalInfos[i] = array.PrimitiveType;
                    }
                    else
                    {
                        record.MemberTypes[i] = BinaryType.Class;
                        // A class member records its own type's name and its assembly's library
                        // id, which may be handed out here, after the member's own id.
                        record.AdditionalInfos[i] = (valueType.FullName, Library(valueType.Assembly.FullName));
                    }
                }
                i++;
            }

            // The holder's library is looked up last; if a member already registered the same
            // assembly, that id is reused.
            record.LibraryId = Library(type.Assembly.FullName);
            return record;
        }

        ObjectId Library(string name)
        {
            if (Libraries.TryGetValue(name, out var id)) return id;
            id = NextId();
            Libraries.Add(name, id);
            Records.Add(id, new BinaryLibraryRecord(name));
            return id;
        }

        ObjectId NextId() => new ObjectId(++LastId);

        public void Write(Stream stream)
        {
            // UTF8Encoding(false, true) writes no byte order mark and throws on invalid strings;
            // leaveOpen keeps the caller's stream open after the writer is disposed.
            using (var writer = new BinaryWriter(stream, new System.Text.UTF8Encoding(false, true), leaveOpen: true))
            {
                writer.Write((byte)RecordType.SerializedStreamHeader);
                Header.Write(writer);
                foreach (var pair in Records)
                {
                    // Each record is framed as its type byte, then its id, then the body the
                    // record writes itself.
                    writer.Write((byte)pair.Value.RecordType);
                    writer.Write(pair.Key);
                    // A record that cannot write its values stops with InvalidDataException, and
                    // bytes already written stay in the stream.
                    if (!pair.Value.Write(writer)) throw new InvalidDataException();
                }
                writer.Write((byte)RecordType.MessageEnd);
            }
        }

        sealed class ReferenceComparer : IEqualityComparer<object>
        {
            public new bool Equals(object x, object y) => ReferenceEquals(x, y);
            /// <summary>
            /// Identity hashing ignores overridden Equals, so two distinct OAuth2Token objects with
            /// the same token text still become two records.
            /// </summary>
            public int GetHashCode(object obj) => RuntimeHelpers.GetHashCode(obj);
        }
    }
}
