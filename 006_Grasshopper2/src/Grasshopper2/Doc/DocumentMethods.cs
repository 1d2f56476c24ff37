using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Eto.Drawing;
using Point = Eto.Drawing.Point;
using Grasshopper2.Components;
using Grasshopper2.Components.Standard;
using Grasshopper2.Data;
using Grasshopper2.Diagnostics;
using static Grasshopper2.Eto.Drawing.OpenColor;
using Grasshopper2.Extensions;
using Grasshopper2.Framework;
using Grasshopper2.Interop;
using Grasshopper2.Parameters;
using Grasshopper2.Parameters.Special;
using Grasshopper2.SpecialObjects;
using Grasshopper2.UI;
using Grasshopper2.UI.Canvas;
using Grasshopper2.UI.Skinning;
using Grasshopper2.Undo;
using Grasshopper2.Undo.Actions;
using GrasshopperIO;

namespace Grasshopper2.Doc
{
  /// <summary>
  /// Extension methods for the document, more akin to document-level operations,
  /// these methods have the additional benefit of also carrying out undo operations
  /// and auto-save operations if necessary.
  /// </summary>
  public class DocumentMethods
  {
    private readonly Document _document;
    /// <summary>
    /// Counts offset pastes since the last copy; each one adds another step of offset.
    /// </summary>
    private int _pasteOffset;

    internal DocumentMethods(Document document)
    {
      _document = document ?? throw new ArgumentNullException(nameof(document));
    }

    /// <summary>
    /// Internal convenience method that creates an (empty) action list if one wasn't specified by the caller.
    /// </summary>
    /// <param name="list"></param>
    /// <param name="hasActions"></param>
    /// <returns></returns>
    private static ActionList Validate(ActionList list, out bool hasActions)
    {
      // hasActions reports whether the caller supplied a list. When it didn't, the calling method
      // commits the collected actions as its own undo record.
      hasActions = list != null;
      return list ?? ActionList.Empty;
    }

    #region Objects

    /// <summary>
    /// Drop an object onto the canvas.
    /// </summary>
    /// <param name="obj">Object to drop.</param>
    /// <param name="location">Location where to drop the object.</param>
    /// <param name="actions">An optional action list.</param>
    /// <returns><c>true</c> if the object was added to the document, <c>false</c> otherwise.</returns>
    public bool DropObject(Guid obj, PointF location, ActionList actions = null)
    {
      return DropObject((obj, null), location, actions);
    }

    /// <summary>
    /// Drop an object onto the canvas.
    /// </summary>
    /// <param name="obj">Object to drop.</param>
    /// <param name="location">Location where to drop the object.</param>
    /// <param name="actions">An optional action list.</param>
    /// <returns><c>true</c> if the object was added to the document, <c>false</c> otherwise.</returns>
    public bool DropObject((Guid, string) obj, PointF location, ActionList actions = null)
    {
      // An unknown proxy id, or a proxy that emits nothing, returns false without changing the
      // document.
      var proxy = ObjectProxies.FindById(obj.Item1);
      var emitted = proxy?.Emit(obj.Item2);
      if (emitted is null)
        return false;

      return DropObject(emitted, location, null, null, actions);
    }

    /// <summary>
    /// Drop an object onto the canvas.
    /// </summary>
    /// <param name="obj">Object to drop.</param>
    /// <param name="location">Location where to drop the object.</param>
    /// <param name="actions">An optional action list.</param>
    /// <returns><c>true</c> if the object was added to the document, <c>false</c> otherwise.</returns>
    public bool DropObject(IDocumentObject obj, PointF location, ActionList actions = null)
    {
      return DropObject(obj, location, null, null, actions);
    }

    /// <summary>
    /// A more specialized 'drop' method, this method is meant to take an existing <paramref name="cue"/>,
    /// and then hook up <paramref name="obj"/> parameter in between <paramref name="cue"/> its source (if any) and its target (if any).
    /// </summary>
    /// <param name="obj">Object to drop.</param>
    /// <param name="location">Location where to drop the object.</param>
    /// <param name="sourceCue">An (optional) source to connect the new object to.</param>
    /// <param name="targetCue">An (optional) target to connect the new object to.</param>
    /// <param name="actions">An optional action list.</param>
    /// <returns><c>true</c> if the object was added to the document, <c>false</c> otherwise.</returns>
    public bool DropObject(IDocumentObject obj, PointF location, IParameter sourceCue, IParameter targetCue, ActionList actions = null)
    {
      // If the add fails, nothing is recorded and the cues are left untouched.
      var added = _document.Objects.Add(obj, location);
      if (!added)
        return false;

      obj.SetCreationInfo();
      var action = new CreateObjectAction(IO.GetIoId(obj.GetType()), obj.InstanceId, location);
      // Without a caller list, the creation and any rewiring below become two separate undo
      // records.
      if (actions is null)
        _document.Undo.Do(("Drop", obj.Nomen.Name), action);
      else
        actions.Add(action);

      // The cues are only used when the dropped object is a parameter; for anything else they are
      // ignored.
      if (obj is IParameter pObj)
      {
        var hasSource = sourceCue != null;
        var hasTarget = targetCue != null;

        var more = ActionList.Empty;
        // The existing source-to-target wire is removed only when both cues are given. The new
        // parameter then sits in series between them rather than next to the old wire.
        if (hasSource & hasTarget)
          Connections.Disconnect(sourceCue, targetCue, more);

        if (hasSource)
          Connections.Connect(sourceCue, pObj, more);

        if (hasTarget)
          Connections.Connect(pObj, targetCue, more);

        if (more.Count > 0)
        {
          if (actions is null)
            _document.Undo.Do(("Insert", obj.Nomen.Name), more);
          else
            actions.Add(more);
        }
      }

      _document.File.AutoSave(AutoSaveReason.ObjectAdded);
      return true;
    }

    /// <summary>
    /// Drop the contents of a snippet onto the canvas.
    /// <para>The snippet is placed around the location given, with its center on the location.</para>
    /// </summary>
    /// <param name="snippet">Snippet to drop.</param>
    /// <param name="location">Location where to drop the snippet.</param>
    /// <param name="actions">An optional action list.</param>
    /// <returns><c>true</c> if the snippet was dropped, <c>false</c> otherwise.</returns>
    public bool DropSnippet(Snippet snippet, PointF location, ActionList actions = null)
    {
      // The snippet is opened into its own detached document, so a failed or empty load leaves
      // this document unchanged.
      var dio = new DocumentIO(null, false, false, false, false);
      var ok = dio.Open(snippet.File, null, null);
      if (!ok)
        return false;
      if (dio.Document is null || dio.Document.Objects.Count is 0)
        return false;

      var hasActions = actions != null;
      if (!hasActions)
        actions = new ActionList();

      // New ids prevent clashes when the same snippet is dropped more than once.
      dio.Document.Objects.ChangeAllIds();
      foreach (var obj in dio.Document.Objects.Forwards)
      {
        obj.SetCreationInfo();
        // Layout first, since AttributeBounds below is taken from laid-out attributes.
        obj.Attributes.Layout(Shape.Default);
      }

      var bounds = dio.Document.Objects.AttributeBounds;
      // Moves the snippet's bounds centre onto location. Example: centre (50, 20) and location
      // (200, 100) give a shift of (150, 80).
      var moveX = location.X - bounds.Center.X;
      var moveY = location.Y - bounds.Center.Y;
      foreach (var obj in dio.Document.Objects.Forwards)
        obj.Attributes.Move(moveX, moveY);

      // Creation actions are recorded before Absorb moves the objects into this document.
      foreach (var obj in dio.Document.Objects.Forwards)
        actions.Add(new CreateObjectAction(obj));

      _document.Objects.Absorb(dio.Document.Objects, false, false, actions);

      if (!hasActions)
        _document.Undo.Do(("Drop", "Snippet"), actions);

      _document.File.AutoSave(AutoSaveReason.ObjectAdded);
      return true;
    }

    /// <summary>
    /// Cripple (isolate) the object in certain ways.
    /// </summary>
    /// <param name="obj">Object to cripple.</param>
    /// <param name="pins">If true, the object must be unpinned.</param>
    /// <param name="inputs">If true, the object must be disconnected at all its inputs.</param>
    /// <param name="outputs">If true, the object must be disconnected at all its outputs.</param>
    /// <param name="actions">An optional action list.</param>
    public void IsolateObject(IDocumentObject obj, bool pins, bool inputs, bool outputs, ActionList actions = null)
    {
      IsolateObject(obj, pins, inputs, outputs, new HashSet<Guid>(), actions);
    }

