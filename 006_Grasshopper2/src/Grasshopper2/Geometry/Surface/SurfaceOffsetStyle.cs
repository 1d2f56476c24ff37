namespace Grasshopper2.Geometry.Surface
{
  /// <summary>
  /// How an offset resolves the corners between neighbouring faces.
  /// </summary>
  public enum SurfaceOffsetStyle
  {
    /// <summary>Faces are offset on their own and extended until they meet in sharp corners.</summary>
    Sharp,

    /// <summary>Control points are moved along the normals; quick, but not at an exact distance.</summary>
    Loose,

    /// <summary>Faces are offset as separate segments, with no corners resolved between them.</summary>
    Segment,

    /// <summary>Corners are rounded tightly around the original edges.</summary>
    RoundedTight,

    /// <summary>Corners are rounded with a fillet.</summary>
    Fillet,

    /// <summary>Corners are cut straight with a chamfer.</summary>
    Chamfer
  }
}
