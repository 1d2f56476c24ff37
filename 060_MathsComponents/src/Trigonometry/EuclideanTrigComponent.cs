/*
 * Base class for the forward trig components: a subclass supplies a name plus real and complex
 * versions of one function. This class builds the Angle input and the Ratio output, dispatches
 * each input item by its number-like type, and draws a tooltip graph from the name. Angles are
 * reduced to radians before the real overload is called, and complex values go to the complex
 * overload unchanged. Any other type produces an error naming that type.
 */
using Grasshopper2.Eto.Drawing;
using Grasshopper2.Components;
using Grasshopper2.Doc.Attributes;
using static Grasshopper2.Maths;
using Grasshopper2.Parameters;
using Grasshopper2.UI;
using Grasshopper2.UI.Graphing;
using Grasshopper2.Types;
using System.Numerics;
using Eto.Drawing;
using GrasshopperIO;
using Grasshopper2.Parameters.Standard;
using System;

namespace MathsComponents.Trigonometry
{

  public abstract class EuclideanTrigComponent : Component, ICustomTooltipPainter
  {
    
    protected abstract string FunctionName { get; }
    protected abstract double Function(double x);
    protected abstract Complex Function(Complex x);

    protected EuclideanTrigComponent(string name, string info) : base(new Nomen(name, info, "Maths", "Trig")) { }
    protected EuclideanTrigComponent(IReader reader) : base(reader) { }

    /// <summary>
    /// The input filter lets angles and complex numbers through as well as plain numbers, which is
    /// why Process has to switch on the cast type.
    /// </summary>
    protected override void AddInputs(InputAdder inputs)
      => inputs.AddNumeric("Angle", "φ", "Angle argument for the " + FunctionName + " function.", Access.Item, Requirement.MustExist).
      ExoticFilter = NumericFilter.Angle | NumericFilter.Complex;

    protected override void AddOutputs(OutputAdder outputs)
      => outputs.AddNumeric("Ratio", "r", "Result of " + FunctionName + "(x).", Access.Item).ExoticFilter = NumericFilter.None;

    protected override void Process(IDataAccess access)
    {
      if (!access.GetItem<object>(0, out var x)) return;
      switch (NumberLikeData.Cast(x, out _, out var d, out var a, out var z,out _))
      {
        case NumberLikeType.Integer:
        // Integer inputs share the decimal path and use d, not the integer out value.
        case NumberLikeType.Decimal: access.SetItem(0, Function(d)); break;
        case NumberLikeType.Angle: access.SetItem(0, Function(a.Radians)); break;
        case NumberLikeType.Complex: access.SetItem(0, Function(z)); break;
        default: access.AddError("Invalid data", $"The {FunctionName} function doesn't handle data of type '{x.GetType().Format()}'."); break;
      }
    }

    Action<Context, Rectangle> ICustomTooltipPainter.TooltipPainter => FxBundle.CreateStandardFunction(FunctionName).Draw;

  }

}
