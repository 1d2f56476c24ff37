/*
 * A parameter with no fixed data type: it stores persistent data as an untyped tree and passes
 * upstream data on without converting it. Set and LoadNewPersistentData both write through
 * PersistentDataWeak, and its setter raises OnPersistentDataReplaced only when the tree reference
 * changes. During a solution, CollectFromPersistent runs the stored tree through
 * Garden.PersistentTreeCleanup and warns about each id missing from the active Rhino document,
 * while CollectFromSources just merges the upstream trees. PickOneItem and PickManyItems turn
 * typed text into data through the weak type assistant, and subclasses draw previews by overriding
 * CreateDisplayFromTree.
 */
using System;
using System.Collections.Generic;

using Grasshopper2.Data;
using Grasshopper2.Doc;
using Grasshopper2.Display;
using Grasshopper2.UI;
using Grasshopper2.UI.InputPanel;

using GrasshopperIO;
using Grasshopper2.Diagnostics;
using System.Threading;
using Grasshopper2.Doc.Attributes;
using Grasshopper2.Parsing;
using Grasshopper2.Types.Assistant;
using Grasshopper2.Types;
using Grasshopper2.Extensions;
using Rhino;
using Rhino.UI;

namespace Grasshopper2.Parameters;

/// <summary>
/// Represents a Grasshopper parameter.
/// </summary>
public abstract class Parameter : AbstractParameter
{
  #region fields

  /// <summary>
  /// Backing store for PersistentDataWeak; a null here is read back as an empty object tree.
  /// </summary>
  private ITree? _persistent;

  #endregion

  #region constructors

