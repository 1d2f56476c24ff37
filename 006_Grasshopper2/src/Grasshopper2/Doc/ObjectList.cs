/*
 * Keeps the set of objects that belong to one document: groups, other top-level objects with their
 * sub-objects, global pins and timers, plus the wire selection and a cache of displayable objects.
 * Objects enter through Add/Insert, Absorb or Read, which stamp the document on every family
 * member, hook their events into this list's forwarding events and index them by InstanceId in a
 * primary table (top-level) and a subsidiary table (members such as component parameters); Remove,
 * Clear and ChangeAllIds undo or rebuild that state. The ordered lists are immutable and are
 * replaced on every change under a shared lock, so readers copy a field once and iterate that
 * snapshot. Queries over the lists answer hit-testing, selection, wire and metadata questions and
 * find up- and downstream dependencies, and serialisation writes groups before all other objects.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Threading;
using Eto.Drawing;
using Grasshopper2.Components;
using Grasshopper2.Diagnostics;
using Grasshopper2.Extensions;
using Grasshopper2.SpecialObjects;
using Grasshopper2.UI.Canvas;
using Rhino.Geometry;
using Rhino.Geometry.Intersect;
using GrasshopperIO;
using Grasshopper2.Collections;
using Grasshopper2.Data;
using Grasshopper2.Data.Meta;
using Grasshopper2.Data.Meta.Summary;
using Grasshopper2.Framework;
using static Grasshopper2.Maths;
using Grasshopper2.Parameters;
using Grasshopper2.Parameters.Special;
using Grasshopper2.UI.Flex;
using Grasshopper2.Undo;
using Grasshopper2.Undo.Actions;
using Action = System.Action;

namespace Grasshopper2.Doc;

[IoId("00000000-99c0-407b-b68e-4bd816baf526")]
public class ObjectList : IStorable
{
  #region private_fields

  /// <summary>
  /// Guards mutation of the lookup tables, the list fields, the wire selection and the display
  /// cache; most read paths copy a list field without taking it.
  /// </summary>
  private readonly object _lock = new object();
  /// <summary>
  /// Indexes top-level objects (groups and non-group objects) by InstanceId; filled by Insert,
  /// Transfer and RebuildLookupTables and consulted first by Find.
  /// </summary>
  private readonly IdList<IDocumentObject> _primaryTable = new IdList<IDocumentObject>(O => O.InstanceId);
  /// <summary>
  /// Indexes every family member other than the top object itself, such as a component's
  /// parameters, so Find and FindParameter reach them by id.
  /// </summary>
  private readonly IdList<IDocumentObject> _subsidiaryTable = new IdList<IDocumentObject>(O => O.InstanceId);
  private readonly Document _document;
  /// <summary>
  /// Global pins added through AddGlobalPin; at most one per PinTypeId because adding replaces an
  /// existing pin of the same type. Pins are not entered in the lookup tables.
  /// </summary>
  private System.Collections.Immutable.ImmutableList<IPin> _pins;
  /// <summary>
  /// Groups are kept apart from other objects, form the layer below wires, and are ordered so a
  /// group comes before any group it contains.
  /// </summary>
  private System.Collections.Immutable.ImmutableList<GroupObject> _groups;
  /// <summary>
  /// Every non-group top-level object. This and the other immutable lists are replaced rather than
  /// mutated, so an enumeration over a copied reference never sees a concurrent change.
  /// </summary>
  private System.Collections.Immutable.ImmutableList<IDocumentObject> _objects;
  /// <summary>
  /// Subset of _objects holding the TimerObject instances, kept in step on insert, transfer,
  /// removal and clear.
  /// </summary>
  private System.Collections.Immutable.ImmutableList<TimerObject> _timers;
  /// <summary>
  /// Selected wires identified by source and target ids; SelectWire admits a wire only if the
  /// target parameter lists the source among its inputs.
  /// </summary>
  private readonly HashSet<WireEnds> _wireSelection = new HashSet<WireEnds>();
  /// <summary>
  /// Lazily built array of display-capable objects; null means DisplayableObjects must rebuild it.
  /// </summary>
  private IDocumentObject[] _displayObjects;

  #endregion

  #region constructor

  internal ObjectList(Document document)
  {
    _document = document ?? throw new ArgumentNullException(nameof(document));

    // One object list per document: the list must be constructed before the document's Objects
    // property is assigned.
    if (_document.Objects != null)
      throw new InvalidOperationException("Target document already has an object collection");

    // Lists start empty rather than null so every enumerator and counter can read them without
    // null checks.
    _pins = System.Collections.Immutable.ImmutableList<IPin>.Empty;
    _groups = System.Collections.Immutable.ImmutableList<GroupObject>.Empty;
    _objects = System.Collections.Immutable.ImmutableList<IDocumentObject>.Empty;
    _timers = System.Collections.Immutable.ImmutableList<TimerObject>.Empty;
  }

  #endregion

  #region events

  public event EventHandler<ObjectEventArgs> ObjectExpired;
  public event EventHandler<AfterAddObjectEventArgs> ObjectAdded;
  public event EventHandler<AfterRemoveObjectEventArgs> ObjectRemoved;
  public event EventHandler<ObjectNameEventArgs> ObjectNameChanged;
  public event EventHandler<ObjectEventArgs> ObjectSelectionChanged;
  public event EventHandler<ObjectEventArgs> ObjectEnabledChanged;
  public event EventHandler<ObjectEventArgs> ObjectRelevanceChanged;
  public event EventHandler<ObjectEventArgs> ObjectLayoutChanged;
  public event EventHandler<ObjectEventArgs> ObjectDisplayChanged;
  public event EventHandler<ObjectGuidEventArgs> ObjectInstanceIdChanged;


  /// <summary>
  /// Top-level objects also forward selection changes and, for components, watch parameter
  /// additions and removals so the subsidiary table follows the component's parameter set.
  /// Sub-objects get only the handlers from AddSubObjectHandlers, so ObjectSelectionChanged reports
  /// top-level objects only.
  /// </summary>
  private void AddTopObjectHandlers(IDocumentObject obj)
  {
    obj.SelectedChanged += ObjectSelectedChangedHandler;
    if (obj is Component component)
    {
      component.Parameters.ParameterAdded += ComponentParameterAddedHandler;
      component.Parameters.ParameterRemoved += ComponentParameterRemovedHandler;
    }

    AddSubObjectHandlers(obj);
  }

  private void AddSubObjectHandlers(IDocumentObject obj)
  {
    obj.Expired += ObjectExpiredHandler;
    obj.NameChanged += ObjectNameChangedHandler;
    obj.LayoutChanged += ObjectLayoutChangedHandler;
    obj.DisplayChanged += ObjectDisplayChangedHandler;
    obj.ActivityChanged += ObjectEnabledChangedHandler;
    obj.RelevanceChanged += ObjectRelevanceChangedHandler;
    obj.InstanceIdChanged += ObjectInstanceIdChangedHandler;
    obj.AutosaveRequested += ObjectAutoSaveRequestedHandler;
  }

  /// <summary>
  /// Undoes both AddTopObjectHandlers and AddSubObjectHandlers; removing a handler that was never
  /// added is a no-op in C#, so the same method serves top objects and sub-objects.
  /// </summary>
  private void RemoveObjectHandlers(IDocumentObject obj)
  {
    obj.Expired -= ObjectExpiredHandler;
    obj.NameChanged -= ObjectNameChangedHandler;
    obj.LayoutChanged -= ObjectLayoutChangedHandler;
    obj.DisplayChanged -= ObjectDisplayChangedHandler;
    obj.ActivityChanged -= ObjectEnabledChangedHandler;
    obj.SelectedChanged -= ObjectSelectedChangedHandler;
    obj.RelevanceChanged -= ObjectRelevanceChangedHandler;
    obj.InstanceIdChanged -= ObjectInstanceIdChangedHandler;
    obj.AutosaveRequested -= ObjectAutoSaveRequestedHandler;

    if (obj is Component component)
    {
      component.Parameters.ParameterAdded -= ComponentParameterAddedHandler;
      component.Parameters.ParameterRemoved -= ComponentParameterRemovedHandler;
    }
  }


  /// <summary>
  /// The forwarding handlers below re-raise an object's event with this list as sender and the
  /// original event arguments.
  /// </summary>
  private void ObjectSelectedChangedHandler(object sender, ObjectEventArgs e)
    => ObjectSelectionChanged?.Invoke(this, e);

  private void ObjectEnabledChangedHandler(object sender, ObjectEventArgs e)
    => ObjectEnabledChanged?.Invoke(this, e);

  private void ObjectLayoutChangedHandler(object sender, ObjectEventArgs e)
    => ObjectLayoutChanged?.Invoke(this, e);

  private void ObjectDisplayChangedHandler(object sender, ObjectEventArgs e)
    => ObjectDisplayChanged?.Invoke(this, e);

  private void ObjectRelevanceChangedHandler(object sender, ObjectEventArgs e)
    => ObjectRelevanceChanged?.Invoke(this, e);

  private void ObjectExpiredHandler(object sender, ObjectEventArgs e)
    => ObjectExpired?.Invoke(this, e);

  private void ObjectNameChangedHandler(object sender, ObjectNameEventArgs e)
    => ObjectNameChanged?.Invoke(this, e);

  /// <summary>
  /// The same handler is attached to top objects and sub-objects, so both tables are given the old
  /// id without knowing which one holds the object; the event is raised only after the tables are
  /// updated.
  /// </summary>
  private void ObjectInstanceIdChangedHandler(object sender, ObjectGuidEventArgs e)
  {
    _primaryTable.Update(e.OldId);
    _subsidiaryTable.Update(e.OldId);

    ObjectInstanceIdChanged?.Invoke(this, e);
  }

  /// <summary>
  /// Answers an object's autosave request by delegating to the document's file and handing the
  /// outcome back through the event arguments.
  /// </summary>
  private void ObjectAutoSaveRequestedHandler(object sender, ObjectAutoSaveEventArgs e)
  {
    e.SetResult(_document.File.AutoSave(e.Reason, e.Id));
  }


  /// <summary>
  /// Only parameters of components already in the primary table are indexed, so parameter changes
  /// on a component not yet added are ignored here and Insert indexes them later. A duplicate
  /// parameter id throws before anything is added.
  /// </summary>
  private void ComponentParameterAddedHandler(object sender, ParameterEventArgs e)
  {
    if (_primaryTable.Contains(e.Component.InstanceId))
    {
      if (_subsidiaryTable.Contains(e.Parameter.InstanceId))
      {
        throw new InvalidOperationException(
          $"The {e.Parameter.Kind} parameter '{e.Parameter.DisplayName}' which was " +
          $"added to component '{e.Component.Nomen.Name}' has a non-unique ID.");
      }

      _subsidiaryTable.Add(e.Parameter);
      AddSubObjectHandlers(e.Parameter);
    }

    // The display cache is cleared even when nothing was indexed.
    ClearDisplayCaches();
  }

  /// <summary>
  /// Unlike the added handler, removal is not gated on the component being in the primary table.
  /// </summary>
  private void ComponentParameterRemovedHandler(object sender, ParameterEventArgs e)
  {
    _subsidiaryTable.Remove(e.Parameter.InstanceId);
    RemoveObjectHandlers(e.Parameter);

    ClearDisplayCaches();
  }

  #endregion

  #region counters

  /// <summary>
  /// Counts top-level groups and objects only; pins and sub-objects are excluded, so Absorb treats
  /// a list that holds only pins as empty.
  /// </summary>
  public int Count => _groups.Count + _objects.Count;

  public int PinCount => _pins.Count;

  /// <summary>
  /// Counts cancelled, expired and faulted top-level objects, whereas ExpiredObjects yields only
  /// the expired and cancelled ones.
  /// </summary>
  public int ExpiredCount
  {
    get
    {
      var active = _objects;
      var count = 0;
      for (var i = 0; i < active.Count; i++)
      {
        var obj = active[i];
        if (obj.Phase == Phase.Cancelled) count++;
        else if (obj.Phase == Phase.Expired) count++;
        else if (obj.Phase == Phase.Faulted) count++;
      }

      return count;
    }
  }

  /// <summary>
  /// Walks groups and objects, so selected groups are counted too; cost is linear in Count.
  /// </summary>
  public int SelectedCount
  {
    get
    {
      var count = 0;
      foreach (var obj in Forwards)
        if (obj.Selected)
          count++;
      return count;
    }
  }

  #endregion

  #region organisation

  /// <summary>
  /// A new Connectivity is built over the document on every read.
  /// </summary>
  public Connectivity Connectivity => new Connectivity(_document);

  /// <summary> Enumerates all groups, starting with the first (or with the last if reversed). </summary>
  internal IEnumerable<IDocumentObject> ObjectsBelowWires(bool reversed)
  {
    var groups = _groups;
    if (reversed)
      for (var g = groups.Count - 1; g >= 0; g--)
        yield return groups[g];
    else
      for (var g = 0; g < groups.Count; g++)
        yield return groups[g];
  }

  /// <summary> Enumerates all non-group objects, starting with the first (or with the last if reversed). </summary>
  internal IEnumerable<IDocumentObject> ObjectsAboveWires(bool reversed)
  {
    var objects = _objects;
    if (reversed)
      for (var i = objects.Count - 1; i >= 0; i--)
        yield return objects[i];
    else
      for (var i = 0; i < objects.Count; i++)
        yield return objects[i];
  }


  /// <summary>
  /// Yields from a copy of the pin list, so pins added or removed during the enumeration do not
  /// affect it.
  /// </summary>
  public IEnumerable<IPin> Pins
  {
    get
    {
      var pins = _pins;
      for (var p = 0; p < pins.Count; p++)
        yield return pins[p];
    }
  }

  /// <summary> Enumerates all groups first, then all objects. </summary>
  public IEnumerable<IDocumentObject> Forwards
  {
    get
    {
      var groups = _groups;
      var objects = _objects;
      for (var i = 0; i < groups.Count; i++)
        yield return groups[i];
      for (var i = 0; i < objects.Count; i++)
        yield return objects[i];
    }
  }

  /// <summary> Enumerates all non-group objects backwards (from last element to first), then all groups backwards too. </summary>
  public IEnumerable<IDocumentObject> Backwards
  {
    get
    {
      var groups = _groups;
      var objects = _objects;
      for (var i = objects.Count - 1; i >= 0; i--)
        yield return objects[i];
      for (var i = groups.Count - 1; i >= 0; i--)
        yield return groups[i];
    }
  }

  /// <summary>
  /// Enumerates all groups and objects and their containing components. The objects are enumerated in 'forward' order.
  /// </summary>
  public IEnumerable<IDocumentObject> PrimaryAndSecondary
  {
    get
    {
      var groups = _groups;
      var objects = _objects;
      for (var g = 0; g < groups.Count; g++)
        yield return groups[g];

      // Groups are yielded as themselves only; each non-group object contributes its EntireFamily,
      // which contains the object itself as well as its sub-objects.
      for (var i = 0; i < objects.Count; i++)
      foreach (var d in objects[i].EntireFamily)
        yield return d;
    }
  }

  /// <summary>
  /// Groups and timers come from their dedicated lists, chosen by exact type match. Any other T,
  /// including IDocumentObject itself, is filtered from the non-group objects only, so groups never
  /// appear in that branch.
  /// </summary>
  public IEnumerable<T> ForwardsOfT<T>()
  {
    if (typeof(T) == typeof(GroupObject))
    {
      var groups = _groups;
      for (var g = 0; g < groups.Count; g++)
        yield return (T)(object)groups[g];
    }
    else if (typeof(T) == typeof(TimerObject))
    {
      var timers = _timers;
      for (var g = 0; g < timers.Count; g++)
        yield return (T)(object)timers[g];
    }
    else
    {
      var objects = _objects;
      foreach (var item in objects)
      {
        if (item is T item_T)
          yield return item_T;
      }
    }
  }

  public IEnumerable<GroupObject> Groups => _groups;

  /// <summary>
  /// Foreground objects come before background groups, each walked from last to first; ResolvePick
  /// tests hits in this same order.
  /// </summary>
  public IEnumerable<IDocumentObject> ObjectsByDrawOrder(bool includeForeground, bool includeBackground)
  {
    if (includeForeground)
    {
      foreach (var obj in ObjectsByDrawOrder(ObjectsAboveWires(true)))
        yield return obj;
    }

    if (includeBackground)
    {
      foreach (var obj in ObjectsByDrawOrder(ObjectsBelowWires(true)))
        yield return obj;
    }
  }


  /// <summary>
  /// A pin whose target is present is skipped at its own place in the list and yielded next to its
  /// cushion instead: the cushion's pins above, then the cushion, then the pins below. A pin whose
  /// target cannot be found is yielded like an ordinary object.
  /// </summary>
  private IEnumerable<IDocumentObject> ObjectsByDrawOrder(IEnumerable<IDocumentObject> objects)
  {
    foreach (var obj in objects)
    {
      if (obj is not IPin pin || Find(pin.PinningTarget) == null)
      {
        if (obj is IPinCushion cushion)
        {
          foreach (var p in cushion.Pins.Above)
            yield return (IDocumentObject)p;

          yield return obj;

          foreach (var p in cushion.Pins.Below)
            yield return (IDocumentObject)p;
        }
        else
          yield return obj;
      }
    }
  }

  /// <summary>
  /// Top-level objects whose phase is anything but Irrelevant; sub-objects are not visited.
  /// </summary>
  public IEnumerable<IDocumentObject> ActiveObjects
  {
    get
    {
      var objects = _objects;
      foreach (var item in objects)
        if (item.Phase != Phase.Irrelevant)
          yield return item;
    }
  }

  public IEnumerable<IDocumentObject> ExpiredObjects
  {
    get
    {
      var objects = _objects;
      foreach (var item in objects)
        if (item.Phase == Phase.Expired || item.Phase == Phase.Cancelled)
          yield return item;
    }
  }

  #endregion

  #region attributes

  /// <summary>
  /// Attributes in Backwards order (objects last to first, then groups), so the most recent objects
  /// come first.
  /// </summary>
  public IEnumerable<IAttributes> Attributes
  {
    get
    {
      foreach (var item in Backwards)
        yield return item.Attributes;
    }
  }

  /// <summary>
  /// Includes the attributes of sub-objects such as parameters, which FindByInlet and FindByOutlet
  /// need for grip positions.
  /// </summary>
  public IEnumerable<IAttributes> AllAttributes
  {
    get
    {
      foreach (var obj in PrimaryAndSecondary)
        yield return obj.Attributes;
    }
  }

  /// <summary>
  /// Returns RectangleF.Empty when there are no objects; the first box seeds the result so the
  /// empty start value never takes part in a union.
  /// </summary>
  public RectangleF AttributeBounds
  {
    get
    {
      var bounds = RectangleF.Empty;
      foreach (var attr in Attributes)
      {
        var box = attr.Bounds;
        if (bounds.IsEmpty) bounds = box;
        else bounds.Union(box);
      }

      return bounds;
    }
  }

  /// <summary>
  /// Grows from an empty rectangle by each object's pivot point, so only pivots, not full boxes,
  /// set the extent.
  /// </summary>
  public RectangleF PivotBounds
  {
    get
    {
      var bounds = RectangleF.Empty;
      foreach (var attr in Attributes)
        bounds = bounds.Grow(attr.Pivot);

      return bounds;
    }
  }

  public IEnumerable<IDocumentObject> SelectedObjects
  {
    get
    {
      foreach (var obj in Forwards)
        if (obj.Selected)
          yield return obj;
    }
  }

  public IEnumerable<IDocumentObject> UnselectedObjects
  {
    get
    {
      foreach (var obj in Forwards)
        if (!obj.Selected)
          yield return obj;
    }
  }

  /// <summary>
  /// Top-level non-group objects whose activity is not Disabled; groups are in neither
  /// EnabledObjects nor DisabledObjects.
  /// </summary>
  public IEnumerable<IDocumentObject> EnabledObjects
  {
    get
    {
      var objects = _objects;
      foreach (var obj in objects)
        if (obj.Activity != ObjectActivity.Disabled)
          yield return obj;
    }
  }

  public IEnumerable<IDocumentObject> DisabledObjects
  {
    get
    {
      var objects = _objects;
      foreach (var obj in objects)
        if (obj.Activity == ObjectActivity.Disabled)
          yield return obj;
    }
  }

  #endregion

  #region wires

  /// <summary>
  /// Each wire is reported once, from its target side: every parameter among top objects and their
  /// members yields one WireEnds per source id in its inputs.
  /// </summary>
  public IEnumerable<WireEnds> AllWires
  {
    get
    {
      foreach (var obj in PrimaryAndSecondary)
      {
        if (obj is IParameter targetVersion)
        {
          var targetId = targetVersion.InstanceId;
          foreach (var sourceId in targetVersion.Inputs.Forwards)
            yield return new WireEnds(sourceId, targetId);
        }
      }
    }
  }

  /// <summary>
  /// Copies the set so callers, such as PickSelectDeselectAll, can change the selection while
  /// iterating the result.
  /// </summary>
  public IEnumerable<WireEnds> SelectedWires => _wireSelection.ToArray();

  public IEnumerable<GroupObject> ContainingGroups(Guid objectId)
  {
    var groups = _groups;
    foreach (var group in groups)
      if (group.IsContent(objectId)) yield return group;
  }

  #endregion

  #region metadata

  /// <summary>
  /// Lazily yields each metadata name once across all twigs of every relevant top-level object's
  /// data tree; trees and twigs with a zero meta count are skipped before their items are visited.
  /// Unlike MetaNamesAndValues, sub-objects such as component outputs are not visited.
  /// </summary>
  public IEnumerable<MetaName> MetaNames()
  {
    var filter = new HashSet<MetaName>();
    var objects = ActiveObjects;
    foreach (var obj in objects)
    {
      var tree = obj.State?.Data?.Tree();
      if (tree == null || tree.MetaCount == 0)
        continue;

      foreach (var branch in tree.AllTwigs)
      {
        if (branch.MetaCount == 0)
          continue;

        foreach (var pear in branch.NonNullPears)
        {
          if (!Pear.HasMeta(pear))
            continue;
          foreach (var key in pear.Meta.Names())
            if (filter.Add(key))
              yield return key;
        }
      }
    }
  }

  /// <summary>
  /// Builds, for each metadata name, the set of formatted values found on relevant ActiveObject
  /// instances among top objects and their members.
  /// </summary>
  public Dictionary<MetaName, HashSet<string>> MetaNamesAndValues()
  {
    var dic = new Dictionary<MetaName, HashSet<string>>();
    var objects = PrimaryAndSecondary;
    foreach (var obj in objects)
    {
      if (obj is not ActiveObject) continue;
      if (obj.Phase == Phase.Irrelevant) continue;

      var tree = obj.State?.Data?.Tree();
      if (tree == null || tree.MetaCount == 0)
        continue;

      foreach (var branch in tree.AllTwigs)
      {
        if (branch.MetaCount == 0)
          continue;

        foreach (var pear in branch.NonNullPears)
        {
          if (!Pear.HasMeta(pear))
            continue;
          foreach (var key in pear.Meta.Names())
          {
            // Values are compared by their formatted text, so two values that format the same are
            // kept once.
            var fval = MetaValue.FormatValue(pear.Meta[key].InternalData);
            if (dic.TryGetValue(key, out var list)) list.Add(fval);
            else dic.Add(key, new HashSet<string> { fval });
          }
        }
      }
    }

    return dic;
  }

  /// <summary>
  /// Replaces each value set with CompactValues; iterating a copy of the pairs lets the dictionary
  /// be written inside the loop.
  /// </summary>
  public void CompactMetadataDictionary(Dictionary<MetaName, HashSet<string>> dic)
  {
    if (dic == null)
      return;
    foreach (var pair in dic.ToArray())
    {
      dic[pair.Key] = CompactValues(pair.Value);
    }
  }

  /// <summary>
  /// Collapses a set of short values into one display string. Sets with fewer than three entries,
  /// any value containing a comma or period, or a total length above 200 characters are returned
  /// unchanged. Example: {"c", "a", "b"} has total length 3 and no separators, so it becomes the
  /// single entry "(a, b, c)".
  /// </summary>
  private static HashSet<string> CompactValues(HashSet<string> values)
  {
    if (values.Count < 3)
      return values;

    var len = 0;
    var fail = false;
    foreach (var data in values)
    {
      len += data.Length;
      // Stops once the running length passes 200, so later values are not checked for separators;
      // the length test below then returns the set unchanged anyway.
      if (len > 200)
        break;

      if (data.Contains(','))
      {
        fail = true;
        break;
      }

      if (data.Contains('.'))
      {
        fail = true;
        break;
      }
    }

    if (fail)
      return values;

    if (len > 200)
      return values;

    var lines = values.ToArray();
    lines = Prose.SortAlphaNumeric(lines, StringComparison.OrdinalIgnoreCase);

    var combo = "(" + String.Join(", ", lines) + ")";
    return new HashSet<string>(new[] { combo });
  }

  /// <summary>
  /// Feeds the metadata of every non-null item to the summary, keyed by the owning object's id.
  /// Parameters of a ModularComponent are skipped while that component hides them, and cancellation
  /// stops the scan between objects and is also passed to Absorb.
  /// </summary>
  public MetaDataSummary MetaDataSummaries(CancellationToken token)
  {
    var summary = new MetaDataSummary();
    var objects = PrimaryAndSecondary;
    foreach (var obj in objects)
    {
      if (obj is not ActiveObject) continue;
      if (obj.Phase == Phase.Irrelevant) continue;
      if (token.IsCancellationRequested)
        break;

      if (obj is IParameter parameter)
      {
        var owner = parameter.FoundingObject as ModularComponent;
        if (owner != null)
        {
          if (parameter.Kind == Kind.Input && !owner.ModularInputs.IsVisible(owner.Parameters.IndexOfInput(parameter)))
            continue;
          if (parameter.Kind == Kind.Output && !owner.ModularOutputs.IsVisible(owner.Parameters.IndexOfOutput(parameter)))
            continue;
        }
      }

      var tree = obj.State?.Data?.Tree();
      if (tree == null || tree.MetaCount == 0)
        continue;

      foreach (var pear in tree.NonNullPears)
        summary.Absorb(obj.InstanceId, pear.Meta, token);
    }

    return summary;
  }

  #endregion

  #region global

  /// <summary>
  /// Returns a set, so a pin type supported by several cushions appears once.
  /// </summary>
  public IEnumerable<Guid> SupportedPins
  {
    get
    {
      var objects = _objects;
      var supp = new HashSet<Guid>();
      foreach (var obj in objects)
      {
        if (obj is IPinCushion cushion)
        {
          foreach (var pin in cushion.SupportedPins)
            supp.Add(pin);
        }
      }

      return supp;
    }
  }

  #endregion

  #region computing

  /// <summary>
  /// Pairs each object that needs computing with a flag. Three entries per top object is only the
  /// initial capacity; an empty document returns the shared empty array without logging.
  /// </summary>
  internal (IDocumentObject, bool)[] ComputableObjects
  {
    get
    {
      var objects = _objects;
      if (objects.Count == 0)
        return Array.Empty<(IDocumentObject, bool)>();

      var list = new List<(IDocumentObject obj, bool output)>(objects.Count * 3);
      foreach (var obj in objects)
        ComputableSubObjects(obj, list);
      Logger.Add(Level.Info, $"{list.Count} computable objects found.");
      return list.ToArray();
    }
  }

  /// <summary>
  /// A top object that is not itself computable contributes nothing, even if some of its members
  /// are. Plain parameters are added with the flag true; other non-component objects add each
  /// computable family member with true.
  /// </summary>
  private static void ComputableSubObjects(IDocumentObject obj, List<(IDocumentObject obj, bool output)> list)
  {
    if (!IsComputableObject(obj))
      return;

    switch (obj)
    {
      case IParameter _:
        list.Add((obj, true));
        break;

      // Computable inputs are flagged false and computable outputs true; the component itself is
      // flagged false when at least one output was added and true otherwise. Example: an expired
      // component with expired outputs o1 and o2 ends with (o1,true), (o2,true),
      // (component,false).
      case Component component:
      {
        foreach (var input in component.Parameters.Inputs)
        {
          if (IsComputableObject(input))
            list.Add((input, false));
        }

        var hasOutput = false;
        foreach (var output in component.Parameters.Outputs)
        {
          if (!IsComputableObject(output))
            continue;
          hasOutput = true;
          list.Add((output, true));
        }

        // if the component has outputs, then output branch is enough
        list.Add(hasOutput
          ? (component, false)
          : (component, true));

        break;
      }

      default:
      {
        foreach (var item in obj.EntireFamily)
        {
          if (IsComputableObject(item))
            list.Add((item, true));
        }

        break;
      }
    }
  }

  /// <summary>
  /// Cancelled, Expired, Faulted and Computing count as needing work; every other phase, including
  /// Irrelevant, does not.
  /// </summary>
  private static bool IsComputableObject(IDocumentObject obj)
  {
    switch (obj.Phase)
    {
      case Phase.Cancelled:
      case Phase.Expired:
      case Phase.Faulted:
      case Phase.Computing:
        return true;
    }

    return false;
  }

  #endregion

  #region selecting

  /// <summary>
  /// Tests the foreground layer, then the background layer, in ObjectsByDrawOrder order and returns
  /// the first hit. With includeGrips, each object's inlets and outlets are tested before its body.
  /// When recursive is set, the hit descends into the deepest child whose attributes also contain
  /// the point.
  /// </summary>
  public SelectionResult ResolvePick(PointF point, bool includeGrips, bool includeForeground, bool includeBackground, bool recursive)
  {
    var pick = new SelectionResult(_document, point);

    SelectionResult MakeRecursive(IDocumentObject obj, bool foreGround)
    {
      if (recursive)
      {
        var family = obj.ChildrenObjects;
        foreach (var member in family)
        {
          if (member.Attributes.IsCoincident(point))
            return MakeRecursive(member, foreGround);
        }
      }

      pick.SetPickedObject(obj, foreGround);
      return pick;
    }

    // The loop also runs for grip-only picks; an object body under the point then ends the search
    // with an empty pick, so grips of objects underneath are not reached.
    if (includeForeground || includeGrips)
    {
      foreach (var obj in ObjectsByDrawOrder(ObjectsAboveWires(true)))
      {
        if (includeGrips)
        {
          var grip = ResolveGripPick(point, obj);
          if (grip != null)
            return grip;
        }

        if (obj.Attributes.IsCoincident(point))
        {
          if (includeForeground)
            return MakeRecursive(obj, true);
          return pick;
        }
      }
    }

    // Background hits on groups do not return at once: overlapping groups are collected to choose
    // the innermost, while any non-group background object returns immediately.
    if (includeBackground || includeGrips)
    {
      GroupObject smallest = null;

      foreach (var obj in ObjectsByDrawOrder(ObjectsBelowWires(true)))
      {
        if (includeGrips)
        {
          var grip = ResolveGripPick(point, obj);
          if (grip != null)
            return grip;
        }
        
        if (obj.Attributes.IsCoincident(point))
        {
          if (!includeBackground) return pick;
          if (obj is GroupObject group)
          {
            if (smallest == null) smallest = group;
            else
            {
              // A later group replaces the current choice only when the current group's bounds
              // contain it. Example: a group at (0,0,100,100) then one at (10,10,20,20) leaves the
              // smaller one chosen; two partly overlapping groups keep the first found.
              var ra = smallest.Attributes.Bounds;
              var rb = group.Attributes.Bounds;
              if (ra.Contains(rb)) smallest = group;
            }
          }
          else
            return MakeRecursive(obj, false);
        }
      }

      if (smallest != null)
        return MakeRecursive(smallest, false);
    }

    return pick;
  }

  /// <summary>
  /// Uses the tight radii, inner 6 and outer 10. A point on the open side of a grip (left of or
  /// level with an inlet, right of or level with an outlet) is accepted within 10 units, from the
  /// other side only within 6; e.g. a point 8 units left of an inlet hits, 8 units right of it does
  /// not. The first family member in order wins, inlets before outlets.
  /// </summary>
  private SelectionResult ResolveGripPick(PointF point, IDocumentObject obj)
  {
    var (inner, outer) = GripSearchTight();
    bool WithinInletRange(PointF grip)
    {
      var d = grip.Distance(point);
      if (point.X <= grip.X)
        return d <= outer;
      return d <= inner;
    }
    bool WithinOutletRange(PointF grip)
    {
      var d = grip.Distance(point);
      if (point.X >= grip.X)
        return d <= outer;
      return d <= inner;
    }
    var family = obj.EntireFamily;
    foreach (var member in family)
    {
      if (member.Attributes is IParameterAttributes parameter)
      {
        if (parameter.HasInlet)
        {
          if (!parameter.Bounds.IsEmpty && WithinInletRange(parameter.Inlet))
          {
            var result = new SelectionResult(_document, point);
            result.SetPickedInlet((IParameter)member);
            return result;
          }
        }
        if (parameter.HasOutlet)
        {
          if (!parameter.Bounds.IsEmpty && WithinOutletRange(parameter.Outlet))
          {
            var result = new SelectionResult(_document, point);
            result.SetPickedOutlet((IParameter)member);
            return result;
          }
        }
      }
    }
    return null;
  }

  /// <summary>
  /// Applies a resolved pick to the selection according to mode; Pick.None only matters for
  /// Promote, where clicking empty canvas deselects everything. Changes are made as calls on the
  /// SelectionResult, which is returned.
  /// </summary>
  internal SelectionResult PickSelect(SelectionResult pick, SelectionMode mode)
  {
    switch (pick.Kind)
    {
      case Pick.None:
        if (mode == SelectionMode.Promote)
          PickSelectDeselectAll(pick);
        break;

      case Pick.BackgroundObject:
      case Pick.ForegroundObject:

        switch (mode)
        {
          case SelectionMode.Promote: PickSelectObjectPromote(pick); break;
          case SelectionMode.Include: PickSelectObjectInclude(pick); break;
          case SelectionMode.Exclude: PickSelectObjectExclude(pick); break;
          case SelectionMode.Inverse: PickSelectObjectInverse(pick); break;
        }

        break;

      case Pick.Wire:

        switch (mode)
        {
          case SelectionMode.Promote: PickSelectWirePromote(pick); break;
          case SelectionMode.Include: PickSelectWireInclude(pick); break;
          case SelectionMode.Exclude: PickSelectWireExclude(pick); break;
          case SelectionMode.Inverse: PickSelectWireInverse(pick); break;
        }

        break;
    }

    return pick;
  }

  private void PickSelectDeselectAll(SelectionResult pick)
  {
    foreach (var obj in SelectedObjects)
      pick.DeselectObject(obj);
    foreach (var wire in SelectedWires)
      pick.DeselectWire(wire);
  }

  /// <summary>
  /// Promote on an already selected object does nothing, so clicking one member of a
  /// multi-selection keeps the whole selection; otherwise everything else is deselected first.
  /// </summary>
  private void PickSelectObjectPromote(SelectionResult pick)
  {
    var obj = Find(pick.ObjectUnderPick);
    if (obj == null)
      return;

    if (obj.Selected)
      return;

    PickSelectDeselectAll(pick);
    pick.SelectObject(obj);
  }

  private void PickSelectObjectInclude(SelectionResult pick)
  {
    var obj = Find(pick.ObjectUnderPick);
    if (obj != null)
      pick.SelectObject(obj);
  }

  private void PickSelectObjectExclude(SelectionResult pick)
  {
    var obj = Find(pick.ObjectUnderPick);
    if (obj != null)
      pick.DeselectObject(obj);
  }

  private void PickSelectObjectInverse(SelectionResult pick)
  {
    var obj = Find(pick.ObjectUnderPick);
    if (obj != null)
    {
      if (obj.Selected)
        pick.DeselectObject(obj);
      else
        pick.SelectObject(obj);
    }
  }

  /// <summary>
  /// Same rule as object promotion: clicking an already selected wire keeps the current selection.
  /// </summary>
  private void PickSelectWirePromote(SelectionResult pick)
  {
    if (IsWireSelected(pick.WireUnderPick))
      return;

    PickSelectDeselectAll(pick);
    pick.SelectWire(pick.WireUnderPick);
  }

  private void PickSelectWireInclude(SelectionResult pick)
  {
    pick.SelectWire(pick.WireUnderPick);
  }

  private void PickSelectWireExclude(SelectionResult pick)
  {
    pick.DeselectWire(pick.WireUnderPick);
  }

  private void PickSelectWireInverse(SelectionResult pick)
  {
    if (IsWireSelected(pick.WireUnderPick))
      pick.DeselectWire(pick.WireUnderPick);
    else
      pick.SelectWire(pick.WireUnderPick);
  }

  /// <summary>
  /// Each candidate gets a decision per mode: Promote selects those inside the window and deselects
  /// the rest, Include and Exclude only touch those inside, and Inverse toggles those inside from
  /// their current state. Foreground objects, background groups and wires are processed in that
  /// order; an empty window returns a result with no changes.
  /// </summary>
  public SelectionResult WindowSelect(WindowSelection window, SelectionMode mode, bool considerForeground = true, bool considerBackground = true, bool considerWires = true)
  {
    var pick = new SelectionResult(_document, null);

    void WindowSelectObject(IDocumentObject list_object)
    {
      var within = window.Selects(list_object.Attributes.Bounds, 0.5f);
      switch (mode)
      {
        case SelectionMode.Promote:
          if (within) pick.SelectObject(list_object);
          else pick.DeselectObject(list_object);
          break;

        case SelectionMode.Include:
          if (within) pick.SelectObject(list_object);
          break;

        case SelectionMode.Exclude:
          if (within) pick.DeselectObject(list_object);
          break;

        case SelectionMode.Inverse:
          if (within)
          {
            if (list_object.Selected) pick.DeselectObject(list_object);
            else pick.SelectObject(list_object);
          }

          break;
      }
    }

    if (window.IsEmpty)
      return pick;

    if (considerForeground)
    {
      foreach (var obj in ObjectsAboveWires(false))
        WindowSelectObject(obj);
    }

    if (considerBackground)
    {
      foreach (var obj in ObjectsBelowWires(false))
        WindowSelectObject(obj);
    }

    if (considerWires)
    {
      // Wire shapes are built from the current attributes of both end parameters; a wire whose
      // source or target cannot be found is always deselected.
      foreach (var wire in AllWires)
      {
        var source = FindParameter(wire.Source);
        var target = FindParameter(wire.Target);
        if (source == null || target == null)
        {
          pick.DeselectWire(wire);
          continue;
        }

        var sourceAttr = (IParameterAttributes)source.Attributes;
        var targetAttr = (IParameterAttributes)target.Attributes;
        var shape = WireShape.Create(sourceAttr, targetAttr);
        var within = window.Selects(shape, 2f);
        switch (mode)
        {
          case SelectionMode.Promote:
            if (within) pick.SelectWire(wire);
            else pick.DeselectWire(wire);
            break;

          case SelectionMode.Include:
            if (within) pick.SelectWire(wire);
            break;

          case SelectionMode.Exclude:
            if (within) pick.DeselectWire(wire);
            break;

          case SelectionMode.Inverse:
            if (within)
            {
              if (IsWireSelected(wire)) pick.DeselectWire(wire);
              else pick.SelectWire(wire);
            }

            break;
        }
      }
    }

    return pick;
  }

  public bool IsWireSelected(Guid source, Guid target) => IsWireSelected(new WireEnds(source, target));

  /// <summary>
  /// The count test skips hashing when nothing is selected.
  /// </summary>
  public bool IsWireSelected(WireEnds wire) =>
    _wireSelection.Count != 0 && _wireSelection.Contains(wire);

  public bool SelectWire(Guid source, Guid target) => SelectWire(new WireEnds(source, target));

  /// <summary>
  /// Returns true when the wire is already selected or was added, false when its target parameter
  /// is missing or does not list the source among its inputs.
  /// </summary>
  public bool SelectWire(WireEnds wire)
  {
    lock (_lock)
    {
      if (_wireSelection.Contains(wire))
        return true;

      var targetVersion = FindParameter(wire.Target);
      if (targetVersion == null)
        return false;

      if (targetVersion.Inputs.IndexOf(wire.Source) < 0)
        return false;

      _wireSelection.Add(wire);
      return true;
    }
  }

  public bool DeselectWire(Guid source, Guid target) => DeselectWire(new WireEnds(source, target));

  /// <summary>
  /// Returns whether the wire was selected.
  /// </summary>
  public bool DeselectWire(WireEnds wire)
  {
    lock (_lock)
      return _wireSelection.Remove(wire);
  }

  public void DeselectAllWires()
  {
    lock (_lock)
      _wireSelection.Clear();
  }

  public int SelectedWireCount => _wireSelection.Count;

  #endregion

  #region adding

  /// <summary> Removes all objects from this collection and disposes them. </summary>
  internal void Clear()
  {
    // Fields are swapped to empty lists before the old objects are detached, so anything reading
    // the lists during teardown sees an empty document.
    lock (_lock)
    {
      // Keep a copy of the original lists.
      var olds_pin = _pins;
      var olds_gps = _groups;
      var olds_obj = _objects;

      // Transfer empty lists to the list
      _pins = System.Collections.Immutable.ImmutableList<IPin>.Empty;
      _groups = System.Collections.Immutable.ImmutableList<GroupObject>.Empty;
      _objects = System.Collections.Immutable.ImmutableList<IDocumentObject>.Empty;
      _timers = System.Collections.Immutable.ImmutableList<TimerObject>.Empty;

      // The display cache is dropped so the next DisplayableObjects call rebuilds it from the
      // empty list.
      _displayObjects = null;

      // Clear lookup tables
      _primaryTable.Clear();
      _subsidiaryTable.Clear();

      // Ensure that all objects are unhinged from this document
      for (var i = 0; i < olds_pin.Count; i++)
      {
        // Pins only have their document reference cleared; this list never hooked handlers onto
        // them.
        if (olds_pin[i] is IDocumentObject obj)
        {
          if (olds_pin[i].Document == _document)
            obj.Document = null;
        }
      }

      for (var i = 0; i < olds_gps.Count; i++)
      {
        // Groups are unhooked and detached but not disposed.
        RemoveObjectHandlers(olds_gps[i]);

        if (olds_gps[i].Document == _document)
          olds_gps[i].Document = null;
      }

      for (var i = 0; i < olds_obj.Count; i++)
      {
        foreach (var item in olds_obj[i].EntireFamily)
          RemoveObjectHandlers(item);

        // An object is disposed and detached only while it still points at this document, so
        // objects already moved into another list by Absorb keep their new owner. Handlers are
        // removed from every family member regardless.
        if (olds_obj[i].Document == _document && olds_obj[i] is IDisposable disposable)
          disposable.Dispose();

        if (olds_obj[i].Document == _document)
          olds_obj[i].Document = null;
      }
    }

    // Ensure memory is cleaned up
    GC.Collect(2, GCCollectionMode.Forced);
  }

  /// <summary>
  /// Recreates both tables from the current lists: groups and top objects go to the primary table,
  /// every other family member to the subsidiary table. ChangeAllIds calls it after ids change in
  /// bulk.
  /// </summary>
  private void RebuildLookupTables()
  {
    lock (_lock)
    {
      _primaryTable.Clear();
      _subsidiaryTable.Clear();

      var groups = _groups;
      var objects = _objects;

      foreach (var item in groups)
        _primaryTable.Add(item);
      foreach (var obj in objects)
      {
        _primaryTable.Add(obj);
        foreach (var sub in obj.EntireFamily)
        {
          if (sub == obj)
            continue;
          _subsidiaryTable.Add(sub);
        }
      }
    }
  }

  public bool Add(IDocumentObject obj)
    => Add(obj, null);
  public bool Add(IDocumentObject obj, Dictionary<Guid, Guid> idMap)
    => Insert(obj, int.MaxValue, idMap);

  public bool Add(IDocumentObject obj, PointF location)
    => Add(obj, location, null);
  /// <summary>
  /// Lays the object out with the default shape so its bounds are known, then moves it so its
  /// centre lands on location; e.g. bounds centred at (50,20) and location (100,100) give a move of
  /// (50,80).
  /// </summary>
  public bool Add(IDocumentObject obj, PointF location, Dictionary<Guid, Guid> idMap)
  {
    obj.Attributes.Layout(UI.Skinning.Shape.Default);
    var boounds = obj.Attributes.Bounds;
    var dx = location.X - boounds.MiddleX;
    var dy = location.Y - boounds.MiddleY;
    obj.Attributes.Move(dx, dy);
    return Add(obj, idMap);
  }

  /// <summary>
  /// All Add overloads end here with int.MaxValue, so objects are appended and groups go to the
  /// highest position SolveGroupStackIndex allows. Only objects without a parent may be added.
  /// </summary>
  private bool Insert(IDocumentObject obj, int index, Dictionary<Guid, Guid> idMap)
  {
    if (obj == null) throw new ArgumentNullException(nameof(obj));

    if (obj.ParentObject != null)
      throw new LoggedException("ObjectList.Insert", "Only top-level objects can be added to a document");

    // With an id map, every family member gets a fresh InstanceId before the duplicate check, and
    // old-to-new pairs are recorded so the caller can rewire references, e.g. through ApplyIdMap.
    // Dictionary.Add throws if the map already holds one of the old ids.
    if (idMap != null)
    {
      // overwrite the instance ID
      foreach (var x in obj.EntireFamily)
      {
        var oldId = x.InstanceId;
        var newId = Guid.NewGuid();
        x.InstanceId = newId;
        idMap.Add(oldId, newId);
      }
    }

    lock (_lock)
    {
      // Rejects an object whose top-level id is already indexed at either level.
      if (_primaryTable.Contains(obj.InstanceId) || _subsidiaryTable.Contains(obj.InstanceId))
        throw new LoggedException("ObjectList.Insert", $"An object InstanceId can only occur once within one document.");

      if (obj.Attributes == null)
        throw new LoggedException("ObjectList.Insert", $"Object has no attributes.");

      // The checks run before any registration, so a rejected object is not hooked or indexed,
      // though ids remapped above stay changed.
      foreach (var sub in obj.EntireFamily)
      {
        if (sub.Document != null)
          throw new LoggedException("ObjectList.Insert", "An object which already belongs to a document cannot be added to another.");
      }

      Logger.Add(Level.Object, $"Adding a new '{obj.Nomen.Name}' to document.");
      // Each family member is stamped with the document, hooked and indexed; the top object gets
      // the extra top-level handlers and goes into the primary table.
      foreach (var item in obj.EntireFamily)
      {
        item.Document = _document;
        if (item == obj)
        {
          AddTopObjectHandlers(obj);
          _primaryTable.Add(obj);
        }
        else
        {
          AddSubObjectHandlers(item);
          _subsidiaryTable.Add(item);
        }
      }

      if (obj is GroupObject group)
      {
        // Groups never enter the display cache; their insertion index is limited by
        // SolveGroupStackIndex.
        _groups = _groups.Insert(index.Clip(0, SolveGroupStackIndex(group)), group);
      }
      else
      {
        _objects = _objects.Insert(index.Clip(0, _objects.Count), obj);

        if (obj is TimerObject timer)
          _timers = _timers.Add(timer);

        // Only appended when the cache already exists; otherwise it is built later from the list.
        AddToDisplayCache(obj);
      }

      // ObjectAdded is raised while the lock is still held.
      ObjectAdded?.Invoke(this, new AfterAddObjectEventArgs(obj, _document));
      Logger.Add(Level.Info, $"Object '{obj.Nomen.Name}' successfully added to document.");
    }
    return true;
  }

  /// <summary>
  /// Returns the position of the first existing group that the new group contains, or the group
  /// count when it contains none, so the new group is placed before any group inside it. Example:
  /// groups [A, B, C] and a new group containing C give 2.
  /// </summary>
  private int SolveGroupStackIndex(GroupObject group)
  {
    for (var i = 0; i < _groups.Count; i++)
    {
      if (group.IsContent(_groups[i].InstanceId))
        return i;
    }
    return _groups.Count;
  }

  /// <summary>
  /// Accepts only an unowned, unconnected parameter pin carrying at least one path of persistent
  /// data; anything else returns false without changes. An existing pin with the same PinTypeId is
  /// removed first, so each pin type appears once.
  /// </summary>
  public bool AddGlobalPin(IPin pin)
  {
    if (pin is not IParameter param)
      return false;

    if (param.Document != null)
      return false;

    if (param.Inputs.Count != 0)
      return false;

    if (param.Outputs.Count != 0)
      return false;

    if (param.PersistentDataWeak == null)
      return false;

    if (param.PersistentDataWeak.PathCount == 0)
      return false;

    param.Document = _document;
    RemoveGlobalPin(pin.PinTypeId);
    _pins = _pins.Add(pin);
    return true;
  }

  /// <summary>
  /// Expires and detaches the first pin of the given type; the new list is built from the snapshot
  /// read at the start.
  /// </summary>
  public bool RemoveGlobalPin(Guid pinType)
  {
    var pins = _pins;
    for (var i = 0; i < pins.Count; i++)
    {
      if (pins[i].PinTypeId != pinType)
        continue;
      var obj = (IDocumentObject)(IParameter)pins[i];
      obj.Expire();
      obj.Document = null;
      _pins = pins.RemoveAt(i);
      return true;
    }
    return false;
  }

  #endregion

  #region Absorb

  /// <summary>
  /// Moves every pin, group and object from other into this list and returns the number of groups
  /// and objects moved. Pins go first: each is removed from other, which detaches it so
  /// AddGlobalPin accepts it here, and a pin type already present here is not taken over. Wires are
  /// repaired only after all objects have arrived, so connections between absorbed objects resolve.
  /// </summary>
  public int Absorb(ObjectList other, bool reinstateInputs, bool reinstateOutputs, ActionList actions = null)
  {
    if (other == null || other.Count == 0)
      return 0;
    if (this == other)
      throw new ArgumentException("The 'other' list must be a different instance from 'this' list.");

    var prims = new List<IDocumentObject>();
    var subjs = new List<IDocumentObject>();
    var pins = other._pins.ToArray();
    foreach (var pin in pins)
    {
      other.RemoveGlobalPin(pin.PinTypeId);
      Transfer(pin);
    }
    foreach (var prim in other._groups)
    {
      // When an ActionList is given, each moved group and object is recorded in it as a
      // CreateObjectAction.
      actions?.Add(new CreateObjectAction(prim));
      prims.Add(prim);
      Transfer(prim);
    }
    foreach (var prim in other._objects)
    {
      actions?.Add(new CreateObjectAction(prim));
      subjs.Add(prim);
      Transfer(prim);
      AddToDisplayCache(prim);
    }

    foreach (var prim in subjs)
    {
      foreach (var subs in prim.EntireFamily)
      {
        if (subs is IParameter versionOfSubj)
        {
          RepairInputs(versionOfSubj, reinstateInputs, actions);
          RepairOutputs(versionOfSubj, reinstateOutputs, actions);
        }
      }
    }
    // Clearing other removes its handlers from the moved objects; because their Document now
    // points here, Clear neither disposes nor detaches them. The pins are then reconciled with
    // their cushions.
    other.Clear();
    RepairPins();
    return prims.Count + subjs.Count;
  }

  /// <summary>
  /// Two passes: cushions first repair their own pin lists, then each pin object is checked against
  /// its target. Every change is recorded as (method, pin id, target id) and returned.
  /// </summary>
  public (PinRepair, Guid, Guid)[] RepairPins(PinRepair repairMethods = PinRepair.Default)
  {
    var actions = new List<(PinRepair, Guid, Guid)>();
    foreach (var obj in _objects)
    {
      if (obj is IPinCushion cushion)
        cushion.Pins.Repair(repairMethods, actions);
    }

    foreach (var obj in _objects)
    {
      if (obj is IPin pin)
        RepairPin(pin, repairMethods, actions);
    }

    return actions.ToArray();
  }

  /// <summary>
  /// A pin without a target is ignored, and one already held by its cushion needs nothing. If the
  /// cushion holds another pin of this type, DivorceTakenCushions clears the target; if the slot is
  /// free, DivorceFreeCushions takes precedence over MarryFreeCushions, which pins it after the
  /// cushion's existing above pins. A missing or non-cushion target is cleared only with
  /// ForgetMissingPartners.
  /// </summary>
  private void RepairPin(IPin pin, PinRepair methods, List<(PinRepair, Guid, Guid)> actions)
  {
    if (pin.PinningTarget == Guid.Empty)
      return;

    if (pin.Document?.Objects.Find(pin.PinningTarget) is IPinCushion cushion)
    {
      if (cushion.Pins.IsPinned(pin, out _))
        return;

      if (cushion.Pins.IsPinned(pin.PinTypeId, out _))
      {
        if (methods.HasFlag(PinRepair.DivorceTakenCushions))
        {
          actions.Add((PinRepair.DivorceTakenCushions, pin.InstanceId, pin.PinningTarget));
          pin.PinningTarget = Guid.Empty;
        }
      }
      else
      {
        if (methods.HasFlag(PinRepair.DivorceFreeCushions))
        {
          actions.Add((PinRepair.DivorceFreeCushions, pin.InstanceId, pin.PinningTarget));
          pin.PinningTarget = Guid.Empty;
        }
        else if (methods.HasFlag(PinRepair.MarryFreeCushions))
        {
          actions.Add((PinRepair.MarryFreeCushions, pin.InstanceId, pin.PinningTarget));
          // The pinning call records into a new ActionList that is not kept.
          Parameters.Pins.Pin(pin, (IDocumentObject)cushion, cushion.Pins.AboveCount, new ActionList());
        }
      }
    }
    else if (methods.HasFlag(PinRepair.ForgetMissingPartners))
    {
      actions.Add((PinRepair.ForgetMissingPartners, pin.InstanceId, pin.PinningTarget));
      pin.PinningTarget = Guid.Empty;
    }
  }

  /// <summary>
  /// Registers a moved object like Insert does, but without the ownership, attribute and
  /// duplicate-id checks, and always appends, so groups are not placed by SolveGroupStackIndex. The
  /// caller updates the display cache.
  /// </summary>
  private void Transfer(IDocumentObject obj)
  {
    lock (_lock)
    {
      foreach (var item in obj.EntireFamily)
      {
        item.Document = _document;
        if (item == obj)
        {
          AddTopObjectHandlers(obj);
          _primaryTable.Add(obj);
        }
        else
        {
          AddSubObjectHandlers(item);
          _subsidiaryTable.Add(item);
        }
      }

      if (obj is GroupObject group)
      {
        _groups = _groups.Add(group);
      }
      else
      {
        _objects = _objects.Add(obj);

        if (obj is TimerObject timer)
          _timers = _timers.Add(timer);
      }
    }
  }

  /// <summary>
  /// Reconciles a parameter's input list with its sources' output lists. Ids are copied first
  /// because the list changes during the loop. A source missing from this document is dropped; one
  /// that does not list this parameter as an output is reconnected when reinstate is set and
  /// dropped otherwise.
  /// </summary>
  private void RepairInputs(IParameter parameter, bool reinstate, ActionList actions)
  {
    var connections = parameter.Inputs;
    if (connections.Count == 0)
      return;

    var ids = connections.Forwards.ToArray();
    foreach (var id in ids)
    {
      var dependency = FindParameter(id);
      if (dependency == null)
      {
        connections.Remove(id);
      }
      else if (dependency.Outputs.IndexOf(parameter.InstanceId) < 0)
      {
        if (reinstate)
          Connections.Connect(dependency, parameter, actions);
        else
          connections.Remove(id);
      }
    }
  }

  /// <summary>
  /// Mirror of RepairInputs for output ids, checking each dependent's input list.
  /// </summary>
  private void RepairOutputs(IParameter parameter, bool reinstate, ActionList actions)
  {
    var connections = parameter.Outputs;
    if (connections.Count == 0)
      return;

    var ids = connections.Forwards.ToArray();
    foreach (var id in ids)
    {
      var dependent = FindParameter(id);
      if (dependent == null)
      {
        connections.Remove(id);
      }
      else if (dependent.Inputs.IndexOf(parameter.InstanceId) < 0)
      {
        if (reinstate)
          Connections.Connect(parameter, dependent, actions);
        else
          connections.Remove(id);
      }
    }
  }

  /// <summary>
  /// A pin whose type is already present here is skipped, so the existing pin wins; otherwise
  /// AddGlobalPin applies its usual checks and may still reject it.
  /// </summary>
  private void Transfer(IPin pin)
  {
    foreach (var existent in _pins)
    {
      if (existent.PinTypeId == pin.PinTypeId)
        return;
    }
    AddGlobalPin(pin);
  }

  #endregion

  #region removing

  /// <summary>
  /// Finds the id at either level, but Remove(IDocumentObject) throws for sub-objects, so the id of
  /// a component's parameter raises InvalidOperationException rather than returning false.
  /// </summary>
  public bool Remove(Guid objectId)
  {
    var obj = Find(objectId);
    return obj != null && Remove(obj);
  }

  public bool Remove(IDocumentObject obj)
  {
    if (obj == null) throw new ArgumentNullException(nameof(obj));

    if (obj.ParentObject != null)
      throw new InvalidOperationException("Only top-level objects can be removed from a document.");

    // Matches by reference; an object not in this list yields false.
    lock (_lock)
    {
      if (obj is GroupObject)
      {
        for (var i = 0; i < _groups.Count; i++)
        {
          if (_groups[i] == obj)
            return RemoveGroupAt(i);
        }
      }
      else
      {
        for (var i = 0; i < _objects.Count; i++)
        {
          if (_objects[i] == obj)
            return RemoveObjectAt(i);
        }
      }
    }

    return false;
  }

  /// <summary>
  /// A group is removed as a single object: only its own table entry and handlers go, and it was
  /// never in the display cache.
  /// </summary>
  private bool RemoveGroupAt(int index)
  {
    if (index < 0)
      throw new IndexOutOfRangeException("Index must be equal to or larger than zero");
    if (index >= _groups.Count)
      throw new IndexOutOfRangeException("Index must be smaller than the size of this collection");

    var kill = _groups[index];
    _groups = _groups.RemoveAt(index);
    _primaryTable.Remove(kill.InstanceId);
    RemoveObjectHandlers(kill);
    kill.Document = null;

    ObjectRemoved?.Invoke(this, new AfterRemoveObjectEventArgs(kill, _document));
    return true;
  }

  /// <summary>
  /// Removes the object from the list, timers, primary table and display cache, then unhooks and
  /// detaches each family member and drops its subsidiary entry. ObjectRemoved sees the object
  /// already detached.
  /// </summary>
  private bool RemoveObjectAt(int index)
  {
    if (index < 0)
      throw new IndexOutOfRangeException("Index must be equal to or larger than zero");
    if (index >= _objects.Count)
      throw new IndexOutOfRangeException("Index must be smaller than the size of this collection");

    var kill = _objects[index];
    _objects = _objects.RemoveAt(index);

    if (kill is TimerObject timer)
      _timers = _timers.Remove(timer);

    _primaryTable.Remove(kill.InstanceId);
    RemoveFromDisplayCache(kill);

    foreach (var item in kill.EntireFamily)
    {
      RemoveObjectHandlers(item);
      _subsidiaryTable.Remove(item.InstanceId);
      item.Document = null;
    }

    ObjectRemoved?.Invoke(this, new AfterRemoveObjectEventArgs(kill, _document));
    return true;
  }

  #endregion

  #region finding

  /// <summary>
  /// Tight radii: 6 for the closed side, 10 for the open side of a grip.
  /// </summary>
  private (float internalRadius, float externalRadius) GripSearchTight()
    => (6f, 10f);

  /// <summary>
  /// Loose radii for FindByInlet and FindByOutlet; both are 24, so the side of the grip makes no
  /// difference.
  /// </summary>
  private (float outer, float inner) GripSearchLoose() => (24f, 24f);

  /// <summary>
  /// The level selects which table is asked; an undefined enum value throws.
  /// </summary>
  public bool Contains(Guid instanceId, ObjectLevel level)
  {
    lock (_lock)
    {
      switch (level)
      {
        case ObjectLevel.None: return false;
        case ObjectLevel.Primary: return _primaryTable.Contains(instanceId);
        case ObjectLevel.Subsidiary: return _subsidiaryTable.Contains(instanceId);
        case ObjectLevel.Both: return _primaryTable.Contains(instanceId) || _subsidiaryTable.Contains(instanceId);
        default: throw new ArgumentOutOfRangeException(nameof(level), level, null);
      }
    }
  }

  /// <summary>
  /// Returns the owner of the nearest inlet within 24 units among all objects and sub-objects, or
  /// null; the closest accepted grip wins regardless of draw order.
  /// </summary>
  public IParameter FindByInlet(PointF point)
  {
    var (outer, inner) = GripSearchLoose();
    IParameter bestGrip = null;
    var minDistance = float.MaxValue;
    foreach (var item in AllAttributes)
    {
      if (item is IParameterAttributes parameter)
      {
        if (parameter.HasInlet)
        {
          var grip = parameter.Inlet;
          var distance = grip.Distance(point);
          if (distance < minDistance)
          {
            if (point.X <= grip.X && distance > inner) continue;
            if (point.X >= grip.X && distance > outer) continue;

            minDistance = distance;
            bestGrip = parameter.Owner;
          }
        }
      }
    }

    return bestGrip;
  }

  /// <summary>
  /// Same search as FindByInlet, over outlets.
  /// </summary>
  public IParameter FindByOutlet(PointF point)
  {
    var (outer, inner) = GripSearchLoose();
    IParameter bestGrip = null;
    var minDistance = float.MaxValue;
    foreach (var item in AllAttributes)
    {
      if (item is IParameterAttributes parameter)
      {
        if (parameter.HasOutlet)
        {
          var grip = parameter.Outlet;
          var distance = grip.Distance(point);
          if (distance < minDistance)
          {
            if (point.X <= grip.X && distance > outer) continue;
            if (point.X >= grip.X && distance > inner) continue;

            minDistance = distance;
            bestGrip = parameter.Owner;
          }
        }
      }
    }

    return bestGrip;
  }

  /// <summary>
  /// Returns:
  /// The parameter that requested the grip.
  /// True when 'point' is within the inlet grip of the found parameter.
  /// True when 'point' is within the outlet grip of the found parameter.
  /// </summary>
  public (IParameter parameter, bool inlet, bool outlet) FindByInletOrOutlet(PointF point)
  {
    // Walks objects from last to first with the tight radii, keeping the closest grip so far; the
    // range tests reject any grip not strictly closer than the current best. If a member's body
    // contains the point and it was not taken as a grip hit, the search ends with no result, even
    // when a grip was found earlier.
    var minDistance = float.MaxValue;
    IParameterAttributes bestParameter = null;
    var (inner, outer) = GripSearchTight();

    bool WithinInletRange(PointF grip, out float distance)
    {
      distance = grip.Distance(point);

      if (distance >= minDistance) return false;

      if (point.X <= grip.X)
        return distance <= outer;
      return distance <= inner;
    }

    bool WithinOutletRange(PointF grip, out float distance)
    {
      distance = grip.Distance(point);

      if (distance >= minDistance) return false;

      if (point.X >= grip.X)
        return distance <= outer;
      return distance <= inner;
    }

    foreach (var obj in Backwards)
    {
      foreach (var member in obj.EntireFamily)
      {
        var attributes = member.Attributes;
        if (attributes is IParameterAttributes paramAttr)
        {
          if (paramAttr.HasInlet && WithinInletRange(paramAttr.Inlet, out var dist))
          {
            minDistance = dist;
            bestParameter = paramAttr;
            continue;
          }

          if (paramAttr.HasOutlet && WithinOutletRange(paramAttr.Outlet, out dist))
          {
            minDistance = dist;
            bestParameter = paramAttr;
            continue;
          }
        }

        if (attributes.IsCoincident(point))
          return (null, false, false);
      }
    }

    if (bestParameter == null)
      return (null, false, false);

    var inlet = false;
    var outlet = false;

    // Both flags use the outer radius of 10 on either side, so inlet and outlet can both be true
    // for a parameter whose grips lie close together.
    if (bestParameter.HasInlet)
      inlet = bestParameter.Inlet.Distance(point) <= outer;
    if (bestParameter.HasOutlet)
      outlet = bestParameter.Outlet.Distance(point) <= outer;

    return (bestParameter.Owner, inlet, outlet);
  }

  /// <summary>
  /// Offers each group or object of type T to a collector built from maxResults and maxDistance,
  /// using the distance from its bounds to locus.
  /// </summary>
  public T[] FindNear<T>(PointF locus, int maxResults, float maxDistance) where T : IDocumentObject
  {
    var stack = new MinimumSearchMultiple<T>(maxResults, maxDistance);
    foreach (var item in Forwards)
    {
      if (item is T item_T)
      {
        var distance = item_T.Attributes.Bounds.DistanceTo(locus);
        stack.Consider(distance, item_T);
      }
    }
    return stack.Values.ToArray();
  }

  private sealed class CompareInstanceIds : IEqualityComparer<(Guid id, IDocumentObject obj)>
  {
    bool IEqualityComparer<(Guid id, IDocumentObject obj)>.Equals((Guid id, IDocumentObject obj) x, (Guid id, IDocumentObject obj) y)
      => x.id == y.id;

    int IEqualityComparer<(Guid id, IDocumentObject obj)>.GetHashCode((Guid id, IDocumentObject obj) obj)
      => obj.id.GetHashCode();
  }

  /// <summary>
  /// Top-level ids are checked before subsidiary ones; returns null when neither table has the id.
  /// </summary>
  public IDocumentObject Find(Guid instanceId)
  {
    if (_primaryTable.Find(instanceId, out var obj1))
      return obj1;
    if (_subsidiaryTable.Find(instanceId, out var obj2))
      return obj2;
    return null;
  }

  public IParameter FindParameter(Guid instanceId) => Find(instanceId) as IParameter;

  public Component FindComponent(Guid instanceId) => Find(instanceId) as Component;

  /// <summary>
  /// A linear scan of the groups rather than a table lookup.
  /// </summary>
  public GroupObject FindGroup(Guid instanceId)
  {
    foreach (var group in _groups)
      if (group.InstanceId == instanceId)
        return group;

    return null;
  }

  public IDocumentObject[] FindBySearch(string search, int maxResults)
  {
    return Array.Empty<IDocumentObject>();
  }

  /// <summary>
  /// Collects what the parameter depends on, depth first, in discovery order; the set of visited
  /// ids stops cycles and repeats. The starting parameter itself is only added if a cycle reaches
  /// it again.
  /// </summary>
  public IEnumerable<IDocumentObject> SearchUpstream(IParameter parameter)
  {
    var hash = new HashSet<Guid>();
    var list = new List<IDocumentObject>();
    SearchUpstream(parameter, hash, list);
    return list;
  }

  private void SearchUpstream(IDocumentObject obj, HashSet<Guid> hash, List<IDocumentObject> list)
  {
    switch (obj)
    {
      // Input and floating parameters step to their sources; output and child parameters step to
      // their parent, which is then searched as a component or family.
      case IParameter param:
      {
        switch (param.Kind)
        {
          case Kind.Input:
          case Kind.Floating:
          {
            foreach (var id in param.Inputs.Forwards)
            {
              var source = FindParameter(id);
              if (source == null)
                continue;
              if (!hash.Add(id))
                continue;
              list.Add(source);
              SearchUpstream(source, hash, list);
            }

            break;
          }

          case Kind.Child:
          case Kind.Output:
          {
            var parent = param.ParentObject;
            if (hash.Add(parent.InstanceId))
              list.Add(parent);
            SearchUpstream(parent, hash, list);
            break;
          }
        }

        break;
      }

      // A component depends on its input parameters.
      case Component comp:
      {
        foreach (var param in comp.Parameters.Inputs)
        {
          if (!hash.Add(param.InstanceId))
            continue;
          list.Add(param);
          SearchUpstream(param, hash, list);
        }

        break;
      }

      // Other objects pass through every family member.
      default:
      {
        foreach (var item in obj.EntireFamily)
        {
          if (!hash.Add(item.InstanceId))
            continue;
          list.Add(item);
          SearchUpstream(item, hash, list);
        }

        break;
      }
    }
  }

  /// <summary>
  /// Mirror of SearchUpstream: input and child parameters lead to their parent, output and floating
  /// parameters to the parameters that consume them, and components to their outputs.
  /// </summary>
  public IEnumerable<IDocumentObject> SearchDownstream(IParameter parameter)
  {
    var hash = new HashSet<Guid>();
    var list = new List<IDocumentObject>();
    SearchDownstream(parameter, hash, list);
    return list;
  }

  private void SearchDownstream(IDocumentObject obj, HashSet<Guid> hash, List<IDocumentObject> list)
  {
    switch (obj)
    {
      case IParameter param:
      {
        switch (param.Kind)
        {
          case Kind.Input:
          case Kind.Child:
          {
            var parent = param.ParentObject;
            if (hash.Add(parent.InstanceId))
              list.Add(parent);
            SearchDownstream(parent, hash, list);
            break;
          }

          case Kind.Output:
          case Kind.Floating:
          {
            foreach (var id in param.Outputs.Forwards)
            {
              var dependent = FindParameter(id);
              if (dependent == null)
                continue;
              if (!hash.Add(id))
                continue;
              list.Add(dependent);
              SearchDownstream(dependent, hash, list);
            }

            break;
          }
        }

        break;
      }

      case Component comp:
      {
        foreach (var param in comp.Parameters.Outputs)
        {
          if (!hash.Add(param.InstanceId))
            continue;
          list.Add(param);
          SearchDownstream(param, hash, list);
        }

        break;
      }

      default:
      {
        foreach (var item in obj.EntireFamily)
        {
          if (!hash.Add(item.InstanceId))
            continue;
          list.Add(item);
          SearchDownstream(item, hash, list);
        }

        break;
      }
    }
  }

  /// <summary>
  /// Finds the nearest hit along the ray among drag-aware parameters that have no inputs, are
  /// visible and enabled, and hold persistent data. A box test first rejects parameters whose drag
  /// bounds the ray misses or reaches only beyond the current maximum; each accepted hit lowers the
  /// ray's maximum, so later hits must be nearer. Cancellation returns false even if a hit was
  /// found.
  /// </summary>
  public bool ShootRay(DragRay ray, CancellationToken token, out DragHit hit)
  {
    hit = null;
    foreach (var obj in PrimaryAndSecondary)
    {
      if (obj is IDragAware dragAware)
      {
        if (obj is IParameter param)
        {
          if (token.IsCancellationRequested)
            return false;

          if (param.Inputs.Count > 0) continue;
          if (param.Display == ObjectDisplay.Hidden) continue;
          if (param.Activity == ObjectActivity.Disabled) continue;
          if (param.PersistentDataWeak == null) continue;
          if (param.PersistentDataWeak.ItemCount == 0) continue;

          var bounds = dragAware.DragBounds;
          if (bounds.IsValid)
          {
            if (!Intersection.LineBox(ray.Ray, bounds, 1.0, out var interval))
              continue;
            if (interval.Min > ray.MaximumParameter)
              continue;
          }

          if (!dragAware.HitShape(ray, out var atom))
            continue;
          if (atom == null)
            continue;
          if (atom.ParameterOnRay < 0.0 || atom.ParameterOnRay > ray.MaximumParameter)
            continue;

          hit = atom;
          ray.UpdateMaximum(atom.ParameterOnRay);
        }
      }
    }

    return hit != null;
  }

  #endregion

  #region managing ids

  /// <summary>
  /// Gives every top object, family member and group a new random id, rewrites stored references
  /// through the returned old-to-new map, and rebuilds both tables in finally so they match the
  /// objects' ids even if remapping throws. Pins keep their ids.
  /// </summary>
  public Dictionary<Guid, Guid> ChangeAllIds()
  {
    lock (_lock)
    {
      _primaryTable.Clear();
      _subsidiaryTable.Clear();
      try
      {
        var idMap = new Dictionary<Guid, Guid>();
        foreach (var obj in _objects)
        {
          foreach (var sub in obj.EntireFamily)
          {
            var oldId = sub.InstanceId;
            var newId = Guid.NewGuid();
            sub.InstanceId = newId;
            idMap.Add(oldId, newId);
          }
        }

        foreach (var group in _groups)
        {
          var oldId = group.InstanceId;
          var newId = Guid.NewGuid();
          group.InstanceId = newId;
          idMap.Add(oldId, newId);
        }

        this.ApplyIdMap(idMap);

        return idMap;
      }
      finally
      {
        RebuildLookupTables();
      }
    }
  }

  /// <summary>
  /// Applies the map to each group and top object with its family while holding the lock.
  /// </summary>
  public void ApplyIdMap(Dictionary<Guid, Guid> map)
  {
    lock (_lock)
    {
      foreach (var obj in Forwards)
        ApplyIdMap(obj, map);
    }
  }

  /// <summary>
  /// Rewrites id references held by an object: a component's meta mixing recipe, every family
  /// parameter's input and output lists, and any IGuidAware member.
  /// </summary>
  public static void ApplyIdMap(IDocumentObject obj, Dictionary<Guid, Guid> map)
  {
    if (obj is Component comp)
    {
      var recipe = comp.Parameters.MetaMixingRecipe;
      if (recipe != null)
        comp.Parameters.MetaMixingRecipe = recipe.ModifyIds(map);
    }

    foreach (var item in obj.EntireFamily)
    {
      if (item is IParameter param)
      {
        param.Inputs.ApplyIdMap(map);
        param.Outputs.ApplyIdMap(map);
      }

      if (item is IGuidAware haveGuids)
        haveGuids.ApplyIdMap(map);
    }
  }

  /// <summary>
  /// Expires every top-level non-group object and all its members; groups and pins are not expired.
  /// </summary>
  public void ExpireAll()
  {
    lock (_lock)
    {
      foreach (var obj in _objects)
      {
        foreach (var sub in obj.EntireFamily)
          sub.Expire();
      }
    }
  }

  #endregion

  #region Display

  /// <summary>
  /// Drops the cache so the next DisplayableObjects call rebuilds it; the parameter add and remove
  /// handlers call it too.
  /// </summary>
  [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
  public void ClearDisplayCaches()
  {
    lock (_lock)
    {
      _displayObjects = null;
    }
  }

  /// <summary>
  /// Updates the cache only when it already exists, and only with display-capable objects.
  /// </summary>
  private void AddToDisplayCache(IDocumentObject obj)
  {
    lock (_lock)
    {
      if (_displayObjects != null)
      {
        if (obj != null && obj.DisplayCapable)
          _displayObjects = _displayObjects.Append(obj);
      }
    }
  }

  /// <summary>
  /// Removing a cached display-capable object also asks the document's display to update.
  /// </summary>
  private void RemoveFromDisplayCache(IDocumentObject obj)
  {
    lock (_lock)
    {
      if (_displayObjects != null)
      {
        if (obj != null && obj.DisplayCapable)
        {
          var index = _displayObjects.FirstIndexOf(obj);
          if (index >= 0)
          {
            _displayObjects = _displayObjects.RemoveAt(index);
            _document.Display.UpdateDisplay();
          }
        }
      }
    }
  }

  /// <summary>
  /// Builds the cache on demand from display-capable top-level objects in list order; groups are
  /// not included. The field is read before the lock, so a cache present at that moment is returned
  /// without rebuilding.
  /// </summary>
  public IDocumentObject[] DisplayableObjects()
  {
    var objs = _displayObjects;
    lock (_lock)
    {
      if (objs == null)
      {
        var active = _objects;
        var list = new List<IDocumentObject>(active.Count);
        foreach (var obj in active)
        {
          if (obj.DisplayCapable)
            list.Add(obj);
        }

        objs = list.ToArray();
        _displayObjects = objs;
      }
    }

    return objs;
  }

  #endregion

  #region serialisation

  internal const string IoObjectCountKey = "No";
  internal const string IoPluginCountKey = "Np";
  internal const string IoBlobKey = "blob";
  internal const string IoObjectKey = "obj";
  internal const string IoNameKey = "name";
  internal const string IoKindKey = "kind";
  internal const string IoPluginIdKey = "pId";
  internal const string IoPluginNameKey = "pName";


  public void Store(IWriter writer)
    => Store(writer, FileContents.All);
  /// <summary>
  /// SelectedObjects takes precedence over Objects; with neither flag the chunk records a count of
  /// zero and no blobs.
  /// </summary>
  public void Store(IWriter writer, FileContents contents)
  {
    if (contents.HasFlag(FileContents.SelectedObjects))
      Store(writer, o => o.Selected);
    else if (contents.HasFlag(FileContents.Objects))
      Store(writer, o => true);
    else
      writer.Integer32(IoObjectCountKey, 0);
  }
  /// <summary>
  /// Groups are filtered before objects; pins are never stored.
  /// </summary>
  public void Store(IWriter writer, Func<IDocumentObject, bool> filter)
  {
    var list = new List<IDocumentObject>(Count);
    var groups = _groups;
    var objects = _objects;

    for (var i = 0; i < groups.Count; i++)
    {
      if (filter(groups[i]))
        list.Add(groups[i]);
    }

    for (var i = 0; i < objects.Count; i++)
    {
      if (filter(objects[i]))
        list.Add(objects[i]);
    }

    Store(writer, list);
  }

  // We have some special rules, here. Most importantly, 
  // groups must be saved before any other objects, so that we avoid root-level group objects to be added
  // while an object list is being read from chunk storage.
  //
  // The ordering (of blobs in the Ol chunk) is therefore: 
  //   All group objects come first, followed by all other objects.

  public static void Store(IWriter writer, IEnumerable<IDocumentObject> objects)
  {
    // Blob indexes run contiguously from 0: input [o1, g1, o2] writes blob 0 = g1, blob 1 = o1,
    // blob 2 = o2 and a count of 3, which ObjectListReaders uses to find them.
    var index = 0;
    var list = new List<IDocumentObject>();
    foreach (var obj in objects)
    {
      if (obj is GroupObject group)
      {
        StoreObject(writer.CreateWriter(new Name(IoBlobKey, index++)), group);
      }
      else
      {
        list.Add(obj);
      }
    }

    foreach (var item in list)
    {
      StoreObject(writer.CreateWriter(new Name(IoBlobKey, index++)), item);
    }

    writer.Integer32(IoObjectCountKey, index);
  }

  /// <summary> Stores an object to a chunk. </summary>
  private static void StoreObject(IWriter writer, IDocumentObject obj)
  {
    // A placeholder writes its original data itself when the writer is a database node; otherwise
    // it is stored like any other object.
    if (obj is IPlaceholder ph && writer is GrasshopperIO.DataBase.Node node)
    {
      ph.StoreOriginal(node);
      return;
    }

    // Besides the object, the type name, owning plugin and a readable kind and name are written;
    // e.g. a component named Area is labelled component: "Area", and an empty name becomes
    // «unnamed».
    var type = obj.GetType();
    writer.String(IoNameKey, type.FullName);
    var plugin = PluginServer.FindPluginForObject(type);
    if (plugin != null)
    {
      writer.String(IoPluginNameKey, plugin.Name);
      writer.Guid128(IoPluginIdKey, plugin.Id);
    }

    var desc = obj.DisplayName;
    if (string.IsNullOrEmpty(desc)) desc = "«unnamed»";
    else desc = "\"" + desc + "\"";

    if (type.IsKindOf(typeof(Component))) writer.String(IoKindKey, "component: " + desc);
    else if (type.IsKindOf(typeof(IParameter))) writer.String(IoKindKey, "parameter: " + desc);
    else if (type.IsKindOf(typeof(ActiveObject))) writer.String(IoKindKey, "active: " + desc);
    else if (type.IsKindOf(typeof(GroupObject))) writer.String(IoKindKey, "group: " + desc);
    else writer.String(IoKindKey, "inactive: " + desc);

    writer.Storable(IoObjectKey, obj);
  }

  /// <summary>
  /// Lists are read through Read on an existing instance; this constructor always throws.
  /// </summary>
  internal ObjectList(IReader reader)
  {
    throw new Exception("The ObjectList type must be constructed regularly. It doesn't have a deserialisation constructor.");
  }

  /// <summary>
  /// Each restored object passes through Add, so all Insert checks apply and an already-owned
  /// object or a clashing id throws.
  /// </summary>
  internal void Read(IReader reader)
  {
    foreach (var obj in ReadPureObjectList(reader))
      Add(obj);
  }

  /// <summary>
  /// A missing blob for an index is skipped instead of ending the sequence.
  /// </summary>
  internal static IEnumerable<IReader> ObjectListReaders(IReader reader)
  {
    var objectCount = reader.Integer32(IoObjectCountKey);
    for (var i = 0; i < objectCount; i++)
    {
      var child = reader.FindReader(new Name(ObjectList.IoBlobKey, i));
      if (child != null)
        yield return child;
    }
  }

  /// <summary>
  /// Yields objects lazily without adding them; a later object whose top-level id was already seen
  /// in this stream gets a fresh id.
  /// </summary>
  public static IEnumerable<IDocumentObject> ReadPureObjectList(IReader reader)
  {
    var ids = new HashSet<Guid>();
    foreach (var child in ObjectListReaders(reader))
    {
      var obj = RestoreObject(child);
      if (obj != null)
      {
        if (!ids.Add(obj.InstanceId))
          obj.InstanceId = Guid.NewGuid();
        yield return obj;
      }
    }
  }

  /// <summary>
  /// A blob that fails to read is logged and replaced by whatever Placeholder.TryCreate returns, so
  /// one broken object does not stop the rest; a value that reads but is not a document object
  /// becomes null and is skipped.
  /// </summary>
  private static IDocumentObject RestoreObject(IReader reader)
  {
    try
    {
      return reader.Storable(IoObjectKey) as IDocumentObject;
    }
    catch (Exception exception)
    {
      Logger.Add(exception, $"{nameof(IDocumentObject)} {nameof(ObjectList)}.{nameof(RestoreObject)}(IReader)");
      return Placeholder.TryCreate(reader);
    }
  }

  #endregion
}
