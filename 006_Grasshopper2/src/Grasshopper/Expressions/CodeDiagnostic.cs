using System;

namespace Grasshopper.Expressions
{
    /// <summary>
    /// Represents a diagnostic (warning or error) that occurred in source code
    /// and has been flagged up by a compiler (or parser object).
    /// </summary>
    public sealed class CodeDiagnostic
    {
        private CodeDiagnostic(string description, int location, int length, int lineNumber, int columnIndex,
            bool isWarning, bool isError)
        {
            // -1 is the only negative location allowed and marks an unknown position; any lower
            // value is treated as a caller error.
            if (location < -1)
                throw new ArgumentException("Location may not be less than -1.");
            if (length < 0)
                throw new ArgumentException("Length may not be negative.");

            Description = description ?? throw new ArgumentNullException(nameof(description));
            Location = location;
            Length = length;
            // Line and column are clamped rather than rejected, so any value below -1 becomes -1,
            // meaning unknown.
            Line = Math.Max(-1, lineNumber);
            Column = Math.Max(-1, columnIndex);
            IsWarning = isWarning;
            IsError = isError;
        }

        /// <summary>
        /// Creates a CodeDiagnostic object to represent a compiler hint.
        /// </summary>
        public static CodeDiagnostic CreateHint(string description, int location, int length, int line = -1, int column = -1)
        {
            // A hint has neither the warning nor the error flag set; the two flags are never both
            // true from these factories.
            return new CodeDiagnostic(description, location, length, line, column, false, false);
        }

        /// <summary>
        /// Creates a CodeDiagnostic object to represent a compiler warning.
        /// </summary>
        public static CodeDiagnostic CreateWarning(string description, int location, int length, int line = -1, int column = -1)
        {
            return new CodeDiagnostic(description, location, length, line, column, true, false);
        }

        /// <summary>
        /// Creates a CodeDiagnostic object to represent a compiler error.
        /// </summary>
        public static CodeDiagnostic CreateError(string description, int location, int length, int line = -1, int column = -1)
        {
            return new CodeDiagnostic(description, location, length, line, column, false, true);
        }

        /// <summary>
        /// Gets a descriptive and informative message about the diagnostic.
        /// </summary>
        public string Description { get; }

        /// <summary>
        /// Gets the zero-indexed location where a problem was found. If the location
        /// is unknown, this value is -1.
        /// </summary>
        public int Location { get; }

        /// <summary>
        /// Gets the length (in characters) of the problematic code snippet. If this length
        /// is unknown, it will be zero.
        /// </summary>
        public int Length { get; }

        /// <summary>
        /// Gets a value indicating whether this diagnostic corresponds to a warning.
        /// </summary>
        public bool IsWarning { get; }

        /// <summary>
        /// Gets a value indicating whether this diagnostic corresponds to an error.
        /// </summary>
        public bool IsError { get; }

        /// <summary>
        /// Gets the line number where the problem was detected. If this value is not
        /// known, it will be -1.
        /// </summary>
        public int Line { get; }

        /// <summary>
        /// Gets the column number where the problem was detected. If this value is not
        /// known, it will be -1.
        /// </summary>
        public int Column { get; }
    }
}
