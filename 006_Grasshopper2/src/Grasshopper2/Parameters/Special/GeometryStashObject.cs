/*
 * Moves shapes between this parameter's data tree and the active Rhino document under a stash
 * name, in the direction set by _direction. In the store direction, Trigger converts each item of
 * the incoming tree to geometry. It then matches the result against objects already baked under
 * the same name by their (path, item, part) slot, and adds, replaces, severs or deletes objects
 * according to the overwrite mode. It also writes a per-path topology string into the document's
 * string table. In the retrieve direction, the baked objects and topology strings are read back,
 * filtered, reduced to one object per slot, assembled into a tree and kept as persistent data.
 * Messages from these actions wait in _actionMessages until the next ProcessResult attaches them
 * to the solution data.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GrasshopperIO;
using Grasshopper2.Doc.Attributes;
using Grasshopper2.Extensions;
using Grasshopper2.UI;
using Grasshopper2.UI.Icon;
using static Grasshopper2.Doc.Message;
using Message = Grasshopper2.Doc.Message;
using Grasshopper2.Eto.Drawing;
using Grasshopper2.UI.InputPanel;
using Grasshopper2.UI.Toolbar;

namespace Grasshopper2.Parameters.Special
{
  /// <summary>
  /// Stores shapes in the Rhino document, or retrieves previously stashed shapes from it.
  /// Shapes modified by the user can be replaced, severed or skipped when storing,
  /// and filtered when retrieving.
  /// </summary>
  [IoId("53da2c38-9975-4bd8-ad78-1eb89485d0cd"), Author("ObleDor")]
  public sealed class GeometryStashObject : Parameter
  {
    private static readonly Nomen _nomen =
      new Nomen("Geometry Stash", "Store shapes in the Rhino document, or retrieve previously stashed shapes.", "Params", "Util", 5, Rank.Obscure);

    #region (de)serialization

    /// <summary>
    /// User-dictionary keys that AssignStashData writes onto every stashed Rhino object; SlotPath
    /// and RetrieveShapes read them back, and StripStashKeys removes them when a shape is severed.
    /// </summary>
    internal const string StashNameKey = "GH2StashName";
    internal const string StashPathKey = "GH2StashPath";
    internal const string StashCountKey = "GH2StashCount";
    internal const string StashTypeKey = "GH2StashType";
    /// <summary>
    /// Section of the document string table that holds one topology entry per stash name;
    /// WriteTopology writes it and FindTopologies reads it.
    /// </summary>
    internal const string TopologySection = "GH2StashTopology";

    /// <summary>
    /// Stored as typed; all storing and retrieving goes through CanonicalName, which trims it.
    /// </summary>
    private string _stashName = "Shapes";
    private StashDirection _direction;
    /// <summary>
    /// Sever is the default, so without a stored value a user-modified shape is detached from the
    /// stash rather than deleted or kept in place.
    /// </summary>
    private StashOverwriteMode _overwriteMode = StashOverwriteMode.Sever;
    private StashRetrieveFilter _retrieveFilter;
    private bool _includeMetaData = true;
    private bool _restoreTree = true;
    private bool _restoreTypes = true;

    /// <summary>
    /// Messages produced by direct actions on this object, e.g. pressing the buttons in the
    /// input panel. These messages are carried on to the solution data of the next solution
    /// this object evaluates in.
    /// </summary>
    private List<Message> _actionMessages;

    /// <summary>
    /// Ten fields start at their initialisers here; the reader constructor overrides only those
    /// present in the file.
    /// </summary>
    public GeometryStashObject() : base(_nomen, Access.Tree)
    {
      // The whole tree is needed because StoreShapes walks every path and leaf index of the
      // incoming data.
      Access = Access.Tree;
      // The object must be able to run without input, because ChangeDirection removes all input
      // wires in the retrieve direction.
      Requirement = Requirement.MayBeMissing;
    }

    public GeometryStashObject(IReader reader) : base(reader)
    {
      // Each key is read only if present, so a file that lacks an entry keeps the field's
      // initialiser value, for example Sever for the overwrite mode.
      if (reader.HasItem((Name)"StashName"))
      {
        _stashName = reader.String((Name)"StashName");
      }
      if (reader.HasItem((Name)"Direction"))
      {
        // The stored integer is cast straight to the enum; Store writes it with the matching (int)
        // cast.
        _direction = (StashDirection)reader.Integer32((Name)"Direction");
      }
      if (reader.HasItem((Name)"OverwriteMode"))
      {
        _overwriteMode = (StashOverwriteMode)reader.Integer32((Name)"OverwriteMode");
      }
      if (reader.HasItem((Name)"RetrieveFilter"))
      {
        _retrieveFilter = (StashRetrieveFilter)reader.Integer32((Name)"RetrieveFilter");
      }
      if (reader.HasItem((Name)"IncludeMetaData"))
      {
        _includeMetaData = reader.Boolean((Name)"IncludeMetaData");
      }
      if (reader.HasItem((Name)"RestoreTree"))
      {
        _restoreTree = reader.Boolean((Name)"RestoreTree");
      }
      if (reader.HasItem((Name)"RestoreTypes"))
      {
        _restoreTypes = reader.Boolean((Name)"RestoreTypes");
      }
    }

    /// <summary>
    /// Writes the same seven keys that the reader constructor reads, then the base state.
    /// </summary>
    public override void Store(IWriter writer)
    {
      writer.String((Name)"StashName", _stashName);
      writer.Integer32((Name)"Direction", (int)_direction);
      writer.Integer32((Name)"OverwriteMode", (int)_overwriteMode);
      writer.Integer32((Name)"RetrieveFilter", (int)_retrieveFilter);
      writer.Boolean((Name)"IncludeMetaData", _includeMetaData);
      writer.Boolean((Name)"RestoreTree", _restoreTree);
      writer.Boolean((Name)"RestoreTypes", _restoreTypes);
      base.Store(writer);
    }
    #endregion

    public override Types.Assistant.ITypeAssistant TypeAssistantWeak => null;

    protected override Doc.IAttributes CreateAttributes()
    {
      return new GeometryStashAttributes(this);
    }

    #region properties

    public string StashName
    {
      get => _stashName;
      set
      {
        // Null becomes the empty string, so later trimming and hashing never see null.
        value = value ?? string.Empty;

        // The comparison is ordinal, so a change only in case still counts and triggers a redraw
        // even though NameToGuid hashes both spellings the same way.
        if (string.Equals(_stashName, value, System.StringComparison.Ordinal))
        {
          return;
        }

        _stashName = value;
        // Only the display expires; the stash itself changes on the next Trigger.
        ExpireDisplay();
      }
    }

    public StashDirection Direction
    {
      get => _direction;
      set
      {
        if (_direction == value)
        {
          return;
        }

        _direction = value;
        ExpireDisplay();
      }
    }

    public StashOverwriteMode OverwriteMode
    {
      get => _overwriteMode;
      set
      {
        // Assigned without a redraw or undo; SetStoringOverwriteMode supplies both when the panel
        // changes the mode.
        _overwriteMode = value;
      }
    }

    public StashRetrieveFilter RetrieveFilter
    {
      get => _retrieveFilter;
      set
      {
        if (_retrieveFilter == value)
        {
          return;
        }

        _retrieveFilter = value;
      }
    }

    public bool IncludeMetaData
    {
      get => _includeMetaData;
      set
      {
        if (_includeMetaData == value)
        {
          return;
        }

        _includeMetaData = value;
      }
    }

    public bool RestoreTree
    {
      get => _restoreTree;
      set
      {
        if (_restoreTree == value)
        {
          return;
        }

        _restoreTree = value;
      }
    }

    public bool RestoreTypes
    {
      get => _restoreTypes;
      set
      {
        if (_restoreTypes == value)
        {
          return;
        }

        _restoreTypes = value;
      }
    }

    #endregion

    /// <summary>
    /// Option changes in retrieval mode are not supposed to touch the stash, so
    /// the shapes in the document remain the way they are, and only the harvest
    /// output side needs to re-run.
    /// </summary>
    private void RefreshRetrieval()
    {
      // In the store direction these options do not affect the output, so there is nothing to
      // harvest again.
      if (_direction != StashDirection.Retrieve)
      {
        return;
      }

      var messages = new List<Message>();
      // No undo here, because the caller has already recorded one through RecordHarvestOptionUndo,
      // which in the retrieve direction includes the persistent data.
      HarvestToPersistentData(messages, recordUndo: false);
      // Kept until ProcessResult of the next solution adds these messages to its result.
      _actionMessages = messages;
      Document?.Solution.DelayedExpire(this);
    }

    /// <summary>
    /// Records an undo record for a solution-relevant option change. In
    /// harvesting direction, the persistent data is recorded as well.
    /// </summary>
    private void RecordHarvestOptionUndo(Undo.VerbNoun name, string propertyName)
    {
      var actions = new Undo.ActionList();
      // The ExpireSolution effect makes undoing the change solve again.
      actions.Add(new Undo.Actions.PropertyAction(this, propertyName, Undo.Effects.ExpireSolution));
      if (_direction == StashDirection.Retrieve)
      {
        actions.Add(new Undo.Actions.PersistentDataAction(this, default));
      }
      AddUndoRecord(new Undo.Record(name, actions.ToArray()));
    }

    public void ChangeDirection(StashDirection value)
    {
      if (_direction == value)
      {
        return;
      }

      // One action list collects the property change and every wire removal, so a single undo
      // restores both the direction and the wires.
      var actions = new Undo.ActionList();
      actions.Add(new Undo.Actions.PropertyAction(this, nameof(Direction), Undo.Effects.ExpireLayout));

      _direction = value;
      if (value == StashDirection.Retrieve)
      {
        // sever storing wires to avoid a cycle dependency
        Connections.DisconnectAllInputs(this, actions);
      }
      else
      {
        // sever retrieving wires to avoid a cycle dependency
        Connections.DisconnectAllOutputs(this, actions);
      }

      // Recorded after the disconnect calls have appended their actions to the list.
      AddUndoRecord(new Undo.Record(new Undo.VerbNoun("Flip", "Stash"), actions.ToArray()));

      ExpireDisplay();
      Expire();
      // The object is expired first, so the regular solution started here evaluates it in the new
      // direction.
      Document?.Solution.Start(Doc.SolutionMode.Regular);
    }

    /// <summary>
    /// Immediate action which mutates the document according to the chosen direction.
    /// Triggering records an undo record and expires all dependents.
    /// </summary>
    public void Trigger()
    {
      var messages = new List<Message>();
      if (_direction == StashDirection.Store)
      {
        // With no state the tree is null, and StoreShapes reports "No Data" without touching the
        // document.
        StoreShapes(State?.Data.Tree(), messages);
      }
      else
      {
        // The direct action records its own undo, unlike the option refresh path.
        HarvestToPersistentData(messages, recordUndo: true);
      }
      // Replaces any messages still pending from an earlier action.
      _actionMessages = messages;
      Document?.Solution.DelayedExpire(this);
    }

    private void HarvestToPersistentData(List<Message> messages, bool recordUndo)
    {
      // Errors during retrieval go into messages and an empty tree is returned, so persistent data
      // is still assigned, for example as an empty tree when no document is open.
      var tree = RetrieveShapes(messages);
      if (recordUndo)
      {
        // The undo record is added before PersistentDataWeak is replaced.
        AddUndoRecord(new Undo.VerbNoun("Harvest", "Stash"),
          new Undo.Actions.PersistentDataAction(this, Guid.Empty));
      }
      PersistentDataWeak = tree;
      Expire();
    }

    #region storing

    /// <summary>
    /// Trimmed and never null, for example "  Shapes " gives "Shapes".
    /// </summary>
    private string CanonicalName => _stashName?.Trim() ?? string.Empty;

    /// <summary>
    /// Whether <see cref="CanonicalName"/> contains wildcards, which are only allowed
    /// when retrieving (see <see cref="StringExtensionMethods.WildcardMatch"/>).
    /// </summary>
    public bool NameHasWildcards
    {
      get
      {
        var name = CanonicalName;
        // A single '*' or '?' anywhere counts, so "Sh*" and "Shape?" both return true.
        return name.IndexOf('*') >= 0 || name.IndexOf('?') >= 0;
      }
    }

    public static Guid NameToGuid(string name)
    {
      // Trimming and lower-casing come first, so " SHAPES" and "shapes" map to the same Guid; that
      // Guid is the process guid used to recognise a stash's objects when no wildcard is used.
      name = name?.Trim().ToLowerInvariant() ?? string.Empty;
      return Localisation.Translation.Hash(name);
    }

    protected override Doc.SolutionData ProcessResult(Doc.Solution solution, Doc.SolutionData intermediateResult)
    {
      // The base result is built first, and the pending action messages are then appended once and
      // cleared, so they show in exactly one solution.
      var result = base.ProcessResult(solution, intermediateResult);
      if (_actionMessages != null)
      {
        foreach (var message in _actionMessages)
        {
          result.AddMessage(message);
        }
        _actionMessages = null;
      }
      return result;
    }

    private void StoreShapes(Data.ITree tree, List<Message> messages)
    {
      // Work always targets the active Rhino document, not a document tied to this object.
      var doc = Rhino.RhinoDoc.ActiveDoc;
      if (doc == null)
      {
        // The four checks run in order (document, empty name, wildcards, empty data), and each
        // returns before any document change.
        messages.Add(Error("No Document", "There is no active Rhino document to stash shapes into."));
        return;
      }

      var name = CanonicalName;
      if (name.Length == 0)
      {
        messages.Add(Warning("Unset Name", "Shapes can only be stashed under a non-empty name."));
        return;
      }

      if (NameHasWildcards)
      {
        messages.Add(Error("Wildcard Name", "Wildcards are only allowed when retrieving shapes, not when storing them."));
        return;
      }

      if (tree == null || tree.ItemCount == 0)
      {
        messages.Add(Warning("No Data", "There are no values to stash."));
        return;
      }

      // Hashing the canonical name makes objects baked under "Shapes" and "shapes" belong to the
      // same stash.
      var processGuid = NameToGuid(name);
      var bakePattern = default(Bake.UserPattern);
      var metaPattern = new Bake.MetaPattern(true, _includeMetaData);
      // Layers for the whole tree are made sure of before the context is built and before any
      // object is added.
      Bake.BakeContext.EnsureLayers(tree, doc, null, bakePattern, metaPattern);
      var context = new Bake.BakeContext(name, processGuid, doc, null, bakePattern, metaPattern);

      // find currently baked objects and group them by the slot they occupy
      var existing = new Dictionary<(string path, int item, int part), List<(Rhino.DocObjects.RhinoObject obj, Bake.BakeDataState state)>>();
      // Both pristine (Valid) and user-modified (Expired) objects are gathered, because the
      // overwrite mode decides how each state is handled.
      foreach (var pair in Bake.BakeContext.FindBakedObjects(doc, Bake.BakeDataState.Valid | Bake.BakeDataState.Expired))
      {
        var key = pair.Item1;
        var obj = pair.Item2;
        // Only objects whose process guid matches this stash name are considered.
        if (key.ProcessGuid != processGuid)
        {
          continue;
        }
        var state = Bake.BakeKey.HarvestFromObject(obj, out _);
        // SlotPath prefers the stored path text and falls back to the twig index; a negative part
        // index is clamped to 0, so it shares a slot with part 0.
        var slot = (SlotPath(obj, key), key.ItemIndex, Math.Max(key.PartIndex, 0));
        if (!existing.TryGetValue(slot, out var list))
        {
          existing[slot] = list = new List<(Rhino.DocObjects.RhinoObject, Bake.BakeDataState)>();
        }
        list.Add((obj, state));
      }

      // Every slot written or preserved in the loop below is recorded here, so the cleanup pass
      // afterwards touches only slots the data no longer covers.
      var visitedSlots = new HashSet<(string path, int item, int part)>();
      var nativeNonGeometric = 0;
      var preserved = 0;
      // One topology token per path, in tree order.
      var topology = new List<string>(tree.PathCount);

      // Groups every document change of this store into one Rhino undo step; the finally block
      // always closes it.
      var undo = doc.BeginUndoRecord("Stash '" + name + "'");
      try
      {
        for (var t = 0; t < tree.PathCount; t++)
        {
          var twig = tree.Twigs[t];
          var path = tree.Paths[t];

          // first pass: convert all pears of this twig to geometry.
          var baked = new List<(int item, Data.IPear pear, Rhino.Geometry.GeometryBase[] geometry, Types.Assistant.ITypeAssistant assistant)>();
          for (var p = 0; p < twig.LeafCount; p++)
          {
            // Null leaves produce no object, but they still count in LeafCount and so in the
            // topology written below.
            if (twig.NullAt(p))
            {
              continue;
            }
            var pear = twig[p];
            var assistant = Types.Assistant.TypeAssistantServer.FindByType(pear.Type);
            // Values with no assistant, or one that cannot bake, leave a hole in the stashed tree
            // and count as non-geometric.
            if (assistant == null || !assistant.ZupportsBake)
            {
              nativeNonGeometric++;
              continue; // leaves a hole in the tree
            }
            // Null shapes are removed from the converted array; if nothing remains the value
            // counts as non-geometric too.
            var geometry = assistant.ToGeometry(pear)?.ToArray().RemoveAll(g => g == null);
            if (geometry.IsNullOrEmpty())
            {
              nativeNonGeometric++;
              continue;
            }
            baked.Add((p, pear, geometry, assistant));
          }

          // A twig with 5 leaves, of which 3 converted, gives a token of its path text followed by
          // "=5:3"; ParseTopology reads 5 as the item count and 3 as the peak leaf count.
          topology.Add($"{path}={twig.LeafCount}:{baked.Count}");

          foreach (var (item, pear, geometries, assistant) in baked)
          {
            var baseAttributes = context.SpecificAttributes(pear);
            // A value that converts to several shapes gets a new Rhino group so its parts stay
            // together; the attributes are duplicated first so the group is not added to
            // attributes shared with other values.
            if (geometries.Length > 1)
            {
              // group the parts of native types which can convert to multiple shapes
              baseAttributes = baseAttributes.Duplicate();
              baseAttributes.AddToGroup(doc.Groups.Add());
            }
            // A null result from the assistant falls back to the unmodified attributes.
            baseAttributes = assistant.ModifyBakeAttributes(pear, doc, baseAttributes) ?? baseAttributes;

            for (var part = 0; part < geometries.Length; part++)
            {
              var geometry = geometries[part];
              // Only geometry that is the same instance as the pear's item is duplicated; other
              // converted shapes are used as they are.
              if (ReferenceEquals(geometry, pear.Item))
              {
                geometry = geometry.Duplicate(); // the user might modify the geometry later on
              }

              // The path is keyed by its text so it matches the strings that SlotPath built for
              // existing objects.
              var slot = (path.ToString(), item, part);
              visitedSlots.Add(slot);

              // determine whether the slot already contains a shape the user modified
              var preserve = false;
              Rhino.DocObjects.RhinoObject firstExpired = null;
              if (existing.TryGetValue(slot, out var current))
              {
                // In Skip mode, one user-modified object in the slot preserves the whole slot and
                // leaves every object in it untouched.
                if (_overwriteMode == StashOverwriteMode.Skip)
                {
                  foreach (var entry in current)
                  {
                    if (entry.state == Bake.BakeDataState.Expired)
                    {
                      preserve = true;
                      break;
                    }
                  }
                }

                if (!preserve)
                {
                  foreach (var entry in current)
                  {
                    var obj = entry.obj;
                    // This branch removes or reuses an object. It is taken for pristine objects
                    // and for every object in Overwrite mode. The else branch is only reached in
                    // Sever mode, because in Skip mode a modified object has already set preserve.
                    if (entry.state == Bake.BakeDataState.Valid || _overwriteMode == StashOverwriteMode.Overwrite)
                    {
                      // pristine objects are always replaced,
                      // user-modified ones follow the overwrite mode.
                      if (firstExpired == null && obj.Geometry.ObjectType == geometry.ObjectType)
                      {
                        firstExpired = obj;
                      }
                      else
                      {
                        doc.Objects.Delete(obj, true);
                      }
                    }
                    else // sever the user-modified shape
                    {
                      StripStashKeys(obj);
                    }
                  }
                }
              }

              // The slot was already added to visitedSlots, so the cleanup pass below also leaves
              // it alone.
              if (preserve)
              {
                preserved++;
                continue;
              }

              // The key holds the twig index, not the path; the path travels separately in the
              // user dictionary through AssignStashData.
              var key = new Bake.BakeKey(name, processGuid, t, item, part);
              if (firstExpired == null)
              {
                // baked.Count, the number of converted values in this twig, is stored as the stash
                // count and lets AssembleByCompaction detect holes later.
                AddShape(doc, geometry, baseAttributes, key, name, path, baked.Count, pear.Type);
              }
              else
              {
                ReplaceShape(doc, firstExpired, geometry, baseAttributes, pear, key, name, path, baked.Count, pear.Type);
              }
            }
          }
        }

        // slots which are no longer represented by the data
        foreach (var pair in existing)
        {
          // Slots still produced by the current data were handled above.
          if (visitedSlots.Contains(pair.Key))
          {
            continue;
          }
          foreach (var entry in pair.Value)
          {
            var obj = entry.obj;
            // Pristine leftovers are always deleted; user-modified ones follow the mode, and Skip
            // has no case, so they stay as they are.
            if (entry.state == Bake.BakeDataState.Valid)
            {
              doc.Objects.Delete(obj, true);
              continue;
            }
            switch (_overwriteMode)
            {
              case StashOverwriteMode.Overwrite:
                doc.Objects.Delete(obj, true);
                break;
              case StashOverwriteMode.Sever:
                StripStashKeys(obj);
                break;
            }
          }
        }
      }
      finally
      {
        // Runs even when baking throws part way, so the topology for the paths already visited is
        // written and the Rhino undo record is closed.
        WriteTopology(doc, name, string.Join(" ", topology));
        doc.EndUndoRecord(undo);
        doc.RedrawAndReturnImmediately();
      }

      // Reported after the document has been changed, so they describe the completed store.
      if (nativeNonGeometric > 0)
      {
        messages.Add(Warning("Non-Geometric Values", Prose.PluralPhrasing(nativeNonGeometric,
          string.Empty, "One value was not geometric and was not stashed.", "Two values were not geometric and were not stashed.",
          "{0} values were not geometric and were not stashed.")));
      }
      if (preserved > 0)
      {
        messages.Add(Remark("Skipped Shapes", Prose.PluralPhrasing(preserved,
          string.Empty, "One shape was not stashed because its slot contains a user-modified shape.",
          "Two shapes were not stashed because their slots contain user-modified shapes.",
          "{0} shapes were not stashed because their slots contain user-modified shapes.")));
      }
    }

    /// <summary>
    /// Adds a new shape for a slot which does not contain a reusable shape yet.
    /// </summary>
    private static void AddShape(Rhino.RhinoDoc doc, Rhino.Geometry.GeometryBase geometry,
      Rhino.DocObjects.ObjectAttributes attributes, Bake.BakeKey key, string name, Data.Path path, int count, System.Type type)
    {
      // If the added object cannot be found again, it gets no keys.
      var id = doc.Objects.Add(geometry, attributes);
      var obj = doc.Objects.FindId(id);
      if (obj == null)
      {
        return;
      }
      // The bake key is attached first, then the stash entries, on the object found by id.
      key.AssignToObject(obj, true, true);
      AssignStashData(obj, name, path, count, type);
    }

    /// <summary>
    /// Replaces the geometry of a shape which already occupies the slot.
    /// </summary>
    private void ReplaceShape(Rhino.RhinoDoc doc, Rhino.DocObjects.RhinoObject existing, Rhino.Geometry.GeometryBase geometry,
      Rhino.DocObjects.ObjectAttributes attributes, Data.IPear pear, Bake.BakeKey key, string name, Data.Path path, int count, System.Type type)
    {
      // When replacement fails, the object is deleted and a new one is added with the given
      // attributes; on success the object keeps its existing attributes, and attributes is not
      // used.
      if (!doc.Objects.Replace(existing.Id, geometry, true))
      {
        doc.Objects.Delete(existing, true);
        AddShape(doc, geometry, attributes, key, name, path, count, type);
        return;
      }

      // Keys are written onto the object looked up again by id after the replacement, not onto the
      // instance passed in.
      var obj = doc.Objects.FindId(existing.Id);
      if (obj == null)
      {
        return;
      }

      key.AssignToObject(obj, true, true);
      AssignStashData(obj, name, path, count, type);

      // replace all previous meta data
      var dictionary = obj.Attributes.UserDictionary;
      // Keys are copied to an array first because entries are removed while iterating.
      foreach (var key2 in dictionary.Keys.ToArray()) // ToArray needed because we are removing keys
      {
        if (key2.StartsWith("GH2:", System.StringComparison.Ordinal))
        {
          dictionary.Remove(key2);
        }
      }
      if (_includeMetaData)
      {
        Data.Meta.MetaDataExtensions.Embed(Data.Pear.TryMeta(pear), dictionary);
      }
    }

    /// <summary>
    /// The count is the number of converted values in the twig, and the type's full name lets
    /// ResolveStashType find the type again when harvesting.
    /// </summary>
    private static void AssignStashData(Rhino.DocObjects.RhinoObject obj, string name, Data.Path path, int count, System.Type type)
    {
      var dictionary = obj.Attributes.UserDictionary;
      dictionary.Set(StashNameKey, name);
      dictionary.Set(StashPathKey, path.ToString());
      dictionary.Set(StashCountKey, count);
      dictionary.Set(StashTypeKey, type.FullName);
    }

    /// <summary>
    /// Severs a shape from the stash by removing all of the links back to it.
    /// The shape remains in the document as an ordinary shape.
    /// </summary>
    private static void StripStashKeys(Rhino.DocObjects.RhinoObject obj)
    {
      var dictionary = obj.Attributes.UserDictionary;
      dictionary.Remove("G2ObjGuid");
      dictionary.Remove("G2ObjHash");
      dictionary.Remove("G2ProcName");
      dictionary.Remove("G2ProcGuid");
      dictionary.Remove("G2Twig");
      dictionary.Remove("G2Item");
      dictionary.Remove("G2Part");
      dictionary.Remove(StashNameKey);
      dictionary.Remove(StashPathKey);
      dictionary.Remove(StashCountKey);
      dictionary.Remove(StashTypeKey);
    }

    private static string SlotPath(Rhino.DocObjects.RhinoObject obj, Bake.BakeKey key)
    {
      // Missing or blank path text falls back to a path built from the twig index, for example
      // twig index 2 gives Data.Path(2) as text, matching what the store loop compares against.
      var dictionary = obj.Attributes.UserDictionary;
      var path = dictionary.GetString(StashPathKey);
      return !string.IsNullOrWhiteSpace(path)
        ? path
        : new Data.Path(key.TwigIndex).ToString();
    }
    #endregion

    #region retrieving

    private Data.ITree RetrieveShapes(List<Message> messages)
    {
      // The checks mirror StoreShapes, but each failure returns an empty tree instead of returning
      // nothing.
      var doc = Rhino.RhinoDoc.ActiveDoc;
      if (doc == null)
      {
        messages.Add(Error("No Document", "There is no active Rhino document to retrieve shapes from."));
        return Data.Garden.ITreeEmpty();
      }

      var name = CanonicalName;
      if (name.Length == 0)
      {
        messages.Add(Warning("Unset Name", "Shapes can only be retrieved using a non-empty name."));
        return Data.Garden.ITreeEmpty();
      }

      var wildcards = NameHasWildcards;
      // With wildcards the process guid is not used; objects are matched by their stored stash
      // name instead.
      var processGuid = wildcards ? Guid.Empty : NameToGuid(name);

      // find the topology of all stashes to restore
      var topologies = FindTopologies(doc, name, wildcards);

      // find the stashed objects
      var entries = new List<StashEntry>();
      // Item indices are recorded before the pristine/modified filter runs, so the missing-shape
      // count reflects every object still in the document.
      var itemSets = new Dictionary<(string stash, string path), HashSet<int>>();
      foreach (var pair in Bake.BakeContext.FindBakedObjects(doc, Bake.BakeDataState.Valid | Bake.BakeDataState.Expired))
      {
        var key = pair.Item1;
        var obj = pair.Item2;
        var dictionary = obj.Attributes.UserDictionary;
        string stash;
        if (wildcards)
        {
          // In wildcard mode, objects without a stored name are skipped, and matching ignores
          // case.
          stash = dictionary.GetString(StashNameKey);
          if (string.IsNullOrWhiteSpace(stash) || !stash.WildcardMatch(name, System.StringComparison.OrdinalIgnoreCase))
          {
            continue;
          }
        }
        else
        {
          if (key.ProcessGuid != processGuid)
          {
            continue;
          }
          // Without wildcards the guid has already matched, so a missing name entry falls back to
          // the searched name.
          stash = dictionary.GetString(StashNameKey, name);
        }

        // The path starts from the clamped twig index and is replaced by the stored path text only
        // when that text parses.
        var path = new Data.Path(Math.Max(key.TwigIndex, 0));
        var pathText = dictionary.GetString(StashPathKey);
        if (!string.IsNullOrWhiteSpace(pathText))
        {
          var parsed = Data.Path.TryParse(pathText);
          if (parsed.Success)
          {
            path = parsed.Value;
          }
        }

        var item = Math.Max(key.ItemIndex, 0);
        var slot = (stash, path.ToString());
        if (!itemSets.TryGetValue(slot, out var items))
        {
          itemSets[slot] = items = new HashSet<int>();
        }
        items.Add(item);

        var state = Bake.BakeKey.HarvestFromObject(obj, out _);
        // Pristine excludes modified objects, Modified excludes pristine ones, and All keeps both.
        if (state == Bake.BakeDataState.Expired && _retrieveFilter == StashRetrieveFilter.Pristine)
        {
          continue;
        }
        if (state == Bake.BakeDataState.Valid && _retrieveFilter == StashRetrieveFilter.Modified)
        {
          continue;
        }

        entries.Add(new StashEntry
        {
          Stash = stash,
          Path = path,
          Item = item,
          Part = Math.Max(key.PartIndex, 0),
          Count = dictionary.GetInteger(StashCountKey, -1), // unset value
          Modified = state == Bake.BakeDataState.Expired,
          Object = obj,
          TypeName = dictionary.GetString(StashTypeKey),
        });
      }

      // A topology alone is enough to go on, so a stash whose objects were all deleted still
      // yields twigs of nulls.
      if (entries.Count == 0 && topologies.Count == 0)
      {
        messages.Add(Warning("Empty Stash", $"No shapes are stashed under the name '{name}'."));
        return Data.Garden.ITreeEmpty();
      }

      // build the union of stashes

      // NOTE: When several shapes compete for the same slot, none of them is
      // rejected outright, but the choice must be deterministic: pristine shapes
      // win over modified ones, and otherwise the shape with the smaller id wins.
      var reduced = new Dictionary<(string stash, string path, int item, int part), StashEntry>();
      // Every collision counts as dropped, even when the new entry displaces the current one.
      var dropped = 0;
      foreach (var entry in entries)
      {
        var key = (entry.Stash, entry.Path.ToString(), entry.Item, entry.Part);
        if (!reduced.TryGetValue(key, out var current))
        {
          reduced[key] = entry;
          continue;
        }
        dropped++;
        // If the current entry is modified and the new one pristine, the new one wins; if the
        // states differ the other way, the current one stays; with equal states, the smaller
        // object id by Guid comparison wins.
        if (current.Modified && !entry.Modified) // prefer pristine shapes
        {
          reduced[key] = entry;
          continue;
        }
        if (current.Modified != entry.Modified || entry.Object.Id.CompareTo(current.Object.Id) >= 0) // keep the pristine one, or the smaller id on ties
        {
          continue;
        }
        reduced[key] = entry; // prefer the entry
      }

      // Stash names are grouped ignoring case, and paths are sorted, which fixes the order of
      // twigs in the result.
      var stashGroups = new Dictionary<string, SortedDictionary<Data.Path, List<StashEntry>>>(System.StringComparer.OrdinalIgnoreCase);
      foreach (var entry in reduced.Values)
      {
        if (!stashGroups.TryGetValue(entry.Stash, out var paths))
        {
          stashGroups[entry.Stash] = paths = new SortedDictionary<Data.Path, List<StashEntry>>();
        }
        if (!paths.TryGetValue(entry.Path, out var list))
        {
          paths[entry.Path] = list = new List<StashEntry>();
        }
        list.Add(entry);
      }

      // assemble the trees
      var stashNames = new List<string>(stashGroups.Keys);
      foreach (var pair in topologies)
      {
        if (!stashGroups.ContainsKey(pair.Key))
        {
          stashNames.Add(pair.Key);
        }
      }

      var missingShapes = 0;
      var holePaths = new List<string>();
      var trees = new List<Data.ITree>();
      // When the tree is not restored, every twig's pears, including nulls from topology holes, go
      // into one flat list.
      var flatList = _restoreTree ? null : new List<Data.IPear>();
      foreach (var stashName in stashNames)
      {
        stashGroups.TryGetValue(stashName, out var stashGroup);
        var paths = new List<Data.Path>();
        var twigs = new List<Data.ITwig>();
        // A topology keeps holes in place; without one, each twig is compacted and holes are only
        // reported.
        if (topologies.TryGetValue(stashName, out var topology))
        {
          AssembleFromTopology(stashGroup, topology, paths, twigs, flatList, ref missingShapes);
        }
        else
        {
          AssembleByCompaction(stashGroup, paths, twigs, flatList, holePaths, wildcards, ref missingShapes);
        }

        // Empty stashes add no tree, so MergeITrees only receives trees with at least one path.
        if (_restoreTree && paths.Count > 0)
        {
          trees.Add(Data.Garden.ITreeFromITwigs(new Data.Paths(paths), twigs));
        }
      }

      // count stashed shapes which are no longer present in the document
      var missingLeaves = 0;
      foreach (var stash in topologies)
      {
        foreach (var pair in stash.Value)
        {
          // Compares the peak leaf count with the distinct item indices present; for example, a
          // peak of 3 with items {0, 2} present adds 1.
          var (_, peakLeafCount) = pair.Value;
          if (peakLeafCount <= 0)
          {
            continue;
          }
          itemSets.TryGetValue((stash.Key, pair.Key.ToString()), out var items);
          var present = items?.Count ?? 0;
          if (present < peakLeafCount)
          {
            missingLeaves += peakLeafCount - present;
          }
        }
      }

      if (missingLeaves > 0)
      {
        messages.Add(Remark("Missing Shapes", Prose.PluralPhrasing(missingLeaves,
          string.Empty, "One stashed shape is no longer present in the document; it left a null behind.",
          "Two stashed shapes are no longer present in the document; they left nulls behind.",
          "{0} stashed shapes are no longer present in the document; they left nulls behind.")));
      }
      if (dropped > 0)
      {
        messages.Add(Warning("Competing Shapes", Prose.PluralPhrasing(dropped,
          string.Empty, "One shape competed for an already occupied slot and was ignored.",
          "Two shapes competed for already occupied slots and were ignored.",
          "{0} shapes competed for already occupied slots and were ignored.")));
      }
      if (holePaths.Count > 0)
      {
        messages.Add(Warning("Missing Shapes", "Some twigs contain fewer shapes than were originally stashed: " + string.Join(", ", holePaths)));
      }
      if (missingShapes > 0)
      {
        messages.Add(Remark("Type Restoration", Prose.PluralPhrasing(missingShapes,
          string.Empty, "One shape could not be converted back to its original type.",
          "Two shapes could not be converted back to their original types.",
          "{0} shapes could not be converted back to their original types.")));
      }

      // Several stashes matched by a wildcard are merged into one tree; otherwise a single flat
      // list becomes the tree.
      return _restoreTree
        ? Data.Garden.MergeITrees(trees.ToArray())
        : Data.Garden.ITreeFromIPears(flatList);
    }

    private void AssembleFromTopology(SortedDictionary<Data.Path, List<StashEntry>> stashGroup,
      SortedDictionary<Data.Path, (int itemCount, int peakLeafCount)> topology,
      List<Data.Path> paths, List<Data.ITwig> twigs, List<Data.IPear> flat, ref int restoreFailures)
    {
      // Each topology path starts as itemCount nulls, so a "=5:3" entry gives five holes to fill.
      var shape = new SortedDictionary<Data.Path, List<Data.IPear>>();
      foreach (var pair in topology)
      {
        var pears = new List<Data.IPear>(Math.Max(pair.Value.itemCount, 0));
        for (var i = 0; i < pair.Value.itemCount; i++)
        {
          pears.Add(null); // initialise holes
        }
        shape[pair.Key] = pears;
      }

      // stashGroup is null when only the topology survived, leaving pure nulls.
      if (stashGroup != null)
      {
        foreach (var pair in stashGroup)
        {
          if (!shape.TryGetValue(pair.Key, out var pears))
          {
            // Paths with objects but no topology entry start empty and grow by extension.
            shape[pair.Key] = pears = new List<Data.IPear>();
          }

          var entries = pair.Value;
          // Sorting by item and then part makes the filling order deterministic.
          entries.Sort((a, b) =>
          {
            var result = a.Item.CompareTo(b.Item);
            return result != 0 ? result : a.Part.CompareTo(b.Part);
          });

          foreach (var entry in entries)
          {
            var pear = EntryToPear(entry, ref restoreFailures);
            // Worked case: in a twig of 3 holes, item 1 with parts 0 and 1 puts part 0 at index 1
            // and appends part 1 at index 3; item 5 pads indices 3 and 4 with nulls before it is
            // added.
            if (entry.Item < pears.Count && pears[entry.Item] == null) // overwrite the hole
            {
              pears[entry.Item] = pear;
            }
            else if (entry.Item >= pears.Count) // extend the twig
            {
              while (pears.Count < entry.Item)
              {
                pears.Add(null);
              }
              pears.Add(pear);
            }
            else // a slot which is already occupied, e.g. by another part
            {
              pears.Add(pear);
            }
          }
        }
      }

      // The SortedDictionary yields paths in sorted order, including paths that came only from
      // objects.
      foreach (var pair in shape)
      {
        if (_restoreTree)
        {
          paths.Add(pair.Key);
          twigs.Add(Data.Garden.ITwigFromPears(pair.Value));
        }
        else
        {
          flat.AddRange(pair.Value);
        }
      }
    }

    private void AssembleByCompaction(SortedDictionary<Data.Path, List<StashEntry>> stashGroup,
      List<Data.Path> paths, List<Data.ITwig> twigs, List<Data.IPear> flat,
      List<string> holePaths, bool wildcards, ref int restoreFailures)
    {
      // Without objects or a topology there is nothing to add for this stash.
      if (stashGroup == null)
      {
        return;
      }

      foreach (var pair in stashGroup)
      {
        var entries = pair.Value;
        entries.Sort((a, b) =>
        {
          var result = a.Item.CompareTo(b.Item);
          return result != 0 ? result : a.Part.CompareTo(b.Part);
        });

        var present = new HashSet<int>();
        // The stored count starts at -1, so entries with an unset count (-1) never report a hole.
        var nativeCount = -1;
        var pears = new List<Data.IPear>(entries.Count);
        foreach (var entry in entries)
        {
          present.Add(entry.Item);
          nativeCount = Math.Max(nativeCount, entry.Count);
          pears.Add(EntryToPear(entry, ref restoreFailures));
        }

        // For example, a stored count of 4 with items {0, 1, 3} present reports this path; the
        // pears themselves stay compacted with no nulls.
        if (nativeCount > present.Count)
        {
          // With wildcards, the stash name is put in front of the path text so paths from
          // different stashes can be told apart.
          holePaths.Add(wildcards ? $"{entries[0].Stash} {pair.Key}" : pair.Key.ToString());
        }

        if (_restoreTree)
        {
          paths.Add(pair.Key);
          twigs.Add(Data.Garden.ITwigFromPears(pears));
        }
        else
        {
          flat.AddRange(pears);
        }
      }
    }

    /// <summary>
    /// Topology format: <c>path=itemCount:peakLeafCount</c>, separated by spaces.
    /// The peak leaf count may be absent, see <see cref="ParseTopology"/>.
    /// </summary>
    private static void WriteTopology(Rhino.RhinoDoc doc, string name, string topology)
    {
      // remove topologies under the same name which only matched ignoring the case
      foreach (var existing in doc.Strings.GetEntryNames(TopologySection) ?? Array.Empty<string>())
      {
        // Entries that differ from the name only in case are deleted, so the case-insensitive
        // FindTopologies sees one topology per stash; storing "Shapes" removes an entry named
        // "shapes".
        if (string.Equals(existing, name, System.StringComparison.OrdinalIgnoreCase) &&
          !string.Equals(existing, name, System.StringComparison.Ordinal))
        {
          doc.Strings.Delete(TopologySection, existing);
        }
      }
      // The entry is stored under the canonical name as typed and replaces any earlier value.
      doc.Strings.SetString(TopologySection, name, topology);
    }

    private static Dictionary<string, SortedDictionary<Data.Path, (int itemCount, int peakLeafCount)>> FindTopologies(
      Rhino.RhinoDoc doc, string name, bool wildcards)
    {
      // The dictionary ignores case, matching stashGroups, so topology and object groups under
      // different casings pair up.
      var topologies = new Dictionary<string, SortedDictionary<Data.Path, (int itemCount, int peakLeafCount)>>(System.StringComparer.OrdinalIgnoreCase);
      var entries = doc.Strings.GetEntryNames(TopologySection);
      if (entries == null)
      {
        return topologies;
      }

      foreach (var entry in entries)
      {
        if (string.IsNullOrWhiteSpace(entry))
        {
          continue;
        }
        // Wildcard patterns match the raw entry name, and plain names compare against the trimmed
        // entry, both ignoring case.
        if (wildcards
          ? !entry.WildcardMatch(name, System.StringComparison.OrdinalIgnoreCase)
          : !string.Equals(entry.Trim(), name, System.StringComparison.OrdinalIgnoreCase))
        {
          continue;
        }
        var shape = ParseTopology(doc.Strings.GetValue(TopologySection, entry));
        // Topologies that parse to nothing are left out, so that stash is assembled by compaction.
        if (shape.Count > 0)
        {
          topologies[entry] = shape;
        }
      }
      return topologies;
    }

    private static SortedDictionary<Data.Path, (int itemCount, int peakLeafCount)> ParseTopology(string text)
    {
      var shape = new SortedDictionary<Data.Path, (int itemCount, int peakLeafCount)>();
      if (string.IsNullOrWhiteSpace(text))
      {
        return shape;
      }

      // Malformed tokens are skipped one at a time: a token with no '=' or one that starts with
      // '=' is dropped, as are an unparsable path and a non-integer item count.
      foreach (var token in text.Split(new[] { ' ' }, System.StringSplitOptions.RemoveEmptyEntries))
      {
        var split = token.IndexOf('=');
        if (split <= 0)
        {
          continue;
        }
        var path = Data.Path.TryParse(token.Substring(0, split));
        if (!path.Success)
        {
          continue;
        }
        // NOTE: the peak leaf count may be missing, in which case it equals the item count.
        var parts = token.Substring(split + 1).Split(':');
        if (!int.TryParse(parts[0], out var itemCount))
        {
          continue;
        }
        // Path text followed by "=5:3" gives (5, 3); followed by "=5" it gives (5, 5); and "=5:x"
        // keeps the peak at 5.
        var peak = itemCount;
        if (parts.Length > 1 && int.TryParse(parts[1], out var text2))
        {
          peak = text2;
        }
        shape[path.Value] = (itemCount, peak);
      }
      return shape;
    }

    private Data.IPear EntryToPear(StashEntry entry, ref int restoreFailures)
    {
      // The geometry is duplicated so harvested data does not share an instance with the document
      // object.
      var geometry = entry.Object.Geometry.Duplicate();
      object value = geometry;
      // Only pristine entries with a recorded type are converted back, because a modified shape
      // may no longer fit its type.
      if (_restoreTypes && !entry.Modified && !string.IsNullOrWhiteSpace(entry.TypeName))
      {
        var type = ResolveStashType(entry.TypeName);
        // An unresolvable type counts as a failure; a type equal to the geometry's own type needs
        // no conversion and does not count.
        if (type == null)
        {
          restoreFailures++;
        }
        else if (type != geometry.GetType())
        {
          if (TryRestoreNativeType(geometry, type, out var restored))
          {
            value = restored;
          }
          else
          {
            restoreFailures++;
          }
        }
      }

      var meta = _includeMetaData
        ? Data.Meta.MetaDataExtensions.Extract(entry.Object.Attributes.UserDictionary)
        : Data.Meta.MetaData.Empty;
      // The origin id is added whether or not metadata is included.
      meta = meta.Add(Data.Meta.StandardNames.Rhino.IdOrigin, entry.Object.Id);
      return Data.Garden.IPear(value, meta);
    }

    /// <summary>
    /// Determines whether a plain shape can be converted back to the given native type
    /// without information loss, i.e. without being approximated.
    /// </summary>
    private static bool TryRestoreNativeType(Rhino.Geometry.GeometryBase geometry, System.Type type, out object value)
    {
      value = null;

      // Each branch requires both the requested type and a matching geometry class; if none
      // matches, value stays null and the method returns false.
      if (type == typeof(Rhino.Geometry.Line) && geometry is Rhino.Geometry.LineCurve line)
      {
        value = line.Line;
      }
      else if (type == typeof(Rhino.Geometry.Polyline) && geometry is Rhino.Geometry.PolylineCurve poly &&
        poly.TryGetPolyline(out var output))
      {
        value = output;
      }
      else if (type == typeof(Rhino.Geometry.Arc) && geometry is Rhino.Geometry.ArcCurve arc)
      {
        value = arc.Arc;
      }
      else if (type == typeof(Rhino.Geometry.Circle) && geometry is Rhino.Geometry.ArcCurve circle && circle.IsCompleteCircle)
      {
        value = new Rhino.Geometry.Circle(circle.Arc.Plane, circle.Arc.Radius);
      }
      else if (type == typeof(Rhino.Geometry.Rectangle3d) && geometry is Rhino.Geometry.PolylineCurve rect &&
        rect.TryGetPolyline(out var points) && points.Count == 5 && points.IsClosed)
      {
        // The plane is built from origin points[0], x point points[1] and y point points[3];
        // corners (0,0), (4,0), (4,2), (0,2), (0,0) give intervals 0 to 4 and 0 to 2.
        var plane = new Rhino.Geometry.Plane(points[0], points[1], points[3]);
        var x = new Rhino.Geometry.Interval(0, points[0].DistanceTo(points[1]));
        var y = new Rhino.Geometry.Interval(0, points[0].DistanceTo(points[3]));
        value = new Rhino.Geometry.Rectangle3d(plane, x, y);
      }
      else if (type == typeof(Grasshopper2.Types.Shapes.Triangle) && geometry is Rhino.Geometry.PolylineCurve tri &&
        tri.TryGetPolyline(out var points2) && points2.Count == 4 && points2.IsClosed)
      {
        // The fourth point closes the polyline and repeats the first, so only three are used.
        value = new Grasshopper2.Types.Shapes.Triangle(points2[0], points2[1], points2[2]);
      }
      else if (type == typeof(Rhino.Geometry.Box))
      {
        Rhino.Geometry.Brep brep = null;
        if (geometry is Rhino.Geometry.Extrusion extrusion)
        {
          brep = extrusion.ToBrep();
        }
        else if (geometry is Rhino.Geometry.Brep b)
        {
          brep = b;
        }
        // Only a closed solid with six faces qualifies; the plane comes from the first face's
        // mid-domain point and its u and v directions, and the box is fitted to the brep's
        // vertices in that plane.
        if (brep != null && brep.IsSolid && brep.Faces.Count == 6)
        {
          var face = brep.Faces[0];
          var u = face.Domain(0).Mid;
          var v = face.Domain(1).Mid;
          face.EvaluateUvDirections(new Rhino.Geometry.Point2d(u, v), out var ud, out var vd);
          var plane = new Rhino.Geometry.Plane(face.PointAt(u, v), ud, vd);
          value = new Rhino.Geometry.Box(plane, brep.DuplicateVertices());
        }
      }
      else if (type == typeof(Rhino.Geometry.Sphere))
      {
        if (geometry is Rhino.Geometry.RevSurface rev)
        {
          Rhino.Geometry.Sphere sphere = default;
          // The sphere must fit within a tolerance of 1e-6.
          if (rev.TryGetSphere(out sphere, 1e-6))
          {
            value = sphere;
          }
        }
        else if (geometry is Rhino.Geometry.Brep b && b.Faces.Count == 1)
        {
          Rhino.Geometry.Sphere sphere = default;
          if (b.Faces[0].TryGetSphere(out sphere, 1e-6))
          {
            value = sphere;
          }
        }
      }

      return value != null;
    }

    /// <summary>
    /// Caches results under a lock, including null for names that cannot be found, so a failing
    /// name is only searched once per session.
    /// </summary>
    private static readonly Dictionary<string, System.Type> _typeCache = new Dictionary<string, System.Type>();

    private static System.Type ResolveStashType(string fullName)
    {
      lock (_typeCache)
      {
        if (_typeCache.TryGetValue(fullName, out var type))
        {
          return type;
        }

        // Lookup order: the default Type.GetType resolution, then the RhinoCommon geometry
        // assembly, then this assembly, then every non-dynamic loaded assembly.
        type = System.Type.GetType(fullName) ??
          typeof(Rhino.Geometry.GeometryBase).Assembly.GetType(fullName) ??
          typeof(GeometryStashObject).Assembly.GetType(fullName);
        if (type == null)
        {
          foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies())
          {
            if (assembly.IsDynamic)
            {
              continue;
            }
            type = assembly.GetType(fullName);
            if (type != null)
            {
              break;
            }
          }
        }

        _typeCache[fullName] = type;
        return type;
      }
    }

    /// <summary>
    /// One harvested object with its slot; Count is -1 when the object has no stored count, and
    /// Modified is true for expired objects.
    /// </summary>
    private sealed class StashEntry
    {
      public string Stash;
      public Data.Path Path;
      public int Item;
      public int Part;
      public int Count;
      public bool Modified;
      public Rhino.DocObjects.RhinoObject Object;
      public string TypeName;
    }
    #endregion

    #region input panel

    public override void AppendToInputPanel(InputPanel panel)
    {
      AppendUserNameInput(panel);
      AppendStateInput(panel, true, true);

      // Declared null first so the direction toggles can capture it before the bars it enables
      // exist.
      Action refresh = null;
      AppendDirectionInputs(panel, () => refresh?.Invoke());
      var storingBar = AppendStoringInputs(panel);
      var retrievingBars = AppendRetrievingInputs(panel);

      refresh = () =>
      {
        storingBar.Enabled = Direction == StashDirection.Store;
        foreach (var bar in retrievingBars)
        {
          bar.Enabled = Direction == StashDirection.Retrieve;
        }
      };
      // Run once to set the initial enabled state of the storing and harvesting bars.
      refresh();
    }

    private void AppendDirectionInputs(InputPanel panel, Action directionChanged)
    {
      RadioToggle bakeToggle, harvestToggle;
      using (panel.BeginCategory("Direction"))
      {
        var bakeNomen = new Nomen("Bake", "Shapes flow from this object into the Rhino document. Switching direction severs all wires on the harvesting side.");
        var harvestNomen = new Nomen("Harvest", "Shapes flow from the Rhino document into this object. Switching direction severs all wires on the baking side.");
        // Both variables are assigned before either toggle is built, so each handler can switch
        // the other toggle off.
        bakeToggle = harvestToggle = null;
        bakeToggle = new RadioToggle(AbstractIcon.FromName("StashInput"), bakeNomen, Direction == StashDirection.Store, state =>
        {
          // Switching a toggle off does nothing; only the toggle turned on changes the direction.
          if (!state)
          {
            return;
          }
          ChangeDirection(StashDirection.Store);
          harvestToggle.SetState(false);
          directionChanged();
        })
        { OnColour = OpenColor.Blue1 };
        harvestToggle = new RadioToggle(AbstractIcon.FromName("StashOutput"), harvestNomen, Direction == StashDirection.Retrieve, state =>
        {
          if (!state)
          {
            return;
          }
          ChangeDirection(StashDirection.Retrieve);
          bakeToggle.SetState(false);
          directionChanged();
        })
        { OnColour = OpenColor.Yellow1 };

        panel.AddBar(false, 24, bakeToggle, harvestToggle);
      }
    }

    private Bar AppendStoringInputs(InputPanel panel)
    {
      using (panel.BeginCategory("Baking Behaviour"))
      { 
        var replaceNomen = new Nomen("Replace Shapes", "User-modified objects are replaced\nalong with all other objects.", "Baking", "Baking");
        var severNomen = new Nomen("Sever Shapes", "User-modified objects are severed from the stash,\nbut left in the Rhino document as inert objects.", "Baking", "Baking");
        var skipNomen = new Nomen("Skip Shapes", "User-modified objects are preserved the way they are.", "Baking", "Baking");
        // Each toggle acts only when switched on; SetStoringOverwriteMode ignores a repeat of the
        // current mode.
        var replaceItem = new RadioToggle(null, replaceNomen, OverwriteMode == StashOverwriteMode.Overwrite, state => { if (state) SetStoringOverwriteMode(StashOverwriteMode.Overwrite); })
        {
          OnText = "Replace", OffText = "Replace",
          OnColour = OpenColor.Violet7,
        };
        var severItem = new RadioToggle(null, severNomen, OverwriteMode == StashOverwriteMode.Sever, state => { if (state) SetStoringOverwriteMode(StashOverwriteMode.Sever); })
        {
          OnText = "Sever", OffText = "Sever",
          OnColour = OpenColor.Grape7,
        };
        var skipItem = new RadioToggle(null, skipNomen, OverwriteMode == StashOverwriteMode.Skip, state => { if (state) SetStoringOverwriteMode(StashOverwriteMode.Skip); })
        {
          OnText = "Skip", OffText = "Skip",
          OnColour = OpenColor.Pink8,
        };

        return panel.AddBar(false, replaceItem, severItem, skipItem);
      }
    }

    private Bar[] AppendRetrievingInputs(InputPanel panel)
    {
      using (panel.BeginCategory("Harvesting Behaviour"))
      {
        var allNomen = new Nomen("All Shapes", "Harvest all stashed shapes from the document.", "Harvesting", "Harvesting");
        var pristineNomen = new Nomen("Only Pristine", "Harvest only pristine shapes from the document.\nPristine shapes have not been modified since they were baked.", "Harvesting", "Harvesting");
        var modifiedNomen = new Nomen("Only Modified", "Harvest only modified shapes from the document.", "Harvesting", "Harvesting");
        var allItem = new RadioToggle(null, allNomen, RetrieveFilter == StashRetrieveFilter.All, state => { if (state) SetRetrievingFilter(StashRetrieveFilter.All); })
        {
          OnText = "All", OffText = "All",
          OnColour = OpenColor.Red8,
        };
        var pristineItem = new RadioToggle(null, pristineNomen, RetrieveFilter == StashRetrieveFilter.Pristine, state => { if (state) SetRetrievingFilter(StashRetrieveFilter.Pristine); })
        {
          OnText = "Pristine", OffText = "Pristine",
          OnColour = OpenColor.Orange7,
        };
        var modifiedItem = new RadioToggle(null, modifiedNomen, RetrieveFilter == StashRetrieveFilter.Modified, state => { if (state) SetRetrievingFilter(StashRetrieveFilter.Modified); })
        {
          OnText = "Modified", OffText = "Modified",
          OnColour = OpenColor.Yellow8,
        };

        // these options change what the retrieved data is, and therefore need to trigger a solution.
        var variantsBar = panel.AddBar(false, allItem, pristineItem, modifiedItem);

        var restoreTreeNomen = new Nomen("Restore Tree", "Restore the original tree structure of\nretrieved shapes whenever possible.");
        // Undo is recorded before the property changes and before RefreshRetrieval overwrites the
        // persistent data.
        var restoreTreeItem = new RadioToggle(null, restoreTreeNomen, RestoreTree, state =>
        {
          if (RestoreTree == state)
          {
            return;
          }
          RecordHarvestOptionUndo(new Undo.VerbNoun("Toggle", "Tree Restore"), nameof(RestoreTree));
          RestoreTree = state;
          RefreshRetrieval();
        })
        {
          OnText = "Tree", OffText = "Tree",
          OnColour = OpenColor.Lime7,
        };

        var restoreTypesNomen = new Nomen("Restore Types", "Convert harvested shapes back to their\noriginal shape types whenever possible.");
        var restoreTypesItem = new RadioToggle(null, restoreTypesNomen, RestoreTypes, state =>
        {
          if (RestoreTypes == state)
          {
            return;
          }
          RecordHarvestOptionUndo(new Undo.VerbNoun("Toggle", "Type Restore"), nameof(RestoreTypes));
          RestoreTypes = state;
          RefreshRetrieval();
        })
        {
          OnText = "Types", OffText = "Types",
          OnColour = OpenColor.Blue7,
        };

        var hierarchyBar = panel.AddBar(false, restoreTreeItem, restoreTypesItem);
        return new[] { variantsBar, hierarchyBar };
      }
    }
    #endregion

    internal IIcon ModeIcon
    {
      get
      {
        // The icon shows the overwrite mode when storing and the filter when retrieving; any other
        // combination yields null.
        if (_direction == StashDirection.Store)
        {
          switch (_overwriteMode)
          {
            case StashOverwriteMode.Overwrite: return _iconStashModeOverride;
            case StashOverwriteMode.Sever: return _iconStashModeSever;
            case StashOverwriteMode.Skip: return _iconStashModeSkip;
          }
        }
        else if (Direction == StashDirection.Retrieve)
        {
          switch (_retrieveFilter)
          {
            case StashRetrieveFilter.All: return _iconStashFilterAll;
            case StashRetrieveFilter.Modified : return _iconStashFilterModified;
            case StashRetrieveFilter.Pristine : return _iconStashFilterPristine;
          }
        }
        return null;
      }
    }
    private void SetStoringOverwriteMode(StashOverwriteMode mode)
    {
      if (OverwriteMode == mode)
      {
        return;
      }
      // No re-harvest is needed, because the overwrite mode only matters the next time shapes are
      // stored.
      this.AddUndoRecord(new Undo.VerbNoun("Change", "Overwrite Mode"), new Undo.Actions.PropertyAction(this, nameof(OverwriteMode), Undo.Effects.ExpireSolution));
      OverwriteMode = mode;
      this.OnLayoutChanged();
    }

    private void SetRetrievingFilter(StashRetrieveFilter filter)
    {
      if (RetrieveFilter == filter)
      {
        return;
      }
      // Unlike the overwrite mode, the filter changes the retrieved data, so the output is
      // harvested again.
      RecordHarvestOptionUndo(new Undo.VerbNoun("Change", "Retrieve Filter"), nameof(RetrieveFilter));
      RetrieveFilter = filter;
      RefreshRetrieval();
    }

    // icons

    private readonly IIcon _iconStashModeOverride = AbstractIcon.FromName("StashModeOverwrite");
    /// <summary>
    /// Icons returned by ModeIcon, one per overwrite mode and one per retrieve filter.
    /// </summary>
    private readonly IIcon _iconStashModeSever = AbstractIcon.FromName("StashModeSever");
    private readonly IIcon _iconStashModeSkip = AbstractIcon.FromName("StashModeSkip");
    private readonly IIcon _iconStashFilterAll = AbstractIcon.FromName("StashFilterAll");
    private readonly IIcon _iconStashFilterModified = AbstractIcon.FromName("StashFilterModified");
    private readonly IIcon _iconStashFilterPristine = AbstractIcon.FromName("StashFilterPristine");
  }
}
