using System;
using System.Collections.Generic;
using GrasshopperIO;
using Grasshopper.Data;
using Grasshopper.Doc;
using Grasshopper.Doc.Attributes;
using Grasshopper.SpecialObjects;
using Grasshopper.UI;
using Grasshopper.Undo;
using Grasshopper.UI.InputPanel;

namespace Grasshopper.Parameters
{
  /// <inheritdoc/>
  public abstract class Pin<T> : Parameter<T>, IPin, IGuidAware, IRemovalAware
  {
    /// <summary>
    /// Global guid that identifies the trait of this pin type.
    /// Used to link pin groups to their content via <see cref="SpecialObjects.Group.ExpireDueToPin(Guid)"/>.
    /// </summary>
    public abstract Guid PinTypeId { get; }

    #region properties

    Guid IPin.PinningTarget { get; set; }
    Doc.Attributes.PinAttributes IPin.PinAttributes => Attributes as Doc.Attributes.PinAttributes;

    #endregion

    /// <inheritdoc/>
    protected Pin(Nomen nomen) : base(nomen, Access.Tree)
    {
      // The base is built with tree access, then switched to item access here.
      Access = Access.Item;
      // A pin with no data does not count as an error.
      Requirement = Requirement.MayBeMissing;

      // HACK: To reassign pin group attributes.
      DocumentChanged += DocumentChangedHandler;
    }
    /// <inheritdoc/>
    protected override IAttributes CreateAttributes()
    {
      return new PinAttributes(this);
    }

    #region (de)serialization

    /// <inheritdoc/>
    public Pin(IReader reader) : base(reader)
    {
      // NOTE: Do not check the document object chunk version here.
      if (reader.HasItem("PinningTarget"))
        ((IPin)this).PinningTarget = reader.Guid128("PinningTarget");

      // HACK: To reassign pin group attributes.
      DocumentChanged += DocumentChangedHandler;
    }
    public override void Store(IWriter writer)
    {
      // Always written, even when the target is Guid.Empty, which means no target.
      writer.Guid128("PinningTarget", ((IPin)this).PinningTarget);

      // NOTE: Always store any derived item before the base item.
      base.Store(writer);
    }

    #endregion

    // HACK: To reassign pin group attributes.
    private void DocumentChangedHandler(object sender, ObjectDocumentEventArgs e)
    {
      // The new document is tried first, and the old one when the pin leaves a document, so the
      // target's attributes refresh either way.
      InvalidateTargets(e.NewDocument ?? e.OldDocument);
    }
    private void InvalidateTargets(Document doc = null)
    {
      var id = ((IPin)this).PinningTarget;
      // Guid.Empty means the pin has no target, so there is nothing to refresh.
      if (id == Guid.Empty)
        return;

      var target = (doc ?? Document)?.Objects.Find(id);
      if (target == null)
        return;

      target.Attributes.Invalidate();
    }

    void IGuidAware.ApplyIdMap(Dictionary<Guid, Guid> map)
    {
      IPin pin = this;
      // Only a target that appears in the map is rewritten; targets not in the map keep their old
      // id.
      if (map.TryGetValue(pin.PinningTarget, out var id))
        pin.PinningTarget = id;
    }

    /// <inheritdoc/>
    public override void AppendToInputPanel(InputPanel panel)
    {
      AppendUserNameInput(panel);
      AppendDataElements(panel);
      AppendStateInput(panel, true, false);

      // Modifiers
      AppendTopologyModifierElements(panel);
      AppendOrderingModifierElements(panel);
      AppendCleaningModifiers(panel);
    }

    /// <inheritdoc/>
    protected override void ExpireAllRecipients()
    {
      base.ExpireAllRecipients();

      var id = ((IPin)this).PinningTarget;
      var obj = Document?.Objects.Find(id);

      // HACK: This causes pins to communicate with content groups.
      if (obj is Group group)
        group.ExpireDueToPin(PinTypeId);

      if (obj == null)
        return;
      obj.Expire();
    }

    void IRemovalAware.PrepareForRemoval(ActionList actions)
    {
      var target = Document?.Objects.Find(((IPin)this).PinningTarget);
      // A group target is deliberately left alone when the pin is removed; any other target is
      // expired so it stops depending on this pin.
      if (target is Group)
        return;
      if (target != null)
        target.Expire();
    }
  }

  /// <summary>
  /// Holds information about a pin removal or insertion event.
  /// </summary>
  public sealed class PinEventArgs : EventArgs
  {
    /// <summary>
    /// Gets the pin which the event concerns.
    /// </summary>
    public IPin Pin { get; }
    /// <summary>
    /// Gets the index of the pin which the event concerns.
    /// </summary>
    public int Index { get; }

    /// <inheritdoc/>
    public PinEventArgs(IPin pin, int index)
    {
      // Index is not validated; only the pin is required.
      Pin = pin ?? throw new ArgumentNullException(nameof(pin));
      Index = index;
    }
  }
}