    /// <summary>
    /// Cripple (isolate) the object in certain ways.
    /// </summary>
    /// <param name="obj">Object to cripple.</param>
    /// <param name="pins">If true, the object must be unpinned.</param>
    /// <param name="inputs">If true, the object must be disconnected at all its inputs.</param>
    /// <param name="outputs">If true, the object must be disconnected at all its outputs.</param>
    /// <param name="omit">Objects with any of these ids will be omitted from the operation.</param>
    /// <param name="actions">An optional action list.</param>
    public void IsolateObject(IDocumentObject obj, bool pins, bool inputs, bool outputs, HashSet<Guid> omit,
      ActionList actions = null)
    {
      // Only objects of this document can be isolated. An object from another document throws
      // before anything is changed.
      if (_document != obj.Document)
        throw new ArgumentException("Object must be part of this document.");

      actions = Validate(actions, out _);

      // Unpin all pins.
      if (pins && obj is IPinCushion a)
      {
        foreach (var ix in a.Pins.AboveAndBelow)
        {
          // Ids in omit keep their pins and wires. This lets objects that are removed together
          // stay linked to one another in the undo record.
          if (omit.Contains(ix.InstanceId))
            continue;

          Grasshopper2.Parameters.Pins.Unpin(ix, actions);
        }
      }

      // Disconnect all inputs and outputs
      if (obj is IParameter b)
      {
        if (inputs)
          Connections.DisconnectAllInputsExcept(b, omit, actions);

        if (outputs)
          Connections.DisconnectAllOutputsExcept(b, omit, actions);
      }

      // Also unpin and disconnect all children of the children.
      foreach (var child in obj.ChildrenObjects)
        IsolateObject(child, pins, inputs, outputs, omit, actions);
    }

    /// <summary>
    /// Split a wire by inserting a custom Shout+Listen pair into the wire.
    /// </summary>
    /// <param name="source">The source parameter to split.</param>
    /// <param name="target">The target parameter to split.</param>
    /// <param name="name">
    /// The name of the wire; if given, the names of the <see cref="Shout"/> and <see cref="Listen"/>
    /// will be based on this name; if not given the name will be based on the source.
    /// </param>
    /// <param name="location">
    /// Location around which the <see cref="Shout"/> and <see cref="Listen"/> will be placed.
    /// The second location will be 40 units to the right of the given location,
    /// the first location will be 40 units to the left this location.
    /// </param>
    /// <param name="shout">A <see cref="Shout"/> object that's now in-between the two.</param>
    /// <param name="listen">A <see cref="Listen"/> object that's now in-between the two.</param>
    /// <param name="actions">An optional action list.</param>
    /// <returns><c>true</c> if the operation was performed, <c>false</c> otherwise.</returns>
    public bool SplitWire(IParameter source, IParameter target, string name, PointF location, out Shout shout,
      out Listen listen, ActionList actions = null)
    {
      shout = new();
      if (string.IsNullOrEmpty(name))
      {
        // Named from the source; include tree magnitude if applicable
        if (string.IsNullOrWhiteSpace(source.UserName))
        {
          var data = source.State?.Data?.Tree();
          if (data is null || data.LeafCount < 2)
            shout.UserName = source.Nomen.Name;
          else
            shout.UserName = Prose.ToPlural(source.Nomen.Name);
        }
        else
          shout.UserName = source.UserName;
      }
      else
        shout.UserName = name;

      // The listen gets the shout's instance id as its user name, not the shout's display name.
      listen = new Listen { UserName = shout.InstanceId.ToString() };

      // Example: location (100, 50) puts the shout at (60, 50) and the listen at (140, 50).
      var leftCircle = location.Move(-40, 0);
      var rightCircle = location.Move(40, 0);

      actions = Validate(actions, out var hasActions);
      actions.Add(new CreateObjectAction(IO.GetIoId(shout.GetType()), shout.InstanceId, leftCircle));
      actions.Add(new CreateObjectAction(IO.GetIoId(listen.GetType()), listen.InstanceId, rightCircle));
      _document.Objects.Add(shout, leftCircle);
      _document.Objects.Add(listen, rightCircle);

      // The direct wire is removed before rewiring, so data flows only through the shout and
      // listen pair.
      Connections.Disconnect(source, target, actions);

      Connections.Connect(source, shout, actions);
      Connections.Connect(listen, target, actions);

      if (!hasActions)
        _document.Undo.Do(("Split", "Wire"), actions);

      _document.File.AutoSave(AutoSaveReason.WireAdded | AutoSaveReason.WireRemoved | AutoSaveReason.ObjectAdded);
      // Always reports success; no step above returns false.
      return true;
    }

    /// <summary>
    /// Drops a new relay at location, wired in between the two ends of an existing wire.
    /// </summary>
    public bool InsertRelay(WireEnds wire, PointF location)
      => InsertIntoWire(new Relay(), wire, location);

    /// <summary>
    /// Drops a new data panel at location, wired in between the two ends of an existing wire.
    /// </summary>
    public bool InsertPanel(WireEnds wire, PointF location)
      => InsertIntoWire(new DataPanelObject(), wire, location);

    private bool InsertIntoWire(IDocumentObject obj, WireEnds wire, PointF location)
    {
      var source = _document.Objects.FindParameter(wire.Source);
      var target = _document.Objects.FindParameter(wire.Target);
      if (source is null || target is null)
        return false;

      if (!DropObject(obj, location, source, target))
        return false;
      _document.Solution.Start();
      return true;
    }

    /// <summary>
    /// Replaces an existing wire with a shout and listen pair around location.
    /// </summary>
    public bool InsertListenAndShout(WireEnds wire, PointF location)
    {
      var source = _document.Objects.FindParameter(wire.Source);
      var target = _document.Objects.FindParameter(wire.Target);
      if (source is null || target is null)
        return false;

      SplitWire(source, target, null, location, out _, out _);
      _document.Solution.Start();
      return true;
    }

    /// <summary>
    /// Swaps the sources of two wires, so a feeds b's target and b feeds a's target. Nothing
    /// happens when either wire is degenerate or the two share a source or a target. Both new
    /// wires end up selected.
    /// </summary>
    public bool WireCrossover(WireEnds a, WireEnds b)
    {
      if (a.Source == a.Target || b.Source == b.Target)
        return false;
      if (a.Source == b.Source || a.Target == b.Target)
        return false;

      var sourceA = _document.Objects.FindParameter(a.Source);
      var sourceB = _document.Objects.FindParameter(b.Source);
      var targetA = _document.Objects.FindParameter(a.Target);
      var targetB = _document.Objects.FindParameter(b.Target);
      if (sourceA is null || sourceB is null || targetA is null || targetB is null)
        return false;

      var actions = new ActionList();
      if (!Connections.SwapSources(sourceA, sourceB, targetA, targetB, actions))
        return false;

      _document.Objects.SelectWire(a.Source, b.Target);
      _document.Objects.SelectWire(b.Source, a.Target);
      _document.Undo.Do(new VerbNoun("Cross", "Wires"), actions);
      _document.File.AutoSave(AutoSaveReason.WireAdded | AutoSaveReason.WireRemoved);
      _document.Solution.Start();
      return true;
    }


    /// <summary>
    /// Migrate a bunch of objects to the target document.
    /// </summary>
    /// <param name="objects">Objects to migrate--the objects must not already be part of this document.</param>
    /// <param name="location">The location of the pivot of the first object, other objects will be placed so that they keep their relative position.</param>
    /// <param name="actions">An optional action list.</param>
    /// <returns>A dictionary of objects ids, mapping old ids to new ids.</returns>
    public Dictionary<Guid, Guid> MigrateObjects(IEnumerable<IDocumentObject> objects, PointF location, ActionList actions = null)
    {
      _ = Validate(actions, out _);

      // Check source documents: objects may not already be part of this document.
      foreach (var obj in objects)
      {
        // Objects with no document pass this check. Only objects already in this document throw.
        if (obj.Document != null && obj.Document == _document)
          throw new Exception("Migrating objects may not already be in the target document.");
      }

      return new Dictionary<Guid, Guid>();
    }

    /// <summary>
    /// Show the dependency graph of this document in a modal window.
    /// </summary>
    public void ShowDependencyGraph()
    {
      // A document without dependencies shows nothing.
      if (!_document.Dependencies.HasDependencies)
        return;

      var dialog = _document.Dependencies.CreateGraph(CancellationToken.None).ShowGraphInWindow(_document.File.Path, _document);
      var owner = Editor.ThisOrRhino;
      if (owner is null)
      {
        dialog.ShowModal();
        return;
      }

      // Centres the dialog on the owner window. Example: owner centre (800, 450) and dialog size
      // 400×300 give location (600, 300).
      PointF center = owner.Bounds.Center;
      dialog.Location = new Point(center.Move(-dialog.Width / 2, -dialog.Height / 2));
      dialog.ShowModal(owner);
    }

    /// <summary>
    /// Ask the user for a data file and add a <see cref="Listen"/> object which depends on it.
    /// </summary>
    /// <param name="location">Location where to drop the new object.</param>
    /// <param name="actions">An optional action list.</param>
    /// <returns>The new <see cref="Listen"/> object, or <c>null</c> if no file was picked.</returns>
    public Listen AddDependency(PointF location, ActionList actions = null)
    {
      // A cancelled or blank pick returns null and adds nothing.
      var file = DocumentDependencies.PickDataFile(null, null, null);
      if (string.IsNullOrWhiteSpace(file))
        return null;

      var filter = DocumentDependencies.PickSourceFilter(file);
      var listen = new Listen
      {
        UserName = filter,
        DependencyIndex = Listen.Dependency.FileA,
        DependencyA = AbsRelPaths.FromAbsolute(file, _document.File.Path)
      };

      AddDependency(location, listen, actions);
      return listen;
    }

