using System;
using System.Collections.Generic;
using System.Linq;
using Eto.Drawing;
using Grasshopper.Framework;
using Grasshopper.Sketch;
using Grasshopper.Interop;
using Grasshopper.Undo;
using Grasshopper.Graphs;
using Grasshopper.Parameters;
using Grasshopper.Parameters.Special;
using Grasshopper.SpecialObjects;
using Grasshopper.UI;
using Grasshopper.Types.Colour;
using Grasshopper.Undo.Actions;
using GrasshopperIO;
using Grasshopper.Extensions;
using Grasshopper.Attributes;
using Grasshopper.Components;
using Grasshopper.Components.Standard;

namespace Grasshopper.Doc
{
  /// <summary>
  /// Contains methods that can manipulate Document contents.
  /// </summary>
  public class DocumentMethods
  {
    private readonly Document _document;
    private int _pasteOffset;

    /// <summary>
    /// Initialises a new Document methods instance.
    /// </summary>
    /// <param name="document">The document to manipulate.</param>
    internal DocumentMethods(Document document)
    {
      _document = document ?? throw new ArgumentNullException(nameof(document));
    }

    /// <summary>
    /// Returns a list that actions can always be added to. hasActions is true only when the caller
    /// passed its own list; in that case the caller owns the undo record, and the method must not
    /// call Undo.Do or autosave itself.
    /// </summary>
    private static ActionList Validate(ActionList list, out bool hasActions)
    {
      hasActions = list != null;
      return list ?? ActionList.Empty;
    }

    #region drag and drop

    /// <summary>
    /// Inserts a new object into the document.
    /// Will always succeed, unless obj is null.
    /// </summary>
    /// <param name="obj">Object type to insert objects for.</param>
    /// <param name="location">Location to insert the object.</param>
    /// <param name="actions">Action list for undo support.</param>
    public bool DropObject(Guid obj, PointF location, ActionList actions = null)
    {
      return DropObject((obj, null), location, actions);
    }

    /// <summary>
    /// Inserts a new object into the document.
    /// Will always succeed, unless obj is null.
    /// </summary>
    /// <param name="obj">Object type to insert objects for.</param>
    /// <param name="location">Location to insert the object.</param>
    /// <param name="actions">Action list for undo support.</param>
    public bool DropObject((Guid id, string name) obj, PointF location, ActionList actions = null)
    {
      var instance = ObjectProxies.FindById(obj.id)?.Emit(obj.name);
      if (instance == null)
        return false;

      return DropObject(instance, location, null, null, actions);
    }

    /// <summary>
    /// Inserts a new object into the document.
    /// Will always succeed, unless obj is null.
    /// </summary>
    /// <param name="obj">Object type to insert.</param>
    /// <param name="location">Location to insert the object.</param>
    /// <param name="actions">Action list for undo support.</param>
    public bool DropObject(IDocumentObject obj, PointF location, ActionList actions = null)
    {
      return DropObject(obj, location, null, null, actions);
    }

    /// <summary>
    /// Inserts a new object into the document.
    /// Will always succeed, unless obj is null.
    /// </summary>
    /// <param name="obj">Object to insert.</param>
    /// <param name="location">Location to insert the object.</param>
    /// <param name="sourceCue">Optional source cue to connect to on completion.</param>
    /// <param name="targetCue">Optional target cue to connect to on completion.</param>
    /// <param name="actions">Action list for undo support.</param>
    public bool DropObject(IDocumentObject obj, PointF location, IParameter sourceCue, IParameter targetCue, ActionList actions = null)
    {
      // When the add is refused, nothing is recorded for undo and nothing is autosaved.
      if (!_document.Objects.Add(obj, location))
        return false;

      // Creation info is set only after the object has been accepted into the document.
      obj.SetCreationInfo();

      // The create action is built from the type identifier and the instance id, so undo and redo
      // can recreate or remove this object by id.
      var create = new CreateObjectAction(IO.GetIdentifier(obj.GetType()), obj.InstanceId, location);
      if (actions == null)
        _document.Undo.Do((VerbNoun)("Drop", obj.Nomen.Name), create);
      else
        actions.Add(create);

      if (obj is IParameter param)
      {
        var sourceCueProvided = sourceCue != null;
        var targetCueProvided = targetCue != null;

        // Cue wiring is collected in its own list so that it becomes a second undo record
        // ("Insert") after the "Drop" record. When the caller supplies a list, it is appended
        // there as one nested entry instead.
        var cueActions = ActionList.Empty;
        // The old direct wire is removed only when both cues are given, so that the new parameter
        // sits between them instead of running beside them.
        if (sourceCueProvided && targetCueProvided)
        {
          // Remove any existing connection between these cues.
          Connections.Disconnect(sourceCue, targetCue, cueActions);
        }
        if (sourceCueProvided)
        {
          Connections.Connect(sourceCue, param, cueActions);
        }
        if (targetCueProvided)
        {
          Connections.Connect(param, targetCue, cueActions);
        }

        if (cueActions.Count > 0)
        {
          if (actions == null)
            _document.Undo.Do((VerbNoun)("Insert", obj.Nomen.Name), cueActions);
          else
            actions.Add(cueActions);
        }
      }

      _document.File.AutoSave(AutoSaveReason.ObjectAdded);

      return true;
    }
    #endregion

    #region operations

    /// <summary>
    /// Removes all connections to an object without removing the object itself.
    /// </summary>
    /// <param name="obj">Object to isolate.</param>
    /// <param name="pins">Also isolate pins?</param>
    /// <param name="inputs">Isolate input wires?</param>
    /// <param name="outputs">Isolate output wires?</param>
    /// <param name="actions">Action list for undo support.</param>
    public void IsolateObject(IDocumentObject obj, bool pins, bool inputs, bool outputs, ActionList actions = null)
    {
      IsolateObject(obj, pins, inputs, outputs, new HashSet<Guid>(), actions);
    }

