/*
 * Converts T to TQ, grading the result with a Merit and a message.
 */
using System.Linq;

namespace Grasshopper.Types.Conversion
{
    public delegate Merit ConversionDelegate<in T, TQ>(T from, out TQ to, out string message);
}