    /// <summary>
    /// Add a dependency <see cref="Listen"/> object to the document.
    /// </summary>
    /// <param name="location">Location where to drop the object.</param>
    /// <param name="listen">The object to add.</param>
    /// <param name="actions">An optional action list.</param>
    public void AddDependency(PointF location, Listen listen, ActionList actions = null)
    {
      var action = new CreateObjectAction(IO.GetIoId(listen.GetType()), listen.InstanceId, location);
      _document.Objects.Add(listen, location);
      // Only without a caller list does this method commit undo, auto-save and start a regular
      // solution. A caller that supplies a list must do those itself.
      if (actions is null)
      {
        _document.Undo.Do(("Add", "Dependency"), action);
        _document.File.AutoSave(AutoSaveReason.ObjectAdded);
        _document.Solution.Start(SolutionMode.Regular);
        return;
      }

      actions.Add(action);
    }

    #endregion

    #region Deletion

    /// <summary>
    /// Delete the selected objects or wires from this document.
    /// </summary>
    /// <param name="actions">An optional action list.</param>
    /// <returns>The number of objects or wires deleted.</returns>
    public int DeleteSelection(ActionList actions = null)
    {
      // Snapshots of the selection are taken first, since deletion changes the selection.
      return DeleteObjects(_document.Objects.SelectedObjects.ToArray(), _document.Objects.SelectedWires.ToArray(),
        actions);
    }

    /// <summary>
    /// Delete a list of objects or wires from this document.
    /// </summary>
    /// <param name="objects">Objects to delete (or <c>Null</c> to not delete objects).</param>
    /// <param name="wires">Wires to delete (or <c>Null</c> to not delete wires).</param>
    /// <param name="actions">An optional action list.</param>
    /// <returns>The number of objects or wires deleted.</returns>
    public int DeleteObjects(IDocumentObject[] objects = null, WireEnds[] wires = null, ActionList? actions = null)
    {
      var objectCount = 0;
      var wireCount = 0;

      actions = Validate(actions, out var hasActions);
      if (objects != null)
      {
          // Three separate passes: all objects get their removal preparation, then all are
          // isolated, and only then is any removed. Every object is therefore still in the
          // document while wires and pins between deleted objects are recorded.
          foreach (var obj in objects)
          {
              if (obj is IRemovalAware removalAware)
                  removalAware.PrepareForRemoval(actions);
          }

        foreach (var obj in objects)
        {
          // The disconnections recorded here go into the same list, so undoing the deletion also
          // brings the wires back.
          IsolateObject(obj, true, true, true, actions);
        }

        foreach (var obj in objects)
        {
          objectCount++;
          actions.Add(new DeleteObjectAction(obj));
          _document.Objects.Remove(obj);
        }
      }

      if (wires != null)
      {
        foreach (var wire in wires)
        {
          var source = _document.Objects.FindParameter(wire.Source);
          var target = _document.Objects.FindParameter(wire.Target);

          // A wire whose end can't be found is skipped and not counted.
          if (source != null && target != null)
          {
            // The disconnection is recorded by hand and Disconnect gets no list, so it appears
            // only once in the undo record.
            actions.Add(new DisconnectAction(_document, wire.Source, wire.Target));
            Connections.Disconnect(source, target, null);
            // The target loses an input, so it is expired.
            target.Expire();
            wireCount++;
          }
        }
      }

      // Nothing changed: no undo record, no auto-save.
      if (objectCount is 0 && wireCount is 0)
        return 0;

      if (!hasActions)
      {
        // We know we changed something, so we add an undo item if necessary.
        string what;
        AutoSaveReason reason;
        if (objectCount is 0)
        {
          reason = AutoSaveReason.WireRemoved;
          what = wireCount is 1 ? "Wire" : "Wires";
        }
        else if (wireCount is 0)
        {
          reason = AutoSaveReason.ObjectRemoved;
          // A single deleted object is named in the undo label by its type name.
          what = objectCount is 1 ? objects[0].Nomen.Name : "Objects";
        }
        else
        {
          reason = AutoSaveReason.WireRemoved | AutoSaveReason.ObjectRemoved;
          what = "Objects and Wires";
        }

        _document.Undo.Do(new VerbNoun("Delete", what), actions);
        _document.File.AutoSave(reason);
      }
      return objectCount + wireCount;
    }

    /// <summary>
    /// Restore objects which were replaced by <see cref="Placeholder"/> objects
    /// when the document was read from file or paste clipboard.
    /// <para>This includes placeholders at all levels (group, clusters, etc).</para>
    /// </summary>
    /// <param name="actions">An (optional) undo action list.</param>
    /// <returns>The number of objects restored.</returns>
    public int RestorePlaceholders(ActionList actions = null)
    {
      // Restores placeholders in this document first, then in every cluster's inner document.
      actions = Validate(actions, out var hasActions);

      // --- A) Restore placeholders that live directly in the document ---
      var restored = RestoreDocumentPlaceholders(actions);

      // --- B) Descend into clusters and restore placeholders in their inner documents ---
      restored += RestoreClusterPlaceholders();

      // Zero restored means no undo record, no auto-save and no solution.
      if (restored is 0)
        return 0;

      if (!hasActions)
      {
        var what = restored is 1 ? "Missing Object" : "Missing Objects";
        _document.Undo.Do(new VerbNoun("Restore", what), actions);
        _document.File.AutoSave(AutoSaveReason.ObjectAdded | AutoSaveReason.ObjectRemoved);
        _document.Solution.Start();
      }

      return restored;
    }

    private int RestoreDocumentPlaceholders(ActionList actions)
    {
      var placeholders = new List<IPlaceholder>();
      // Placeholders are collected before any replacement, because replacing changes the
      // collection being iterated.
      foreach (var obj in _document.Objects.Forwards)
      {
        if (obj is IPlaceholder ph)
          placeholders.Add(ph);
      }

      if (placeholders.Count is 0)
        return 0;

      var restored = 0;
      foreach (var placeholder in placeholders)
      {
        // A placeholder that can't be resurrected stays in place and isn't counted.
        var originalObject = Resurrect(placeholder);
        if (originalObject is null)
          continue;

        // Undo item for restoring a placeholder object back to the original.
        actions.Add(new ReplaceObjectAction(placeholder, originalObject));

        // Replace on our document.
        _document.Objects.Remove(placeholder.InstanceId);
        _document.Objects.Add(originalObject);
        // The restored object is expired, so it is not taken as up to date.
        originalObject.Expire();

        // Refresh preset pickers which feed into the restored object.
        RefreshPresetPickers(originalObject);

        restored++;
      }

      if (restored > 0)
        Logger.Add(Level.Info, $"{restored} of {placeholders.Count} placeholder(s) were replaced by their original objects.");

      return restored;
    }

    private int RestoreClusterPlaceholders()
    {
      var total = 0;
      foreach (var obj in _document.Objects.Forwards)
      {
        if (!(obj is Cluster cluster))
          continue;

        var innerDoc = cluster.InnerDocument;
        // Each inner document gets its own undo record on its own undo stack, not in the caller's
        // list. The call inside also descends into nested clusters.
        var innerActions = new ActionList();
        var innerRestored = innerDoc.Methods.RestorePlaceholders(innerActions);

        if (innerRestored > 0)
        {
          innerDoc.Undo.Do(
            new VerbNoun("Restore", innerRestored is 1 ? "Missing Object" : "Missing Objects"),
            innerActions);

          cluster.Expire(); // invalidate layout/solution on the cluster
          // Inner restorations count toward the total. An outer undo record and auto-save then
          // still happen when only clusters changed.
          total += innerRestored;
        }
      }

      return total;
    }

    /// <summary>
    /// Any exception from a placeholder is logged and turned into null, so one bad placeholder
    /// doesn't stop the others.
    /// </summary>
    private static IDocumentObject Resurrect(IPlaceholder placeholder)
    {
      try
      {
        return placeholder.Resurrect();
      }
      catch (Exception ex)
      {
        Logger.Add(ex, $"{nameof(DocumentMethods)}.{nameof(Resurrect)}()");
        return null; // give up gracefully
      }
    }

    /// <summary>
    /// Walks the restored object and its family and refreshes every preset picker wired into one of
    /// their parameters. Input ids that don't resolve to a picker are skipped.
    /// </summary>
    private void RefreshPresetPickers(IDocumentObject restored)
    {
      foreach (var restoredObject in restored.EntireFamily)
      {
        if (!(restoredObject is IParameter param))
          continue;

        foreach (var id in param.Inputs.Forwards)
        {
          if (!(_document.Objects.Find(id) is PresetPickerObject picker))
            continue;

          picker.RefreshPresets();
        }
      }
    }

