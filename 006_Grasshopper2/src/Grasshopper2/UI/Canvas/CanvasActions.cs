/*
 * Holds switches for canvas interactions, each true by default, plus optional predicates over a
 * source and target parameter pair for making and deleting wires. It only stores these settings;
 * whatever reads them decides how a false flag or a null filter is treated.
 */
using System;
using Grasshopper2.Parameters;

namespace Grasshopper2.UI.Canvas;

public sealed class CanvasActions
{
  public bool AllowDrag { get; set; } = true;
  public bool AlloWireSelect { get; set; } = true;
  public bool AllowObjectSelect { get; set; } = true;
  public bool AllowMakeWire { get; set; } = true;
  public Func<(IParameter source, IParameter target), bool>? MakeWireFilter { get; set; }
  public bool AllowDeleteWire { get; set; } = true;
  public Func<(IParameter source, IParameter target), bool>? DeleteWireFilter { get; set; }

  public bool AllowModifyWire { get; set; } = true;

  public bool AllowMakeObject { get; set; } = true;
  public bool AllowDeleteObject { get; set; } = true;
  public bool AllowObjectResponse { get; set; } = true;
  public bool AllowDropFile { get; set; } = true;
  public bool AllowWireMenu { get; set; } = true;
  public bool AllowObjectMenu { get; set; } = true;
  public bool AllowCanvasMenu { get; set; } = true;
}
