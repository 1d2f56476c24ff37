using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Parameters;
using Grasshopper2.Types.Colour;
using Grasshopper2.UI;
using GrasshopperIO;
using static Grasshopper2.Maths;

namespace DisplayComponents.Colours
{
  /// <summary>
  /// The ColourDistance component computes the distance between two given colours using a specified colour metric.
  /// </summary>
  [IoId("00000000-864F-4364-92AE-5AA7D11FC3F1"), Author("ObleDor")]
  public sealed class ColourDistance : Component
  {
    /// <summary>
    /// Sets the display name, description and the Display &gt; Colour placement.
    /// </summary>
    public ColourDistance() : base(new Nomen("Colour Distance", "Compute the distance between two colours.", "Display", "Colour", 10))
    { }

    /// <summary>
    /// Used when a saved document is read back in.
    /// </summary>
    public ColourDistance(IReader reader) : base(reader)
    { }

    /// <summary>
    /// Adds input parameters to the component, allowing the user to specify two colours and the distance metric to be used.
    /// </summary>
    /// <param name="inputs">An object containing methods for adding input parameters.</param>
    protected override void AddInputs(InputAdder inputs)
    {
      var p = inputs.AddColour("First Colour", "Ca", "First colour for computing the distance.");
      // The defaults are black and white, the extreme pair, so the output starts at the largest
      // typical value for the chosen metric.
      p.Set(Eto.Drawing.Colors.Black);
      var p1 = inputs.AddColour("Second Colour", "Cb", "Second colour for computing the distance.");
      p1.Set(Eto.Drawing.Colors.White);
      inputs.AddEnum("Metric", "M", "Distance metric to be used.", ColourMetric.CieDeltaE2000);
    }

    /// <summary>
    /// Adds output parameters to the component, allowing the computed distance between the colours to be passed to other components.
    /// </summary>
    /// <param name="outputs">An object containing methods for adding output parameters.</param>
    protected override void AddOutputs(OutputAdder outputs)
    => outputs.AddNumber("Distance", "D", "Distance between colours.");

    /// <summary>
    /// Processes the input data and sets the output distance between the two colours based on the specified metric.
    /// </summary>
    /// <param name="access">An object for interacting with the component's input and output data.</param>
    protected override void Process(IDataAccess access)
    {
      access.GetItem(0, out Colour a);
      access.GetItem(1, out Colour b);
      access.GetItem(2, out ColourMetric metric);

      // The metric decides the scale of the result, so distances from different metrics are not
      // comparable with each other.
      var distance = Grasshopper2.Maths.Distance(metric, a.ToEto(), b.ToEto());

      access.SetItem(0, distance);
    }
  }
}
