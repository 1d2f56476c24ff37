using System.Numerics;
using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Parameters;
using Grasshopper2.Types.Numeric;
using Grasshopper2.UI;
using GrasshopperIO;

namespace MathsComponents.ComplexNumbers;

/// <summary>
/// Dissect a complex number.
/// </summary>
[GrasshopperIO.IoId("00000000-3CE9-4742-ABFC-F9D523A795BA")]
[Author("ObleDor")]
public sealed class DissectComplex : Component
{
  /// <summary>
  /// Initialise a new instance of <see cref="DissectComplex"/> class.
  /// </summary>
  public DissectComplex() : base(new Nomen("Dissect Complex", "Decompose a complex number into its component parts.", "Maths", "Complex", 1, (Rank)21)) { }

  /// <summary>
  /// Deserialise this instance.
  /// </summary>
  /// <param name="reader">Data reader.</param>
  public DissectComplex(IReader reader) : base(reader) { }

  /// <summary>
  /// Append the component's typed input parameters.
  /// </summary>
  /// <param name="inputs">Input parameter collection.</param>
  protected override void AddInputs(InputAdder inputs)
  {
    inputs.AddComplex("Complex Number", "Cx", "Number to dissect.", Access.Item).Set(new Complex(2.0, 1.0));
  }

  /// <summary>
  /// Append the component's output parameters.
  /// </summary>
  /// <param name="outputs">Output parameter collection.</param>
  protected override void AddOutputs(OutputAdder outputs)
  {
    outputs.AddNumber("Real Component", "Re", "Real component of the complex number.");
    outputs.AddNumber("Imaginary Component", "Im", "Imaginary component of the complex number.");
    outputs.AddNumber("Modulus", "r", "Complex modulus, i.e. distance from the complex origin.");
    outputs.AddAngle("Argument", "φ", "Complex argument, i.e. angle from the real axis.");
  }

  /// <summary>
  /// Process the data.
  /// </summary>
  /// <param name="access">Data access.</param>
  protected override void Process(IDataAccess access)
  {
    // Without a complex value nothing is written, so all four outputs stay empty.
    if (!access.GetItem(0, out Complex input))
    {
      return;
    }

    access.SetItem(0, input.Real);
    access.SetItem(1, input.Imaginary);
    // Magnitude is the distance from zero, so it is never negative.
    access.SetItem(2, input.Magnitude);
    // Phase lies between -π and π, so the argument angle does the same; for (2, 1) it is about
    // 0.4636 radians.
    access.SetItem(3, Angle.FromRadians(input.Phase));
  }
}
