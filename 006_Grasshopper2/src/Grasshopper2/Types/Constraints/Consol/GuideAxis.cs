namespace Grasshopper2.Types.Constraints.Consol;

/// <summary>Which axis a guide measures along.</summary>
enum GuideAxis
{
    /// <summary>Along the horizontal.</summary>
    Horizontal,

    /// <summary>Along the vertical.</summary>
    Vertical
}