    /// <summary>
    /// Removes all connections to an object without removing the object itself.
    /// </summary>
    /// <param name="obj">Object to isolate.</param>
    /// <param name="pins">Also isolate pins?</param>
    /// <param name="inputs">Isolate input wires?</param>
    /// <param name="outputs">Isolate output wires?</param>
    /// <param name="omit">Ignore these endpoints.</param>
    /// <param name="actions">Action list for undo support.</param>
    public void IsolateObject(IDocumentObject obj, bool pins, bool inputs, bool outputs, HashSet<Guid> omit, ActionList actions = null)
    {
      // Isolation only edits wires inside this document. An object that belongs to another
      // document, or to none, is rejected before any action is recorded.
      if (_document != obj.Document)
        throw new ArgumentException("Object must be part of this document.");

      actions = Validate(actions, out _);

      if (pins)
      {
        if (obj is IPinCushion cushion)
        {
          foreach (var pin in cushion.Pins.AboveAndBelow)
          {
            // Endpoints listed in omit are left alone. This keeps links between objects that are
            // removed together.
            if (!omit.Contains(pin.InstanceId))
              Pins.Unpin(pin, actions);
          }
        }
      }

      if (obj is IParameter param)
      {
        if (inputs)
        {
          // Input and output wires to omitted ids are kept, just as pins are.
          Connections.DisconnectAllInputsExcept(param, omit, actions);
        }

        if (outputs)
        {
          Connections.DisconnectAllOutputsExcept(param, omit, actions);
        }
      }

      // Allow container objects to recursively isolate their children.
      foreach (var child in obj.ChildrenObjects)
      {
        // Children are visited after the parent's own pins and wires have been handled.
        IsolateObject(child, pins, inputs, outputs, omit, actions);
      }
    }

    /// <summary>
    /// Split an existing connection between 2 objects and insert Shout/Listen params, or Wire instead.
    /// </summary>
    /// <param name="source">Changing-side parameter.</param>
    /// <param name="target">Receiving-side parameter.</param>
    /// <param name="name">Optional object name. Leave as NULL for auto-generated name.</param>
    /// <param name="location">Location to determine placement of the shout/listen params.</param>
    /// <param name="shout">Shout param that is added to the upstream side of the split wire.</param>
    /// <param name="listen">Listen param that is added to the downstream side of the split wire.</param>
    /// <param name="actions">Action list for undo support.</param>
    public bool SplitWire(IParameter source, IParameter target, string name, PointF location, out Shout shout, out Listen listen, ActionList actions = null)
    {
      // Naming rule for the shout param: an explicit name wins, then the source's UserName.
      // Otherwise the source's Nomen name is used, made plural when its data tree has two or more
      // leaves (for example 3 leaves gives the plural form, 1 leaf or no data gives the singular).
      shout = new Shout();

      if (string.IsNullOrEmpty(name))
      {
        if (string.IsNullOrWhiteSpace(source.UserName))
        {
          var tree = source.State?.Data?.Tree();
          if (tree == null || tree.LeafCount < 2)
          {
            shout.UserName = source.Nomen.Name;
          }
          else
          {
            shout.UserName = Prose.ToPlural(source.Nomen.Name);
          }
        }
        else
        {
          shout.UserName = source.UserName;
        }
      }
      else
      {
        shout.UserName = name;
      }
      // The listen param takes the shout's instance id as its UserName. That id is what ties the
      // pair together.
      listen = new Listen
      {
        UserName = shout.InstanceId.ToString()
      };

      // The pair straddles the given point 40 units to each side. For example, a location of (100,
      // 50) puts the shout at (60, 50) and the listen at (140, 50).
      var shoutPoint = location.Move(-40f, 0);
      var listenPoint = location.Move(40, 0);

      // Whether a list was supplied has to be captured before Validate replaces a null list,
      // because it decides below who records the undo entry.
      var actionsProvided = actions != null;
      actions = Validate(actions, out _);

      // The create actions are recorded before the objects are added, so that undo removes them
      // after the wire actions below are reversed.
      actions.Add(new CreateObjectAction(IO.GetIdentifier(shout.GetType()), shout.InstanceId, shoutPoint));
      actions.Add(new CreateObjectAction(IO.GetIdentifier(listen.GetType()), listen.InstanceId, listenPoint));

      _document.Objects.Add(shout, shoutPoint);
      _document.Objects.Add(listen, listenPoint);

      // The direct wire is removed first. Then source feeds shout and listen feeds target, so that
      // data only reaches the target through the pair.
      Connections.Disconnect(source, target, actions);
      Connections.Connect(source, shout, actions);
      Connections.Connect(listen, target, actions);

      if (!actionsProvided)
      {
        // Only a self-owned list becomes an undo record. The autosave below runs either way.
        _document.Undo.Do(("Split", "Wire"), actions);
      }

      _document.File.AutoSave(AutoSaveReason.WireAdded | AutoSaveReason.WireRemoved | AutoSaveReason.ObjectAdded);

      return true;
    }

    /// <summary>
    /// Remove a selection of objects from the document and reconnect.
    /// </summary>
    public int ExtractObjects(IDocumentObject[] objects, ActionList actions)
    {
      if (objects.IsNullOrEmpty())
        return 0;

      // All ids in the set, including children, are collected and passed as omit. This keeps wires
      // between extracted objects intact while links to the rest of the document are cut.
      var ids = ObjectList.CollectAllIds(objects, out _);

      foreach (var obj in objects)
      {
        IsolateObject(obj, true, true, true, ids, actions);
      }

      // Removal happens only after every object has been isolated, so that no isolation step looks
      // up an object that is already gone.
      foreach(var obj in objects)
      {
        _document.Objects.Remove(obj);
      }

      // The count is the number of objects passed in, not the number the document actually
      // removed.
      return objects.Length;
    }
    #endregion

    #region migrate

    /// <summary>
    /// Move a collection of objects to this document.
    /// </summary>
    public Dictionary<Guid, Guid> MigrateObjects(IEnumerable<IDocumentObject> objects, PointF location, ActionList actions = null)
    {
      actions = Validate(actions, out _);

      foreach(var obj in objects)
      {
        // Objects that already belong to the target document are rejected before anything else is
        // done.
        if (obj.Document != null && obj.Document == _document)
          throw new Exception("Migrating objects may not already be in the target document.");
      }

      var idMapping = new Dictionary<Guid, Guid>();

      return idMapping;
    }
    #endregion

