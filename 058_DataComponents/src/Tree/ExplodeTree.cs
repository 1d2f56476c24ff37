/*
 * Splits an input tree into one output per twig, in path order, and names each output after its
 * twig. When the twig count and output count differ, Process stores the wanted count in _topology.
 * It then either cancels the solution and rebuilds the outputs at once (AutoUpdate) or raises a
 * warning whose action does the same. UpdateTopology adds or removes outputs to reach that count,
 * then expires the component and starts a new solution.
 */
using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Data;
using Grasshopper2.Doc;
using Grasshopper2.Extensions;
using Grasshopper2.Parameters;
using Grasshopper2.Parameters.Standard;
using Grasshopper2.UI;
using Grasshopper2.Undo;
using GrasshopperIO;

namespace DataComponents.Tree
{
  // The IO attribute guarantees this component's data will remain usable in the future.
  [IoId("00000000-82a4-4451-8762-fae5d140f6df")]
  [Author("ObleDor")]
  public sealed class ExplodeTree : Component
  {
    #region Miscellaneous constants

    private const string OutputInfo = "All values inside the {0} twig of the tree.";
    private const string OutputFail = "This output is not matched to any twig in the tree.";

    #endregion

    /// <summary>
    /// Persisted in CustomValues under "AutoUpdate", defaulting to true when absent.
    /// </summary>
    private bool _autoUpdate;

    public ExplodeTree()
      : base(new Nomen("Explode Tree", "Explode a tree and redirect each resulting list to a separate output.", "Data", "Tree", 60, Rank.Obscure))
    {
      _autoUpdate = CustomValues.Get("AutoUpdate", true);
    }

    public ExplodeTree(IReader reader)
      : base(reader)
    {
      _autoUpdate = CustomValues.Get("AutoUpdate", true);
    }

    protected override void AddInputs(InputAdder inputs)
    {
      inputs.AddGeneric("Tree", "Tr", "Tree to explode.", Access.Tree, Requirement.MayBeMissing);
    }

    protected override void AddOutputs(OutputAdder outputs)
    {
      outputs.AddGeneric("-", "🧨", OutputFail, Access.Twig);
      outputs.AddGeneric("-", "🌳", OutputFail, Access.Twig);
    }

    public bool AutoUpdate
    {
      get { return _autoUpdate; }
      set
      {
        if (value == _autoUpdate) return;
        _autoUpdate = value;
        CustomValues.Set("AutoUpdate", value);
      }
    }

    /// <summary>
    /// Output count wanted by the last solve: the input's path count on a mismatch, and -1
    /// otherwise.
    /// </summary>
    int _topology;

    private void UpdateTopology()
    {
      ActionList actions = new ActionList();
      // Removals are recorded in actions for undo; added outputs are passed null and so are not
      // recorded.
      while (Parameters.OutputCount > _topology)
        Parameters.RemoveOutput(Parameters.OutputCount - 1, actions);
      while (Parameters.OutputCount < _topology)
      {
        GenericParameter output = new GenericParameter(Nomen.Empty, Access.Twig);
        Parameters.AddOutput(output, null);
      }
      // An undo entry is pushed only if some output was removed.
      if (actions.Count > 0)
        Document.Undo.Do(new VerbNoun("Update", "Explode Tree"), actions);
      Expire();
      Document?.Solution.Start(SolutionMode.Regular);
    }

    protected override void Process(IDataAccess access)
    {
      access.GetITree(0, out ITree tree);
      _topology = -1;
      if (tree.PathCount != access.CountOut)
      {
        _topology = tree.PathCount;
        if (AutoUpdate)
        {
          // Cancels the running solution before changing outputs; the solution started in
          // UpdateTopology recomputes with the corrected count.
          access.Solution.Cancel();
          UpdateTopology();
          return;
        }
        else
        {
          var msg = new MessageAction((_, _) => { UpdateTopology(); }, "Update", "Update the topology of this component to reflect the input tree.");
          access.AddWarning("Mismatched Topology", "The number of outputs does not match the number of twigs.", msg);
        }
      }

      // Without AutoUpdate the loop still fills what it can. With 3 twigs and 2 outputs, twigs 1
      // and 2 are output and the third is dropped; surplus outputs are labelled unmatched and
      // receive no data.
      for (int i = 0; i < access.CountOut; ++i)
      {
        string p;
        string n;
        string t;

        if (i >= tree.PathCount)
        {
          p = "-";
          n = "Unmatched Output";
          t = OutputFail;
        }
        else
        {
          p = tree.Paths[i].ToString();
          n = (i + 1).ToEnglishOrdinal() + " Twig";
          t = string.Format(OutputInfo, (i + 1).ToEnglishOrdinal());
          access.SetTwig(i, tree.Twigs[i]);
        }


        IParameter output = Parameters.Output(i);
        // The twig's path string becomes the output's fallback name.
        output.FallbackName = p;
        // Renames only when the name or info text actually differs.
        if (output.Nomen.Name != n || output.Nomen.Info != t)
          output.ModifyNameAndInfo(n, t);
      }
      // Output names may have changed, so the layout is recomputed.
      Attributes.InvalidateLayout();
    }
  }
}
