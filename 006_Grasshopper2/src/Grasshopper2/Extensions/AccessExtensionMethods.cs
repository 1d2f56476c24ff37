using Rhino.Geometry;

using Grasshopper2.Components;

namespace Grasshopper2.Extensions
{
public static class AccessExtensionMethods
{
    /// <summary>
    /// Usually components can alter how the gradient colours are spaced according to the bounds of the data that's hued. 
    /// Use this method to indicate to user that no automatic bounding will occur.
    /// </summary>
    public static void AddAutoGradientWarning(this IDataAccess access)
    {
        // Shown to the user as a warning titled "Fixed Gradient".
        access.AddWarning("Fixed Gradient", "This component doesn't adjust gradients with automatic bounds.");
    }
}
}
