/*
 * Combines any number of input trees into one output tree using one of four matching modes. For
 * each input, every path is rewritten by putting the original path in place of the ellipsis in
 * that input's name, after first flattening the tree when the mode is Flatten. Twigs that end up
 * on equal paths are merged, and the result is sorted by path. The mode lives in _match and is
 * persisted by Store and the reader constructor. Any change to the mode refreshes the label and
 * the input names and templates through VariableParameterMaintenance, and both panel toggles and
 * input renames lead to a new solution.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DataComponents.Tree;
using Eto.Drawing;
using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Data;
using Grasshopper2.Doc;
using Grasshopper2.Eto.Drawing;
using Grasshopper2.Extensions;
using Grasshopper2.Parameters;
using Grasshopper2.UI;
using Grasshopper2.UI.Icon;
using Grasshopper2.UI.InputPanel;
using Grasshopper2.UI.Toolbar;
using Grasshopper2.Undo;
using GrasshopperIO;

namespace DataComponents.Tree
{
  // The IO attribute guarantees this component's data will remain usable in the future.
  [IoId("00000000-9737-43b8-83bc-a52d766693ae")]
  [Author("ObleDor")]
  public sealed class Entwine : Component
  {
    /// <summary>
    /// Stored as its integer value, so these numbers must stay fixed for saved documents to read
    /// back the same mode.
    /// </summary>
    public enum Matching
    {
      Merge = 0,
      Flatten = 1,
      GraftLeft = 2,
      GraftRight = 3
    }

    private Matching _match = Matching.Flatten;

    public Entwine()
      : base(new Nomen("Entwine", "Combine inputs into a single output tree using a variety of mechanisms.", "Data", "Filter", 1, Rank.Obscure))
    {
      // The rename handler and label are only set up when the base constructor has produced a
      // parameter set.
      if (Parameters is not null)
      {
        Parameters.ParameterRenamed += NameChangeHandler;
        _match = Matching.Flatten;
        Label = LabelText;
      }
    }

    public Entwine(IReader reader) : base(reader)
    {
      Parameters.ParameterRenamed += NameChangeHandler;

      // Documents written without this key load as Merge, whereas a newly created component starts
      // as Flatten.
      if (reader.HasItem("MatchBehaviour"))
        _match = (Matching)reader.Integer32("MatchBehaviour");
      else
      {
        _match = Matching.Merge;
      }
      Label = LabelText;
      // Re-applies input names, display indices and path templates to the loaded inputs so they
      // agree with the restored mode.
      VariableParameterMaintenance();
    }

    public override void Store(IWriter writer)
    {
      writer.Integer32("MatchBehaviour", (int)MatchBehaviour);
      base.Store(writer);
    }

    /// <summary>When input names change, we need to bake the new path templates.</summary>
    private void NameChangeHandler(object sender, ParameterEventArgs e)
    {
      // Only input renames matter here, because the input name is the path template; in Merge mode
      // renames do not trigger a re-solve.
      if (e.Side == Side.Input && MatchBehaviour != Matching.Merge)
        Document?.Solution.DelayedExpire(this);
    }

    protected override void AddInputs(InputAdder inputs)
    {
      inputs.Add(new EntwineInput());
      inputs.Add(new EntwineInput());
    }

    protected override void AddOutputs(OutputAdder outputs)
    {
      outputs.AddGeneric("Tree", "Tr", "Entwined tree.", Access.Tree);
    }

    public override bool CanCreateParameter(Side side, int index)
    {
      return side == Side.Input;
    }

    public override bool CanRemoveParameter(Side side, int index)
    {
      // Always leaves at least one input.
      return side == Side.Input && Parameters.InputCount > 1;
    }

    public override void DoCreateParameter(Side side, int index, ActionList undo)
    {
      if (side != Side.Input) return;
      // Only EntwineInput instances are renamed and templated by VariableParameterMaintenance;
      // inputs of any other type are skipped there.
      EntwineInput newInput = new EntwineInput();
      Parameters.AddInput(newInput, index, undo);
    }

    public override void VariableParameterMaintenance()
    {
      // The prefix becomes each input's fallback name and shows the path template for the current
      // mode; the ellipsis stands for the item's original path, as substituted in Process. For a
      // mode outside the four cases it stays null.
      string prefix = null;
      switch (MatchBehaviour)
      {
        case Matching.Merge: prefix = "{\u2026}"; break;
        case Matching.Flatten: prefix = "{[index]}"; break;
        case Matching.GraftLeft: prefix = "{[index];\u2026}"; break;
        case Matching.GraftRight: prefix = "{\u2026;[index]}"; break;
      }

      for (int i = 0; i < Parameters.InputCount; ++i)
      {
        if (Parameters.Input(i) is EntwineInput p)
        {
          // Every input may be left unconnected; Process skips inputs that supply no tree.
          p.Requirement = Requirement.MayBeMissing;
          // Inputs are renumbered by position from 1, so inserting or removing one renames all
          // those after it; for example, the input at index 2 becomes "Tree 3".
          p.ModifyNameAndInfo($"Tree {(i + 1)}", IntegerExtensionMethods.ToEnglishOrdinal(i + 1) + " tree to entwine.");
          p.DisplayIndex = i;
          p.FallbackName = prefix;
        }
      }
    }

    public Matching MatchBehaviour
    {
      get { return _match; }
      set
      {
        // Setting the same mode does nothing. The setter does not expire the solution; ChangeMatch
        // does that.
        if (value == _match) return;
        _match = value;
        Label = LabelText;

        VariableParameterMaintenance();
      }
    }

    private string LabelText
    {
      get
      {
        switch (_match)
        {
          case Matching.Merge: return "Merge";
          case Matching.Flatten: return "Flatten";
          case Matching.GraftLeft: return "Graft L";
          case Matching.GraftRight: return "Graft R";
          // Any value outside the four modes, such as an unknown integer read from a file, gives
          // no label.
          default: return null;
        }
      }
    }

    #region UI

    public override void AppendToInputPanel(InputPanel panel)
    {
      base.AppendToInputPanel(panel);
      AppendMatching(panel);
    }

    private void AppendMatching(InputPanel panel)
    {
      using (panel.BeginCategory("Matching"))
      {
        Bar bar = new Bar();
        bar.Style = bar.Style.WithCategories();

        var merge = AbstractIcon.FromResource("EntwineMerge", typeof(Entwine));
        var flatten = AbstractIcon.FromResource("EntwineFlatten", typeof(Entwine));
        var graftLeft = AbstractIcon.FromResource("EntwineGraftLeft", typeof(Entwine));
        var graftRight = AbstractIcon.FromResource("EntwineGraftRight", typeof(Entwine));

        // Each callback acts only when its argument is true, so a toggle being switched off
        // changes nothing.
        var mergeItem = bar.AddRadioToggle(merge, "Entwining.Entwining.Merge//Merge each input tree using its original paths.", MatchBehaviour == Matching.Merge, arg => { if (arg) ChangeMatch(Matching.Merge); });
        mergeItem.OnColour = OpenColor.Cyan1;
        var flatItem = bar.AddRadioToggle(flatten, "Entwining.Entwining.Flatten//Flatten each input tree into the associated input path.", MatchBehaviour == Matching.Flatten, arg => { if (arg) ChangeMatch(Matching.Flatten); });
        flatItem.OnColour = OpenColor.Cyan2;
        var glItem = bar.AddRadioToggle(graftLeft, "Entwining.Entwining.Graft Left//Graft each input tree using the associated template.", MatchBehaviour == Matching.GraftLeft, arg => { if (arg) ChangeMatch(Matching.GraftLeft); });
        glItem.OnColour = OpenColor.Cyan3;
        var grItem = bar.AddRadioToggle(graftRight, "Entwining.Entwining.Graft Right//Graft each input tree using the associated template.", MatchBehaviour == Matching.GraftRight, arg => { if (arg) ChangeMatch(Matching.GraftRight); });
        grItem.OnColour = OpenColor.Cyan4;

        panel.Add(new BarControl(bar));
      }
    }

    private void ChangeMatch(Matching matching)
    {
      MatchBehaviour = matching;
      // Expires the component, then starts a regular solution so the new mode takes effect at
      // once.
      Expire();
      Document?.Solution.Start(SolutionMode.Regular);
    }

    #endregion

    protected override void Process(IDataAccess access)
    {
      // Reads the mode once so the whole solve uses a single mode.
      Matching preserve = MatchBehaviour;


      List<Path> paths = new List<Path>();
      List<ITwig> twigs = new List<ITwig>();

      for (int i = 0; i < access.CountIn; ++i)
      {
        if (access.GetITree(i, out ITree tr))
        {
          // Flatten collapses each input tree before its paths are rewritten; trees with no paths
          // are left as they are.
          if (preserve == Matching.Flatten && tr.PathCount > 0)
            tr = tr.Flatten();
          string name = access.NameIn(i);
          for (int j = 0; j < tr.PathCount; ++j)
          {
            Path path = tr.Paths[j];
            ITwig twig = tr.Twigs[j];

            // Joins the path's numbers with ";" and no braces; for example, {0;2} gives "0;2".
            // Substituted into the name, "{…}" yields {0;2} and "{5;…}" yields {5;0;2}. A name
            // with no ellipsis gives every twig of that input the same path.
            string left = path.ToString(string.Empty, string.Empty, ";");
            var parse = Path.TryParse(name.Replace("\u2026", left));
            // If parsing fails, an error is reported and the twig keeps its original path.
            if (!parse.Success)
              access.AddError("Invalid Path Notation", parse.Error);
            else path = parse.Value;

            // Match paths
            // If we setup this loop to do the minimal number of comparisons, we could avoid an
            // extra allocation. This would involve looping differently and sorting the output.
            // This function is much more readable though, so I've gone with that.
            int hit = paths.IndexOf(path);
            // Twigs mapped to the same path, whether from one input or several, are merged into
            // the twig already stored there. IndexOf makes this a linear search for each twig.
            if (hit >= 0)
            {
              twigs[hit] = Garden.MergeTwigs(twigs[hit], twig);
            }
            else
            {
              paths.Add(path);
              twigs.Add(twig);
            }
          }
        }
      }
      Path[] po = paths.ToArray();
      ITwig[] to = twigs.ToArray();
      // Sorts the paths and reorders the twig array in step with them, so each twig stays paired
      // with its path.
      Array.Sort(po, to);
      ITree output = Garden.ITreeFromITwigs(new Paths(po), to);
      access.SetTree(0, output);
    }
  }
}
