using System.Numerics;
using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Parameters;
using Grasshopper2.UI;
using GrasshopperIO;

namespace MathsComponents.ComplexNumbers;

/// <summary>
/// Generate the Nth roots for a complex number.
/// </summary>
[GrasshopperIO.IoId("00000000-6760-43f9-a4e6-af53e7a22243")]
[Author("ObleDor")]
public sealed class RootsOfUnity : Component
{
  /// <summary>
  /// Initialise a new instance of <see cref="RootsOfUnity"/> class.
  /// </summary>
  public RootsOfUnity() : base(new Nomen("Roots Of Unity", "Generate the Nth roots for a complex number.", "Maths", "Complex", 1, (Rank)21)) { }

  /// <summary>
  /// Deserialise this instance.
  /// </summary>
  /// <param name="reader">Data reader.</param>
  public RootsOfUnity(IReader reader) : base(reader) { }

  /// <summary>
  /// Append the component's input parameters.
  /// </summary>
  /// <param name="inputs">Input parameter collection.</param>
  protected override void AddInputs(InputAdder inputs)
  {
    inputs.AddComplex("Complex Number", "Cx", "Number to analyse.", Access.Item).Set(new Complex(1, 0));
    // The slider keeps N between 1 and 60, so the division by N below never divides by zero.
    inputs.AddInteger("Root", "Rt", "Nth root to be solved.", new UiInteger(5, 1, 60));
  }

  /// <summary>
  /// Append the component's output parameters.
  /// </summary>
  /// <param name="outputs">Output parameter collection.</param>
  protected override void AddOutputs(OutputAdder outputs)
  {
    outputs.AddComplex("Roots", "Rs", "The N roots of unity, which, when raised to the Nth power, yield the original number.", Access.Twig);
  }

  /// <summary>
  /// Process the data.
  /// </summary>
  /// <param name="access">Data access.</param>
  protected override void Process(IDataAccess access)
  {
    // Gather input ...
    access.GetItem(0, out Complex cx);
    access.GetItem(1, out int n);

    // Compute corners ...
    var output = new Complex[n];

    // Create initial point ...
    double arg = cx.Phase;
    // Every root shares the modulus |z|^(1/N); for z = 8 and N = 3 that is 2.
    double mag = Math.Pow(cx.Magnitude, 1 / (double)n);

    for (int i = 0; i < n; i++)
    {
      // The k-th root has angle (φ + 2πk)/N, so the N roots are spaced 2π/N apart; for z = 1 and N
      // = 4 they are 1, i, -1 and -i.
      var z = Complex.Exp(Complex.ImaginaryOne * (arg + (i * 2.0 * Math.PI)) / n);
      output[i] = mag * z;
    }

    // Produce output ...
    access.SetTwig(0, output);
  }
}
