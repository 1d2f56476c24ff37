using System;

namespace Grasshopper.Types.Numeric {
    /// <summary>
    /// The exception that is thrown when an angle is unknown.
    /// </summary>
    public sealed class UnknownAngleKindException : InvalidCastException {
        /// <summary>
        /// Create a new system exception stating that a specific angle is unknown.
        /// </summary>
        /// <param name="kind">The angle measurement unit.</param>
        public UnknownAngleKindException (AngleKind kind) :
            base ($"Unrecognised angle kind: {kind}") { }
    }
}
