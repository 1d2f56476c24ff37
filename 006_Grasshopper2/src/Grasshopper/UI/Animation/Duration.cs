/*
 * Named animation durations, from Abrupt at zero up to 5000. Naming-rule warnings are suppressed
 * for this enum.
 */
using System.Diagnostics.CodeAnalysis;

namespace Grasshopper.UI.Animation
{
    [SuppressMessage("ReSharper", "InconsistentNaming")]
    public enum Duration
    {
        Abrupt = 0,
        Brief = 50,
        Fast = 150,
        Normal = 300,
        Slow = 500,
        Tedious = 1000,
        Torpid = 1500,
        Ĝlāçïāľ = 5000
    }
}
