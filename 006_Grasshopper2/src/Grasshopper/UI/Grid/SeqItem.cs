using Grasshopper.Types.Numeric;

namespace Grasshopper.UI.Grid
{
    /// <summary>
    /// Represents a single entry in a gridline sequence.
    /// </summary>
    internal struct SeqItem
    {
        /// <summary>
        /// Parameter is in model units along the axis. Fade is either 2 or the value ComputeFade
        /// gives for the span.
        /// </summary>
        public SeqItem(double parameter, PowerMultiple value, float fade)
        {
            Parameter = parameter;
            Value = value;
            Fade = fade;
        }

        /// <summary>
        /// Gets the fade factor of this entry, in the range [0,2].
        /// </summary>
        public float Fade { get; }
        /// <summary>
        /// Gets the parameter at which this entry is located.
        /// </summary>
        public double Parameter { get; }
        /// <summary>
        /// Gets the value associated with this entry.
        /// </summary>
        public PowerMultiple Value { get; }
    }
}
