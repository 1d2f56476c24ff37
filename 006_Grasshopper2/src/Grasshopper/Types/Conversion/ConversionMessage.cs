using System;

// ReSharper disable CheckNamespace
namespace Grasshopper.Types.Conversion
{
    /// <summary>
    /// Defines a unique conversion message.
    /// </summary>
    public class ConversionMessage : IEquatable<ConversionMessage>, IComparable<ConversionMessage>
    {
        /// <summary>
        /// Both fields are readonly, so the hash is worked out once in the constructor and cached.
        /// </summary>
        private readonly int _hash;

        /// <summary>
        /// Initializes a new instance of the <see cref="ConversionMessage"/> class.
        /// </summary>
        /// <param name="merit">The <see cref="Merit"/> of the converstion.</param>
        /// <param name="message">The message.</param>
        public ConversionMessage(Merit merit, string message)
        {
            Merit = merit;

            Message = message;
            // Null, empty and whitespace-only messages are all stored as empty, so they count as
            // equal and hash the same.
            if (string.IsNullOrWhiteSpace(Message))
            {
                Message = string.Empty;
            }

            // Concatenating the enum with the string uses the Merit name, so Merit.Direct with "x"
            // hashes the string "Directx".
            _hash = (Merit + Message).GetHashCode();
        }

        /// <summary>
        /// Gets the <see cref="Merit"/> for this converstion.
        /// </summary>
        public Merit Merit { get; }
        /// <summary>
        /// Gets the conversion message.
        /// </summary>
        public string Message { get; }

        /// <summary>
        /// Serves as a hash function for a particular type.
        /// </summary>
        public override int GetHashCode()
        {
            return _hash;
        }

        /// <summary>
        /// Returns a <see cref="System.String"/> that represents this instance.
        /// </summary>
        public override string ToString()
        {
            return string.Format("{0}: {1}", Merit, Message);
        }

        /// <summary>
        /// Determines whether the specified <see cref="object" />, is equal to this instance.
        /// </summary>
        /// <param name="obj">The <see cref="object" /> to compare with this instance.</param>
        public override bool Equals(object obj)
        {
            ConversionMessage cMsg = obj as ConversionMessage;
            return Equals(cMsg);
        }

        /// <summary>
        /// Determines whether the specified <see cref="ConversionMessage"/>, is equal to this instance.
        /// </summary>
        /// <param name="other">The <see cref="ConversionMessage"/> to compare with this instance.</param>
        public bool Equals(ConversionMessage other)
        {
            if (other == null)
                return false;
            if (ReferenceEquals(this, other))
            {
                return true;
            }

            // Different cached hashes prove inequality, so the string comparison is skipped in
            // that case.
            if (_hash != other._hash)
            {
                return false;
            }

            if (Merit != other.Merit)
            {
                return false;
            }

            // Ordinal and case-sensitive, the same rule CompareTo uses, so equal messages always
            // compare as zero.
            if (!Message.Equals(other.Message, StringComparison.Ordinal))
            {
                return false;
            }

            return true;
        }

        /// <summary>Compares the current object with another object of the same type.</summary>
        /// <param name="other">An object to compare with this object.</param>
        /// <returns>A value that indicates the relative order of the objects being compared. The return value has the following meanings: Value Meaning Less than zero This object is less than the <paramref name="other" /> parameter.Zero This object is equal to <paramref name="other" />. Greater than zero This object is greater than <paramref name="other" />. </returns>
        public int CompareTo(ConversionMessage other)
        {
            // A null message sorts before every message.
            if (other == null)
                return 1;

            int result;
            // Messages sort by Merit first, and then by message text using an ordinal order.
            result = Merit.CompareTo(other.Merit);
            if (result != 0)
                return result;

            result = string.CompareOrdinal(Message, other.Message);
            return result;
        }
    }
}
