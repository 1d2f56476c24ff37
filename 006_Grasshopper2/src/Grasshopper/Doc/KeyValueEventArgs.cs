using System;

namespace Grasshopper.Doc
{
    /// <summary>
    /// Represents event arguments relating to generic key changes inside a <see cref="KeyedValues"/> container.
    /// </summary>
    public sealed class KeyValueEventArgs : EventArgs
    {
        /// <summary>
        /// Creates new key-value event arguments.
        /// </summary>
        /// <param name="store">Reference to the value store in which the changes occurred.</param>
        /// <param name="key">Key in which changes occurred.</param>
        public KeyValueEventArgs(KeyedValues store, string key)
        {
            // Whitespace-only keys are rejected together with null and empty ones. All three raise
            // ArgumentNullException.
            if (string.IsNullOrWhiteSpace(key))
                throw new ArgumentNullException(nameof(key));
            // The key is checked before the store, so if both are invalid the exception names the
            // key.
            Store = store ?? throw new ArgumentNullException(nameof(store));
            Key = key;
        }

        /// <summary>
        /// Gets a reference to the parent value store.
        /// </summary>
        public KeyedValues Store { get; }

        /// <summary>
        /// Gets the parent key.
        /// </summary>
        public string Key { get; }
    }
}
