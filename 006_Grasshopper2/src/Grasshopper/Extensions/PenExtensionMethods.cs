/*
 * Sets a pen's dash pattern from the given lengths, with zero dash offset.
 */
using Eto.Drawing;

namespace Grasshopper.Extensions
{
    public static class PenExtensionMethods
    {
        public static void SetDash(this Pen pen, params float[] pattern)
        {
            pen.DashStyle = new DashStyle(0, pattern);
        }

    }
}
