namespace Grasshopper2.Eto.Drawing;

/// <summary>
/// Identifies key arc locations for the slab shape,
/// using the screen frame of reference.
/// </summary>
public enum SlabArc
{
  /// <summary>Identifies the upper-left arc of the slab shape.</summary>
  UpperLeft,

  /// <summary>Identifies the lower-left arc of the slab shape.</summary>
  LowerLeft,

  /// <summary>Identifies the upper-right arc of the slab shape.</summary>
  UpperRight,

  /// <summary>Identifies the lower-right arc of the slab shape.</summary>
  LowerRight,

  /// <summary>Identifies the arc between the upper-left arc and the lower-left arc on the left edge of the slab shape.</summary>
  EdgeLeft,

  /// <summary>Identifies the arc between the upper-right and lower-right arcs on the right edge of the slab shape.</summary>
  EdgeRight,
}
