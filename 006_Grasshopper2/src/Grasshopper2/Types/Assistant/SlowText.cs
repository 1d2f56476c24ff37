using System;

namespace Grasshopper2.Types.Assistant
{
    /// <summary>
    /// Caches what this primary text output of a type is by default if this is a potentially slow to compute value.
    /// Having this attribute will ensure that this text generation does not have lag with geometry objects.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class SlowPrimaryTextAttribute : Attribute
    {
        /// <inheritdoc/>
        public SlowPrimaryTextAttribute()
        {
        }
    }

    /// <summary>
    /// Caches what this secondary text output of a type is by default if this is a potentially slow to compute value.
    /// Having this attribute will ensure that this text generation does not have lag with geometry objects.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class SlowSecondaryTextAttribute : Attribute
    {
        /// <inheritdoc/>
        public SlowSecondaryTextAttribute()
        {
        }
    }
}
