using System;

using Grasshopper.Parameters;

namespace Grasshopper.UI.Canvas {
  /// <summary>
  /// Defines the available actions on a canvas.
  /// </summary>
  public sealed class CanvasActions {
    /// <summary>
    /// Gets or sets whether object dragging is allowed.
    /// </summary>
    public bool AllowDrag { get; set; } = true;

    /// <summary>
    /// Gets or sets whether wire selection is allowed.
    /// </summary>
    public bool AlloWireSelect { get; set; } = true;

    /// <summary>
    /// Gets or sets whether object selection is allowed.
    /// </summary>
    public bool AllowObjectSelect { get; set; } = true;

    /// <summary>
    /// Gets or sets whether wires can be created.
    /// </summary>
    public bool AllowMakeWire { get; set; } = true;

    /// <summary>
    /// Gets or sets the wire filter. This filter is only executed if wire
    /// creation is allowed.
    /// </summary>
    public Func<(IParameter source, IParameter target), bool> MakeWireFilter { get; set; }

    /// <summary>
    /// Gets or sets whether wires can be deleted.
    /// </summary>
    public bool AllowDeleteWire { get; set; } = true;

    /// <summary>
    /// Gets or sets the wire removal filter. This filter is only executed if wire deletion
    /// is allowed.
    /// </summary>
    public Func<(IParameter source, IParameter target), bool> DeleteWireFilter { get; set; }

    /// <summary>
    /// Gets or sets whether wires can be rerouted.
    /// </summary>
    public bool AllowModifyWire { get; set; } = true;

    /// <summary>
    /// Gets or sets whether objects can be created.
    /// </summary>
    public bool AllowMakeObject { get; set; } = true;

    /// <summary>
    /// Gets or sets whether objects can be deleted.
    /// </summary>
    public bool AllowDeleteObject { get; set; } = true;

    /// <summary>
    /// Gets or sets whether objects can respond to mouse events.
    /// </summary>
    public bool AllowObjectResponse { get; set; } = true;

    /// <summary>
    /// Gets or sets whether file dragging is allowed.
    /// </summary>
    public bool AllowDropFile { get; set; } = true;

    /// <summary>
    /// Gets or sets whether wire menus can appear.
    /// </summary>
    public bool AllowWireMenu { get; set; } = true;

    /// <summary>
    /// Gets or sets whether object menus can appear.
    /// </summary>
    public bool AllowObjectMenu { get; set; } = true;

    /// <summary>
    /// Gets or sets whether canvas menus can appear.
    /// </summary>
    public bool AllowCanvasMenu { get; set; } = true;
  }
}