    /// <summary>
    /// Delete persistent data from all <see cref="Parameter"/> objects in the selection.
    /// </summary>
    /// <param name="actions">An (optional) undo action list.</param>
    /// <returns>The number of objects that had data removed.</returns>
    public int DeleteSelectionData(ActionList actions = null)
    {
      return DeleteObjectData(_document.Objects.SelectedObjects.ToArray(), actions);
    }

    /// <summary>
    /// Delete data from a list of parameters.
    /// </summary>
    /// <param name="objects">Objects to delete data from (or <c>Null</c> to do nothing).</param>
    /// <param name="actions">An (optional) undo action list.</param>
    /// <returns>the number of objects that had data removed.</returns>
    public int DeleteObjectData(IDocumentObject[] objects = null, ActionList actions = null)
    {
      var objectCount = 0;

      actions = Validate(actions, out var hasActions);
      if (objects != null)
      {
        foreach (var obj in objects)
        {
          // Counts parameters, not root objects. A component whose inputs carry data adds one for
          // each such input.
          var entireFamily = obj.EntireFamily;
          foreach (var subObject in entireFamily)
          {
            if (!(subObject is IParameter subParam))
              continue;

            var persistentData = subParam.PersistentDataWeak;
            // Parameters with no persistent data, or with data that has zero paths, are left as
            // they are and not counted.
            if (persistentData is null || persistentData.PathCount is 0)
              continue;

            objectCount++;
            // The action is recorded before the data is cleared.
            actions.Add(new PersistentDataAction(subParam, Guid.Empty));

            subParam.PersistentDataWeak = null;
            subParam.Expire();
          }
        }
      }

      if (objectCount is 0)
        return 0;

      if (!hasActions)
      {
        _document.Undo.Do(new VerbNoun("Delete", "Data"), actions);
        _document.File.AutoSave(AutoSaveReason.ObjectChanged);
      }
      return objectCount;
    }

    #endregion

    #region Clips

    /// <summary>
    /// Copy the contents of the current selection to one of the clipboards.
    /// <para>If objects are selected then their side connections (but not their interface connections) are copied too.</para>
    /// <para>No undo actions is needed for this method, as the document isn't changed.</para>
    /// </summary>
    /// <param name="clipboard">Which clipboard to copy to.</param>
    /// <returns><c>true</c> if the operation was copied to the clipboard, <c>false</c> otherwise.</returns>
    public bool CopySelection(ClipboardKind clipboard)
    {
      // Instance clipboards are rejected with an exception, not a false result.
      if (clipboard is ClipboardKind.Instance)
        throw new InvalidOperationException("Instance clipboards cannot be used for this method.");

      var dio = new DocumentIO(_document, true, true, false, true);
      var ret = dio.Copy(clipboard);
      if (!ret)
        return false;

      // A fresh copy restarts the paste offset, so the next offset paste lands one step from the
      // copied content.
      _pasteOffset = 0;
      return true;
    }

    /// <summary>
    /// Cut the current selection to a specified clipboard.
    /// <para>If objects are cut then their side connections (but not their interface connections) are cut too.</para>
    /// </summary>
    /// <param name="clipboard">Which clipboard to copy to.</param>
    /// <param name="actions">An (optional) undo action list.</param>
    /// <returns><c>true</c> if the operation was copied to the clipboard, <c>false</c> otherwise.</returns>
    public bool CutSelection(ClipboardKind clipboard, ActionList actions = null)
    {
      var ok = CopySelection(clipboard);
      if (!ok)
        return false;

      // Deletion happens only after a successful copy. The result is true even when nothing was
      // deleted.
      DeleteSelection(actions);
      return true;
    }

    /// <summary>
    /// Paste the contents of a clipboard into this document.
    /// </summary>
    /// <param name="clipboard">Clipboard to paste from.</param>
    /// <param name="behaviour">Behaviour of the paste operation.</param>
    /// <param name="actions">An (optional) undo action list.</param>
    /// <returns><c>true</c> if the operation completed normally, <c>false</c> on failure.</returns>
    public bool PasteFromClipboard(ClipboardKind clipboard, PasteBehaviour behaviour, ActionList actions = null)
    {
      if (clipboard is ClipboardKind.Instance)
        throw new InvalidOperationException("Instance clipboards cannot be used for this method.");

      var dio = new DocumentIO(null, true, true, false, true);
      var ok1 = dio.Paste(clipboard);
      if (!ok1)
        return false;

      return PasteDocument(dio.Document, behaviour, actions);
    }

    /// <summary>
    /// Returns false for a null or empty document, before any selection is changed.
    /// </summary>
    private bool PasteDocument(Document doc1, PasteBehaviour behaviour, ActionList actions)
    {
      var doc0 = _document;

      if (doc1 is null)
        return false;
      if (doc1.Objects.Count is 0)
        return false;

      var moveX = 0;
      var moveY = 0;

      // Old objects.
      if (behaviour.HasFlag(PasteBehaviour.DeselectOldObjects))
        DeselectAll();

      // New objects.
      if (behaviour.HasFlag(PasteBehaviour.DeselectNewObjects))
        doc1.Methods.DeselectAll();
      if (behaviour.HasFlag(PasteBehaviour.SelectNewObjects))
        doc1.Methods.SelectAll();

      // Move.
      if (behaviour.HasFlag(PasteBehaviour.Centre))
      {
        // Objects without a layout would have empty bounds and throw off the centring, so they are
        // laid out first.
        foreach (var attr in doc1.Objects.Attributes)
        {
          if (attr.Bounds.IsEmpty)
            attr.Layout(Shape.Default);
        }
        var originalBounds = doc0.Projection.Item1;
        var newBounds = doc1.Objects.AttributeBounds;

        // Moves the pasted centre onto the X and Y of doc0.Projection.Item1, rounded to whole
        // units.
        moveX = (int)Math.Round(originalBounds.X - newBounds.Center.X);
        moveY = (int)Math.Round(originalBounds.Y - newBounds.Center.Y);
      }

      if (behaviour.HasFlag(PasteBehaviour.Offset))
      {
        // Each offset paste moves 30 units further down than the previous one. The third paste
        // after a copy is shifted by 90.
        _pasteOffset++;

        moveX += 0 * _pasteOffset;
        moveY += 30 * _pasteOffset;
      }

      if (moveX != 0 || moveY != 0)
      {
        foreach (var obj in doc1.Objects.PrimaryAndSecondary)
        {
          var pivot = obj.Attributes.Pivot;
          pivot.X += moveX;
          pivot.Y += moveY;
          obj.Attributes.Pivot = pivot;
        }
      }

      // New ids prevent clashes when the same clipboard is pasted more than once.
      doc1.Objects.ChangeAllIds();
      var hasActions = actions != null;
      actions ??= new ActionList();
      _document.Objects.Absorb(doc1.Objects, behaviour.HasFlag(PasteBehaviour.ReinstateInputs), behaviour.HasFlag(PasteBehaviour.ReinstateOutputs), actions);

      if (!hasActions)
        _document.Undo.Do(new VerbNoun("Paste", "Objects"), actions);

      // Auto-saves even when the caller supplies a list.
      _document.File.AutoSave(AutoSaveReason.WireAdded | AutoSaveReason.ObjectAdded);

      return true;
    }

    /// <summary>
    /// Handle the paste shortcut for the case when Grasshopper 2 finds a
    /// Grasshopper 1 schema XML snippet (as produced by Grasshopper 1 /
    /// Rhino 8 on copy) on the clipboard. The XML is converted to a G2
    /// document via the Grasshopper 1 SDK shim, offered to the user, and
    /// pasted with offset/centre/select behaviour identical to the native
    /// G2 paste path.
    /// </summary>
    /// <param name="actions">An (optional) undo action list.</param>
    /// <returns><c>true</c> if content was pasted; <c>false</c> otherwise
    /// (no text on clipboard, not G1-XML, shim not ready, user cancelled,
    /// or conversion produced no objects).</returns>
    public bool PasteGrasshopper1XmlFromClipboard(ActionList actions = null)
    {
      try
      {
        if (!global::Eto.Forms.Clipboard.Instance.ContainsText)
          return false;

        var text = global::Eto.Forms.Clipboard.Instance.Text;
        if (string.IsNullOrWhiteSpace(text))
          return false;

        // Cheap marker check in case a user has a huge non-XML dump on the clipboard.
        if (!text.Contains("<!--Grasshopper archive-->"))
          return false;

        // If the shim isn't available, bail out silently.
        var g1 = Grasshopper1.Instance;
        if (g1 is null)
          return false;

        // Run the G1 XML through the SDK to produce an IGH_Document.
        var ghDoc = g1.CreateDocumentFromXml(text);
        if (ghDoc is null)
          return false;

        // Ask the user for migration level.
        var level = Migration.MigrationDialog.Ask(owner: null, "The Grasshopper 1 content on the clipboard", "Paste", ghDoc);
        if (level is null)
          return false; // user cancelled

        // Convert and paste — paste semantics identical to the native G2 paste path.
        var doc1 = DocumentIO.Convert1(ghDoc, level.Value);
        // Uses the same flags and the same PasteDocument as a native paste. The shared
        // _pasteOffset therefore keeps stepping across both kinds of paste.
        var behaviour = PasteBehaviour.Offset | PasteBehaviour.Centre
                      | PasteBehaviour.DeselectOldObjects | PasteBehaviour.SelectNewObjects;

        return PasteDocument(doc1, behaviour, actions);
      }
      catch (Exception ex)
      {
        Logger.Add(ex, $"{nameof(DocumentMethods)}.{nameof(PasteGrasshopper1XmlFromClipboard)}()");
        return false;
      }
    }

