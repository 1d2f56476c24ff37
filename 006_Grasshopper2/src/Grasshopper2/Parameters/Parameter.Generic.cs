using System;
using System.Linq;
using System.Collections.Generic;

using Grasshopper2.Data;
using Grasshopper2.Data.Meta;
using Grasshopper2.Doc;
using Grasshopper2.Display;
using Grasshopper2.UI;
using Grasshopper2.Doc.Attributes;
using Grasshopper2.UI.InputPanel;

using GrasshopperIO;

using Rhino;
using Grasshopper2.Diagnostics;
using System.Threading;
using System.Diagnostics;
using Grasshopper2.Parsing;
using Grasshopper2.Types.Assistant;
using Grasshopper2.Extensions;
using Rhino.UI;
using Grasshopper2.Types;

namespace Grasshopper2.Parameters;

/// <summary>
/// Represents a Grasshopper parameter.
/// </summary>
/// <typeparam name="T">The type of data in the parameter.</typeparam>
public abstract class Parameter<T> : AbstractParameter, IParameter<T>
{
  #region fields
  /// <summary>
  /// Computed once per closed generic type and shared by every parameter of that T.
  /// </summary>
  private static readonly TypeFlavour _flavour = TypeUtility.DetermineFlavour<T>();

  private Presets<T>? _presets;

  private ITypeAssistant<T>? _assistant;

  private Tree<T>? _persistent;

  #endregion

  #region constructors

  /// <summary>
  /// Creates a new parameter.
  /// </summary>
  /// <param name="nomen">The parameter name.</param>
  /// <param name="access">The parameter access mode.</param>
  /// <exception cref="ArgumentNullException"><paramref name="nomen" /> is <c>null</c>.</exception>
  protected Parameter(Nomen nomen, Access access = Access.Tree)
    : base(nomen, access, _flavour)
  {
    // Goes through the setter, so the replacement notification fires during construction.
    PersistentData = Tree<T>.Empty;
  }
  /// <summary>
  /// Creates a new parameter.
  /// </summary>
  /// <param name="name">The parameter name.</param>
  /// <param name="userName">The parameter user name.</param>
  /// <param name="info">The parameter version info.</param>
  /// <param name="access">The parameter access mode.</param>
  /// <exception cref="ArgumentNullException"><paramref name="name" />, <paramref name="userName" /> or <paramref name="info" /> is <c>null</c>.</exception>
  protected Parameter(string name, string userName, string info, Access access = Access.Tree)
    : base(name, userName, info, access, _flavour)
  {
    PersistentData = Tree<T>.Empty;
  }
  #endregion

  #region methods

  public override IPresets PresetsWeak => Presets;

  public Presets<T> Presets => _presets ??= new();

  public sealed override ITypeAssistant? TypeAssistantWeak => TypeAssistant;

  /// <summary>
  /// The assistant is looked up once and cached; a null lookup result is retried on the next read.
  /// </summary>
  public virtual ITypeAssistant<T>? TypeAssistant => _assistant ??= TypeAssistantServer.Find<T>();

  public override ITree PersistentDataWeak
  {
    get => PersistentData;
    set
    {
      if (value is not Tree<T> tree)
      {
        // Non-Tree<T> input is converted; null becomes the empty tree instead of clearing the
        // field.
        PersistentData = value is null ? Tree<T>.Empty : value.TryConvert<T>();
        return;
      }
      PersistentData = tree;
    }
  }
  // NOTE: never returns null
  public Tree<T> PersistentData
  {
    get => _persistent ?? Tree<T>.Empty;
    set
    {
      if (ReferenceEquals(value, _persistent))
      {
        return;
      }
      _persistent = value;
      OnPersistentDataReplaced();
    }
  }

  /// <summary>
  /// Sets the persistent values of the parameter.
  /// </summary>
  /// <param name="values">The new persistent values.</param>
  public Parameter<T> Set(params T[] values)
  {
    // All values go onto the single path Path.Zero.
    PersistentData = Tree<T>.Empty.Add(Path.Zero, values);
    return this;
  }
  public Parameter<T> Set(params Pear<T>[] pears)
  {
    PersistentData = Tree<T>.Empty.Add(Path.Zero, pears);
    return this;
  }
  public Parameter<T> Set(Tree<T> tree)
  {
    PersistentData = tree;
    return this;
  }

