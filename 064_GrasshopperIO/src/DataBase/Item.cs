/*
 * Pairs a Name with a Value and moves that pair through two formats: a binary stream, where the
 * name's label and index come before the value, and an Sml attribute keyed by the name. Equality
 * compares names with == and values through Value.AreIndentical, and the hash XORs both parts so
 * equal items hash alike.
 */
using System;
using System.IO;
using System.Numerics;

namespace GrasshopperIO.DataBase
{
    public sealed class Item : IEquatable<Item>
    {
        public Item(Name location, Value value)
        {
            Name = location ?? throw new ArgumentNullException(nameof(location));
            Value = value ?? throw new ArgumentNullException(nameof(value));
        }

        /// <summary>
        /// Field order is the format: Read consumes the label string, then the Int32 index, then
        /// the value, so any change here must be mirrored there.
        /// </summary>
        public static void Write(BinaryWriter writer, Item item)
        {
            writer.Write(item.Name.Label);
            writer.Write(item.Name.Index);
            Value.Write(writer, item.Value);
        }

        public static void Read(BinaryReader reader, out Item item)
        {
            string name = reader.ReadString();
            int index = reader.ReadInt32();
            Name Name = new Name(name, index);

            Value.Read(reader, out Value value);
            item = new Item(Name, value);
        }

        public static void Write(SmlWriter writer, Item item)
        {
            // The value is added while the attribute is open, and the using block disposes the
            // attribute right after.
            using (SmlWriter.SmlAttribute attribute = writer.BeginAttribute(item.Name))
            {
                attribute.AddValue(item.Value);
            }
        }

        public Name Name { get; }
        public Value Value { get; }
        public DataType Type { get { return Value.Type; } }
        public bool IsArray { get { return Value.IsArray; } }

        public override string ToString()
        {
            return $"{Name} {Value}";
        }

        public override int GetHashCode()
        {
            return Name.GetHashCode() ^ Value.GetHashCode();
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as Item);
        }

        public bool Equals(Item other)
        {
            return AreIndentical(this, other);
        }

        public static bool AreIndentical(Item a, Item b)
        {
            // The same reference, including two nulls, counts as identical before any null check.
            if (ReferenceEquals(a, b))
                return true;

            if (a is null || b is null)
                return false;

            return a.Name == b.Name && Value.AreIndentical(a.Value, b.Value);
        }
    }
}