    /// <summary>
    /// Show the graph view window in an automated way.
    /// </summary>
    public void ShowDependencyGraph()
    {
      if (!_document.Dependencies.HasDependencies)
        return;

      // No graph window opens when the document has no dependencies.
      var dialog = _document.Dependencies
        .CreateGraph(System.Threading.CancellationToken.None)
        .ShowGraphInWindow(_document.File.Path);
      var window = Editor.ThisOrRhino;
      if (window == null)
        dialog.ShowModal();
      else
      {
        // Centres the dialog over the owner window: its location is the window centre minus half
        // the dialog size. For example, a window centre of (800, 500) and a 400 by 300 dialog give
        // (600, 350).
        dialog.Location = new Point(window.Bounds.Center.Move(-dialog.Width / 2, -dialog.Height / 2));
        dialog.ShowModal(window);
      }
    }

    /// <summary>
    /// Allows interactive placement of a new dependency object.
    /// </summary>
    /// <remarks>
    /// You will want to start document solution expiration and calculation after
    /// calling this method.
    /// </remarks>
    /// <param name="location"></param>
    /// <param name="actions"></param>
    /// <returns></returns>
    public Listen AddDependency(PointF location, ActionList actions = null)
    {
      // An empty or whitespace path means the picker was cancelled. In that case nothing is added
      // and null is returned.
      var file = DocumentDependencies.PickDataFile();
      if (string.IsNullOrWhiteSpace(file))
        return null;

      var appName = DocumentDependencies.PickSourceFilter(file);
      var listen = new Listen
      {
        UserName = appName,
        DependencyIndex = 0,
        DependencyA = AbsRelPaths.FromAbsolute(file, _document.File.Path),
      };

      AddDependency(location, listen, actions);
      return listen;
    }

    /// <summary>
    /// Adds a new dependency object to the document.
    /// </summary>
    /// <param name="location"></param>
    /// <param name="listen">A mostly configured dependency object.</param>
    /// <param name="actions"></param>
    public void AddDependency(PointF location, Listen listen, ActionList actions = null)
    {
      var create = new CreateObjectAction(IO.GetIdentifier(listen.GetType()), listen.InstanceId, location);
      _document.Objects.Add(listen, location);

      // With no caller list, this method records undo, autosaves and starts the solution itself.
      // With a caller list, the caller must do all three.
      if (actions == null)
      {
        _document.Undo.Do((VerbNoun)("Add", "Dependency"), create);
        _document.File.AutoSave(AutoSaveReason.ObjectAdded);

        // Start solution expiration.
        _document.Solution.Start();
      }
      else
      {
        actions.Add(create);
      }
    }

    #region delete objects

    /// <summary>
    /// Deletes all selected objects and wires.
    /// </summary>
    /// <param name="actions">Action list for undo support.</param>
    public int DeleteSelection(ActionList actions = null)
    {
      // The selections are copied to arrays first, because deleting changes the live selection
      // while it is being iterated.
      return DeleteObjects(_document.Objects.SelectedObjects.ToArray(), _document.Objects.SelectedWires.ToArray(), actions);
    }

    /// <summary>
    /// Deletes all selected objects and wires.
    /// </summary>
    /// <param name="objects">If specified, only delete this collection of objects.</param>
    /// <param name="wires">If specified, only delete this collection of wires (connections).</param>
    /// <param name="actions">Action list for undo support.</param>
    public int DeleteObjects(IDocumentObject[] objects = null, WireEnds[] wires = null, ActionList actions = null)
    {
      int removedObjectsCount = 0, removedWiresCount = 0;

      actions = Validate(actions, out var hasActions);

      if (objects != null)
      {
        // First prepare objects for removal (give them the chance to clear any weak refs etc)
        foreach (var obj in objects)
        {
          // The three passes run in order on purpose. Every object is prepared before any wires
          // are cut, and every object is isolated before any is removed. This way, no preparation
          // or isolation step runs against an object that has already been removed.
          if (obj is IRemovalAware canPrepare)
            canPrepare.PrepareForRemoval(actions);
        }

        // Remove all connections to the objects to be deleted.
        foreach (var obj in objects)
        {
          IsolateObject(obj, true, true, true, actions);
        }

        foreach (var obj in objects)
        {
          removedObjectsCount++;
          // The delete action is recorded before removal so that it captures the object's state
          // while it is still in the document.
          actions.Add(new DeleteObjectAction(obj));
          _document.Objects.Remove(obj);
        }
      }

      if (wires != null)
      {
        foreach(var wire in wires)
        {
          var src = _document.Objects.FindParameter(wire.Source);
          var tgt = _document.Objects.FindParameter(wire.Target);

          // Wire ends that no longer resolve to parameters are skipped silently and are not
          // counted.
          if (src != null && tgt != null)
          {
            // The disconnect is recorded by endpoint ids, not by object references, so that undo
            // can reconnect them after the objects are looked up again. The target is then expired
            // so that it recomputes without the removed input.
            actions.Add(new DisconnectAction(_document, wire.Source, wire.Target));
            Connections.Disconnect(src, tgt);
            tgt.Expire();
            removedWiresCount++;
          }
        }
      }

      // When nothing changed, no undo record is made and no autosave runs, even for a self-owned
      // list.
      if (removedObjectsCount == 0 && removedWiresCount == 0)
        return 0; // Nothing to remove.

      if (!hasActions)
      {
        string name;
        AutoSaveReason reason;

        if (removedObjectsCount == 0)
        {
          reason = AutoSaveReason.WireRemoved;
          name = removedWiresCount == 1 ? "Wire" : "Wires";
        }
        else if (removedWiresCount == 0)
        {
          reason = AutoSaveReason.ObjectRemoved;
          // A single deleted object names the undo entry after itself; two or more are named
          // "Objects".
          name = removedObjectsCount == 1 ? objects[0].Nomen.Name : "Objects";
        }
        else
        {
          reason = AutoSaveReason.WireRemoved | AutoSaveReason.ObjectRemoved;
          name = "Objects and Wires";
        }

        _document.Undo.Do(new VerbNoun("Delete", name), actions);
        _document.File.AutoSave(reason);
      }

      return removedObjectsCount + removedWiresCount;
    }
    #endregion

