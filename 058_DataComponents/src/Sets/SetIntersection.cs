/*
 * Intersects a variable number of twig inputs, never fewer than two. The parameter overrides let
 * the user insert inputs and remove them while more than two remain, and
 * VariableParameterMaintenance names each input by its position. Process seeds a list from the
 * first readable input and drops its duplicates. It then prunes that list against every later
 * input, so the result keeps the order of the first input.
 */
using System;
using System.Collections.Generic;

using Rhino;
using Rhino.Geometry;

using GrasshopperIO;

using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Doc;
using Grasshopper2.Data;
using Grasshopper2.Extensions;
using Grasshopper2.Parameters;
using Grasshopper2.Parameters.Standard;
using Grasshopper2.UI;
using Grasshopper2.UI.Icon;
using Grasshopper2.Types;
using Grasshopper2.Undo;

namespace DataComponents.Sets
{
    [IoId("00000000-8f11-41ad-bdab-34883ad83938")]
    [Author("ObleDor")]
    public sealed class SetIntersection : Component
    {
        public SetIntersection()
            : base(new Nomen("Set Intersection", "Create the new set containing only the elements which occur in all inputs.", "Data", "Sets", 1)) {}

        public SetIntersection(IReader reader)
          : base(reader) { }

        protected override void AddInputs(InputAdder inputs)
        {
            inputs.AddGeneric("", "", "", Access.Twig, Requirement.MustExist);
            inputs.AddGeneric("", "", "", Access.Twig, Requirement.MustExist);
        }

        protected override void AddOutputs(OutputAdder outputs)
        {
            outputs.AddGeneric("Intersection", "Is", "Set containing the elements shared amongst all inputs.", Access.Twig);
        }

    public override bool CanCreateParameter(Side side, int index)
    {
      return side == Side.Input;
    }

    public override bool CanRemoveParameter(Side side, int index)
    {
      // The count must exceed two, so a removal can never leave fewer than two inputs.
      return side == Side.Input && Parameters.InputCount > 2;
    }

    public override void DoCreateParameter(Side side, int index, ActionList undo)
    {
      if (side == Side.Input)
      {
        // New inputs get MustExist, like the two built by AddInputs.
        var input = new GenericParameter(Nomen.Empty, Access.Twig)
        {
          Requirement = Requirement.MustExist
        };
        Parameters.AddInput(input, index, undo);
      }
    }

    public override void VariableParameterMaintenance()
    {
      for (int i = 0; i < Parameters.InputCount; ++i)
      {
        IParameter input = Parameters.Input(i);
        input.ModifyNameAndInfo(
          $"{(i+1).ToEnglishOrdinal()} Input",
          $"{(i+1).ToEnglishOrdinal()} input for set intersection."
        );
        // Fallback names follow position (S1, S2 and so on), so removing an input shifts the names
        // of every input after it.
        input.FallbackName = $"S{i+1}";
      }
    }

    protected override void Process(IDataAccess access) {
      List<IPear> values = null;
      for (int i = 0; i < Parameters.InputCount; ++i)
      {
        ITwig tree;
        // An input that cannot be read is skipped rather than emptying the result.
        if (!access.GetITwig(i, out tree))
            continue;
        // Any empty input makes the intersection empty, so processing stops with no output set.
        if (tree.LeafCount == 0)
            return;

        if (values == null)
        {
          values = new List<IPear>(tree.LeafCount);
          var set = new AgnosticHashSet();
          foreach (var pear in tree.Pears) {
            if (set.Add(pear))
              values.Add(pear);
          }
        }
        else {
          var set = new AgnosticHashSet(tree);
          // Walking backwards means RemoveAt shifts only indices already visited. Example: {1, 2,
          // 2, 3}, then {2, 3, 4}, then {3}. The seed is [1, 2, 3], the second input removes 1 and
          // the third removes 2, leaving [3].
          for (int j = values.Count - 1; j >= 0; --j) {
            if (!set.Contains(values[j]))
              values.RemoveAt(j);
          }

          // Once nothing remains, later inputs cannot add anything back, so the method ends early
          // without setting output.
          if (values.Count == 0)
            return;
        }
      }

      if (values != null)
        access.SetTwig(0, Garden.ITwigFromPears(values));
    }
  }
}
