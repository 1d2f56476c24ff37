using System;
using Eto.Drawing;
using Grasshopper2.Display;
using Grasshopper2.Parameters;
using Grasshopper2.UI;
using Grasshopper2.UI.Icon;
using Grasshopper2.UI.Skinning;

namespace Grasshopper2.Doc
{
  /// <summary>
  /// Object attributes specific to <see cref="IParameter"/> and all classes that invoke it.
  /// </summary>
  public interface IParameterAttributes : IAttributes
  {
    /// <summary>
    /// Gets whether this object has a visual inlet or not.
    /// </summary>
    bool HasInlet { get; }

    /// <summary>
    /// Gets whether this object has a visual outlet or not.
    /// </summary>
    bool HasOutlet { get; }

    /// <summary>
    /// Gets the canvas-specific inlet start point.
    /// </summary>
    PointF Inlet { get; }

    /// <summary>
    /// Gets the canvas-specific inlet start point.
    /// </summary>
    PointF Outlet { get; }

    /// <summary>
    /// Gets the owner of this parameter attribute.
    /// Throws an exception if <see cref="IAttributes.Owner"/> is not a <see cref="IParameter"/>.
    /// </summary>
    IParameter Owner { get; }
  }
}