    #region copy/paste

    /// <summary>
    /// Copy all selected objects to the specified clipboard.
    /// </summary>
    /// <param name="clipboard">Clipboard to copy data to.</param>
    /// <returns>True if clipboard was set, otherwise false.</returns>
    public bool CopySelection(ClipboardKind clipboard)
    {
      if (clipboard == ClipboardKind.Instance)
        throw new InvalidOperationException("Instance clipboards cannot be used for this method.");

      // Copy and paste use ClipboardKind values other than Instance only; Instance is rejected by
      // both.
      var io = new DocumentIO(_document, true, true, false);
      if (!io.Copy(clipboard))
        return false;

      // Each new copy resets the paste offset, so the first paste after a copy moves down by one
      // step (30 units), the next by 60, and so on.
      _pasteOffset = 0;
      return true;
    }

    /// <summary>
    /// Cut all selected objects to the specified clipboard.
    /// </summary>
    /// <param name="clipboard">Clipboard to cut data to.</param>
    /// <param name="actions">Action list for undo support.</param>
    /// <returns>True if selection was cut, otherwise false.</returns>
    public bool CutSelection(ClipboardKind clipboard, ActionList actions = null)
    {
      if (!CopySelection(clipboard))
        return false;

      // All good, remove selection.
      DeleteSelection(actions);
      return true;
    }

    /// <summary>
    /// Paste objects from the specified clipboard.
    /// </summary>
    /// <param name="clipboard">Clipboard to copy data from.</param>
    /// <param name="behaviour">Which paste behaviour to use.</param>
    /// <param name="actions">Action list for undo support.</param>
    /// <returns>True if the clipboard contained valid data, and objects could be pasted. False otherwise.</returns>
    public bool PasteFromClipboard(ClipboardKind clipboard, PasteBehaviour behaviour, ActionList actions = null)
    {
      if (clipboard == ClipboardKind.Instance)
        throw new InvalidOperationException("Instance clipboards cannot be used for this method.");

      // No host document is passed, so the clipboard contents are read into a separate document.
      // That document is edited below before it is merged into this one.
      var io = new DocumentIO(null, true, true, false);
      if (!io.Paste(clipboard))
        return false;

      var host = _document;
      var clip = io.Document;

      if (clip == null)
        return false;

      if (clip.Objects.Count == 0)
        return false;

      var offX = 0;
      var offY = 0;

      // The flags are applied in this order. With both DeselectNewObjects and SelectNewObjects
      // set, the pasted objects end up selected.
      if (behaviour.HasFlag(PasteBehaviour.DeselectOldObjects))
      {
        // Deselect all existing objects, because all new objects will be selected.
        DeselectAll();
      }
      if (behaviour.HasFlag(PasteBehaviour.DeselectNewObjects))
      {
        // Deselect all pasted objects.
        clip.Methods.DeselectAll();
      }
      if (behaviour.HasFlag(PasteBehaviour.SelectNewObjects))
      {
        // Select all pasted objects.
        clip.Methods.SelectAll();
      }

      if (behaviour.HasFlag(PasteBehaviour.Offset))
      {
        // The offset grows with every paste since the last copy. It is applied to the clipboard
        // document's objects before they are merged.
        _pasteOffset++;
        offX += _pasteOffset * 0;
        offY += _pasteOffset * 30;
      }

      // When no offset is requested, the pivots are not touched.
      if (offX != 0 || offY != 0)
      {
        foreach(var obj in clip.Objects.AllObjects)
        {
          var pivot = obj.Attributes.Pivot;
          pivot.X += offX;
          pivot.Y += offY;
          obj.Attributes.Pivot = pivot;
        }
      }

      // Fresh ids are needed because the host may still hold the originals that were copied. This
      // must run before Absorb so that no two objects share an id.
      clip.Objects.ChangeAllIds();

      // The paste path here creates no undo action; only the autosave records the change.
      host.Objects.Absorb(clip.Objects, behaviour.HasFlag(PasteBehaviour.ReinstateInputs), behaviour.HasFlag(PasteBehaviour.ReinstateOutputs));
      _document.File.AutoSave(AutoSaveReason.WireAdded | AutoSaveReason.ObjectAdded);
      return true;
    }

    /// <summary>
    /// Paste text from the system clipboard as a Grasshopper 1 component.
    /// This method is guaranteed to return <c>false</c> when the Interop library is not available.
    /// </summary>
    /// <remarks>
    /// This method is meant for internal support of the 'pasteadvanced' Rhino command.
    /// </remarks>
    public bool PasteGrasshopper1XmlFromClipboard()
    {
      // Only plain text on the system clipboard is considered. Any other content returns false.
      if (Eto.Forms.Clipboard.Instance.ContainsText)
      {
        var text = Eto.Forms.Clipboard.Instance.Text;
        if (string.IsNullOrWhiteSpace(text))
          return false;
        // The text must contain the archive marker before the interop library is even asked to
        // parse it.
        if (!text.Contains("<!--Grasshopper archive-->"))
          return false;

        var interop = Grasshopper1.Instance;
        if (interop == null)
          return false;

        var component = interop.CreateObject(text);
        if (component == null)
          return false;

        // The object is upgraded to native objects first. When the upgrade yields nothing, a
        // component is kept by wrapping it instead. Anything that is not a component then falls
        // through to the loop below with no objects.
        var objects = component.Upgrade();
        if (objects.IsNullOrEmpty())
        {
          // If upgrade failed, inject a container for the interop object.
          if (component is IGH_Component comp1)
          {
            var interopWrapper = new Components.Standard.GH1InteropComponent(comp1);
            // Pasted items are placed at the centre of the visible canvas. No undo action is
            // recorded here.
            _document.Objects.Add(interopWrapper, Editor.Instance.Canvas.VisibleFrame.Center);
            interopWrapper.SetCreationInfo();
            return true;
          }
        }

        if (objects != null)
        foreach (var obj in objects)
        {
          _document.Objects.Add(obj, Editor.Instance.Canvas.VisibleFrame.Center);
          obj.SetCreationInfo();
        }

        return true;
      }
      return false;
    }
    #endregion

