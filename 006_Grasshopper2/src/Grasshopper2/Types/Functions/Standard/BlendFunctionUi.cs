/*
 * Edits a BlendFunction in the graph UI: each sample becomes a draggable vector argument, and
 * CreateFromArguments collects the current vector locations and rebuilds the function with the
 * interpolation kind held here. That kind lives on this UI object, is stored under its own key,
 * and is changed through check items in the context menu whose handler raises OnFunctionChanged.
 * Vector arguments can be added and removed, but the last one cannot be removed, which keeps
 * BlendFunction from receiving an empty sample array.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Eto.Forms;
using Grasshopper2.Extensions;
using Grasshopper2.UI;
using Grasshopper2.UI.Graphing;
using Grasshopper2.UI.Icon;
using GrasshopperIO;
using Rhino.Geometry;
using ContextMenu = Eto.Forms.ContextMenu;
using Cmd = Grasshopper2.Eto.Forms.Cmd;

namespace Grasshopper2.Types.Functions.Standard;

[IoId("00000000-83cd-4423-a6c8-808382e47e53")]
internal class BlendFunctionUi : FunctionUi<BlendFunction>
{
  public BlendFunctionUi(BlendFunction function) : base(function, AbstractIcon.FromName("BlendFunction"))
  {
    Interpolation = function.Interpolation;

    Int32 i = 0;
    // i++ is evaluated before the Nomen is built, so the grip at index 0 is labelled "Grip 1",
    // index 1 "Grip 2", and so on.
    foreach(var s in function.Samples)
      Arguments.AddVector(i++, new Nomen($"Grip {i}", $" Grip {i}"), s);
  }

  public BlendFunctionUi(IReader reader) : base(reader)
  {
    Interpolation = (BlendFunction.Kind)reader.Integer32("Interpolation");
  }

  public override void Store(IWriter writer)
  {
    base.Store(writer);
    writer.Integer32("Interpolation", (Int32)Interpolation);
  }

  protected override BlendFunction CreateFromArguments()
  {
    var samples = new List<Point2d>();

    // The vector locations become the new samples in argument order; BlendFunction does its own
    // sorting by x.
    foreach (var argument in Arguments.AllVectors)
      samples.Add(argument.Location);

    return new(Interpolation, samples.ToArray());
  }

  public BlendFunction.Kind Interpolation { get; set; }

  protected override Boolean VariableArguments => true;

  protected override Boolean CanRemoveVector(VectorArgument vector) => Arguments.VectorCount > 1;

  public override void PopulateMenu( ContextMenu menu, Point2d coordinate, Argument? parameter)
  {
    // Each check item carries its Kind as the command parameter and is checked only when that kind
    // matches the current Interpolation.
    var LinearCommand = Cmd.CreateCheck("Linear", "Linear interpolation.", Interpolation == BlendFunction.Kind.Linear, InterpolationClickHandler, BlendFunction.Kind.Linear);
    var CubicCommand = Cmd.CreateCheck("Cubic", "Cubic interpolation.", Interpolation == BlendFunction.Kind.Cubic, InterpolationClickHandler, BlendFunction.Kind.Cubic);
    var SineCommand = Cmd.CreateCheck("Cosine", "Sinusoidal interpolation.", Interpolation == BlendFunction.Kind.Sinusoidal, InterpolationClickHandler, BlendFunction.Kind.Sinusoidal);
    var Smooth0Command = Cmd.CreateCheck("Smooth", "Smoothstep interpolation.", Interpolation == BlendFunction.Kind.SmoothStep, InterpolationClickHandler, BlendFunction.Kind.SmoothStep);
    var Smooth1Command = Cmd.CreateCheck("Smoother", "Smootherstep interpolation.", Interpolation == BlendFunction.Kind.SmootherStep, InterpolationClickHandler, BlendFunction.Kind.SmootherStep);
    var Smooth2Command = Cmd.CreateCheck("Smoothest", "Smootheststep interpolation.", Interpolation == BlendFunction.Kind.SmoothestStep, InterpolationClickHandler, BlendFunction.Kind.SmoothestStep);

    menu.Items.Add(LinearCommand);
    menu.Items.Add(CubicCommand);
    menu.Items.Add(SineCommand);
    menu.Items.Add(Smooth0Command);
    menu.Items.Add(Smooth1Command);
    menu.Items.Add(Smooth2Command);
  }

  private void InterpolationClickHandler(Object sender, EventArgs eventArgs)
  {
    if (sender is Command cmd)
    {
      var interpolation = (BlendFunction.Kind)cmd.CommandParameter;

      // Choosing the kind that is already active returns early, so no change is raised and the
      // function is not rebuilt.
      if (Interpolation == interpolation)
        return;

      Interpolation = interpolation;
      OnFunctionChanged();
    }
  }
}
