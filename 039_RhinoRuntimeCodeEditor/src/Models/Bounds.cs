/*
 * An integer rectangle of position and size that compares by value and serialises each field under
 * its own key.
 */
using System;
using Rhino.Runtime.Code.Serialization;

namespace Rhino.Runtime.Code.Editor.Models
{
    public class Bounds : ISerializable
    {
        /// <summary>
        /// Gets the x-coordinate.
        /// </summary>
        public int X { get; protected set; }
        /// <summary>
        /// Gets the y-coordinate.
        /// </summary>
        public int Y { get; protected set; }

        /// <summary>
        /// Gets the width.
        /// </summary>
        public int Width { get; protected set; }
        /// <summary>
        /// Gets the height.
        /// </summary>
        public int Height { get; protected set; }

        [DataConstructor]
        public Bounds() { }
        public Bounds(int x, int y, int width, int height)
        {
            X = x;
            Y = y;
            Width = width;
            Height = height;
        }
        public Bounds(Bounds bounds)
        {
            X = bounds.X;
            Y = bounds.Y;
            Width = bounds.Width;
            Height = bounds.Height;
        }

        public static bool operator !=(Bounds left, Bounds right) => !(left == right);
        /// <summary>
        /// Null-safe: two nulls are equal, and a null on only one side is unequal because Equals
        /// rejects a null other.
        /// </summary>
        public static bool operator ==(Bounds left, Bounds right) => left?.Equals(right) ?? right is null;

        public bool Equals(Bounds other) =>
            !(other is null) &&
            X.Equals(other.X) &&
            Y.Equals(other.Y) &&
            Width.Equals(other.Width) &&
            Height.Equals(other.Height);

        public override bool Equals(object obj) => Equals(obj as Bounds);

        /// <summary>
        /// Hashing only X stays consistent with Equals, since equal bounds always share the same X.
        /// </summary>
        public override int GetHashCode() => X.GetHashCode();

        /// <summary>
        /// A missing key leaves that property unchanged, so reading into a fresh object gives 0 for
        /// every absent field.
        /// </summary>
        public virtual void Read(IReader reader)
        {
            if (reader.TryReadInt32("x", out var x)) { X = x; }
            if (reader.TryReadInt32("y", out var y)) { Y = y; }

            if (reader.TryReadInt32("width", out var width)) { Width = width; }
            if (reader.TryReadInt32("height", out var height)) { Height = height; }
        }

        /// <summary>
        /// Only values above zero are written. Bounds of (0, 0, 800, 600) write just width and
        /// height, and reading that back into a fresh object restores the zeros through the
        /// defaults.
        /// </summary>
        public virtual void Write(IWriter writer)
        {
            if (X > 0) { writer.WriteInt32("x", X); }
            if (Y > 0) { writer.WriteInt32("y", Y); }

            if (Width > 0) { writer.WriteInt32("width", Width); }
            if (Height > 0) { writer.WriteInt32("height", Height); }
        }
    }
}
