/*
 * Turns numbers into colours by evaluating a gradient at each value, keeping the input's twig or
 * tree shape in the output. If the gradient has automatic bounds, it is first stretched to the
 * finite minimum and maximum of all the numbers in the current twig or tree. The local check step
 * does that remapping and replaces the captured gradient, so the conversion that follows uses the
 * remapped version. The output's access is set before each solution to match the input's access.
 */
using System;
using System.Collections.Generic;
using Grasshopper2.Components;
using Grasshopper2.Data;
using Grasshopper2.Parameters;
using Grasshopper2.Parameters.Standard;
using Grasshopper2.Types.Colour;
using Grasshopper2.UI;

namespace DisplayComponents.Gradients
{
  [IoId("00000000-8f3a-4b66-b38e-87f02ed83ce2")]
  [Author("ObleDor")]
  public sealed class NumbersToColours : Component
  {
    public NumbersToColours()
    : base(new Nomen("Numbers To Colours", "Map a collection of numbers onto a gradient to yield the associated colours.", "Display", "Gradient", 10, Rank.Normal))
    {
    }
    public NumbersToColours(GrasshopperIO.IReader reader) : base(reader) { }

    protected override void AddInputs(InputAdder inputs)
    {
      inputs.AddNumber("Numbers", "Nm", "Numbers to measure.", Access.Twig);
      // The default gradient has both limits automatic, so unconnected use spreads the colours
      // across whatever numbers arrive.
      inputs.AddGradient("Gradient", "Gr", "Gradient to evaluate.").Set(StandardGradients.Matter.WithAutomaticLimits(true, true));

      // Lets the numbers input be read either as a single twig or as a whole tree, so automatic
      // bounds can cover every branch at once.
      inputs[0].AccessVariability = AccessVariability.TwigsAndTrees;
    }
    protected override void AddOutputs(OutputAdder outputs)
    {
      outputs.AddColour("Colours", "Cl", "Colour of each number along the gradient.", Access.Twig);
    }
    protected override void BeforeProcess(Grasshopper2.Doc.Solution solution)
    {
      // Without this the output would stay a twig while the input is a tree, and the tree result
      // set in Process would not match.
      if (Parameters.Output(0) is AbstractParameter parameter)
        parameter.OverrideAccess(Parameters.Input(0).Access);
    }
    protected override void Process(IDataAccess access)
    {
      access.GetItem(1, out Gradient gradient);

      // Must run before convert, because it reassigns the gradient that convert captures.
      bool check(IEnumerable<double> numbers)
      {
        if (gradient.Mapping.HasAutomaticBounds)
        {
          double min = double.PositiveInfinity;
          double max = double.NegativeInfinity;

          foreach (double number in numbers)
          {
            // NaN and infinities are left out of the range, so one bad value cannot stretch the
            // bounds to infinity.
            if (double.IsNaN(number) || double.IsInfinity(number))
              continue;

            min = Math.Min(min, number);
            max = Math.Max(max, number);
          }

          // Min stays above max only when no finite number was seen, including an empty input, so
          // processing stops with no output.
          if (min > max)
          {
            access.AddError("Invalid Range", "A gradient with automatic bounds requires at least one valid number in the input.");
            return false;
          }
          else
            gradient = gradient.RemapAutomatic(min, max);
        }

        return true;
      }

      Colour convert(double n)
      {
        gradient.ColourAt(n, out Colour c);
        return c;
      }

      // Twig and tree paths do the same work, differing only in how the numbers are read and the
      // colours are written.
      if (access.AccessIn(0) == Grasshopper2.Parameters.Access.Twig)
      {
        access.GetTwig(0, out Twig<double> numbers);
        if (!check(numbers.NonNullItems))
          return;

        var colours = numbers.Convert(convert, access.Solution.Token);
        access.SetTwig(0, colours);
      }
      else
      {
        access.GetTree(0, out Tree<double> numbers);
        if (!check(numbers.NonNullItems))
          return;

        var colours = numbers.Convert(convert, access.Solution.Token);
        access.SetTree(0, colours);
      }
    }
  }
}
