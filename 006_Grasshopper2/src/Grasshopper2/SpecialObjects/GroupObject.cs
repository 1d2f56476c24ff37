/*
 * Defines a document object that computes nothing and instead records a set of other objects by
 * instance id, with a colour and its own pins. The id array is read and written through
 * IReader/IWriter and replaced under a lock by AddContent and RemoveContent. Content resolves the
 * ids against the owning document each time it is enumerated. Additions are checked so a group
 * does not take in its own pins, itself, or a group that already contains it. The input panel
 * offers bulk enable, disable, show and hide for the content, a colour choice, and adding or
 * removing the selected objects.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using GrasshopperIO;

using Grasshopper2.Doc;
using Grasshopper2.Doc.Attributes;
using Grasshopper2.Eto.Drawing;
using Grasshopper2.Extensions;
using Grasshopper2.Framework;
using Grasshopper2.Parameters;
using Grasshopper2.UI;
using Grasshopper2.UI.Icon;
using Grasshopper2.UI.InputPanel;
using Grasshopper2.UI.Toolbar;

using Rhino;

namespace Grasshopper2.SpecialObjects
{
  /// <summary>
  /// Groups are functionless shapes representing a set of objects in a document.
  /// Groups serialize with lists of objects and are rendered with the group color behind those items.
  /// </summary>
  [IoId("00000000-a510-4750-84a8-2494cf1a3b17")]
  [Author("ObleDor")]
  public sealed class GroupObject : DocumentObject, IGuidAware, IPinCushion
  {
    /// <summary>
    /// Serializes AddContent and RemoveContent; readers copy the field to a local and loop over
    /// that snapshot without locking.
    /// </summary>
    readonly object _lock = new object();
    Guid[] _contentIds = Array.Empty<Guid>();

    public GroupObject()
      : base(new Nomen("Group", "A frame for grouping a set of objects together.", "Params", "Util", 1, Rank.Hidden))
    {
      Pins = new Pins(this);
      GroupColour = OpenColor.Family.Teal;
    }

    /// <summary>
    /// Ids go through AddContent, so duplicates and the group's own pins are dropped. With no
    /// document yet, the self and nesting checks return Untestable, which AddContent accepts.
    /// </summary>
    public GroupObject(OpenColor.Family colour, params Guid[] content)
      : this()
    {
      GroupColour = colour;

      foreach (var id in content)
        AddContent(id);
    }

    public GroupObject(OpenColor.Family colour, params IDocumentObject[] content)
      : this(colour, content.Convert(obj => obj.InstanceId))
    {
    }

    /// <summary>
    /// Every stored item is optional: missing content gives an empty group, missing pins a fresh
    /// Pins, and a missing or unknown colour name falls back to Teal.
    /// </summary>
    public GroupObject(IReader reader)
      : base(reader)
    {
      if (reader.HasItem("Content"))
        _contentIds = reader.GuidArray("Content") ?? [];

      if (reader.FindReader("Pins") is IReader r_pins)
        Pins = new Pins(this, r_pins);
      else
        Pins = new Pins(this);

      GroupColour = OpenColor.Family.Teal;
      if (reader.HasItem("GroupColour") && Enum.TryParse(reader.String("GroupColour"), out OpenColor.Family group_colour))
        GroupColour = group_colour;
    }

    public override void Store(IWriter writer)
    {
      base.Store(writer);

      writer.GuidArray("Content", _contentIds);
      writer.Storable("Pins", Pins);
      // The colour is stored by enum name, matching the Enum.TryParse in the reading constructor.
      writer.String("GroupColour", GroupColour.ToString());
    }

    protected override IAttributes CreateAttributes()
    {
      return new GroupAttributes(this);
    }

    /// <summary>
    /// Groups advertise every pin type listed in ObjectProxies.Pins.
    /// </summary>
    public IEnumerable<Guid> SupportedPins
    {
      get
      {
        foreach (var (_, pin_type_id) in ObjectProxies.Pins)
          yield return pin_type_id;
      }
    }
    public Pins Pins { get; }

    public override ObjectSolutionState State => ObjectSolutionState.Irrelevant;

    public override IObjectConnectivity Connectivity => new ObjectConnectivity(InstanceId);

    public OpenColor.Family GroupColour { get; set; }

    public override void AppendToInputPanel(InputPanel panel)
    {
      AppendUserNameInput(panel);
      AppendEnableDisplayModifiers(panel);
      AppendDisplayModifiers(panel);
      AppendContentModifiers(panel);
    }

    /// <summary>
    /// Builds the State category: an Enable/Disable bar and a Show/Hide bar. Their labels show how
    /// many content objects each button would change, and each click refreshes them.
    /// </summary>
    private void AppendEnableDisplayModifiers(InputPanel panel)
    {
      PushButton? allOn = null;
      PushButton? allOff = null;
      PushButton? allShow = null;
      PushButton? allHide = null;

      using (panel.BeginCategory("State"))
      {
        allOn = new PushButton(null, new Nomen("_", "Enable all objects which are part of this group.", "Activity", "Activity"), () =>
        {
          // Objects switched on are expired so they compute again; the solution restarts only when
          // at least one object changed.
          int changed = 0;
          foreach (var obj in Content)
          {
            // Only disabled objects are switched on.
            if (obj is ActiveObject active && active.Activity is ObjectActivity.Disabled)
            {
              active.Activity = ObjectActivity.Enabled;
              active.Expire();
              changed++;
            }
          }

          UpdateActivityText();

          if (changed > 0)
            Document?.Solution.Start(SolutionMode.Regular);
        });

        allOff = new PushButton(null, new Nomen("_", "Disable all objects which are part of this group.", "Activity", "Activity"), () =>
        {
          int changed = 0;
          foreach (var obj in Content)
          {
            if (obj is ActiveObject active && active.Activity is ObjectActivity.Enabled)
            {
              active.Expire();
              active.Activity = ObjectActivity.Disabled;
              changed++;
            }
          }

          UpdateActivityText();

          if (changed > 0)
            Document?.Solution.Start(SolutionMode.Regular);
        });

        // Only ActiveObject content is counted, and anything not Enabled counts as disabled.
        // Example: 3 enabled and 2 disabled give "Enable (2)" and "Disable (3)".
        void UpdateActivityText()
        {
          int enabled = 0, disabled = 0;
          foreach (var obj in Content)
          {
            if (obj is ActiveObject)
              if (obj.Activity is ObjectActivity.Enabled)
                enabled++;
              else
                disabled++;
          }
          allOn.OverrideText($"Enable ({disabled})");
          allOff.OverrideText($"Disable ({enabled})");
        }

        // Called only after allShow and allHide are assigned below, so both are set by then.
        void UpdateDisplayText()
        {
          int visible = 0, hidden = 0;
          foreach (var obj in Content)
          {
            if (obj is ActiveObject)
              if (obj.Display is ObjectDisplay.Visible)
                visible++;
              else
                hidden++;
          }
          allShow.OverrideText($"Show ({hidden})");
          allHide.OverrideText($"Hide ({visible})");
        }

        allShow = new PushButton(null, new Nomen("_", "Enable the display of all objects which are part of this group.", "Display", "Display"), () =>
        {
          int changed = 0;
          foreach (var obj in Content)
          {
            if (obj is ActiveObject active && active.Display is ObjectDisplay.Hidden)
            {
              active.Display = ObjectDisplay.Visible;
              changed++;
            }
          }

          // The canvas and the Rhino viewport are redrawn only when at least one object changed.
          if (changed > 0)
          {
            Editor.Instance?.Canvas.Invalidate();
            RhinoDoc.ActiveDoc.RedrawAndReturnImmediately();
          }

          UpdateDisplayText();
        });

        allHide = new PushButton(null, new Nomen("_", "Disable the display of all objects which are part of this group.", "Display", "Display"), () =>
        {
          int changed = 0;
          foreach (var obj in Content)
          {
            if (obj is ActiveObject active && active.Display is ObjectDisplay.Visible)
            {
              active.Display = ObjectDisplay.Hidden;
              changed++;
            }
          }

          if (changed > 0)
          {
            Editor.Instance?.Canvas.Invalidate();
            RhinoDoc.ActiveDoc.RedrawAndReturnImmediately();
          }

          UpdateDisplayText();
        });

        UpdateActivityText();
        UpdateDisplayText();

        panel.AddBar(drawCategoryLabels: true, [allOn, allOff]);
        panel.AddBar(drawCategoryLabels: true, [allShow, allHide]);
      }
    }

    /// <summary>
    /// Builds the Content bar with Add and Remove buttons that act on the current document
    /// selection.
    /// </summary>
    private void AppendContentModifiers(InputPanel panel)
    {
      using (panel.BeginCategory("Content"))
      {
        // True when any selected object passes IsDocObjectValidContent and so could be added.
        bool IncludeEnabled()
        {
          var doc = Document;
          if (doc is null)
            return false;

          foreach (var selected in doc.Objects.SelectedObjects)
          {
            if (IsDocObjectValidContent(doc, selected.InstanceId))
              return true;
          }
          return false;
        }

        // True when any selected object is direct content and so could be removed.
        bool ExcludeEnabled()
        {
          var doc = Document;
          if (doc is null)
            return false;

          foreach (var selected in doc.Objects.SelectedObjects)
          {
            if (IsDocObjectContent(doc, selected.InstanceId))
              return true;
          }
          return false;
        }

        var bar = panel.AddBar(drawCategoryLabels: false, []);
        bar.ElementHeight = 24;
        var addBtnName = new Nomen("Add", "Add all selected objects to this group.", "Content", "Content");
        var remBtnName = new Nomen("Remove", "Remove all selected objects from this group.", "Content", "Content");
        // Enabled state and hint text are set once, from the selection at the time the panel is
        // built.
        if (!IncludeEnabled())
          addBtnName = addBtnName.WithInfo("Objects must be selected before they can be added to this group.");
        if (!ExcludeEnabled())
          remBtnName = remBtnName.WithInfo("Objects must be selected before they can be removed from this group.");
        var inc = bar.AddPushButton(AbstractIcon.FromName("GroupInclude"), addBtnName, () =>
        {
          var doc = Document;
          if (doc is null)
            return;

          foreach (var selected in doc.Objects.SelectedObjects)
          {
            if (selected.Selected && IsDocObjectValidContent(doc, selected.InstanceId))
              AddContent(selected.InstanceId);
          }

          // Clears the cached frame so the next Layout recomputes it, then raises OnLayoutChanged.
          Attributes.InvalidateLayout();
          OnLayoutChanged();
        });
        var exc = bar.AddPushButton(AbstractIcon.FromName("GroupExclude"), remBtnName, () =>
        {
          var doc = Document;
          if (doc is null)
            return;

          foreach (var selected in doc.Objects.SelectedObjects)
          {
            if (selected.Selected && IsDocObjectContent(doc, selected.InstanceId))
              RemoveContent(selected.InstanceId);
          }

          Attributes.InvalidateLayout();
          OnLayoutChanged();
        });

        inc.Enabled = IncludeEnabled();
        exc.Enabled = ExcludeEnabled();

        inc.Style = IconTextStyle.Both;
        exc.Style = IconTextStyle.Both;
      }
    }

    private void AppendDisplayModifiers(InputPanel panel)
    {
      using (panel.BeginCategory("Colour"))
      {
        // Each colour button sets GroupColour and then calls OnLayoutChanged.
        Bar.CreateStandardColourBars(new Nomen("{family} Group", "Set the group colour to '{family}'.", "Group Colour", "Colour"), GroupColour, family =>
        {
          GroupColour = family;
          OnLayoutChanged();
        }, out var bar_style, out var bar_gray, out var bar_colour);

        panel.Add(new BarControl(bar_style));
        panel.Add(new BarControl(bar_gray));
        panel.Add(new BarControl(bar_colour));
      }
    }

    /// <returns>True if added, false if already content or invalid.</returns>
    public bool AddContent(Guid id)
    {
      // NestedGroup and AttachedPin are rejected; Valid and Untestable ids are added unless
      // already present.
      lock (_lock)
      {
        var validity = ValidateGroupContent(id);
        if (validity is GroupValidity.NestedGroup or GroupValidity.AttachedPin)
          return false;

        if (_contentIds is null)
          _contentIds = [id];
        else if (_contentIds.FirstIndexOf(id) >= 0)
          return false;

        // Clearing the last frame makes the next Layout lay out pins again.
        Attributes.InvalidateLayout();

        _contentIds = _contentIds.Append(id);
        return true;
      }
    }

    /// <returns>True if removed, false if no change.</returns>
    public bool RemoveContent(Guid id)
    {
      lock (_lock)
      {
        if (_contentIds is null)
          return false;

        // Only the first occurrence of the id is removed.
        int idx = _contentIds.FirstIndexOf(id);
        if (idx < 0)
          return false;

        Attributes.InvalidateLayout();

        _contentIds = _contentIds.RemoveAt(idx);
        return true;
      }
    }

    private enum GroupValidity
    {
      Valid,
      Untestable,
      NestedGroup,
      AttachedPin,
    }

    /// <summary>
    /// Checks in order: the group's own pins, then (only with a document) the group itself and any
    /// group that already holds this one at any depth. Example: if A contains B, adding A to B
    /// fails because A.IsContentRecursive(B) is true.
    /// </summary>
    private GroupValidity ValidateGroupContent(Guid id)
    {
      foreach (var pin in Pins.AboveAndBelow)
        if (pin.InstanceId == id)
          return GroupValidity.AttachedPin;

      var doc = Document;
      if (doc is null)
        return GroupValidity.Untestable;

      if (id == InstanceId)
        return GroupValidity.NestedGroup;

      var other = doc.Objects.FindGroup(id);
      if (other is not null)
        if (other.IsContentRecursive(InstanceId))
          return GroupValidity.NestedGroup;

      return GroupValidity.Valid;
    }

    public bool IsContent(Guid objectId)
    {
      var contentIds = _contentIds;
      for (int i = 0; i < contentIds.Length; i++)
        if (contentIds[i] == objectId)
          return true;
      return false;
    }

    /// <summary>
    /// Depth-first search through content ids that resolve to groups in the document; without a
    /// document only direct content is checked.
    /// </summary>
    public bool IsContentRecursive(Guid objectId)
    {
      if (IsContent(objectId))
        return true;

      var doc = Document;
      if (doc is not null)
      {
        var contentIds = _contentIds;
        for (int i = 0; i < contentIds.Length; i++)
        {
          var other = doc.Objects.FindGroup(contentIds[i]);
          if (other is not null && other.IsContentRecursive(objectId))
            return true;
        }
      }
      return false;
    }

    public IEnumerable<Guid> ContentIds => _contentIds;

    /// <summary>
    /// Resolves ids lazily against the document and skips ids with no object; yields nothing while
    /// the group has no document.
    /// </summary>
    public IEnumerable<IDocumentObject> Content
    {
      get
      {
        var ids = _contentIds;
        if (ids is null) yield break;

        var doc = Document;
        if (doc is null) yield break;

        for (int i = 0; i < ids.Length; i++)
        {
          var obj = doc.Objects.Find(ids[i]);
          if (obj is not null)
            yield return obj;
        }
      }
    }

    /// <summary>
    /// A group has no result of its own, so expiring it does nothing; content is expired through
    /// ExpireDueToPin.
    /// </summary>
    public override void Expire()
    {
    }

    /// <summary>
    /// Expires content objects that support pinTypeId but have no pin of that type themselves.
    /// Nested groups are not expired; they receive the call and apply it to their own content.
    /// </summary>
    public void ExpireDueToPin(Guid pinTypeId)
    {
      foreach (var obj in Content)
      {
        if (obj is IPinCushion rig)
        {
          foreach (var pinId in rig.SupportedPins)
            if (pinId == pinTypeId && !rig.Pins.IsPinned(pinTypeId, out _))
            {
              if (obj is GroupObject @group)
                @group.ExpireDueToPin(pinTypeId);
              else
                obj.Expire();
            }
        }
      }
    }

    public override SolutionData Compute(Solution solution, CallStack stack)
    {
      return SolutionData.Empty(solution.Id);
    }

    /// <summary>
    /// Rewrites content ids in place through the map; ids not in the map stay unchanged.
    /// </summary>
    void IGuidAware.ApplyIdMap(Dictionary<Guid, Guid> map)
    {
      for (int i = 0; i < _contentIds.Length; i++)
      {
        if (map.TryGetValue(_contentIds[i], out var id))
          _contentIds[i] = id;
      }
    }

    /// <summary>
    /// doc is not used; membership is checked on direct content only.
    /// </summary>
    bool IsDocObjectContent(Document doc, Guid id)
    {
      return IsContent(id);
    }

    /// <summary>
    /// Stricter than ValidateGroupContent: the object must exist in doc and must not already be
    /// content. A pin pinned to this group, or a group containing this one at any depth, is
    /// refused.
    /// </summary>
    bool IsDocObjectValidContent(Document doc, Guid id)
    {
      if (InstanceId == id)
        return false;

      if (IsContent(id))
        return false;

      var obj = doc.Objects.Find(id);
      if (obj is null)
        return false;

      if (obj is IPin pin)
        if (Pins.IsPinned(pin, out _))
          return false;

      if (obj is GroupObject @group)
        if (@group.IsContentRecursive(InstanceId))
          return false;

      return true;
    }
  }
}