  /// <summary>
  /// Creates a new parameter.
  /// </summary>
  /// <param name="nomen">The parameter name.</param>
  /// <param name="access">The parameter access mode.</param>
  /// <exception cref="ArgumentNullException"><paramref name="nomen" /> is <c>null</c>.</exception>
  protected Parameter(Nomen nomen, Access access = Access.Tree)
    : base(nomen, access, TypeFlavour.Unset)
  {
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
    : base(name, userName, info, access, TypeFlavour.Unset)
  {
  }

  #endregion

  #region methods

  /// <summary>
  /// Sets the parameter persistent data.
  /// </summary>
  /// <param name="values">The new persistent values.</param>
  public Parameter Set(params object[] values)
  {
    // An empty array skips the type analysis and falls through to the plain object list at the
    // end.
    if (values.Length > 0)
    {
      int numNulls = 0;
      // Common type of the non-null values seen so far; it stays null when every value is null.
      TypeOverlap? overlap = null;
      for (int i = 0; i < values.Length; i++)
      {
        if (values[i] is null)
        {
          numNulls++;
        }
        else if (overlap is null)
        {
          // The first non-null value seeds the overlap; later values may widen it.
          overlap = new TypeOverlap(values[i].GetType());
        }
        else
        {
          var include = overlap.Include(values[i].GetType());
          // Once the common type has been widened all the way to object, a typed array gains
          // nothing, so the values are stored as a plain object list immediately.
          if (include == Overlap.Modified && overlap.CommonType == typeof(object))
          {
            PersistentDataWeak = Garden.TreeFromList(values);
            return this;
          }
        }

      }
      if (overlap is not null)
      {
        // Array of the common type filled in the original order; for example, ("a", null, "b")
        // with a common type of string gives a string array of length 3 and the null mask {false,
        // true, false}.
        Array arr = Array.CreateInstance(overlap.CommonType, values.Length);
        // The null mask is only allocated when at least one value is null; otherwise ITreeFromList
        // receives null.
        bool[]? anyNull = numNulls is 0 ? null : new bool[values.Length];
        for (int i = 0; i < values.Length; i++)
        {
          arr.SetValue(values[i], i);
          if (numNulls > 0)
          {
            anyNull![i] = values[i] is null;
          }
        }
        PersistentDataWeak = Garden.ITreeFromList(arr, null, anyNull);
        return this;
      }

    }
    // Reached for an empty array or when all values are null.
    PersistentDataWeak = Garden.TreeFromList(values);
    return this;
  }

  /// <summary>
  /// Sets the parameter persistent data.
  /// </summary>
  /// <param name="pears">The new persistent values.</param>
  public Parameter Set(params IPear[] pears)
  {
    PersistentDataWeak = Garden.ITreeFromIPears(pears);
    return this;
  }

  /// <summary>
  /// Sets the parameter persistent data.
  /// </summary>
  /// <param name="tree">The new persistent values.</param>
  public Parameter Set(ITree tree)
  {
    PersistentDataWeak = tree;
    return this;
  }

  public override ITree PersistentDataWeak
  {
    get => _persistent ?? Tree<object>.Empty;
    set
    {
      // A reference comparison: assigning the same instance again does nothing and raises no
      // replacement notification, but an equal yet distinct tree still does.
      if (ReferenceEquals(value, _persistent))
      {
        return;
      }
      _persistent = value;
      OnPersistentDataReplaced();
    }
  }

  /// <summary>
  /// Untyped parameters have no presets.
  /// </summary>
  public override IPresets? PresetsWeak => null;

  #endregion

  protected sealed override ITree CreateEmptyTree()
  {
    return Tree<object>.Empty;
  }
  protected sealed override SolutionData CollectFromPersistent(SolutionId id)
  {
    var persistent = PersistentDataWeak;
    if (persistent is null)
    {
      return SolutionData.FromData(id, TimeSpan.Zero, Garden.ITreeEmpty());
    }

    List<string>? missingObjectWarnings = null;
    // Only an explicit false prunes: when Document is null the comparison is false, so the else
    // branch keeps every id.
    if (Document?.References.RetainMissingReferences == false)
    {
      // If there is no active Rhino document, the predicate never flags an id.
      var doc = RhinoDoc.ActiveDoc;
      persistent = Garden.PersistentTreeCleanup(persistent, delegate (Guid id)
      {
        if (doc is not null && !ReferencedObjects.ReferenceExists(doc, id))
        {
          // The list is created lazily, so it stays null when nothing is missing and no warnings
          // are added.
          missingObjectWarnings ??= new();
          missingObjectWarnings.Add($"The object with id:{id} could not be found in the Rhino model and will be omitted.");
          return true;
        }
        return false;
      });
    }
    else
    {
      // The cleanup still runs, but with a predicate that keeps every id.
      persistent = Garden.PersistentTreeCleanup(persistent, delegate (Guid id)
      {
        return false;
      });
    }
    // Falls back to an empty object tree if the cleanup returns null.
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
    // Null or zero source trees yield empty solution data with no timing.
    if (sourceTrees.IsNullOrEmpty())
    {
      return SolutionData.Empty(solution.Id);
    }

    // The measured time covers only the merge, taken as a difference of UTC wall-clock readings.
    var now = DateTime.UtcNow;

    // Unlike the typed parameter, no conversion happens here; the source trees are merged as they
    // are.
    var tree = Garden.MergeITrees(sourceTrees);

    var later = DateTime.UtcNow;
    return SolutionData.FromData(solution.Id, later - now, tree);
  }
  protected void LoadNewPersistentData(params object[] values)
  {
    // The cast makes the ITree overload the target, so the list is not wrapped as a single element
    // of a new params array.
    LoadNewPersistentData((ITree)Garden.TreeFromList(values));
  }
  protected void LoadNewPersistentData(ITree values)
  {
    // && binds tighter than ||, so this applies when either the current or the new tree has at
    // least one path; replacing empty with empty does not expire or restart the solution.
    if (PersistentDataWeak is not null && PersistentDataWeak.PathCount is not 0 || values is not null && values.PathCount is not 0)
    {
      PersistentDataWeak = values;
      // Expire runs before the solution restarts so the restarted solution recomputes this
      // parameter.
      Expire();
      Document?.Solution.Start();
    }
  }

  #region pickone
  protected override IPear? PickOneItem()
  {
    // May be null for an untyped parameter, in which case no dialog is shown.
    var assistant = TypeAssistantWeak;
    if (assistant is null || !assistant.ZupportsRoundTripping)
    {
      return null;
    }
    string? answer;
    if (!Dialogs.ShowEditBox("Set One Value", "Type a single value.", string.Empty, false, out answer))
    {
      // A cancelled dialog yields no value.
      return null;
    }
    try
    {
      var result = assistant.Parse(null, answer, null);
      if (result.Success)
      {
        return Garden.IPear(result.Value);
      }
    }
    catch (Exception e)
    {
      // A parse exception is logged and turned into a null result instead of propagating.
      Logger.Add(e, $"TypeAssistant<{assistant.Type}>.Parse()");
    }
    return null;
  }
  protected override ITree? PickManyItems()
  {
    var assistant = TypeAssistantWeak;
    if (assistant is null || !assistant.ZupportsRoundTripping)
    {
      return null;
    }
    string? answer;
    if (!Dialogs.ShowEditBox("Set Many Values", "Type one value per line.", string.Empty, true, out answer))
    {
      return null;
    }

    // Each line becomes one item in order; for example, lines "1", "", "x" give [value, null,
    // null] when "x" fails to parse, so positions stay aligned with the typed text.
    var lines = answer.SplitLines();

    List<IPear?> data = new();
    foreach (var line in lines)
    {
      if (string.IsNullOrEmpty(line))
      {
        data.Add(null);
      }
      else if (global::Grasshopper2.Parsing.Interpret.Null(Fragments.Create(line, Fragmentation.Default)).Success)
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
            data.Add(global::Grasshopper2.Data.Garden.IPear(result.Value));
          }
          else
          {
            data.Add(null);
          }
        }
        catch (Exception e)
        {
          Logger.Add(e, $"TypeAssistant<{assistant.Type}>.Parse()");
          data.Add(null);
        }
      }
    }

    return Garden.ITreeFromIPears(data);
  }
  #endregion

  #region display
  protected sealed override void PopulateDisplay(SolutionData result, DisplayBag bag, CancellationToken token)
  {
    var tree = result.Tree();
    // A result without a tree produces no preview.
    if (tree is null)
    {
      return;
    }

    CreateDisplayFromTree(tree, bag, token);
  }
  /// <summary>
  /// Draws nothing by default; subclasses override this to add preview geometry to the bag.
  /// </summary>
  protected virtual void CreateDisplayFromTree(ITree tree, DisplayBag bag, CancellationToken token)
  {

  }
  #endregion

  #region assembly

  protected Parameter(IReader reader)
    : base(reader)
  {

  }

  public override void Store(IWriter writer)
  {
    base.Store(writer);
  }

  #endregion
}
