/*
 * Flags, so seasons combine: Spring | Autumn is 5.
 */
using System;

namespace Grasshopper.Types.Shapes
{
    [Flags]
    public enum AssetSeason
    {
        Spring = 1,
        Summer = 2,
        Autumn = 4,
        Winter = 8
    }
}
