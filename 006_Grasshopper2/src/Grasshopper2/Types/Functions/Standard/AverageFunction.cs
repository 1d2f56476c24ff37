/*
 * Defines a function that evaluates two child functions at the same x and combines the two values
 * with a selectable mean, plus the graph UI that edits it. The mean kind is fixed at construction,
 * with Entropy replaced by Arithmetic, and is stored under its own key next to the base's F and G.
 * The UI keeps its own copy of the kind, stores it separately, and passes it back in when
 * CreateFromArguments rebuilds the function from the two edited arguments.
 */
using System;
using Grasshopper2.UI;
using Grasshopper2.UI.Graphing;
using Grasshopper2.UI.Icon;
using GrasshopperIO;

namespace Grasshopper2.Types.Functions.Standard;

[IoId("00000000-327c-40bd-b454-e329e7a12c79")]
public sealed class AverageFunction : FunctionFG<Function, Function>
{
  static readonly Nomen _nomen = new("Average", "Average of two functions.", "Operators", "Arithmetic", 1, UI.Rank.Obscure, null);

  public AverageFunction() : this(Maths.MeanKind.Arithmetic, new ScalarFunction(-1), new ScalarFunction(1))
  { }

  public AverageFunction(Maths.MeanKind kind, Function f, Function g) : base(_nomen, f, g)
  {
    // Defensive! The function MeanKind must not be 'entropy' since this method
    // takes collections of scalars as input, not probabilities.
    if (kind == Maths.MeanKind.Entropy) kind = Maths.MeanKind.Arithmetic;

    MeanKind = kind;
  }

  public AverageFunction(IReader reader)
    : base(reader)
  {
    MeanKind = (Maths.MeanKind)reader.Integer32("MeanKind");
  }

  public override void Store(IWriter writer)
  {
    base.Store(writer);
    writer.Integer32("MeanKind", (Int32)MeanKind);
  }

  public Maths.MeanKind MeanKind { get; }
  public override FunctionUi Ui => new AverageFunctionUi(this);

  public override double Y(double x)
  {
    double f = F.Y(x);
    double g = G.Y(x);

    // A NaN from one side falls back to the other side's value; when both are NaN the first check
    // returns g, which is NaN.
    if (double.IsNaN(f)) return g;
    if (double.IsNaN(g)) return f;

    switch (MeanKind)
    {
      // A harmonic mean of a pair that contains zero yields NaN here without going through
      // Maths.Mean.
      case Maths.MeanKind.Harmonic when f.Equals(0) || g.Equals(0d):

        return double.NaN;

      default:

        return Maths.Mean(MeanKind, new[] { f, g });
    }
  }
}

[IoId("00000000-126a-4224-a9f7-9a0c45d87f08")]
sealed class AverageFunctionUi : FunctionUi<AverageFunction>
{
  private Maths.MeanKind _kind;

  public AverageFunctionUi(AverageFunction a) : base(a, AbstractIcon.FromName("Average"))
  {
    _kind = a.MeanKind;

    Arguments.AddReferent(0, int.MinValue, new Nomen("F", "First."), UiNumber.Standard(-10, 10, 0, 2), a.F);
    Arguments.AddReferent(1, 0, new Nomen("G", "Second."), UiNumber.Standard(-10, 10, 0, 2), a.G);
  }

  public AverageFunctionUi(IReader reader) : base(reader)
  {
    _kind= (Maths.MeanKind)reader.Integer32("_kind");
  }

  public override void Store(IWriter writer)
  {
    base.Store(writer);
    writer.Integer32("_kind", (int)_kind);
  }

  protected override AverageFunction CreateFromArguments() => new(_kind, Arguments[0].ToFunction(), Arguments[1].ToFunction());

  protected override bool AssumeContinuous => false;
}