    #region grouping

    /// <summary>
    /// Create a new group and put all currently selected objects inside.
    /// </summary>
    /// <param name="name">Sets the UserName of the new group object.</param>
    /// <param name="colour">Sets the GroupColour of the new group object.</param>
    /// <param name="actions">Action list for undo support.</param>
    /// <returns></returns>
    public Group GroupSelection(string name = null, OpenColor.Family? colour = null, ActionList actions = null)
    {
      // Returns null, and creates no group, when nothing is selected.
      var selection = _document.Objects.SelectedObjects?.ToArray();
      if (selection.IsNullOrEmpty())
        return null;

      return GroupObjects(selection, name, colour, actions);
    }

    /// <summary>
    /// Create a new group and put the specified objects inside.
    /// </summary>
    /// <param name="objects">Objects to group.</param>
    /// <param name="name">Sets the UserName of the new group object.</param>
    /// <param name="colour">Sets the GroupColour of the new group object.</param>
    /// <param name="actions">Action list for undo support.</param>
    /// <returns></returns>
    public Group GroupObjects(IDocumentObject[] objects, string name = null, OpenColor.Family? colour = null, ActionList actions = null)
    {
      if (objects.IsNullOrEmpty())
        return null;

      // Create group from the given objects.
      var group = new Group
      {
        UserName = name ?? string.Empty,
        GroupColour = colour ?? OpenColor.Family.Blue
      };
      group.SetCreationInfo();

      foreach (var obj in objects)
      {
        // Every object must already be in this document. The first foreign object throws after
        // earlier ids were added to the unplaced group, so the document itself stays unchanged.
        if (obj.Document == _document)
          group.AddContent(obj.InstanceId);
        else
          throw new Exception("Only objects already in this document mat be grouped.");
      }

      // The group's pivot is read before it is added, and this pivot is what undo uses to recreate
      // it.
      var add = new CreateObjectAction(IO.GetIdentifier(group.GetType()), group.InstanceId, group.Attributes.Pivot);
      _document.Objects.Add(group);

      if (actions == null)
        _document.Undo.Do(("Create", "Group"), add);
      else
        actions.Add(add);

      return group;
    }
    #endregion

    #region chaining

    /// <summary>
    /// Create the topological ordering of the supplied objects.
    /// </summary>
    public IDocumentObject[] SortCausally(IDocumentObject[] objects)
    {
      // Maps an instance id to its position in the input array by linear search. It returns -1 for
      // ids outside the set, so sources outside the supplied objects are ignored.
      int IdIndex(Guid id)
      {
        for (var i = 0; i < objects.Length; i++)
          if (objects[i].InstanceId == id)
            return i;

        return -1;
      }

      // Each row lists the indices of in-set objects that feed object i. Rows stay null when
      // object i has no in-set sources.
      var graph = new int[objects.Length][];
      var entries = new List<int>();

      for (var i = 0; i < objects.Length; i++)
      {
        entries.Clear();

        var sources = _document.Objects.FindAllSources(objects[i].InstanceId);
        foreach (var src in sources)
        {
          var entry = IdIndex(src);
          if (entry >= 0)
            entries.Add(entry);
        }

        if (entries.Count > 0)
          graph[i] = entries.ToArray();
      }

      // The order is applied to the input array, so the result holds the same objects reordered so
      // that sources come before the objects they feed.
      var order = Maths.SortTopological(graph);
      return order.Apply(objects);
    }

    /// <summary>
    /// Create a chain object out of selected components.
    /// </summary>
    /// <param name="actions">Action list for undo support.</param>
    /// <returns></returns>
    public Chain ChainSelection(ActionList actions = null)
    {
      var selection = _document.Objects.SelectedObjects.ToArray();
      if (selection.IsNullOrEmpty())
        return null;

      return ChainObjects(selection, actions);
    }

    /// <summary>
    /// Create a chain object out of the specified components.
    /// </summary>
    /// <param name="objects">Objects to chain.</param>
    /// <param name="actions">Action list for undo support.</param>
    /// <returns></returns>
    public Chain ChainObjects(IDocumentObject[] objects, ActionList actions = null)
    {
      // At least two objects are needed, both before and after filtering. Pins and objects that
      // are neither components nor parameters are dropped.
      if (objects == null || objects.Length < 2)
        return null;

      // Remove pins, then everything that is neither a component nor a parameter.
      objects = objects.RemoveAll(o => o is IPin);
      objects = objects.RemoveAll(o => !(o is Component) && !(o is IParameter));

      if (objects.Length < 2)
        return null;

      // Sort by X coordinate.
      Array.Sort(objects.Convert(c => c.Attributes.Pivot.X), objects);

      // Validate chain.
      if (!Chain.ValidateChain(objects, true, out _, out _, out _))
        return null;

      // Build location.
      var actionsProvided = actions != null;
      // Whether a list was supplied is captured before Validate so that the undo record and
      // autosave are only done for a self-owned list.
      actions = Validate(actions, out _);

      // The chain is placed at the centre of the union of all member bounds.
      var bounds = objects[0].Attributes.Bounds;
      for (var i = 1; i < objects.Length; i++)
        bounds.Union(objects[i].Attributes.Bounds);

      var chain = new Chain(objects);
      _document.Objects.Add(chain, bounds.Center);
      // The chain is added and recorded before the members are removed. Connections are moved
      // using the first and last objects in X order, so this must happen while those objects and
      // their wires still exist.
      actions.Add(new CreateObjectAction(chain));

      // Setup internal connections.
      chain.MigrateConnections(objects[0], objects.Last(), actions);

      // Remove all objects.
      foreach (var obj in objects)
      {
        // Each member is recorded before removal so that undo can restore it.
        actions.Add(new DeleteObjectAction(obj));
        _document.Objects.Remove(obj);
      }

      // Add undo record.
      if (!actionsProvided)
      {
        _document.Undo.Do(("Create", "Chain"), actions);
        _document.File.AutoSave(AutoSaveReason.ObjectAdded | AutoSaveReason.ObjectRemoved);
      }

      return chain;
    }

