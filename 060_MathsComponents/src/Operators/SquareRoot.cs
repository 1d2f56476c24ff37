/*
 * A component that takes the square root of one value through the shared arithmetic dispatch. It
 * replaces the NaN from a negative real input with a complex result. If the input has no item, the
 * method returns and nothing is output.
 */
using System;
using System.Numerics;
using GrasshopperIO;
using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.UI;

namespace MathsComponents.Operators
{
  [IoId("00000000-bf72-43fd-a5c1-505d47ac7983")]
  [Author("ObleDor")]
  public sealed class SquareRoot : Component
  {
    public SquareRoot() 
      : base(new Nomen("Square Root", "Compute the square root of an input.",
          "Maths", "Operator", 30, Rank.Obscure, "RootA"))
    {
    }

    public SquareRoot(IReader reader) : base(reader) { }

    protected override void AddInputs(InputAdder inputs)
      => inputs.AddGeneric("Value", "Vl", "Value to operate on.").Set(2);

    protected override void AddOutputs(OutputAdder outputs)
      => _ = outputs.AddGeneric("Result", "Sq", "Square root of value.");

    protected override void Process(IDataAccess access)
    {
      if (!access.GetItem(0, out object x)) return;
      object? r = Arithmetic.Apply(Arithmetic.Unary.Sqrt, x);
      switch (r)
      {
        case System.Exception e:
          access.AddError("Square root failure.", e.Message);
          return;
        case double r64:
        {
          // NaN from a negative double or int is replaced by the principal complex root, so -4
          // yields 0 + 2i. NaN from any other input, including a NaN input, is output unchanged.
          if (double.IsNaN(r64))
            switch (x)
            {
              case double x64 when x64 < 0.0:
                r = Complex.Sqrt(new Complex(x64, 0.0));
                break;
              case int x32 when x32 < 0:
                r = Complex.Sqrt(new Complex(x32, 0.0));
                break;
            }
          break;
        }
      }
      // Anything but an exception reaches the output, with its overload chosen at runtime by the
      // dynamic cast.
      access.SetItem(0, (dynamic)r);
    }
  }
}
