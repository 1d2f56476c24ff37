/*
 * Holds pen settings as a mutable value and builds a fresh Eto Pen from them on each ToPen call.
 */
using Grasshopper2.Extensions;

namespace Eto.Drawing;

public struct PenState
{
    public PenState(Color colour, float width)
    {
        Colour = colour;
        Width = width;
        Dashes = null;
    }

    public PenState(Color colour, float width, params float[]? dashes)
    {
        Colour = colour;
        Width = width;
        // A null or empty dash array is stored as null, so ToPen skips SetDash for either.
        if (dashes.IsNullOrEmpty())
            Dashes = null;
        else Dashes = dashes;
    }

    public Color Colour
    {
        get;
        set;
    }

    public float Width
    {
        get;
        set;
    }

    public float[]? Dashes
    {
        get;
        set;
    }

    public Pen ToPen()
    {
        var PEN = new Pen(Colour, Width);
        if (Dashes != null) PEN.SetDash(Dashes);
        return PEN;
    }
}
