/*
 * Shared animation types. Finished is int.MaxValue, so it is numerically above every other State.
 * Interpolate blends two values by a factor. Each base Motion is a multiple of ten, and adding one
 * gives its delayed form, so EaseOut 20 becomes EaseOutDelayed 21.
 */
using Eto.Threading;

namespace Grasshopper.UI.Animation
{
    public enum State
    {
        Pending = 1,
        Busy = 2,
        Finished = int.MaxValue
    }

    public delegate T Interpolate<T>(T value0, T value1, double factor);

    public enum Motion
    {
        Linear = 0,
        LinearDelayed = 1,
        
        EaseIn = 10,
        EaseInDelayed = 11,
        
        EaseOut = 20,
        EaseOutDelayed = 21,
        
        EaseInOut = 30,
        EaseInOutDelayed = 31,
        
        SnapIn = 40,
        SnapInDelayed = 41,
        
        SnapOut = 50,
        SnapOutDelayed = 51,
        
        Bounce = 60,
        BounceDelayed = 61,
        
        Twang = 70,
        TwangDelayed = 71
    }
}