    #endregion

    #region Groups and clusters

    /// <summary>
    /// Group the selected objects into a new <see cref="GroupObject"/>.
    /// </summary>
    /// <param name="name">Name of the new group (can be null or empty).</param>
    /// <param name="colour">The (optional) colour of the new group. If left null, the default blue is used.</param>
    /// <param name="actions">An optional action list.</param>
    /// <returns>A new <see cref="GroupObject"/> which contains the selected objects, or <c>null</c> on failure.</returns>
    public GroupObject GroupSelection(string name = null, Family? colour = null, ActionList actions = null)
    {
      var objects = _document.Objects.SelectedObjects?.ToArray();
      if (objects.IsNullOrEmpty())
        return null;

      return GroupObjects(objects, name, colour, actions);
    }

    /// <summary>
    /// Group the given objects into a new <see cref="GroupObject"/>.
    /// </summary>
    /// <param name="objects">Objects to group.</param>
    /// <param name="name">Name of the new group (can be null or empty).</param>
    /// <param name="colour">The (optional) colour of the new group. If left null, the default blue is used.</param>
    /// <param name="actions">An optional action list.</param>
    /// <returns>A new <see cref="GroupObject"/> which contains the selected objects, or <c>null</c> on failure.</returns>
    public GroupObject GroupObjects(IDocumentObject[] objects, string name = null, Family? colour = null,
      ActionList actions = null)
    {
      if (objects.IsNullOrEmpty())
        return null;

      // A null name becomes empty and a null colour becomes Family.Blue.
      var group = new GroupObject { UserName = name ?? string.Empty, GroupColour = colour.GetValueOrDefault(Family.Blue) };
      group.SetCreationInfo();

      foreach (var obj in objects)
      {
        // Throwing here happens before the group is added, so the document stays unchanged.
        if (obj.Document == _document)
          group.AddContent(obj.InstanceId);
        else
          throw new Exception("Only objects already in this document mat be grouped.");
      }

      var action = new CreateObjectAction(IO.GetIoId(group.GetType()), group.InstanceId, group.Attributes.Pivot);
      _document.Objects.Add(group);
      if (actions is null)
        _document.Undo.Do(("Create", "Group"), action);
      else
        actions.Add(action);

      return group;
    }

    #endregion
    /// <summary>
    /// Make room for a new "cell" on the canvas.
    /// </summary>
    /// <param name="before"></param>
    /// <param name="after"></param>
    /// <param name="actions"></param>
    public void MakeRoom(RectangleF before, RectangleF after, ActionList? actions = null)
    {
      // Nothing to make room for.
      if (after.Width <= 0 || after.Height <= 0)
        return;

      var snap = SnappingSettings.Current;
      var maxHGap = snap.HorizontalGapSize;
      var maxVGap = snap.VerticalGapSize;

      var hasActions = actions is not null;
      var undo = actions ?? new ActionList();

      var intersecting = new List<GroupObject>();
      var insidePlacedGroups = new HashSet<Guid>();

      // Groups with empty bounds are never treated as units.
      foreach (var group in _document.Objects.Groups)
      {
        var bounds = group.Attributes.AggregateBounds;
        if (bounds.Width <= 0 || bounds.Height <= 0)
          continue;

        // "inside" means the group's bounds fully contain the old cell, as a group that the cell
        // is being placed into would.
        var inside = bounds.Left <= before.Left && bounds.Top <= before.Top
                  && bounds.Right >= before.Right && bounds.Bottom >= before.Bottom;
        if (bounds.Left >= before.Left && !inside)
        {
          intersecting.Add(group);
          // Mark the *members* of this group so we skip re-adding the group's
          // own inner objects as standalone participants later.
          foreach (var id in group.ContentIds)
            insidePlacedGroups.Add(id);
        }
      }

      var candidates = new List<MoveCandidate>();

      // Groups intersecting.
      foreach (var group in intersecting)
      {
        // Use what the group currently contains.
        var members = group.Content.ToArray();
        if (members.Length is 0)
          continue;
        candidates.Add(new MoveCandidate.Group(group, members));
      }

      // All other objects that aren't members of an intersecting group.
      foreach (var obj in _document.Objects.Forwards)
      {
        // Group objects are never moved directly. Moving a group means moving its members, see
        // MoveCandidate.Group.
        if (obj is GroupObject)
          continue;
        if (insidePlacedGroups.Contains(obj.InstanceId))
          continue;

        candidates.Add(new MoveCandidate.Single(obj));
      }

      // The order matters. The vertical passes take their snapshots after the rightward pass has
      // moved things.
      CascadeRight(before, after, candidates, maxHGap, undo);
      CascadeVertical(before, after, candidates, maxVGap, undo, up: true);
      CascadeVertical(before, after, candidates, maxVGap, undo, up: false);

      // An undo record is only made when the caller gave no list and at least one pivot actually
      // changed.
      if (!hasActions && undo.Count > 0)
        _document.Undo.Do(new VerbNoun("Make", "Room"), undo);
    }

    /// <summary>
    /// Bounds of a candidate captured before a cascade pass moves anything.
    /// </summary>
    private readonly struct ParticipantSnapshot
    {
      public ParticipantSnapshot(MoveCandidate candidate, RectangleF original)
      {
        Candidate = candidate;
        Original = original;
      }
      public MoveCandidate Candidate { get; }
      public RectangleF Original { get; }
    }

    /// <summary>
    /// An already placed object, with its bounds from before the pass (used for gap measuring) and
    /// after it (used as the new position).
    /// </summary>
    private readonly struct ObstacleSnapshot
    {
      public ObstacleSnapshot(RectangleF original, RectangleF current)
      {
        Original = original;
        Current = current;
      }
      public RectangleF Original { get; }
      public RectangleF Current { get; }
    }

    /// <summary>
    /// Pushes every candidate lying wholly right of the old cell further right so that it clears
    /// the grown cell. Candidates are processed from left to right. Each one, once placed, becomes
    /// an obstacle for those after it, so a whole row moves along like a wave.
    /// </summary>
    private static void CascadeRight(
      RectangleF before, RectangleF after,
      List<MoveCandidate> candidates, float maxGap, ActionList undo)
    {
      // Candidates are filtered and snapshotted once, before anything in this pass moves. Original
      // therefore always holds the layout from before this pass, even after earlier participants
      // have been translated.
      var participants = candidates
        .Where(c => c.Bounds.Left >= before.Right) // must be right of the force field
        .Select(c => new ParticipantSnapshot(c, c.Bounds))
        .OrderBy(p => p.Original.Left)
        .ToList();

      if (participants.Count is 0)
        return;

      // The first obstacle is the cell itself. Its original rectangle is "before" and its current
      // rectangle is "after", so gaps are measured against the old cell and positions against the
      // new one.
      var obstacles = new List<ObstacleSnapshot>
      {
        new(before, after),
      };

      foreach (var p in participants)
      {
        var cur = p.Candidate.Bounds;
        var origin = p.Original;

        // Stays at negative infinity when no obstacle shares a horizontal band with this
        // candidate. The candidate then stays put, but it is still added as an obstacle below.
        var newLeft = float.NegativeInfinity; // max over obstacles
        foreach (var o in obstacles)
        {
          // continue only if bands overlap
          if (o.Current.Top >= cur.Bottom) continue;
          if (o.Current.Bottom <= cur.Top) continue;

          // The spacing the candidate originally had from this obstacle is kept, up to maxGap.
          // Example: before.Right 100, after.Right 160, candidate Left 110 and maxGap 20 give gap
          // 10 and proposed 170, so the candidate moves 60 to the right. With candidate Left 150
          // the gap is clamped to 20, proposed is 180 and it moves 30.
          var gap = origin.Left - o.Original.Right;
          if (gap < 0) gap = 0;
          var applied = Math.Min(gap, maxGap);
          var proposed = o.Current.Right + applied;

          if (proposed > newLeft) newLeft = proposed;
        }

        // Candidates only ever move right, never left, and only by the amount needed to clear the
        // furthest obstacle.
        if (newLeft > cur.Left)
        {
          p.Candidate.Translate(newLeft - cur.Left, 0f, undo);
        }

        // The original bounds are stored next to the moved ones, so later candidates measure their
        // gap against where this one used to be.
        obstacles.Add(new ObstacleSnapshot(origin, p.Candidate.Bounds));
      }
    }

