/*
 * Encodes the format's small values over BinaryReader and BinaryWriter. A record type is one byte,
 * an object id is a 32-bit little-endian integer, and each primitive uses the matching reader or
 * writer method. The exceptions are Decimal, written as text, and DateTime, which has its kind
 * packed into its ticks. ReadPrimitive and WritePrimitive must stay symmetric case by case,
 * because records read back exactly what they wrote.
 */
using System;
using System.Globalization;
using System.IO;

namespace TelteRa.Serialization.Nrbf
{
    /// <summary>
    /// Reading and writing of the format's small values: record types, object ids and primitives.
    /// </summary>
    static class NrbfExtensions
    {
        /// <summary>
        /// The byte is cast without a check, so an unknown value still reaches the caller's switch,
        /// which rejects it in its default case.
        /// </summary>
        public static RecordType ReadRecordType(this BinaryReader reader) => (RecordType)reader.ReadByte();

        public static ObjectId ReadObjectId(this BinaryReader reader) => new ObjectId(reader.ReadInt32());

        public static void Write(this BinaryWriter writer, ObjectId id) => writer.Write(id.Value);

        /// <summary>
        /// Decimals travel as their invariant text; a DateTime keeps its kind in the top two bits of
        /// its 64-bit tick count.
        /// </summary>
        public static object ReadPrimitive(this BinaryReader reader, PrimitiveType type) => type switch
        {
            PrimitiveType.Boolean => reader.ReadBoolean(),
            PrimitiveType.Byte => reader.ReadByte(),
            PrimitiveType.Char => reader.ReadChar(),
            PrimitiveType.Decimal => decimal.Parse(reader.ReadString(), CultureInfo.InvariantCulture),
            PrimitiveType.Double => reader.ReadDouble(),
            PrimitiveType.Int16 => reader.ReadInt16(),
            PrimitiveType.Int32 => reader.ReadInt32(),
            PrimitiveType.Int64 => reader.ReadInt64(),
            PrimitiveType.SByte => reader.ReadSByte(),
            PrimitiveType.Single => reader.ReadSingle(),
            PrimitiveType.TimeSpan => new TimeSpan(reader.ReadInt64()),
            PrimitiveType.DateTime => ReadDateTime(reader.ReadInt64()),
            PrimitiveType.UInt16 => reader.ReadUInt16(),
            PrimitiveType.UInt32 => reader.ReadUInt32(),
            PrimitiveType.UInt64 => reader.ReadUInt64(),
            _ => throw new InvalidDataException()
        };

        /// <summary>
        /// The mask keeps the low 62 bits as ticks, and the shift takes the top two bits as the
        /// kind. For example, Local (2) sets the sign bit, so the shift must be done on ulong to
        /// give 2; on long it would give -2.
        /// </summary>
        static DateTime ReadDateTime(long data) => new DateTime(data & 0x3FFFFFFFFFFFFFFF, (DateTimeKind)((ulong)data >> 62));

        public static void WritePrimitive(this BinaryWriter writer, PrimitiveType type, object value)
        {
            switch (type)
            {
                // Each cast unboxes, so the value must be boxed as exactly that type; a boxed int
                // given for Int64 throws InvalidCastException.
                case PrimitiveType.Boolean: writer.Write((bool)value); break;
                case PrimitiveType.Byte: writer.Write((byte)value); break;
                case PrimitiveType.Char: writer.Write((char)value); break;
                // Invariant culture keeps the decimal separator a period on both sides, whatever
                // the machine's culture.
                case PrimitiveType.Decimal: writer.Write(((decimal)value).ToString(CultureInfo.InvariantCulture)); break;
                case PrimitiveType.Double: writer.Write((double)value); break;
                case PrimitiveType.Int16: writer.Write((short)value); break;
                case PrimitiveType.Int32: writer.Write((int)value); break;
                case PrimitiveType.Int64: writer.Write((long)value); break;
                case PrimitiveType.SByte: writer.Write((sbyte)value); break;
                case PrimitiveType.Single: writer.Write((float)value); break;
                case PrimitiveType.TimeSpan: writer.Write(((TimeSpan)value).Ticks); break;
                case PrimitiveType.DateTime:
                    var date = (DateTime)value;
                    // Tick counts up to DateTime.MaxValue fit below bit 62, so OR-ing in the kind
                    // loses nothing; for example, Utc (1) adds 0x4000000000000000.
                    writer.Write(date.Ticks | ((long)date.Kind << 62));
                    break;
                case PrimitiveType.UInt16: writer.Write((ushort)value); break;
                case PrimitiveType.UInt32: writer.Write((uint)value); break;
                case PrimitiveType.UInt64: writer.Write((ulong)value); break;
                default: throw new InvalidDataException();
            }
        }
    }
}
