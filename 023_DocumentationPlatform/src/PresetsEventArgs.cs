using System;
using System.Linq;

namespace DocumentationPlatform
{
    /// <summary>
    /// Represents event arguments in case that solve symbols are presented as hover popups or comment annotation.
    /// </summary>
    public sealed class PresetsEventArgs : EventArgs
    {
        /// <summary>
        /// Initialises a new instance of the <see cref="PresetsEventArgs"/> class with a component reference.
        /// </summary>
        /// <param name="componentId">
        /// The ID of the referenced component of the symbol, which is defined in the same file.
        /// </param>
        /// <param name="input">The index of the selected input, or a negative number to select an output.</param>
        /// <param name="output">The index of the selected output, or a negative number to select an input.</param>
        /// <exception cref="ArgumentException">
        /// The <paramref name="input"/> and <paramref name="output"/> parameters are both negative.-or-
        /// The <paramref name="input"/> and <paramref name="output"/> parameters are both non-negative.
        /// </exception>
        public PresetsEventArgs(Guid componentId, int input, int output)
        {
            // Exactly one of the two indices must be non-negative, so the instance refers either
            // to an input or to an output, never both.
            if (input < 0 && output < 0)
            {
                throw new ArgumentException("The input and output indices may not both be negative.");
            }
            if (input >= 0 && output >= 0)
            {
                throw new ArgumentException("The input and output indices may not both be defined.");
            }

            TypeName = null;
            ComponentId = componentId;
            // Any negative index is stored as -1, so a caller can test for -1 instead of any
            // negative number.
            InputIndex = Math.Max(-1, input);
            OutputIndex = Math.Max(-1, output);
        }

        /// <summary>
        /// Initialises a new instance of the <see cref="PresetsEventArgs"/> class with a type name reference.
        /// </summary>
        /// <param name="typeName">The type name of the referenced type of the symbol.</param>
        /// <exception cref="ArgumentNullException"><paramref name="typeName"/> is <see langword="null"/>, empty or only whitespace.</exception>
        public PresetsEventArgs(string typeName)
        {
            // Whitespace-only names are rejected as well, although the exception type reports
            // null.
            if (string.IsNullOrWhiteSpace(typeName))
            {
                throw new ArgumentNullException(nameof(typeName));
            }

            TypeName = typeName;
            // A type name reference has an empty component ID and -1 for both indices, so it
            // cannot be confused with a component reference.
            ComponentId = Guid.Empty;
            InputIndex = -1;
            OutputIndex = -1;
        }

        /// <summary>Gets the ID of the referenced component of the solve symbol.</summary>
        public Guid ComponentId { get; }

        /// <summary>Gets the index of the pin that is referenced by an input solve symbol.</summary>
        public int InputIndex { get; }

        /// <summary>Gets the index of the pin that is referenced by an output solve symbol.</summary>
        public int OutputIndex { get; }

        /// <summary>
        /// Gets the name of the type that is referenced by this solve symbol.
        /// If this instance is referencing a component, this member is <see langword="null"/>.
        /// </summary>
        public string? TypeName { get; }

        /// <summary>
        /// Gets or sets the HTML string that represents the provided value that was found in a project.
        /// </summary>
        public string? Content { get; set; }
    }
}
