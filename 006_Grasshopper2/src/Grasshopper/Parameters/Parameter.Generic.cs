/*
 * Holds a persistent tree of T, which is replaced as a whole rather than edited in place, and
 * during a solution converts each source tree to T and merges the results. The static flavour and
 * assistant are resolved once per closed type T and shared by every instance. Persistent data is
 * set through the Set overloads, LoadNewPersistentData, the weak setter and ExpireReferences.
 * Users can pick values through the type assistant or, for subclasses that override
 * TryParseTypedValue, through a text dialog. Presets are read in the reader constructor and
 * written before the base data in Store.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

using Rhino.UI;

using Grasshopper.Data;
using Grasshopper.Data.Meta;
using Grasshopper.Doc;
using Grasshopper.Extensions;
using Grasshopper.Preview;
using Grasshopper.Types;
using Grasshopper.Types.Assistant;
using Grasshopper.UI;
using Grasshopper.UI.InputPanel;

using GrasshopperIO;

namespace Grasshopper.Parameters
{
  /// <summary>
  /// Defines a parameter with persistent data of generic type.
  /// </summary>
  /// <typeparam name="T">Item type of persistent data set. All type parameters must have at least one value implementation.</typeparam>
  public abstract class Parameter<T> : AbstractParameter, IParameter<T>
  {
    #region static

    /// <summary>
    /// Computed once per closed generic type before any constructor runs, so it can be passed to
    /// the base constructor.
    /// </summary>
    static readonly TypeFlavour _flavour = TypeUtility.DetermineFlavour<T>();

    static readonly ITypeAssistant<T> _assistant = TypeAssistantServer.Find<T>();

    #endregion

    private Presets<T> _presets;
    private Tree<T> _persistent;

    /// <inheritdoc/>
    protected Parameter(Nomen nomen, Access access = Access.Tree) : base(nomen, access, _flavour)
    {
      // Starts every new parameter with an empty tree rather than with nothing stored.
      PersistentData = Tree<T>.Empty;
    }
    /// <inheritdoc/>
    protected Parameter(string name, string userName, string info, Access access = Access.Tree) : base(name, userName, info, access, _flavour)
    {
      PersistentData = Tree<T>.Empty;
    }

    #region properties

    /// <inheritdoc/>
    public override IPresets PresetsWeak => Presets;
    /// <inheritdoc/>
    public Presets<T> Presets => _presets ?? (_presets = new Presets<T>());

    /// <inheritdoc/>
    public override ITypeAssistant TypeAssistantWeak => _assistant;
    /// <inheritdoc/>
    public ITypeAssistant<T> TypeAssistant => _assistant;

    /// <inheritdoc/>
    public override ITree PersistentDataWeak
    {
      get => PersistentData;
      set
      {
        // A null value resets to the empty tree, a tree that is already of type T is kept as is,
        // and any other tree goes through TryConvert<T>.
        if (value == null) PersistentData = Tree<T>.Empty;
        else if (value is Tree<T> t) PersistentData = t;
        else PersistentData = value.TryConvert<T>();
      }
    }
    /// <inheritdoc/>
    public Tree<T> PersistentData
    {
      // Falls back to the empty tree when nothing is stored, for example after Set(null).
      get => _persistent ?? Tree<T>.Empty;
      set => _persistent = value;
    }

    #endregion

    /// <inheritdoc/>
    public Parameter<T> Set(params T[] values)
    {
      // All values go into a single branch at Path.Zero and replace any earlier data. No expiry
      // happens here, unlike in LoadNewPersistentData.
      _persistent = Tree<T>.Empty.Add(Path.Zero, values);
      return this;
    }
    /// <inheritdoc/>
    public Parameter<T> Set(params Pear<T>[] pears)
    {
      _persistent = Tree<T>.Empty.Add(Path.Zero, pears);
      return this;
    }
    public Parameter<T> Set(Tree<T> tree)
    {
      _persistent = tree;
      return this;
    }

    /// <inheritdoc/>
    protected override IPear PickOneItem()
    {
      // The assistant is tried first. The text dialog below is reached only when no assistant
      // supports picking or its pick returns false.
      if (TypeAssistantServer.Find<T>() is ITypeAssistant<T> assistant && assistant.ZupportsPick && ((ITypeAssistant)assistant).Pick(Garden.IPearEmpty(), out var pear))
        return pear;

      // HACK: This check is for legacy implementations that use the `TryParseTypedValue` method,
      // otherwise every UI would need to reimplement this logic if the base one stops working properly.
      if (!GetType().IsReimplemented(nameof(TryParseTypedValue)))
        return null;

      var text = string.Empty;
      if (!Dialogs.ShowEditBox("Set One Value", "Type a single value.", text, false, out var input))
        return null;

      // A failed parse returns null, the same result as a cancelled dialog.
      if (TryParseTypedValue(input, out var value))
        return Garden.Pear(value);

      return null;
    }
    /// <inheritdoc/>
    protected override ITree PickManyItems()
    {
      // HACK: This check is for legacy implementations that use the `TryParseTypedValue` method,
      // otherwise every UI would need to reimplement this logic if the base one stops working properly.
      if (!GetType().IsReimplemented(nameof(TryParseTypedValue)))
        return null;

      var text = string.Empty;
      if (!Dialogs.ShowEditBox("Set Many Values", "Type one value per line.", text, true, out var input))
        return null;

      // Empty lines and lines that fail to parse are skipped. For a numeric type, the lines "1",
      // "", "x", "2" give two items. If no line parses, the method returns null rather than an
      // empty tree.
      var lines = input.SplitLines();
      var pears = new List<IPear>();
      foreach (var line in lines)
      {
        if (!string.IsNullOrEmpty(line) && TryParseTypedValue(line, out var value))
          pears.Add(Garden.Pear(value));
      }

      if (pears.Count == 0)
        return null;
      return Garden.ITreeFromIPears(pears);
    }
    protected virtual bool TryParseTypedValue(string text, out T value)
    {
      value = default;
      return false;
    }

    /// <inheritdoc/>
    protected sealed override SolutionData CollectFromPersistent(SolutionId id)
    {
      return SolutionData.FromData(id, TimeSpan.Zero, PersistentData ?? Tree<T>.Empty);
    }
    /// <inheritdoc/>
    protected override SolutionData CollectFromSources(Solution solution, CallStack stack, Guid[] inputs)
    {
      // A null or empty source list gives an empty T tree with zero duration, and the hook and the
      // conversion are skipped.
      var sources = GetAllSourceTrees(solution, stack, inputs);

      if (sources.IsNullOrEmpty())
        return SolutionData.FromData(solution.Id, TimeSpan.Zero, Garden.TreeEmpty<T>());

      // The timing covers the post-processing hook, the conversion and the merge.
      var sw = Stopwatch.StartNew();

      if (!sources.IsNullOrEmpty())
        PostProcessInputTrees?.Invoke(sources);

      // --------------------------------------------------------------------------
      var record = new ConversionRecord();
      // Each source is converted separately against the solution's token. All conversions share
      // one ConversionRecord, so every conversion problem becomes a message on the returned data.
      var converted = new Tree<T>[sources.Length];
      for (int t = 0; t < sources.Length; t++)
        converted[t] = sources[t].TryConvert<T>(solution.Token, record);
      var result = Garden.MergeTrees(converted);
      // --------------------------------------------------------------------------

      var data = SolutionData.FromData(solution.Id, sw.Elapsed, result);

      data.AddMessages(Messages.FromConversionRecord(record));
      return data;
    }

    /// <inheritdoc/>
    protected sealed override ITree CreateEmptyTree()
    {
      return Tree<T>.Empty;
    }

    protected void LoadNewPersistentData(params T[] values)
    {
      LoadNewPersistentData(Garden.TreeFromList(values));
    }
    protected void LoadNewPersistentData(Tree<T> values)
    {
      // Returns early only when both the current data and the new data are empty. With current
      // data empty and new data null, nothing happens. With one current branch and an empty new
      // tree, the data is cleared and the solution restarts.
      if (PersistentData == null || PersistentData.PathCount == 0)
        if (values == null || values.PathCount == 0)
          return;

      PersistentData = values;
      // Expiring alone does not recompute anything. Starting the document's solution lets the new
      // persistent data flow downstream.
      Expire();

      // HACK: We could attempt to expire downstream recipients only,
      // but then restart the solution from this point, with persistent data in mind.
      Document?.Solution.Start();
    }

    public override int ExpireReferences(Func<Guid, bool> filter, Rhino.RhinoDoc document)
    {
      var data = PersistentData;
      // Trees without metadata are left untouched, and the method reports zero replacements.
      if (data == null || data.MetaCount == 0) return 0;

      var result = 0;
      // Builds a parallel array of twigs. Twigs that need no change are reused, and a twig is
      // copied to a pear array only when its first item is relinked.
      var copy = new Twig<T>[data.PathCount];
      for (int t = 0; t < data.PathCount; t++)
      {
        var twig = data.Twigs[t];
        if (twig.MetaCount == 0)
        {
          copy[t] = twig;
          continue;
        }

        var alt = 0;
        Pear<T>[] goo = null;
        for (int i = 0; i < twig.LeafCount; i++)
        {
          var source = twig[i];
          // Items that cannot be relinked, or whose relinked value is empty as T, keep their
          // original value.
          if (!Relink(source, filter, document, out var pear))
            continue;
          source = pear.ToType<T>();
          if (source.IsEmpty)
            continue;

          goo ??= twig.ToPearArray(ToArrayMethod.Always);
          goo[i] = source;
          alt++;
        }
        if (alt == 0)
          copy[t] = data.Twigs[t];
        else
        {
          copy[t] = Garden.TwigFromPears(goo);
          result += alt;
        }
      }

      // Persistent data is replaced only if at least one item changed. The parameter then expires
      // itself only when it has no inputs.
      if (result > 0)
      {
        PersistentData = Garden.TreeFromTwigs(data.Paths, copy);
        if (Inputs.Count == 0)
          Expire();
      }

      // Returns the number of items replaced across all branches.
      return result;
    }

    /// <inheritdoc/>
    protected sealed override void PopulatePreview(SolutionData result, PreviewBag bag, System.Threading.CancellationToken token)
    {
      // A result tree of another item type produces no preview.
      if (result.Tree() is Tree<T> tree)
        CreatePreviewFromTree(tree, bag, token);
    }
    protected virtual void CreatePreviewFromTree(Tree<T> tree, PreviewBag bag, System.Threading.CancellationToken token)
    {

    }

    /// <summary>
    /// Presets are read only when they are stored as either an item or a node. Otherwise the field
    /// stays null and is created lazily on first access.
    /// </summary>
    protected Parameter(GrasshopperIO.IReader reader) : base(reader)
    {
      // NOTE: Do not check the document object chunk version here.
      if (reader.HasItem("Presets") || reader.HasNode("Presets"))
        _presets = reader.Storable<Presets<T>>("Presets");
    }
    public override void Store(IWriter writer)
    {
      // Reading Presets here creates an empty instance if none existed, and nothing is written
      // while it is empty.
      if (Presets.Count > 0)
        writer.Storable("Presets", Presets);

      // NOTE: Always store any derived item before the base item.
      base.Store(writer);
    }
  }
}
