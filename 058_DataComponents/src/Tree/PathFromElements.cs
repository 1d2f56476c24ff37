/*
 * Builds a single data tree path from a list of integers and outputs it. Process reads the whole
 * input twig, keeps only non-null, non-negative values in their original order, and reports an
 * error for each negative value it drops. If nothing usable remains, it reports an error and sets
 * no output; otherwise the kept values become the path's elements.
 */
using System.Collections.Generic;
using System.Linq;
using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Data;
using Grasshopper2.Doc;
using Grasshopper2.Parameters;
using Grasshopper2.Types;
using Grasshopper2.UI;
using GrasshopperIO;

namespace DataComponents.Tree;

/// <summary>A component which creates data tree paths from their individual elements.</summary>
[IoId("00000000-24ee-4990-8e38-9f860c8e8f25")]
[Author("ObleDor")]
public sealed class PathFromElements : Component
{
  /// <inheritdoc />
  public PathFromElements() : base(new Nomen("Path From Elements", "Create a data tree path out of integer elements.", "Data", "Tree", 40, (Rank)10)) { }

  /// <inheritdoc />
  public PathFromElements(IReader reader) : base(reader) { }

  /// <inheritdoc />
  protected override void AddInputs(InputAdder inputs)
  {
    // Twig access hands Process the whole list at once, so one call produces one path; the default
    // of 0 yields the path {0}.
    inputs.AddInteger("Elements", "El", "Path elements.", Access.Twig).Set(0);
  }

  /// <inheritdoc />
  protected override void AddOutputs(OutputAdder outputs)
  {
    outputs.AddPath("Path", "Pa", "Created path.");
  }

  /// <inheritdoc />
  protected override void Process(IDataAccess access)
  {
    access.GetTwig(0, out Twig<int> elements);
    var values = new List<int>();
    // Only non-null items are visited, so nulls are dropped without any message.
    foreach (int element in elements.NonNullItems)
    {
      // A negative value raises an error but does not stop the loop, so the remaining valid values
      // still form the path; for example [2, -1, 5] reports one error and still outputs {2;5}.
      if (element < 0)
      {
        access.AddError
        (
          $"The '{Parameters.Input(0)}' input contains an invalid element.",
          "Data tree path elements may not be negative."
        );
        continue;
      }

      values.Add(element);
    }

    // Reached when every item was null or negative, since a path needs at least one element.
    if (values.Count == 0)
    {
      access.AddError
      (
        $"The '{Parameters.Input(0)}' input contains insufficient elements.",
        "Data tree paths must contain at least a single, non-negative integer."
      );
      return;
    }

    // The values list keeps input order, so element order in the path matches the input twig.
    access.SetItem(0, new Path(values));
  }
}
