/*
 * Holds a one-dimensional primitive array so that ObjectWriter can emit it as a single record and
 * a reader can rebuild it. The body is the element count, one type-code byte, then each element in
 * the encoding NrbfExtensions gives that primitive type.
 */
using System;
using System.IO;

namespace TelteRa.Serialization.Nrbf
{
    /// <summary>
    /// A one-dimensional array of one primitive type: its length, the type code, then the values.
    /// </summary>
    class ArraySinglePrimitiveRecord : ISerializationRecord
    {
        public PrimitiveType PrimitiveType;
        public Array Values;

        public ArraySinglePrimitiveRecord() { }
        public ArraySinglePrimitiveRecord(PrimitiveType primitiveType, Array values)
        {
            PrimitiveType = primitiveType;
            Values = values;
        }

        public RecordType RecordType => RecordType.ArraySinglePrimitive;

        public bool Read(BinaryReader reader)
        {
            var length = reader.ReadInt32();
            // A negative count rejects the record. A count of 0 creates an empty array, reads no
            // values and succeeds.
            if (length < 0) return false;
            PrimitiveType = (PrimitiveType)reader.ReadByte();
            // The element type comes from ObjectReader.Deserialize, given the type code.
            Values = Array.CreateInstance(ObjectReader.Deserialize(PrimitiveType), length);
            for (int i = 0; i < length; i++)
                Values.SetValue(reader.ReadPrimitive(PrimitiveType), i);
            return true;
        }

        public bool Write(BinaryWriter writter)
        {
            writter.Write(Values.Length);
            writter.Write((byte)PrimitiveType);
            foreach (var value in Values)
                writter.WritePrimitive(PrimitiveType, value);
            return true;
        }

        internal object Deserialize(ObjectReader reader) => Values;
    }
}
