/*
 * Refers to a legacy item either by Guid alone or by a loaded value, with an optional set of
 * string tags. A value that carries its own legacy Guid supplies the Id and overrides any Id
 * passed in. HasValue tracks whether the current value is non-null.
 */
using System;
using System.Collections.Generic;

namespace Rhino.Toolbars.IO.Legacy
{
    /// <summary>Used for storing a remote reference</summary>
    /// <typeparam name="TValue">Type of record</typeparam>
    internal class LegacyRefResource<TValue>
    {
        private Boolean InternalHasValue { get; set; }

        public Boolean HasValue { get => InternalHasValue; }

        private TValue InternalValue { get; set; }

        public TValue Value
        {
            get => InternalValue;
            // Assigning null clears HasValue, and this setter is the only place HasValue changes.
            set
            {
                InternalValue = value;
                InternalHasValue = value is not null;
            }
        }

        public Dictionary<String, String> Tags { get; } = new Dictionary<string, string>();

        /// <summary>
        /// Fixed after construction, since only the constructors assign it.
        /// </summary>
        public Guid Id { get; } = Guid.Empty;

        public LegacyRefResource() { }

        public LegacyRefResource(Guid id)
        {
            this.Id = id;
        }

        /// <summary>
        /// Each access builds a new empty instance.
        /// </summary>
        public static LegacyRefResource<TValue> None => new(Guid.Empty);

        /// <summary>
        /// Assigns through the Value setter so HasValue is set. An ILegacyGuid value's Id wins over
        /// the id argument.
        /// </summary>
        public LegacyRefResource(TValue value, Guid id = default)
        {
            Value = value;
            if (value is ILegacyGuid legacyGuid)
            {
                Id = legacyGuid.Id;
                return;
            }
            this.Id = id;
        }

        public static implicit operator LegacyRefResource<TValue>(Guid id)
        => new LegacyRefResource<TValue>(id);

        /// <summary>
        /// Prefers the value's text, then the Id, then the literal "Empty".
        /// </summary>
        public override String ToString()
        {
            if (HasValue && Value is not null)
                return Value?.ToString() ?? string.Empty;
            if (Id != Guid.Empty)
                return Id.ToString();
            return "Empty";
        }

        /// <summary>
        /// Empty means there is no value and the Id is Guid.Empty.
        /// </summary>
        internal Boolean IsEmpty()
        {
            return !HasValue && Id == Guid.Empty;
        }
    }
}