  #region pickone
  protected override IPear? PickOneItem()
  {
    // The fallback matters when a subclass overrides TypeAssistant to return null.
    ITypeAssistant<T>? assistant = TypeAssistant ?? TypeAssistantServer.Find<T>();
    if (assistant is null || !assistant.ZupportsRoundTripping)
    {
      return null;
    }
    string? answer;
    if (!Dialogs.ShowEditBox("Set One Value", "Type a single value.", string.Empty, false, out answer))
    {
      return null;
    }
    try
    {
      var result = assistant.Parse(null, answer, null);
      if (result.Success)
      {
        return Garden.Pear(result.Value);
      }
    }
    catch (System.Exception e)
    {
      Logger.Add(e, $"TypeAssistant<{assistant.Type}>.Parse()");
    }
    return null;
  }
  protected override ITree? PickManyItems()
  {
    ITypeAssistant<T>? assistant = TypeAssistant ?? TypeAssistantServer.Find<T>();
    if (assistant is null || !assistant.ZupportsRoundTripping)
    {
      return null;
    }
    string? answer;
    if (!Dialogs.ShowEditBox("Set Many Values", "Type one value per line.", string.Empty, true, out answer))
    {
      return null;
    }

    var lines = answer.SplitLines();

    List<Pear<T>?> data = new();
    foreach (var line in lines)
    {
      // Empty and null-literal lines keep a null slot so item order follows line order.
      if (String.IsNullOrEmpty(line))
      {
        data.Add(null);
      }
      else if (global::Grasshopper2.Parsing.Interpret.Null(global::Grasshopper2.Parsing.Fragments.Create(line, Fragmentation.Default)).Success)
      {
        data.Add(null);
      }
      else
      {
        try
        {
          var result = assistant.Parse(null, line, null);
          if (result.Success)
          {
            data.Add(global::Grasshopper2.Data.Garden.Pear<T>(result.Value));
          }
          else
          {
            data.Add(null);
          }
        }
        catch (System.Exception e)
        {
          Logger.Add(e, $"TypeAssistant<{assistant.Type}>.Parse()");
          data.Add(null);
        }
      }
    }

    return Garden.TreeFromPears<T>(data);
  }
  #endregion

