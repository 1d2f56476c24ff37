/*
 * Builds one tuple from a variable list of item inputs, with each element named after the user
 * name of the input that supplies it. Because names drive the result, renaming an input expires
 * the component and restarts the solution. VariableParameterMaintenance gives unnamed inputs a
 * generated unique name and marks every input MustExist. Process then pairs each name with its
 * value, in input order.
 */
using System;
using System.Collections.Generic;

using Rhino;
using Rhino.Geometry;

using GrasshopperIO;

using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Data;
using Grasshopper2.Doc;
using Grasshopper2.Extensions;
using Grasshopper2.Parameters;
using Grasshopper2.Parameters.Standard;
using Grasshopper2.Types;
using Grasshopper2.UI;
using Grasshopper2.Undo;

namespace DataComponents.Tuples
{
  [IoId("00000000-06d4-45b8-bba9-ead48a16e836")]
  [Author("ObleDor")]
  public sealed class CreateTuple : Component
  {
    public CreateTuple()
        : base(new Nomen("Create Tuple", "Combine several named values into a single tuple.", "Data", "Sets", 100, Rank.Obscure))
    {
      if (this.Parameters != null)
      {
        // The handler restarts the solution itself, since a rename alone changes no input data
        // that would trigger a recomputation.
        this.Parameters.ParameterRenamed += (sender, e) =>
        {
          Expire();
          Document?.Solution.Start(SolutionMode.Regular);
        };
      }
    }

    public CreateTuple(IReader reader) : base(reader)
    {
      Parameters.ParameterRenamed += (sender, e) =>
      {
        Expire();
        Document?.Solution.Start(SolutionMode.Regular);
      };
    }

    protected override void AddInputs(InputAdder inputs)
    {
      inputs.AddGeneric(string.Empty, "A", string.Empty, Access.Item).Set("Apricot");
      inputs.AddGeneric(string.Empty, "B", string.Empty, Access.Item).Set("Dewberry");
    }

    protected override void AddOutputs(OutputAdder outputs)
    {
      outputs.AddTuple("Tuple", "Tu", "Tuple of all input values.", Access.Item);
    }

    public override bool CanCreateParameter(Side side, int index)
    {
      return side == Side.Input;
    }

    public override bool CanRemoveParameter(Side side, int index)
    {
      // Every input may be removed; with none left, Process finds no value and sets no output.
      return side == Side.Input && Parameters.InputCount > 0;
    }

    public override void DoCreateParameter(Side side, int index, ActionList undo)
    {
      if (side == Side.Input)
      {
        var input = new GenericParameter(Nomen.Empty, Access.Item);
        Parameters.AddInput(input, index, undo);
      }
    }

    public override void VariableParameterMaintenance()
    {
      // Assign indexed names to the input parameters.
      for (int i = 0; i < Parameters.InputCount; ++i)
      {
        IParameter input = Parameters.Input(i);
        if(string.IsNullOrEmpty(input.UserName))
          input.UserName = Parameters.CreateUniqueInputName("{0}", "ABC");

        string name = $"{(i+1).ToEnglishOrdinal()} Value";
        string info = $"{(i+1).ToEnglishOrdinal()} value for the tuple. The name of this input becomes the name of this element.";

        input.ModifyNameAndInfo(name, info);
        // The requirement is reset here so that inputs from DoCreateParameter, which sets none,
        // match the rest.
        input.Requirement = Requirement.MustExist;
      }
    }

    protected override void Process(IDataAccess access)
    {
      var entries = new List<(string name, IPear value)>();
      bool has_value = false;

      // Gather input parameters.
      for (int i = 0; i < Parameters.InputCount; ++i)
      {
        // Fetch them names!
        string name = Parameters.Input(i).UserName;
        // IsValidName returns a possibly adjusted name through name. Each rejected character is
        // reported as an error, yet the element is still added under the returned name.
        NTuple.IsValidName(name, out name, out var bad_chars);
        if (bad_chars != null)
        {
          foreach(string bad_char in bad_chars)
            access.AddError("Invalid element name.", bad_char);
        }

        // Fetch them values!
        if (access.GetIPear(i, out IPear value))
        {
          has_value = true;
          entries.Add((name,value));
        }
        else {
          // A missing value still adds an element with a default pear, so element positions match
          // input positions: three inputs with only the second filled give three elements.
          entries.Add((name,default));
        }
      }

      // The tuple is produced only when at least one input supplied a value.
      if(has_value)
        access.SetItem(0, new NTuple(entries.ToArray()));
    }
  }
}
