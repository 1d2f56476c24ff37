/*
 * Builds a named tuple that describes a tesselation constraint from a twig of point indices and a
 * constraint type. Process first reads the indices and drops nulls and negatives. It then removes
 * consecutive repeats and closes the sequence into a loop for Outer and Inner types. Finally it
 * checks the minimum length and writes a "Type" entry followed by one entry per index, keyed "0",
 * "1" and so on in order.
 */
using GrasshopperIO;

using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Parameters.Standard;
using Grasshopper2.Types;
using Grasshopper2.Extensions;
using Grasshopper2.Data;
using Grasshopper2.UI;

using System;
using System.Linq;
using System.Collections.Generic;
using Grasshopper2.Parameters;

using Rhino.Display;
using Rhino.Geometry;

namespace MeshComponents.Freeform
{
  [IoId("00000000-5414-47b3-b39b-0f8a6737f7f1")]
  [Author("ObleDor")]
  public sealed class IndexedTesselationConstraint : Component
  {
    public IndexedTesselationConstraint()
      : base(new Nomen("Indexed Constraint", "Create a tesselation constraint which connects indexed points.", "Mesh", "Freeform", 4, Rank.Normal))
    { }

    public IndexedTesselationConstraint(IReader reader) : base(reader)
    {

    }

    protected override void AddInputs(InputAdder inputs)
    {
      inputs.AddInteger("Indices", "Ix", "Indices of points to connect.", Access.Twig);
      inputs.AddEnum("Type", "Ty", "Constraint type.", LimitType.Edges);
    }

    protected override void AddOutputs(OutputAdder outputs)
    {
      outputs.AddTuple("Constraint", "Cs", "Tesselation constraint connecting points.");
    }

    protected override void Process(IDataAccess access)
    {
      access.GetTwig<int>(0, out var ix);
      access.GetItem<LimitType>(1, out var type);


      //Create constraint.
      var pears = new List<(string, IPear)>();
      // The "Type" entry is added before any index entry. A type value outside these three cases
      // adds no "Type" entry at all.
      switch (type)
      {
        case LimitType.Edges:
          pears.Add(("Type", Garden.Pear("Edges", null)));
          break;
        case LimitType.Outer:
          pears.Add(("Type", Garden.Pear("Outer", null)));
          break;
        case LimitType.Inner:
          pears.Add(("Type", Garden.Pear("Inner", null)));
          break;
      }
      // Comparing the length before and after removing negatives lets one warning cover any number
      // of negative indices.
      var inds = ix.NonNullItems.ToArray();
      var i1 = inds.Length;
      inds = inds.RemoveAll(i => i < 0);
      var i2 = inds.Length;
      if (i1 != i2)
      {
        access.AddWarning("Invalid Index", "Negative indices are not allowed in tesselation constraints.");
      }

      //Remove consecutive duplicates.
      for (int c = inds.Length - 1; c > 0; c--)
      {
        // The loop runs from the end so that each RemoveAt only shifts positions already visited.
        // For example, [3,3,3,5] becomes [3,5] and adds the warning twice.
        if (inds[c] == inds[c - 1])
        {
          inds = inds.RemoveAt(c);
          access.AddWarning("Duplicate Indices", "Identical consecutive indices are not allowed in tesselation constraints.");
        }
      }

      //Validate indices.
      if (type == LimitType.Outer || type == LimitType.Inner)
      {
        // This closes an open loop by repeating its first index. For example, [0,1,2] becomes
        // [0,1,2,0] and passes the length check, while [0,1] becomes [0,1,0] and fails it.
        if (inds.Length > 0 && inds[0] != inds.Last())
        {
          inds = inds.Append(inds[0]);
        }
        // Four entries, counting the repeated closing index, are the least that gives three
        // corners.
        if (inds.Length < 4)
        {
          access.AddError("Insufficient Indices", "Hole and boundary constraints must form loops of at least three distinct indices.");
          return;
        }
      }
      else if (type == LimitType.Edges && inds.Length < 2)
      {
        access.AddError("Insufficient Indices", "Edge constraints must form sequences of at least two distinct indices.");
        return;
      }

      for (int j = 0; j < inds.Length; j++)
      {
        // Each key is the index's position in the sequence, so the order of the indices is kept in
        // the tuple.
        pears.Add((j.ToString(), Garden.Pear(inds[j], null)));
      }

      access.SetItem(0, new NTuple(pears.ToArray()));
    }
  }
}
