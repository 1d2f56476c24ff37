/*
 * Splits each incoming tuple into one output per element and names the outputs after the element
 * names seen in the current solution. PreProcess starts a fresh name record for the solution.
 * Process writes each element to its output and registers its name by position, and PostProcess
 * copies the collected names into the output fallback names. Outputs cannot be added or removed by
 * hand. BalanceOutputs resizes them to the number of recorded positions, run either from the input
 * panel button or from the fix offered with the mismatch error.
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
using Grasshopper2.UI.Icon;
using Grasshopper2.UI.Canvas;
using Grasshopper2.UI.InputPanel;
using Grasshopper2.UI.Toolbar;
using Grasshopper2.Undo;

namespace DataComponents.Tuples
{
  [IoId("00000000-39f1-4ad5-b699-015d1d796345")]
  [Author("ObleDor")]
  public sealed class DissolveTuple : Component
  {
    // Data per solution for naming the outputs.
    sealed class NameList
    {
      /// <summary>
      /// Identifies the solution these names belong to; registrations and renames tied to any other
      /// solution are ignored.
      /// </summary>
      public SolutionId Id;
      /// <summary>
      /// One list per output position, holding every distinct name seen there during the solution:
      /// tuples ("A", "B") and ("A", "C", "D") give [[A], [B, C], [D]].
      /// </summary>
      public List<List<string>> Names;

      public NameList(Solution solution)
      {
        Id = solution.Id;
        Names = new List<List<string>>();
      }

      public void Register(Solution solution, int index, string name)
      {
        if (solution.Id != Id)
          return;

        // Padding with empty lists lets a later position be registered before the earlier ones
        // exist.
        while (index >= Names.Count)
          Names.Add(new List<string>());

        var container = Names[index];
        // The ordinal comparison keeps names that differ only in case as separate entries.
        for (int i = 0; i < container.Count; ++i)
        {
          if (string.Equals(container[i], name, StringComparison.Ordinal))
            return;
        }

        container.Add(name);
      }
    }

    /// <summary>
    /// Both flags are written by Store and read back by the reader constructor under the same keys,
    /// which must stay in step.
    /// </summary>
    public bool AutoBalanceAddition { get; set; }
    public bool AutoBalanceRemoval { get; set; }

    NameList _names;

    public DissolveTuple()
        : base(new Nomen("Dissolve Tuple", "Dissolve a tuple into individual values.", "Data", "Sets", 100, Rank.Obscure)) {}

    public DissolveTuple(IReader reader) : base(reader)
    {
      AutoBalanceAddition = reader.Boolean("AutoBalanceAddition");
      AutoBalanceRemoval = reader.Boolean("AutoBalanceRemoval");
    }

    public override void Store(IWriter writer)
    {
      base.Store(writer);
      writer.Boolean("AutoBalanceAddition", AutoBalanceAddition);
      writer.Boolean("AutoBalanceRemoval", AutoBalanceRemoval);
    }

    protected override void AddInputs(InputAdder inputs)
    {
      var def_nt = new NTuple(("A", Pear<string>.Create("Orange")), ("B", Pear<string>.Create("Lime")));
      inputs.AddTuple("Tuple", "Tu", "Tuple to dissolve.").Set(def_nt);
    }

    protected override void AddOutputs(OutputAdder outputs)
    {
      outputs.AddGeneric(string.Empty, string.Empty, string.Empty);
      outputs.AddGeneric(string.Empty, string.Empty, string.Empty);
    }

    /// <summary>
    /// Returning false for both sides leaves the output count under the control of BalanceOutputs
    /// alone.
    /// </summary>
    public override bool CanCreateParameter(Side side, int index)
    {
      // Dummy
      return false;
    }

    public override bool CanRemoveParameter(Side side, int index)
    {
      // Dummy
      return false;
    }

    public override void DoCreateParameter(Side side, int index, ActionList undo) { }

    public override void DoRemoveParameter(Side side, int index, ActionList undo) { }

    public override void VariableParameterMaintenance()
    {
      for (int i = 0; i < Parameters.OutputCount; ++i)
      {
        var output = Parameters.Output(i);
        output.ModifyNameAndInfo(
          $"{(i+1).ToEnglishOrdinal()} Value",
          $"{(i+1).ToEnglishOrdinal()} value of the tuple."
        );

        // Default name will be overwritten during solution.
        output.FallbackName = "…";
      }
    }

    public override void AppendToInputPanel(InputPanel panel)
    {
      base.AppendToInputPanel(panel);

      using (panel.BeginCategory("Output Layout"))
      {
        var bar = new BarItem[] {
          new PushButton(null, new Nomen("Balance", "Balance the number of outputs to match the number of dissolved values."), () => BalanceOutputs(out _, out _)),
          new Spacer(Nomen.Empty, 5, 5, false),
          new RadioToggle(null, new Nomen("Auto-Add", "Automatically add outputs when the input tuple require them."), AutoBalanceAddition, (state) => { AutoBalanceAddition = state; }),
          new RadioToggle(null, new Nomen("Auto-Rem", "Automatically remove outputs when the input tuple do not use them."), AutoBalanceRemoval, (state) => { AutoBalanceRemoval = state; })
        };
        panel.AddBar(true, bar);
      }
    }

    [UiName("Balance Outputs")]
    [UiInfo("Add or remove outputs until they match the input tuple.")]
    void AutoBalanceOutputs(IDocumentObject obj, Message message) {
      BalanceOutputs(out _, out _);
    }

    public bool BalanceOutputs(out int added, out int removed)
    {
      // Returns false when no name record exists yet or when the record belongs to a solution
      // other than the current one.
      return BalanceOutputs(_names, State.CurrentId, out added, out removed);
    }

    bool BalanceOutputs(NameList names, SolutionId id, out int added, out int removed)
    {
      added = 0;
      removed = 0;

      if (names == null || names.Id != id)
        return false;

      // Trailing outputs are removed first, then missing ones are appended. With the
      // three-position record from the example, two outputs gain one and five outputs lose two.
      while (names.Names.Count < Parameters.OutputCount)
      {
        removed += 1;
        Parameters.RemoveOutput(Parameters.OutputCount-1, null);
      }

      while (names.Names.Count > Parameters.OutputCount)
      {
        added += 1;
        Parameters.AddOutput(new GenericParameter(Nomen.Empty, Access.Item), null);
      }

      // Only new outputs need their display names and placeholder fallback names assigned.
      if (added > 0)
        VariableParameterMaintenance();

      if (added > 0 || removed > 0)
      {
        RenameOutputs(names, id, out int _);
        Attributes?.InvalidateLayout();
        // A new solution is started so the resized outputs receive data; its PostProcess then
        // renames them again.
        Document?.Solution.Start(SolutionMode.Regular);
      }

      return true;
    }

    public bool RenameOutputs(out int renamed)
    {
      return RenameOutputs(_names, State.CurrentId, out renamed);
    }

    bool RenameOutputs(NameList names, SolutionId id, out int renamed)
    {
      renamed = 0;
      if (names.Id != id)
        return false;

      int n = Math.Min(names.Names.Count, Parameters.OutputCount);
      for (int i = 0; i < n; ++i) {

        // Several names at one position are joined with "|", so the middle output in the example
        // becomes "B|C".
        string name = string.Join("|", names.Names[i]);
        if (!string.Equals(Parameters.Output(i).FallbackName, name, StringComparison.Ordinal))
        {
          renamed += 1;
          Parameters.Output(i).FallbackName = name;
          Attributes?.InvalidateLayout();
        }
      }

      return true;
    }

    protected override void PreProcess(Solution solution)
    {
      _names = new NameList(solution);
    }

    protected override void Process(IDataAccess access)
    {
      access.GetItem(0, out NTuple nt);

      // The error carries AutoBalanceOutputs as its fix, and processing continues with whatever
      // outputs exist.
      if (nt.Count != Parameters.OutputCount)
      {
        access.AddError(
          "Topology Mismatch",
          "The number of elements in the tuple and the number of outputs are different.",
          AutoBalanceOutputs
        );
      }

      for (int i = 0; i < nt.Count; ++i) {
        // Elements beyond the last output get no output, but their names are still registered so
        // that balancing can add outputs for them.
        if(i < Parameters.OutputCount)
          access.SetPear(i, nt.Pear(i));

        _names.Register(access.Solution, i, nt.Name(i));
      }
    }

    protected override void PostProcess(Solution solution, FleetingCustomData customData)
    {
      RenameOutputs(_names, solution.Id, out _);
    }
  }
}
