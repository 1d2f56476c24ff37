namespace Grasshopper2.Bake
{
  /// <summary>
  /// System hatch patterns found in Rhino.
  /// </summary>
  public enum StandardHatchPatterns
  {
    /// <summary>ByLayer</summary>
    ByLayer = -2147483648,

    /// <summary>ByPlane</summary>
    ByPlane = -2147483647,

    /// <summary>Solid</summary>
    Solid = -1,

    /// <summary>hatch-1</summary>
    Hatch1 = -2,

    /// <summary>hatch-2</summary>
    Hatch2 = -3,

    /// <summary>hatch-3</summary>
    Hatch3 = -4,

    /// <summary>hatch-dash</summary>
    HatchDash = -5,

    /// <summary>grid</summary>
    Grid = -6,

    /// <summary>grid-60</summary>
    Grid60 = -7,

    /// <summary>plus</summary>
    Plus = -8,

    /// <summary>squares</summary>
    Squares = -9
  }
}
