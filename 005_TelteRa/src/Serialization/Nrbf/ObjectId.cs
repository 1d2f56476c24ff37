/*
 * Wraps the 32-bit id that ties records together. It has value equality and ordering, so it can
 * key dictionaries and the sorted record list that ObjectWriter writes from.
 */
using System;

namespace TelteRa.Serialization.Nrbf
{
    /// <summary>
    /// The 32-bit id a record is known by; records refer to each other through it.
    /// </summary>
    readonly struct ObjectId : IEquatable<ObjectId>, IComparable<ObjectId>
    {
        /// <summary>
        /// 0 and -1 are the header's defaults. ObjectWriter hands out ids from 1 upward, so neither
        /// is ever a record's id.
        /// </summary>
        public static readonly ObjectId NoObjectId = new ObjectId(0);
        public static readonly ObjectId NoHeaderId = new ObjectId(-1);

        public readonly int Value;

        public ObjectId(int value) => Value = value;

        public bool Equals(ObjectId other) => Value == other.Value;
        public override bool Equals(object obj) => obj is ObjectId other && Equals(other);
        public override int GetHashCode() => Value;
        /// <summary>
        /// Orders by the raw value, which fixes the order in which records are written.
        /// </summary>
        public int CompareTo(ObjectId other) => Value.CompareTo(other.Value);
        public override string ToString() => Value.ToString();

        public static bool operator ==(ObjectId a, ObjectId b) => a.Value == b.Value;
        public static bool operator !=(ObjectId a, ObjectId b) => a.Value != b.Value;
        public static bool operator <=(ObjectId a, ObjectId b) => a.Value <= b.Value;
        public static bool operator >=(ObjectId a, ObjectId b) => a.Value >= b.Value;
    }
}