    /// <summary>
    /// Checks if a collection of objects can form a Grasshopper chain container object.
    /// </summary>
    public bool CanCreateChain(IEnumerable<IDocumentObject> objects, out string whyNot)
    {
      var objArr = objects.ToArray() ?? new IDocumentObject[0];
      return Chain.ValidateChain(objArr, true, out _, out _, out whyNot);
    }
    #endregion

    #region operational chain

    /// <summary>
    /// Create a cluster object out of selected components.
    /// </summary>
    /// <remarks>
    /// Clusters are like descriptive chains, and guarantee that
    /// a cluster's inner objects will affect the cluster's output parameters.
    /// </remarks>
    /// <param name="actions">Action list for undo support.</param>
    /// <returns>Currently always null.</returns>
    public IDocumentObject ClusterSelection(ActionList actions = null)
    {
      return null;
    }

    /// <summary>
    /// Create a cluster object out of the specified components.
    /// </summary>
    /// <remarks>
    /// Clusters are like descriptive chains, and guarantee that
    /// a cluster's inner objects will affect the cluster's output parameters.
    /// </remarks>
    /// <param name="objects">Objects to cluster.</param>
    /// <param name="actions">Action list for undo support.</param>
    /// <returns>Currently always null.</returns>
    public IDocumentObject ClusterObjects(IDocumentObject[] objects, ActionList actions = null)
    {
      // Always returns null; the objects and the list are ignored.
      return null;
    }
    #endregion

    #region simple actions

    /// <summary>
    /// Move all selected objects. Currently has no effect.
    /// </summary>
    /// <param name="xOffset">A positive value indicates movement to the right, negative movement to the left.</param>
    /// <param name="yOffset">A positive value indicates movement down, negative movement up.</param>
    /// <returns>Always zero.</returns>
    public int MoveSelection(int xOffset, int yOffset)
    {
      return 0;
    }
    #endregion

    #region select

    /// <summary>
    /// Select all objects that can be selected in the active document.
    /// </summary>
    /// <returns>The number of objects whose selection state was changed.</returns>
    public int SelectAll()
    {
      var selectedObjectsCount = 0;
      foreach (var obj in _document.Objects.AllObjects)
      {
        // Only objects whose state actually changes are counted; objects that are already selected
        // add nothing.
        if (!obj.Selected)
        {
          selectedObjectsCount++;
          obj.Selection = ObjectSelection.Selected;
        }
      }
      return selectedObjectsCount;
    }

    /// <summary>
    /// Deselect all selected objects in the active document.
    /// </summary>
    /// <returns>The number of objects whose selection state was changed.</returns>
    public int DeselectAll()
    {
      var selectedObjectsCount = 0;
      foreach (var obj in _document.Objects.AllObjects)
      {
        if (obj.Selected)
        {
          selectedObjectsCount++;
          obj.Selection = ObjectSelection.Unselected;
        }
      }
      return selectedObjectsCount;
    }

    /// <summary>
    /// Inverts the selection in the active document.
    /// </summary>
    /// <returns>The number of objects whose selection state was changed.</returns>
    public int InvertSelection()
    {
      // Every object flips, so the count always equals the number of objects in the document.
      var selectedObjectsCount = 0;
      foreach (var obj in _document.Objects.AllObjects)
      {
        if (obj.Selected)
        {
          selectedObjectsCount++;
          obj.Selection = ObjectSelection.Unselected;
        }
        else
        {
          selectedObjectsCount++;
          obj.Selection = ObjectSelection.Selected;
        }
      }
      return selectedObjectsCount;
    }

    /// <summary>
    /// Reserved for shifting the selection along connections. Currently changes nothing.
    /// </summary>
    /// <returns>Always zero.</returns>
    public int ShiftSelection(bool upstream)
    {
      return 0;
    }

    /// <summary>
    /// Reserved for growing the selection to adjacent objects. Currently changes nothing.
    /// </summary>
    /// <returns>Always zero.</returns>
    public int GrowSelection(bool upstream, bool downstream)
    {
      return 0;
    }
    #endregion

    #region enable/disable objects

    /// <summary>
    /// Enables all selected objects.
    /// </summary>
    /// <param name="actions">Action list for undo support.</param>
    /// <returns>The number of objects whose state was changed.</returns>
    public int EnableSelected(ActionList actions = null)
    {
      return EnableObjects(_document.Objects.SelectedObjects.ToArray(), actions);
    }

    /// <summary>
    /// Enables the specified objects.
    /// </summary>
    /// <param name="actions">Action list for undo support.</param>
    /// <returns>The number of objects whose state was changed.</returns>
    public int EnableObjects(IDocumentObject[] objects, ActionList actions = null)
    {
      actions = Validate(actions, out var hasActions);

      int changedObjectCount = 0;
      foreach (var obj in objects)
      {
        // Only disabled objects are changed. The action is recorded before the state is set so
        // that it captures the old activity, and the object is expired so that the new state takes
        // effect in the solution.
        if (obj.Activity == ObjectActivity.Disabled)
        {
          changedObjectCount++;
          actions.Add(new ObjectActivityAction(obj));
          obj.Activity = ObjectActivity.Enabled;
          obj.Expire();
        }
      }
      if (!hasActions && changedObjectCount > 0)
      {
        _document.Undo.Do(new VerbNoun("Enable", "Objects"), actions);
        _document.File.AutoSave(AutoSaveReason.ObjectEnabled);
      }
      return changedObjectCount;
    }