    /// <summary>
    /// Pushes candidates that sit above (up) or below (down) the old cell and overlap it
    /// horizontally. MakeRoom runs this after CascadeRight, so the snapshots here already include
    /// any horizontal moves.
    /// </summary>
    private static void CascadeVertical(
      RectangleF before, RectangleF after,
      List<MoveCandidate> candidates, float maxGap,
      ActionList undo, bool up)
    {
      bool HorizOverlap(RectangleF b)
      {
        if (b.Left >= before.Right) return false;
        if (b.Right <= before.Left) return false;
        // A candidate whose vertical middle equals the cell's middle counts as "up". The two
        // vertical passes therefore never both pick the same candidate.
        if (up)
        {
          if (b.MiddleY > before.MiddleY) return false;
        }
        else
        {
          if (b.MiddleY <= before.MiddleY) return false;
        }
        return true;
      }

      var participants = candidates
        .Where(c => HorizOverlap(c.Bounds))
        .Select(c => new ParticipantSnapshot(c, c.Bounds))
        .ToList();

      // Closest-to-before first: for Up, descending by bottom (max); for Down, ascending by top (min).
      participants = (up
        ? participants.OrderByDescending(p => p.Original.Bottom)
        : participants.OrderBy(p => p.Original.Top)).ToList();

      if (participants.Count is 0)
        return;

      var obstacles = new List<ObstacleSnapshot>
      {
        new(before, after),
      };

      foreach (var p in participants)
      {
        var cur = p.Candidate.Bounds;
        var origin = p.Original;

        // For up this is the lowest bottom allowed; for down it is the highest top allowed. It
        // stays infinite when no obstacle overlaps horizontally, and then no move happens.
        var extreme = up ? float.PositiveInfinity : float.NegativeInfinity;

        foreach (var o in obstacles)
        {
          // horizontal line overlap
          if (o.Current.Left >= cur.Right) continue;
          if (o.Current.Right <= cur.Left) continue;

          if (up)
          {
            // obstacle above our group: snug cap on its bottom
            var gap = o.Original.Top - origin.Bottom;
            if (gap < 0) gap = 0;
            var applied = Math.Min(gap, maxGap);
            var proposedBottom = o.Current.Top - applied;
            if (proposedBottom < extreme) extreme = proposedBottom;
          }
          else
          {
            // obstacle below our group: snug cap on its top
            var gap = origin.Top - o.Original.Bottom;
            if (gap < 0) gap = 0;
            var applied = Math.Min(gap, maxGap);
            var proposedTop = o.Current.Bottom + applied;
            if (proposedTop > extreme) extreme = proposedTop;
          }
        }

        if (up)
        {
          // Candidates only move away from the cell. A candidate already beyond the limit is left
          // alone.
          if (cur.Bottom > extreme)
            p.Candidate.Translate(0f, extreme - cur.Bottom, undo);
        }
        else
        {
          if (cur.Top < extreme)
            p.Candidate.Translate(0f, extreme - cur.Top, undo);
        }

        obstacles.Add(new ObstacleSnapshot(origin, p.Candidate.Bounds));
      }
    }

    /// <summary>
    /// Something MakeRoom may shift: either a single object, or all members of a group together.
    /// </summary>
    private abstract class MoveCandidate
    {
      public abstract RectangleF Bounds { get; }
      public abstract void Translate(float dx, float dy, ActionList undo);

      public sealed class Single : MoveCandidate
      {
        private readonly IDocumentObject _obj;
        public Single(IDocumentObject obj) { _obj = obj; }
        public override RectangleF Bounds => _obj.Attributes.AggregateBounds;
        public override void Translate(float dx, float dy, ActionList undo)
        {
          // A zero move adds no undo entry, so untouched candidates leave the undo list empty.
          if (dx == 0f && dy == 0f) return;
          undo?.Add(new PivotAction(_obj));
          _obj.Attributes.Move(dx, dy);
        }
      }

      public sealed class Group : MoveCandidate
      {
        private readonly GroupObject _group;
        private readonly IDocumentObject[] _members;

        public Group(GroupObject group, IDocumentObject[] members)
        {
          _group = group;
          _members = members;
        }

        public override RectangleF Bounds => _group.Attributes.AggregateBounds;

        /// <summary>
        /// Each member gets its own PivotAction and is moved one by one. The group object itself is
        /// never moved, and its bounds come from its members.
        /// </summary>
        public override void Translate(float dx, float dy, ActionList undo)
        {
          if (dx == 0f && dy == 0f) return;

          foreach (var obj in _members)
          {
            undo?.Add(new PivotAction(obj));
            obj.Attributes.Move(dx, dy);
          }
        }
      }
    }

    #region Chains and Clusters

    /// <summary>
    /// Create a chain from the selected objects. The objects need to form a one-dimensional graph
    /// to count as a chain.
    /// </summary>
    /// <param name="actions">An optional action list.</param>
    /// <returns>A new <see cref="Chain"/>, or <c>null</c> on failure.</returns>
    public Chain ChainSelection(ActionList actions = null)
    {
      var objects = _document.Objects.SelectedObjects.ToArray();
      if (objects.IsNullOrEmpty())
        return null;

      return ChainObjects(objects, actions);
    }

    /// <summary>
    /// Create a chain from a list of objects. The objects need to form a one-dimensional graph
    /// to count as a chain.
    /// </summary>
    /// <param name="objects">Objects to make a chain out of.</param>
    /// <param name="actions">An optional action list.</param>
    /// <returns>A new <see cref="Chain"/>, or <c>null</c> on failure.</returns>
    public Chain ChainObjects(IDocumentObject[] objects, ActionList actions = null)
    {
      // Validate the collection of objects.
      if (objects is null || objects.Length < 2)
        return null;

      // Must form a single linear path.
      var connectivity = new Connectivity(objects);
      // first and last are the two ends of the single linear path. Any branching or disconnected
      // set returns null.
      if (!connectivity.IsLinear(connectivity.AllNodes, out var first, out var last))
        return null;

      // first.Id and last.Id are Guids. Find the matching IDocumentObject instances
      IDocumentObject startObject = null, endObject = null;
      foreach (var o in objects)
      {
        if (o.InstanceId == first.Id) startObject = o;
        if (o.InstanceId == last.Id) endObject = o;
      }

      if (startObject is null || endObject is null)
        return null;

      actions = Validate(actions, out var hasActions);

      // The chain is centred on the union of the original objects' bounds.
      var m = objects[0].Attributes.Bounds;
      for (var i = 1; i < objects.Length; i++)
        m.Union(objects[i].Attributes.Bounds);

      // Create the chain and add to the document.
      var chain = new Chain(first.Id, last.Id, objects);
      _document.Objects.Add(chain, m.Center);
      actions.Add(new CreateObjectAction(chain));

      // Migrate connections to the chain's source and target parameters.
      chain.MigrateConnections(startObject, endObject, actions);

      // Remove child objects.
      foreach (var child in objects)
      {
        actions.Add(new DeleteObjectAction(child));
        _document.Objects.Remove(child);
      }

      if (!hasActions)
      {
        _document.Undo.Do(new VerbNoun("Create", "Chain"), actions);
        _document.File.AutoSave(
          AutoSaveReason.WireAdded | AutoSaveReason.WireRemoved
          | AutoSaveReason.ObjectAdded | AutoSaveReason.ObjectRemoved);
      }

      return chain;
    }

    /// <summary>
    /// Query whether a collection of objects could form a valid chain.
    /// </summary>
    public bool CanCreateChain(IEnumerable<IDocumentObject> objects, out string whyNot)
    {
      // A null collection is checked as an empty one.
      return Chain.ValidateChain(
        objects?.ToArray() ?? Array.Empty<IDocumentObject>(),
        out _, out _, out whyNot);
    }

    /// <summary>
    /// Query whether a collection of objects could form a valid cluster (non-concave).
    /// </summary>
    public bool CanCreateCluster(IEnumerable<IDocumentObject> objects, out string whyNot)
    {
      // Null and empty both give the same reason. Only empty and concave subsets are rejected; any
      // other topology is accepted.
      if (objects is null)
      {
        whyNot = "A cluster requires at least one object.";
        return false;
      }

      var topology = _document.Objects.Connectivity.SubsetTopology(objects);
      switch (topology)
      {
        case GraphTopology.Empty:
          whyNot = "A cluster requires at least one object.";
          return false;
        case GraphTopology.Concave:
          whyNot = "A cluster may not contain a concave set of objects.";
          return false;
      }

      whyNot = null;
      return true;
    }

    /// <summary>
    /// Create a cluster from the selected objects.
    /// </summary>
    /// <param name="actions">An optional action list.</param>
    /// <returns>A new <see cref="Cluster"/>, or <c>null</c> on failure.</returns>
    public IDocumentObject ClusterSelection(ActionList actions = null)
    {
      var objects = _document.Objects.SelectedObjects.ToArray();
      return ClusterObjects(objects, actions);
    }

