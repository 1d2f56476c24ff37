/*
 * Defines an abstract, serializable set of command keys that compares by value. It provides a
 * shared empty singleton, and a generic subclass that stores the key payload. Subclasses supply
 * containment, equality, reading and writing.
 */
using System;

using Rhino.Runtime.Code.Serialization;

namespace Rhino.Runtime.Code.Editor.Commands
{
    public abstract class CommandKeys : IEquatable<CommandKeys>, ISerializable
    {
        protected sealed class NoKeys : CommandKeys
        {
            public static readonly NoKeys Instance = new NoKeys();

            /// <summary>
            /// The empty set is writable (readOnly false) and flagged IsNone, so Command starts
            /// with this shared instance in its keys field.
            /// </summary>
            private NoKeys() : base(false, true) { }

            public override bool Contains(CommandKeys keys)
            {
                // Matches any set flagged IsNone; a null argument gives false rather than
                // throwing.
                return keys?.IsNone ?? false;
            }

            public override bool Equals(CommandKeys keys)
            {
                return keys?.IsNone ?? false;
            }
            public override void Read(IReader reader)
            {
            }

            public override void Write(IWriter writer)
            {
            }
        }

        public abstract bool Contains(CommandKeys keys);

        public abstract bool Equals(CommandKeys other);

        public abstract void Read(IReader reader);

        public abstract void Write(IWriter writer);

        public bool IsReadOnly { get; }

        public bool IsNone { get; protected set; }

        public static CommandKeys None { get; } = NoKeys.Instance;

        /// <summary>
        /// Leaves IsReadOnly and IsNone false; only the two-argument constructor sets them.
        /// </summary>
        [DataConstructor]
        protected CommandKeys()
        {
        }

        public CommandKeys(bool readOnly, bool isNone)
        {
            IsReadOnly = readOnly;
            IsNone = isNone;
        }

        public override bool Equals(object obj)
        {
            // Any object that is not a CommandKeys arrives here as null, and the subclass Equals
            // decides the result.
            return Equals(obj as CommandKeys);
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
    }

    public abstract class CommandKeys<T> : CommandKeys
    {
        public T Keys { get; protected set; }

        [DataConstructor]
        protected CommandKeys()
        {
            Keys = default;
        }

        public CommandKeys(T keys, bool readOnly, bool isNone)
            : base(readOnly, isNone)
        {
            Keys = keys;
        }
    }
}