    /// <summary>
    /// Disables all selected objects.
    /// </summary>
    /// <param name="actions">Action list for undo support.</param>
    /// <returns>The number of objects whose state was changed.</returns>
    public int DisableSelected(ActionList actions = null)
    {
      return DisableObjects(_document.Objects.SelectedObjects.ToArray(), actions);
    }

    /// <summary>
    /// Disables the specified objects.
    /// </summary>
    /// <param name="actions">Action list for undo support.</param>
    /// <returns>The number of objects whose state was changed.</returns>
    public int DisableObjects(IDocumentObject[] objects, ActionList actions = null)
    {
      actions = Validate(actions, out var hasActions);

      int changedObjectCount = 0;
      foreach (var obj in objects)
      {
        // Only enabled objects are changed. The action is recorded before the change so that undo
        // restores the previous state.
        if (obj.Activity == ObjectActivity.Enabled)
        {
          changedObjectCount++;
          actions.Add(new ObjectActivityAction(obj));
          obj.Activity = ObjectActivity.Disabled;
          obj.Expire();
        }
      }
      if (!hasActions && changedObjectCount > 0)
      {
        _document.Undo.Do(new VerbNoun("Disable", "Objects"), actions);
        _document.File.AutoSave(AutoSaveReason.ObjectEnabled);
      }
      return changedObjectCount;
    }
    #endregion

    #region show/hide objects

    /// <summary>
    /// Show preview geometry for all selected objects.
    /// </summary>
    /// <param name="actions">Action list for undo support.</param>
    /// <returns>The number of objects whose state was changed.</returns>
    public int ShowPreviewSelected(ActionList actions = null)
    {
      return ShowPreviewObjects(_document.Objects.SelectedObjects.ToArray(), actions);
    }

    /// <summary>
    /// Show preview geometry for the specified objects.
    /// </summary>
    /// <param name="actions">Action list for undo support.</param>
    /// <returns>The number of objects whose state was changed.</returns>
    public int ShowPreviewObjects(IDocumentObject[] objects, ActionList actions = null)
    {
      actions = Validate(actions, out var hasActions);

      int changedObjectCount = 0;
      foreach (var obj in objects)
      {
        // Objects that cannot preview are skipped even when hidden, so the count only covers real
        // changes.
        if (obj.Preview == ObjectPreview.Hidden && obj.PreviewCapable)
        {
          changedObjectCount++;
          actions.Add(new ObjectPreviewAction(obj));
          obj.Preview = ObjectPreview.Visible;
        }
      }
      if (!hasActions && changedObjectCount > 0)
      {
        _document.Undo.Do(new VerbNoun("Show", "Objects"), actions);
      }
      return changedObjectCount;
    }

    /// <summary>
    /// Hide preview geometry for all selected objects.
    /// </summary>
    /// <param name="actions">Action list for undo support.</param>
    /// <returns>The number of objects whose state was changed.</returns>
    public int HidePreviewSelected(ActionList actions = null)
    {
      return HidePreviewObjects(_document.Objects.SelectedObjects.ToArray(), actions);
    }

    /// <summary>
    /// Hide preview geometry for the specified objects.
    /// </summary>
    /// <param name="actions">Action list for undo support.</param>
    /// <returns>The number of objects whose state was changed.</returns>
    public int HidePreviewObjects(IDocumentObject[] objects, ActionList actions = null)
    {
      actions = Validate(actions, out var hasActions);

      int changedObjectCount = 0;
      foreach (var obj in objects)
      {
        // Only visible objects that can preview are hidden; all others are left as they are and
        // not counted.
        if (obj.Preview == ObjectPreview.Visible && obj.PreviewCapable)
        {
          changedObjectCount++;
          actions.Add(new ObjectPreviewAction(obj));
          obj.Preview = ObjectPreview.Hidden;
        }
      }
      if (!hasActions && changedObjectCount > 0)
      {
        _document.Undo.Do(new VerbNoun("Hide", "Objects"), actions);
      }
      return changedObjectCount;
    }

    /// <summary>
    /// Toggle preview geometry for all selected objects.
    /// </summary>
    /// <param name="actions">Action list for undo support.</param>
    /// <returns>The number of objects whose state was changed.</returns>
    public int TogglePreviewSelected(ActionList actions = null)
    {
      return TogglePreviewObjects(_document.Objects.SelectedObjects.ToArray(), actions);
    }

    /// <summary>
    /// Toggle preview geometry for the specified objects.
    /// </summary>
    /// <param name="actions">Action list for undo support.</param>
    /// <returns>The number of objects whose state was changed.</returns>
    public int TogglePreviewObjects(IDocumentObject[] objects, ActionList actions = null)
    {
      actions = Validate(actions, out var hasActions);

      int changedObjectCount = 0;
      foreach (var obj in objects)
      {
        // Every object that can preview flips and is counted, whatever its current state.
        if (obj.PreviewCapable)
        {
          changedObjectCount++;
          actions.Add(new ObjectPreviewAction(obj));
          obj.Preview = obj.Preview == ObjectPreview.Visible ? ObjectPreview.Hidden : ObjectPreview.Visible;
        }
      }
      if (!hasActions && changedObjectCount > 0)
      {
        _document.Undo.Do(new VerbNoun("Toggle", "Preview"), actions);
      }
      return changedObjectCount;
    }
    #endregion

    #region colour override

    /// <summary>
    /// Assign the specified colour to all selected objects.
    /// </summary>
    /// <param name="colour">Colour data to assign (or <c>null</c> to unset the colour override).</param>
    /// <param name="actions">Action list for undo support.</param>
    /// <returns>The number of objects whose state was changed.</returns>
    public int SetColourOverrideSelected(Colour colour = null, ActionList actions = null)
    {
      return SetColourOverrideObjects(_document.Objects.SelectedObjects.ToArray(), colour, actions);
    }