    /// <summary>
    /// Create a cluster from a list of objects.
    /// </summary>
    /// <param name="objects">Objects to be clustered. Cannot be null or empty.</param>
    /// <returns>A new <see cref="Cluster"/>, or <c>null</c> on failure.</returns>
    public IDocumentObject ClusterObjects(IDocumentObject[] objects, ActionList actions = null)
    {
      if (objects.IsNullOrEmpty())
        return null;

      // Validate the collection of objects.
      if (!CanCreateCluster(objects, out _))
        return null;

      // Calculate center point of the combined bounds.
      var m = objects[0].Attributes.Bounds;
      for (var i = 1; i < objects.Length; i++)
      {
        var obj = objects[i];
        obj.Selection = ObjectSelection.Unselected;
        m.Union(obj.Attributes.Bounds);
      }

      // Create the cluster and add to the document.
      var cluster = new Cluster(objects, out var pIx, out var qIx);

      actions = Validate(actions, out var hasActions);
      // Validate has made the list non-null, so DropObject records into it instead of committing
      // its own undo.
      _document.Methods.DropObject(cluster, m.Center, actions);

      // Migrate connections to the cluster's parameters.
      for (var i = 0; i < cluster.Parameters.InputCount; ++i)
      {
        var clusterParameter = cluster.Parameters.Input(i);
        foreach (var id in pIx[i])
        {
          var parameter = _document.Objects.FindParameter(id);
          if (parameter is null)
            continue;

          Grasshopper2.Parameters.Connections.MigrateAllInputs(parameter, clusterParameter, actions);
        }
      }
      for (var i = 0; i < cluster.Parameters.OutputCount; i++)
      {
        var clusterParameter = cluster.Parameters.Output(i);
        foreach (var id in qIx[i])
        {
          var parameter = _document.Objects.FindParameter(id);
          if (parameter is null)
            continue;

          Grasshopper2.Parameters.Connections.MigrateAllOutputs(parameter, clusterParameter, actions);
        }
      }

      // Wires are migrated before deletion, because deleting isolates the objects and would drop
      // any wire still attached. With the list passed in, DeleteObjects doesn't commit undo
      // itself.
      _document.Methods.DeleteObjects(objects, null, actions);
      if (!hasActions)
      {
        _document.Undo.Do(new VerbNoun("Create", "Cluster"), actions);
        _document.File.AutoSave(
          AutoSaveReason.WireAdded | AutoSaveReason.WireRemoved
          | AutoSaveReason.ObjectAdded | AutoSaveReason.ObjectRemoved);
      }

      return cluster;
    }

    #endregion

    #region Selection

    /// <summary>
    /// Select all non-selected objects in the document.
    /// </summary>
    /// <returns>The number of objects newly selected.</returns>
    public int SelectAll()
    {
      // Only objects that weren't selected are counted. Selection changes are never recorded for
      // undo.
      var ret = 0;
      var primaryOrSecondary = _document.Objects.PrimaryAndSecondary;
      foreach (var obj in primaryOrSecondary)
      {
        if (obj.Selected)
          continue;

        ret++;
        obj.Selection = ObjectSelection.Selected;
      }

      return ret;
    }

    /// <summary>
    /// Deselect all selected objects in the document.
    /// </summary>
    /// <returns>The number of objects newly deselected.</returns>
    public int DeselectAll()
    {
      var ret = 0;
      var primaryOrSecondary = _document.Objects.PrimaryAndSecondary;
      foreach (var obj in primaryOrSecondary)
      {
        if (!obj.Selected)
          continue;

        ret++;
        obj.Selection = ObjectSelection.Unselected;
      }
      return ret;
    }

    /// <summary>
    /// Invert the selection in the document.
    /// </summary>
    /// <returns>How many objects changed state: newly selected or unselected.</returns>
    public int InvertSelection()
    {
      var ret = 0;
      var primaryOrSecondary = _document.Objects.PrimaryAndSecondary;
      // Every object visited changes state, so the count is the number of primary and secondary
      // objects.
      foreach (var obj in primaryOrSecondary)
      {
        if (obj.Selected)
        {
          ret++;
          obj.Selection = ObjectSelection.Unselected;
        }
        else
        {
          ret++;
          obj.Selection = ObjectSelection.Selected;
        }
      }

      return ret;
    }

    /// <summary>
    /// Shift the selection up or down the topology of directed acyclic graph.
    /// <para>For an empty selection, upstream will grow the selection as a whole by one step downstream,
    /// and downstream will grow the selection as a whole by one step upstream.</para>
    /// </summary>
    /// <param name="upstream"><c>true</c> to shift up-stream (towards source node), <c>false</c> to shift down-stream (towards sink node).</param>
    /// <returns>How many objects changed state: newly selected or unselected.</returns>
    public int ShiftSelection(bool upstream)
    {
      return 0;
    }

    /// <summary>
    /// Grow the selection with any number of objects that are one-step removed in the topology of a directed acyclic graph.
    /// </summary>
    /// <param name="downstream">True to grow towards the objects which are deeper down-stream (down the directed topology).</param>
    /// <param name="upstream">True to grow towards the objects which are deeper up-stream.</param>
    public int GrowSelection(bool upstream, bool downstream)
    {
      return 0;
    }

    #endregion

    #region Activity and display

    /// <summary>
    /// Enable all the selected objects in this document.
    /// </summary>
    /// <param name="actions">An optional action list.</param>
    /// <returns>The total number of objects activated.</returns>
    public int EnableSelected(ActionList actions = null)
    {
      var objects = _document.Objects.SelectedObjects.ToArray();
      return EnableObjects(objects, actions);
    }

    /// <summary>
    /// Enable a number of objects in this document.
    /// </summary>
    /// <param name="objects">Objects to enable.</param>
    /// <param name="actions">An optional action list.</param>
    /// <returns>The total number of objects activated.</returns>
    public int EnableObjects(IDocumentObject[] objects, ActionList actions = null)
    {
      actions = Validate(actions, out var hasActions);

      var count = 0;
      foreach (var obj in objects)
      {
        // Only Disabled objects are enabled; objects in any other activity state are skipped and
        // not counted.
        if (obj.Activity != ObjectActivity.Disabled)
          continue;

        count++;
        actions.Add(new ObjectActivityAction(obj));
        obj.Activity = ObjectActivity.Enabled;
        // The object is expired after its activity changes.
        obj.Expire();
      }

      if (!hasActions && count > 0)
      {
        _document.Undo.Do(new VerbNoun("Enable", "Objects"), actions);
        _document.File.AutoSave(AutoSaveReason.ObjectEnabled);
      }

      return count;
    }

    /// <summary>
    /// Disable all the selected objects in this document.
    /// </summary>
    /// <param name="actions">An optional action list.</param>
    /// <returns>The total number of objects deactivated.</returns>
    public int DisableSelected(ActionList actions = null)
    {
      var objects = _document.Objects.SelectedObjects.ToArray();
      return DisableObjects(objects, actions);
    }

    /// <summary>
    /// Disable a number of objects in this document.
    /// </summary>
    /// <param name="objects">Objects to disable.</param>
    /// <param name="actions">An optional action list.</param>
    /// <returns>The total number of objects deactivated.</returns>
    public int DisableObjects(IDocumentObject[] objects, ActionList actions = null)
    {
      actions = Validate(actions, out var hasActions);

      var count = 0;
      foreach (var obj in objects)
      {
        // Only Enabled objects are disabled; objects in any other activity state are left
        // untouched.
        if (obj.Activity is not ObjectActivity.Enabled)
          continue;

        count++;
        actions.Add(new ObjectActivityAction(obj));
        obj.Activity = ObjectActivity.Disabled;
        obj.Expire();
      }

      if (!hasActions && count > 0)
      {
        _document.Undo.Do(new VerbNoun("Disable", "Objects"), actions);
        _document.File.AutoSave(AutoSaveReason.ObjectEnabled);
      }

      return count;
    }

    /// <summary>
    /// Show all the selected (hidden) objects in this document.
    /// </summary>
    /// <param name="actions">An optional action list.</param>
    /// <returns>The total number of objects shown.</returns>
    public int ShowSelected(ActionList actions = null)
    {
      var objects = _document.Objects.SelectedObjects.ToArray();
      return ShowObjects(objects, actions);
    }

    /// <summary>
    /// Show all the objects (that are hidden).
    /// </summary>
    /// <param name="objects">Objects to show.</param>
    /// <param name="actions">An optional action list.</param>
    /// <returns>The total number of objects shown.</returns>
    public int ShowObjects(IDocumentObject[] objects, ActionList actions = null)
    {
      actions = Validate(actions, out var hasActions);

      var count = 0;
      foreach (var obj in objects)
      {
        // Only hidden objects that can display are changed. Visibility changes are recorded for
        // undo but not auto-saved.
        if (obj.Display is not ObjectDisplay.Hidden)
          continue;

        if (!obj.DisplayCapable)
          continue;

        count++;
        actions.Add(new ObjectDisplayAction(obj));
        obj.Display = ObjectDisplay.Visible;
      }
      if (!hasActions && count > 0)
        _document.Undo.Do(new VerbNoun("Show", "Objects"), actions);
      return count;
    }