  protected sealed override SolutionData CollectFromPersistent(SolutionId id)
  {
    var persistent = PersistentDataWeak;
    if (persistent is null)
    {
      return SolutionData.FromData(id, TimeSpan.Zero, Garden.ITreeEmpty());
    }
    List<string>? missingObjectWarnings = null;

    // Missing objects are dropped only when the document opts out of retaining them; without a
    // document they are kept.
    if (Document?.References.RetainMissingReferences == false)
    {
      // temp rebuild of the list avoiding the missing ids
      var doc = RhinoDoc.ActiveDoc;
      persistent = Garden.PersistentTreeCleanup(persistent, delegate (Guid id)
      {
        // With no active Rhino document ids cannot be verified and all are kept.
        if (doc is not null && !ReferencedObjects.ReferenceExists(doc, id))
        {
          missingObjectWarnings ??= new();
          missingObjectWarnings.Add($"The object with id:{id} could not be found in the Rhino model and will be omitted.");
          return true;
        }
        return false;
      });
    }
    else
    {
      persistent = Garden.PersistentTreeCleanup(persistent, delegate (Guid id)
      {
        return false;
      });
    }
    var sd = SolutionData.FromData(id, TimeSpan.Zero, persistent ?? Tree<object>.Empty);
    if (missingObjectWarnings is not null)
    {
      foreach (string warning in missingObjectWarnings)
      {
        sd.AddMessage(Message.Warning("Missing Object", warning));
      }
    }
    return sd;

  }
  protected override SolutionData CollectFromSources(Solution solution, CallStack stack, Guid[] inputs)
  {
    // 1) Get all input trees. In case no sources are found, return an empty set instead.
    ITree[]? sourceTrees = GetAllSourceTrees(solution, stack, inputs);
    // No sources yields a typed empty tree, so downstream code still sees Tree<T>.
    if (sourceTrees.IsNullOrEmpty())
    {
      return SolutionData.FromData(solution.Id, TimeSpan.Zero, Garden.TreeEmpty<T>());
    }

    Stopwatch watch = Stopwatch.StartNew();

    // 2) Preprocess sources. This is an event called after all input trees are collected and before they are converted.
    if (!sourceTrees.IsNullOrEmpty())
    {
      // Handlers may alter the collected trees before conversion; they run before the stopwatch
      // value is read, so their time is included.
      PostProcessInputTrees?.Invoke(sourceTrees);
    }

    ConversionRecord record = new();
    // 3) Process values from trees.
    Tree<T>[] converted = new Tree<T>[sourceTrees.Length];
    for (int i = 0; i < sourceTrees.Length; i++)
    {
      // One shared record gathers conversion problems from every source, reported as messages on
      // the result.
      converted[i] = sourceTrees[i].TryConvert<T>(solution.Token, record);

    }

    Tree<T> tree = Garden.MergeTrees(converted);

    var sd = SolutionData.FromData(solution.Id, watch.Elapsed, tree);
    sd.AddMessages(Messages.FromConversionRecord(record));
    return sd;
  }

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
    // Skips replacing and re-solving when both the old and the new data are empty.
    if (PersistentData is not null && PersistentData.PathCount is not 0 || values is not null && values.PathCount is not 0)
    {
      PersistentData = values;
      Expire();
      Document?.Solution.Start();
    }
  }


  public override bool ExpireReferences(Func<Guid, bool> filter, RhinoDoc document, bool retainReferences)
  {
    var persistent = PersistentData;
    // Without metadata no item can carry a Rhino id, so nothing can need relinking.
    if (persistent is null || persistent.MetaCount is 0)
    {
      return false;
    }

    bool linked = false;
    bool expire = false;

    ITree? currentVolatile = null;
    // The solved tree is fetched lazily, only once a missing object is found.
    bool IsValueInCurrentTree(int twigIndex, int itemIndex)
    {
      if (currentVolatile is null)
      {
        currentVolatile = State?.Data?.Tree();
        if (currentVolatile is null)
        {
          currentVolatile = Garden.ITreeEmpty();
        }
      }

      if (twigIndex >= currentVolatile.PathCount)
      {
        // deleted twig
        return false;
      }

      var twig = currentVolatile.Twigs[twigIndex];
      if (itemIndex >= twig.LeafCount)
      {
        // deleted pear
        return false;
      }

      // A null at the same position in the solved tree means the item was already pruned from
      // output.
      return !twig.NullAt(itemIndex);
    }

    // begin building the new twig array
    Twig<T>[] twigs = new Twig<T>[persistent.PathCount];
    for (int i = 0; i < persistent.PathCount; i++)
    {
      // grab existing twig
      var twig = persistent.Twigs[i];

      // if the twig has no meta, return it as is
      if (twig.MetaCount is 0)
      {
        twigs[i] = twig;
        continue;
      }

      // used for cloning pears and twigs in the target branch so the persistent tree gets marked as dirty
      Pear<T>?[]? pears = null;

      for (int j = 0; j < twig.LeafCount; j++)
      {
        // grab existing pear
        var pear = twig[j];
        if (!Pear.TryMeta(pear, StandardNames.Rhino.Id, out Guid id))
        {
          continue;
        }
        if (!filter(id))
        {
          continue;
        }

        if (!ReferencedObjects.ReferenceExists(document, id))
        {
          // Expiry is needed only when output disagrees with the retain setting: still present but
          // should be pruned, or already pruned but should be retained.
          if (IsValueInCurrentTree(i, j))
          {
            if (!retainReferences)
            {
              // referenced geometry is missing and we should prune the tree, aka expire
              expire = true;
            }
          }
          else
          {
            if (retainReferences)
            {
              expire = true;
            }
          }

          // never attempt to relink with a missing object
          continue;
        }


        if (Relink(pear, filter, document, out var linkTarget) != LinkResult.Relinked)
        {
          continue;
        }


        // A relink that produces an equal value is not counted as a change.
        if (IsUnchangedByRelink(pear, linkTarget))
        {
          continue;
        }

        // The twig is copied on the first change only, so untouched twigs keep their instances.
        if (pears is null)
        {
          pears = twig.ToPearArray(ToArrayMethod.Always);
        }
        pears[j] = Pear.ToType<T>(linkTarget);
        linked = true;
        expire = true;
      }
      // every pear with the old guid has now been relinked or not
      if (pears is null)
      {
        // will be a `Twig<T>` if it came from `persistent`
        twigs[i] = persistent.Twigs[i];
      }
      else
      {
        twigs[i] = Garden.TwigFromPears(pears);
      }
    }

    if (expire)
    {
      if (linked)
      {
        // The tree is rebuilt only when a value changed; a pruning-only expiry keeps persistent
        // data as it is.
        PersistentDataWeak = Garden.ITreeFromITwigs(persistent.Paths, twigs);
      }
      // only update and expire if inputs were not updated, because then this will expire after inputs are collected
      if (Inputs.Count is 0)
      {
        Expire();
      }
    }
    return expire;
  }


  protected sealed override void PopulateDisplay(SolutionData result, DisplayBag bag, CancellationToken token)
  {
    Tree<T>? tree = result.Tree() as Tree<T>;
    if (tree is null)
    {
      return;
    }

    CreateDisplayFromTree(tree, bag, token);
  }
  protected virtual void CreateDisplayFromTree(Tree<T> tree, DisplayBag bag, CancellationToken token)
  {

  }

  #endregion

  #region assembly

  protected Parameter(IReader reader)
    : base(reader)
  {
    // Presets may be stored as an item or as a node; both are read the same way.
    if (reader.HasItem("Presets") || reader.HasNode("Presets"))
    {
      _presets = reader.Storable<Presets<T>>("Presets");
    }
  }

  public override void Store(IWriter writer)
  {
    // Empty presets are not written; reading treats their absence as no presets.
    if (Presets.Count > 0)
    {
      writer.Storable("Presets", Presets);
    }
    base.Store(writer);
  }

  #endregion
}
