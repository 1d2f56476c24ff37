namespace Grasshopper2.Bake
{
  /// <summary>
  /// System linetypes found in Rhino.
  /// </summary>
  public enum StandardLineTypes
  {
    /// <summary>Solid</summary>
    Solid = -1,

    /// <summary>ByLayer</summary>
    ByLayer = -2,

    /// <summary>ByParent</summary>
    ByParent = -3,

    /// <summary>Hidden</summary>
    Hidden = -4,

    /// <summary>Dashed</summary>
    Dashed = -5,

    /// <summary>DashDot</summary>
    DashDot = -6,

    /// <summary>Center</summary>
    Center = -7,

    /// <summary>Border</summary>
    Border = -8,

    /// <summary>Dots</summary>
    Dots = -9
  }
}