    /// <summary>
    /// Hide all the selected (shown) objects in this document.
    /// </summary>
    /// <param name="actions">An optional action list.</param>
    /// <returns>The total number of objects hidden.</returns>
    public int HideSelected(ActionList actions = null)
    {
      var objects = _document.Objects.SelectedObjects.ToArray();
      return HideObjects(objects, actions);
    }

    /// <summary>
    /// Hide all the objects (that are shown).
    /// </summary>
    /// <param name="objects">Objects to hide.</param>
    /// <param name="actions">An optional action list.</param>
    /// <returns>The total number of objects hidden.</returns>
    public int HideObjects(IDocumentObject[] objects, ActionList actions = null)
    {
      actions = Validate(actions, out var hasActions);

      var count = 0;
      foreach (var obj in objects)
      {
        if (obj.Display is not ObjectDisplay.Visible)
          continue;

        if (!obj.DisplayCapable)
          continue;

        count++;
        actions.Add(new ObjectDisplayAction(obj));
        obj.Display = ObjectDisplay.Hidden;
      }
      if (!hasActions && count > 0)
        _document.Undo.Do(new VerbNoun("Hide", "Objects"), actions);

      return count;
    }

    /// <summary>
    /// Toggle the display attribute of all selected objects in this document.
    /// </summary>
    /// <param name="actions">An optional action list.</param>
    /// <returns>The total number of objects toggled.</returns>
    public int ToggleDisplaySelected(ActionList actions = null)
    {
      var objects = _document.Objects.SelectedObjects.ToArray();
      return ToggleDisplayObjects(objects, actions);
    }

    /// <summary>
    /// Toggle the display attribute of all objects in the list.
    /// </summary>
    /// <param name="objects">Objects to toggle.</param>
    /// <param name="actions">An optional action list.</param>
    /// <returns>The total number of objects toggled.</returns>
    public int ToggleDisplayObjects(IDocumentObject[] objects, ActionList actions = null)
    {
      actions = Validate(actions, out var hasActions);

      var count = 0;
      foreach (var obj in objects)
      {
        if (!obj.DisplayCapable)
          continue;

        count++;
        actions.Add(new ObjectDisplayAction(obj));
        // Any state other than Visible becomes Visible. Every object that can display is counted.
        obj.Display = (obj.Display is ObjectDisplay.Visible) ? ObjectDisplay.Hidden : ObjectDisplay.Visible;
      }
      if (!hasActions && count > 0)
        _document.Undo.Do(new VerbNoun("Toggle", "Display"), actions);

      return count;
    }

    /// <summary>
    /// Set the colour override for all selected objects in this document.
    /// </summary>
    /// <param name="colour">Colour override. Pass <c>null</c> to clear.</param>
    /// <param name="actions">An optional action list.</param>
    /// <returns>The total number of objects modified.</returns>
    public int SetColourOverrideSelected(Types.Colour.Colour colour = null, ActionList actions = null)
    {
      var objects = _document.Objects.SelectedObjects.ToArray();
      return SetColourOverrideObjects(objects, colour, actions);
    }

    /// <summary>
    /// Set the colour override for a list of objects.
    /// </summary>
    /// <param name="objects">Objects whose colour override should be set.</param>
    /// <param name="colour">Colour override. Pass <c>null</c> to clear.</param>
    /// <param name="actions">An optional action list.</param>
    /// <returns>The total number of objects modified.</returns>
    public int SetColourOverrideObjects(IDocumentObject[] objects, Types.Colour.Colour colour = null, ActionList actions = null)
    {
      // True when the parameter already has the requested override. A null request matches a
      // parameter with no override.
      bool Matches(IParameter prm)
      {
        if (colour is null)
          return prm.ColourOverride is null;
        if (prm.ColourOverride is null)
          return false;
        return colour.Equals(prm.ColourOverride);
      }

      actions = Validate(actions, out var hasActions);

      var count = 0;
      foreach (var rootObject in objects)
      {
        // Walks each root object and its family, so a component's own parameters get the override
        // too.
        foreach (var obj in rootObject.EntireFamily)
        {
          if (!obj.DisplayCapable)
            continue;

          // Only parameters support colour overrides.
          if (!(obj is IParameter prm))
            continue;

          // Parameters that already match are skipped, so the count and the undo record only cover
          // real changes.
          if (Matches(prm))
            continue;

          count++;
          actions.Add(new ParameterColourOverrideAction(prm));
          prm.ColourOverride = colour;

          // Force canvas re-layout: the colour affects on-canvas rendering but
          // doesn't structurally dirty the attributes.
          prm.Attributes?.InvalidateLayout();
        }
      }

      if (!hasActions && count > 0)
      {
        if (colour is null)
          _document.Undo.Do(new VerbNoun("Clear", "Colour Override"), actions);
        else
          _document.Undo.Do(new VerbNoun("Assign", "Colour Override"), actions);
      }

      return count;
    }

    /// <summary>
    /// Show all the interface (hidden) parameters of the selected objects in this document.
    /// </summary>
    /// <param name="actions">An optional action list.</param>
    /// <returns>The total number of parameters shown.</returns>
    public int ShowSelectedInputs(ActionList actions = null)
    {
      actions = Validate(actions, out var hasActions);

      var count = 0;
      foreach (var obj in _document.Objects.SelectedObjects)
      {
        // Only components are considered; selected standalone parameters are ignored.
        if (!(obj is Component comp))
          continue;

        foreach (var param in comp.Parameters.Inputs)
        {
          // Only parameters that can display and are currently hidden are shown.
          if (param is not { DisplayCapable: true, Display: ObjectDisplay.Hidden })
            continue;

          count++;
          actions.Add(new ObjectDisplayAction(param));
          param.Display = ObjectDisplay.Visible;
        }
      }
      if (!hasActions && count > 0)
        _document.Undo.Do(new VerbNoun("Show", "Inputs"), actions);
      return count;
    }

    /// <summary>
    /// Show all the interface (hidden) parameters of the selected objects in this document.
    /// </summary>
    /// <param name="actions">An optional action list.</param>
    /// <returns>The total number of parameters shown.</returns>
    public int ShowSelectedOutputs(ActionList actions = null)
    {
      actions = Validate(actions, out var hasActions);

      var count = 0;
      foreach (var obj in _document.Objects.SelectedObjects)
      {
        if (!(obj is Component comp))
          continue;

        foreach (var param in comp.Parameters.Outputs)
        {
          if (param is not { DisplayCapable: true, Display: ObjectDisplay.Hidden })
            continue;

          count++;
          actions.Add(new ObjectDisplayAction(param));
          param.Display = ObjectDisplay.Visible;
        }
      }

      if (!hasActions && count > 0)
        _document.Undo.Do(new VerbNoun("Show", "Outputs"), actions);
      return count;
    }

    /// <summary>
    /// Hide all the interface (visible) parameters of the selected objects in this document.
    /// </summary>
    /// <param name="actions">An optional action list.</param>
    /// <returns>The total number of parameters hidden.</returns>
    public int HideSelectedInputs(ActionList actions = null)
    {
      actions = Validate(actions, out var hasActions);

      var count = 0;
      foreach (var obj in _document.Objects.SelectedObjects)
      {
        if (!(obj is Component comp))
          continue;

        foreach (var param in comp.Parameters.Inputs)
        {
          // Only parameters that can display and are currently visible are hidden.
          if (param is not { DisplayCapable: true, Display: ObjectDisplay.Visible })
            continue;
          count++;
          actions.Add(new ObjectDisplayAction(param));
          param.Display = ObjectDisplay.Hidden;
        }
      }
      if (!hasActions && count > 0)
        _document.Undo.Do(new VerbNoun("Hide", "Inputs"), actions);
      return count;
    }

    /// <summary>
    /// Hide all the interface (visible) parameters of the selected objects in this document.
    /// </summary>
    /// <param name="actions">An optional action list.</param>
    /// <returns>The total number of parameters hidden.</returns>
    public int HideSelectedOutputs(ActionList actions = null)
    {
      actions = Validate(actions, out var hasActions);

      var count = 0;
      foreach (var obj in _document.Objects.SelectedObjects)
      {
        if (!(obj is Component comp))
          continue;

        foreach (var param in comp.Parameters.Outputs)
        {
          if (param is not { DisplayCapable: true, Display: ObjectDisplay.Visible })
            continue;
          count++;
          actions.Add(new ObjectDisplayAction(param));
          param.Display = ObjectDisplay.Hidden;
        }
      }
      if (!hasActions && count > 0)
        _document.Undo.Do(new VerbNoun("Hide", "Outputs"), actions);
      return count;
    }

    #endregion
    /// <summary>
    /// Move the select by a number of (mini)steps.
    /// <para>The selection can be moved to the left (negative dx),
    /// up (negative dy) or to the right (positive dx) or down (positive dy).</para>
    /// </summary>
    /// <param name="xOffset">Number of (mini)steps to move the selection in x-direction.</param>
    /// <param name="yOffset">Number of (mini)steps to move the selection in y-direction.</param>
    /// <returns>The number of objects moved.</returns>
    public int MoveSelection(int xOffset, int yOffset)
    {
      if (xOffset is 0)
        return 0;

      return 0;
    }
  }
}