    /// <summary>
    /// Assign the specified colour to the specified objects.
    /// </summary>
    /// <param name="objects">Objects to assign colour override to.</param>
    /// <param name="colour">Colour data to assign (or <c>null</c> to unset the colour override).</param>
    /// <param name="actions">Action list for undo support.</param>
    /// <returns>The number of objects whose state was changed.</returns>
    public int SetColourOverrideObjects(IDocumentObject[] objects, Colour colour = null, ActionList actions = null)
    {
      // Matching rule: a null colour matches objects without an override. Otherwise the colour
      // must equal the existing override. Matching objects are not recorded and not counted.
      bool Matches(ActiveObject obj)
      {
        if (colour == null)
          return obj.ColourOverride == null;
        if (obj.ColourOverride == null)
          return false;
        return colour.Equals(obj.ColourOverride);
      }

      actions = Validate(actions, out var hasActions);

      int changedObjectCount = 0;
      foreach (var obj in objects)
      {
        // Overrides reach the whole family of each object, but only members that are
        // preview-capable parameters and active objects. A component itself therefore changes only
        // through its parameters.
        foreach (var member in obj.EntireFamily)
        {
          if (member.PreviewCapable && member is IParameter)
          {
            if (member is ActiveObject act && !Matches(act))
            {
              changedObjectCount++;
              actions.Add(new ObjectColourAction(act));
              act.ColourOverride = colour;
              // Attributes are invalidated so that the new colour is redrawn.
              act.Attributes?.Invalidate();
            }
          }
        }
      }

      if (!hasActions && changedObjectCount > 0)
      {
        // The undo entry is called "Clear" when the override is removed (null colour) and "Assign"
        // otherwise.
        if (colour == null)
          _document.Undo.Do(new VerbNoun("Clear", "Colour Override"), actions);
        else
          _document.Undo.Do(new VerbNoun("Assign", "Colour Override"), actions);
      }

      return changedObjectCount;
    }
    #endregion

    #region show/hide parameter preview

    /// <summary>
    /// Display the input parameter preview for all selected components.
    /// </summary>
    /// <param name="actions">Action list for undo support.</param>
    /// <returns>The number of objects whose state was changed.</returns>
    public int ShowSelectedInputs(ActionList actions = null)
    {
      actions = Validate(actions, out var hasActions);

      int changedObjectCount = 0;
      // Only components in the selection are visited, and only their preview-capable inputs that
      // are hidden are changed.
      foreach(var item in _document.Objects.SelectedObjects)
      {
        if(item is Component comp)
        {
          foreach(var input in comp.Parameters.Inputs)
          {
            if(input.PreviewCapable)
            {
              if(input.Preview == ObjectPreview.Hidden)
              {
                changedObjectCount++;
                actions.Add(new ObjectPreviewAction(input));
                input.Preview = ObjectPreview.Visible;
              }
            }
          }
        }
      }

      if (!hasActions && changedObjectCount > 0)
      {
        _document.Undo.Do(new VerbNoun("Show", "Inputs"), actions);
      }
      return changedObjectCount;
    }

    /// <summary>
    /// Display the output parameter preview for all selected components.
    /// </summary>
    /// <param name="actions">Action list for undo support.</param>
    /// <returns>The number of objects whose state was changed.</returns>
    public int ShowSelectedOutputs(ActionList actions = null)
    {
      actions = Validate(actions, out var hasActions);

      int changedObjectCount = 0;
      // Same as for inputs, but for the outputs of selected components.
      foreach (var item in _document.Objects.SelectedObjects)
      {
        if (item is Component comp)
        {
          foreach (var output in comp.Parameters.Outputs)
          {
            if (output.PreviewCapable)
            {
              if (output.Preview == ObjectPreview.Hidden)
              {
                changedObjectCount++;
                actions.Add(new ObjectPreviewAction(output));
                output.Preview = ObjectPreview.Visible;
              }
            }
          }
        }
      }

      if (!hasActions && changedObjectCount > 0)
      {
        _document.Undo.Do(new VerbNoun("Show", "Outputs"), actions);
      }
      return changedObjectCount;
    }

    /// <summary>
    /// Hide the input parameter preview for all selected components.
    /// </summary>
    /// <param name="actions">Action list for undo support.</param>
    /// <returns>The number of objects whose state was changed.</returns>
    public int HideSelectedInputs(ActionList actions = null)
    {
      actions = Validate(actions, out var hasActions);

      int changedObjectCount = 0;
      foreach (var item in _document.Objects.SelectedObjects)
      {
        if (item is Component comp)
        {
          foreach (var input in comp.Parameters.Inputs)
          {
            if (input.PreviewCapable)
            {
              // Only inputs that are preview-capable and currently visible are hidden and counted.
              if (input.Preview == ObjectPreview.Visible)
              {
                changedObjectCount++;
                actions.Add(new ObjectPreviewAction(input));
                input.Preview = ObjectPreview.Hidden;
              }
            }
          }
        }
      }

      if (!hasActions && changedObjectCount > 0)
      {
        _document.Undo.Do(new VerbNoun("Hide", "Inputs"), actions);
      }
      return changedObjectCount;
    }

    /// <summary>
    /// Hide the output parameter preview for all selected components.
    /// </summary>
    /// <param name="actions">Action list for undo support.</param>
    /// <returns>The number of objects whose state was changed.</returns>
    public int HideSelectedOutputs(ActionList actions = null)
    {
      actions = Validate(actions, out var hasActions);

      int changedObjectCount = 0;
      foreach (var item in _document.Objects.SelectedObjects)
      {
        if (item is Component comp)
        {
          foreach (var output in comp.Parameters.Outputs)
          {
            if (output.PreviewCapable)
            {
              // Only outputs that are preview-capable and currently visible are hidden and
              // counted.
              if (output.Preview == ObjectPreview.Visible)
              {
                changedObjectCount++;
                actions.Add(new ObjectPreviewAction(output));
                output.Preview = ObjectPreview.Hidden;
              }
            }
          }
        }
      }

      if (!hasActions && changedObjectCount > 0)
      {
        _document.Undo.Do(new VerbNoun("Hide", "Outputs"), actions);
      }
      return changedObjectCount;
    }
    #endregion
  }
}
