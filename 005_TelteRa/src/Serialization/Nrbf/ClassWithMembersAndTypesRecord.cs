using System;
using System.Collections.Generic;
using System.IO;

namespace TelteRa.Serialization.Nrbf
{
    /// <summary>
    /// An object of a class: its name, its members' names and types, the id of its library, then one
    /// value per member. A primitive member is stored in place; any other member is a reference to
    /// another record, a null, or a string written in place.
    /// </summary>
    class ClassWithMembersAndTypesRecord : ISerializationRecord
    {
        public string Name;
        public string[] MemberNames;
        public BinaryType[] MemberTypes;
        /// <summary>
        /// Per member: the PrimitiveType of a Primitive or PrimitiveArray, the class name of a
        /// SystemClass, the (class name, library id) of a Class, null otherwise.
        /// </summary>
        public object[] AdditionalInfos;
        public ObjectId LibraryId;
        /// <summary>
        /// Per member: a primitive value, an ObjectId reference, a string or null.
        /// </summary>
        public object[] Values;

        public RecordType RecordType => RecordType.ClassWithMembersAndTypes;

        public bool Read(BinaryReader reader)
        {
            Name = reader.ReadString();
            var count = reader.ReadInt32();
            if (count < 0) return false;

            MemberNames = new string[count];
            for (int i = 0; i < count; i++)
                MemberNames[i] = reader.ReadString();

            MemberTypes = new BinaryType[count];
            for (int i = 0; i < count; i++)
                MemberTypes[i] = (BinaryType)reader.ReadByte();

            AdditionalInfos = new object[count];
            for (int i = 0; i < count; i++)
            {
                switch (MemberTypes[i])
                {
                    case BinaryType.Primitive:
                    case BinaryType.PrimitiveArray: AdditionalInfos[i] = (PrimitiveType)reader.ReadByte(); break;
                    case BinaryType.SystemClass: AdditionalInfos[i] = reader.ReadString(); break;
                    case BinaryType.Class: AdditionalInfos[i] = (reader.ReadString(), reader.ReadObjectId()); break;
                    case BinaryType.String:
                    case BinaryType.Object:
                    case BinaryType.ObjectArray:
                    case BinaryType.StringArray: break;
                    default: return false;
                }
            }

            LibraryId = reader.ReadObjectId();

            Values = new object[count];
            for (int i = 0; i < count; i++)
            {
                if (MemberTypes[i] == BinaryType.Primitive)
                {
                    Values[i] = reader.ReadPrimitive((PrimitiveType)AdditionalInfos[i]);
                    continue;
                }

                switch (reader.ReadRecordType())
                {
                    case RecordType.MemberReference: Values[i] = reader.ReadObjectId(); break;
                    case RecordType.ObjectNull: Values[i] = null; break;
                    case RecordType.BinaryObjectString:
                        reader.ReadObjectId();
                        Values[i] = reader.ReadString();
                        break;
                    default: return false;
                }
            }
            return true;
        }

        public bool Write(BinaryWriter writter)
        {
            writter.Write(Name);
            writter.Write(MemberNames.Length);
            foreach (var name in MemberNames)
                writter.Write(name);
            foreach (var type in MemberTypes)
                writter.Write((byte)type);

            for (int i = 0; i < MemberTypes.Length; i++)
            {
                switch (AdditionalInfos[i])
                {
                    case PrimitiveType primitive: writter.Write((byte)primitive); break;
                    case string systemClass: writter.Write(systemClass); break;
                    case ValueTuple<string, ObjectId> classInfo:
                        writter.Write(classInfo.Item1);
                        writter.Write(classInfo.Item2);
                        break;
                }
            }

            writter.Write(LibraryId);

            for (int i = 0; i < Values.Length; i++)
            {
                if (MemberTypes[i] == BinaryType.Primitive)
                    writter.WritePrimitive((PrimitiveType)AdditionalInfos[i], Values[i]);
                else if (Values[i] is ObjectId id)
                {
                    writter.Write((byte)RecordType.MemberReference);
                    writter.Write(id);
                }
                else if (Values[i] is null)
                    writter.Write((byte)RecordType.ObjectNull);
                else
                    return false;
            }
            return true;
        }

        /// <summary>
        /// The class is looked up by its name in the assembly its library record names; an unknown
        /// class throws.
        /// </summary>
        internal Type DeserializeType(ObjectReader reader)
        {
            var library = (BinaryLibraryRecord)reader[LibraryId];
            return Type.GetType(Name + ", " + library.Name, throwOnError: true);
        }

        /// <summary>
        /// References are followed through the reader, so a shared record yields one shared object.
        /// </summary>
        internal IReadOnlyDictionary<string, object> DeserializeValues(ObjectReader reader)
        {
            var members = new Dictionary<string, object>(MemberNames.Length);
            for (int i = 0; i < MemberNames.Length; i++)
                members.Add(MemberNames[i], Values[i] is ObjectId id ? reader.Deserialize(id) : Values[i]);
            return members;
        }
    }
}
