/*
 * Holds a parameter's persistent data as an untyped tree and supplies it to solutions, either
 * directly or by merging the trees of its sources. The Set overloads replace the stored tree. The
 * object overload first tries to find one element type shared by all non-null values, so that the
 * tree is typed. LoadNewPersistentData also expires the parameter and restarts the document's
 * solution. The pick methods prompt for text and depend on a subclass overriding
 * TryParseTypedValue.
 */
using System;
using System.Collections.Generic;
using System.Threading;

using GrasshopperIO;
using Grasshopper.Data;
using Grasshopper.Doc;
using Grasshopper.Extensions;
using Grasshopper.Preview.Relays;
using Grasshopper.Preview;
using Grasshopper.Types.Assistant;
using Grasshopper.Types;
using Grasshopper.UI.Nami;
using Grasshopper.UI;

namespace Grasshopper.Parameters
{
  ///<summary>
  /// Parameter represent potential inputs and outputs on a component.
  /// This parameter stores untyped data.
  /// </summary>
  public abstract class Parameter : AbstractParameter
  {
    /// <summary>
    /// May be null; PersistentDataWeak then reports an empty object tree instead.
    /// </summary>
    private ITree _persistent;

    protected Parameter(Nomen nomen, Access access = Access.Tree) : base(nomen, access, TypeFlavour.Unset) { }
    protected Parameter(string name, string userName, string info, Access access = Access.Tree) : base(name, userName, info, access, TypeFlavour.Unset) { }

    /// <summary>
    /// Null entries are counted but skipped during type detection. The first non-null value seeds
    /// the overlap, and each later type widens it.
    /// </summary>
    public Parameter Set(params object[] values)
    {
      // Check if we even have values
      if (values.Length > 0)
      {
        // Check if we have null values that hinder type detection
        int n = 0;

        // Try and determine common type
        TypeOverlap overlap = null;
        for (int i = 0; i < values.Length; i++)
        {
          if (values[i] == null)
          {
            n++;
          }
          else if (overlap == null)
          {
            overlap = new TypeOverlap(values[i].GetType());
          }
          else if (overlap.Include(values[i].GetType()) == Overlap.Modified && overlap.CommonType == typeof(object))
          {
            // gave up on detecting common type
            _persistent = Garden.TreeFromList(values);
            return this;
          }
        }

        // Evaluate result
        if (overlap != null)
        {
          // found common type to all given values
          var commonType = overlap.CommonType;

          // Transform args into correct array
          var arr = Array.CreateInstance(commonType, values.Length);
          // Flags which positions held null; it is only allocated when at least one null was seen.
          // For example, {"a", null} gives n = 1 and nei = {false, true}.
          var nei = n == 0 ? null : new bool[values.Length];
          for (int i = 0; i < values.Length; i++)
          {
            arr.SetValue(values[i], i);
            if (n > 0) nei[i] = values[i] == null;
          }

          _persistent = Garden.ITreeFromList(arr, null, nei);
          return this;
        }
      }

      // Reached when values is empty or every entry is null, so no overlap was ever created.
      _persistent = Garden.TreeFromList(values);
      return this;
    }
    public Parameter Set(params IPear[] pears)
    {
      _persistent = Garden.ITreeFromIPears(pears);
      return this;
    }
    public Parameter Set(ITree tree)
    {
      _persistent = tree;
      return this;
    }

    public override ITree PersistentDataWeak
    {
      get => _persistent ?? Tree<object>.Empty;
      set
      {
        // Assigning the same instance again is ignored.
        if (ReferenceEquals(value, _persistent)) return;

        _persistent = value;
      }
    }
    public override IPresets PresetsWeak => null;
    public override ITypeAssistant TypeAssistantWeak => null;

    protected sealed override ITree CreateEmptyTree()
    {
      return Tree<object>.Empty;
    }
    protected sealed override SolutionData CollectFromPersistent(SolutionId id)
    {
      return SolutionData.FromData(id, TimeSpan.Zero, PersistentDataWeak ?? Tree<object>.Empty);
    }
    protected override SolutionData CollectFromSources(Solution solution, CallStack stack, Guid[] inputs)
    {
      // With no source trees, the result is empty data tagged with this solution's id.
      var trees = GetAllSourceTrees(solution, stack, inputs);
      if (trees.IsNullOrEmpty()) return SolutionData.Empty(solution.Id);

      // Only the merge is timed, and that duration is recorded in the returned solution data.
      DateTime t0 = DateTime.UtcNow;
      var result = Garden.MergeITrees(trees);
      DateTime t1 = DateTime.UtcNow;

      return SolutionData.FromData(solution.Id, t1 - t0, result);
    }

    protected void LoadNewPersistentData(params object[] values)
    {
      LoadNewPersistentData(Garden.TreeFromList(values));
    }
    protected void LoadNewPersistentData(ITree values)
    {
      // When both the current and the new data are empty, nothing changes, so the expire and
      // solution restart are skipped.
      if ((PersistentDataWeak == null || PersistentDataWeak.PathCount == 0)
        && (values == null || values.PathCount == 0))
        return;

      PersistentDataWeak = values;

      // The parameter is expired before the solution starts so that the new run recollects its
      // data.
      Expire();
      Document?.Solution.Start();
    }


    protected override IPear PickOneItem()
    {
      // Without a subclass parser no value could be produced, so the dialog is never shown.
      if (!GetType().IsReimplemented(nameof(TryParseTypedValue))) return null;

      string defaultValue = string.Empty;
      if (!Rhino.UI.Dialogs.ShowEditBox("Set One Value", "Type a single value.", defaultValue, false, out var text)) return null;

      if (TryParseTypedValue(text, out object value)) return Garden.Pear(value);
      return null;
    }
    protected override ITree PickManyItems()
    {
      if (!GetType().IsReimplemented(nameof(TryParseTypedValue))) return null;

      string defaultValue = string.Empty;
      if (!Rhino.UI.Dialogs.ShowEditBox("Set Many Values", "Type one value per line.", defaultValue, true, out var text)) return null;

      // Blank lines and lines that fail to parse are dropped. If none survive, null is returned
      // rather than an empty tree.
      var lines = text.SplitLines();
      var pears = new List<IPear>();
      foreach (string line in lines)
      {
        if (!string.IsNullOrEmpty(line) && TryParseTypedValue(line, out object value))
          pears.Add(Garden.Pear(value));
      }

      if (pears.Count == 0) return null;

      return Garden.ITreeFromIPears(pears);
    }
    /// <summary>
    /// The base implementation parses nothing; pick support depends on overriding this method.
    /// </summary>
    protected virtual bool TryParseTypedValue(string text, out object value)
    {
      value = null;
      return false;
    }


    /// <summary>
    /// Sealed so that subclasses customise preview only through CreatePreviewFromTree, which is
    /// skipped when the result holds no tree.
    /// </summary>
    protected sealed override void PopulatePreview(SolutionData result, PreviewBag bag, CancellationToken token)
    {
      var tree = result.Tree();
      if (tree != null)
        CreatePreviewFromTree(tree, bag, token);
    }
    protected virtual void CreatePreviewFromTree(ITree tree, PreviewBag bag, CancellationToken token)
    {

    }

    protected Parameter(IReader reader) : base(reader)
    {

    }
    public override void Store(IWriter writer)
    {
      base.Store(writer);
    }
  }
}
