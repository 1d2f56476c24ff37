/*
 * A parameter that is pinned to one target object by its id and always requests data as an item.
 * Both constructors subscribe to DocumentChanged so the target's layout is invalidated when the
 * pin changes document. The target id is written by Store, read back when present, and rewritten
 * by ApplyIdMap when object ids are remapped. Expiring recipients also expires the target, through
 * pin-specific calls for groups and clusters, and removing the pin expires any target that is not
 * a group.
 */
using System;
using System.Collections.Generic;

using GrasshopperIO;

using Grasshopper2.Doc;
using Grasshopper2.Doc.Attributes;
using Grasshopper2.Data;
using Grasshopper2.Parameters;
using Grasshopper2.UI;
using Grasshopper2.Undo;
using Grasshopper2.Display;
using Grasshopper2.SpecialObjects;
using Grasshopper2.Components.Standard;
using Grasshopper2.UI.InputPanel;

namespace Grasshopper2.Parameters;

/// <summary>
/// Represents a Grasshopper multi-pin.
/// </summary>
/// <typeparam name="T">The type of data in the multi-pin.</typeparam>
public abstract class Pin<T> : Parameter<T>, IPin, IGuidAware, IRemovalAware
{
  public abstract Guid PinTypeId { get; }


  #region constructors
  protected Pin(Nomen nomen)
    : base(nomen, Access.Tree)
  {
    // The base receives Tree access, which is overridden to Item right here and again in
    // ExpireAllRecipients.
    Access = Access.Item;
    Requirement = Requirement.MayBeMissing;
    DocumentChanged += DocumentChangedHandler;
  }
  /// <inheritdoc/>
  protected override IAttributes CreateAttributes()
  {
    return new PinAttributes(this);
  }
  public Pin(IReader reader)
    : base(reader)
  {
    // When the item is absent, the target stays Guid.Empty, meaning not pinned.
    if (reader.HasItem(nameof(IPin.PinningTarget)))
    {
      ((IPin)this).PinningTarget = reader.Guid128(nameof(IPin.PinningTarget));
    }
    DocumentChanged += DocumentChangedHandler;
  }
  public override void Store(IWriter writer)
  {
    // Written unconditionally, even when the target is Guid.Empty.
    writer.Guid128(nameof(IPin.PinningTarget), ((IPin)this).PinningTarget);
    base.Store(writer);
  }


  private void DocumentChangedHandler(object? sender, ObjectDocumentEventArgs e)
  {
    // Prefers the new document and falls back to the old one when the new one is null.
    InvalidateTargets(e.NewDocument ?? e.OldDocument);
  }
  private void InvalidateTargets(Document? doc = null)
  {
    var pin = (IPin)this;
    // Guid.Empty means unpinned, so there is no target to invalidate.
    if (pin.PinningTarget == Guid.Empty)
    {
      return;
    }

    // Without an explicit document, the lookup uses the pin's own Document.
    if ((doc ?? Document)?.Objects.Find(pin.PinningTarget) is IDocumentObject target)
    {
      target.Attributes.InvalidateLayout();
    }
  }
  #endregion

  Guid IPin.PinningTarget { get; set; }
  PinAttributes? IPin.PinAttributes => Attributes as PinAttributes;



  void IGuidAware.ApplyIdMap(Dictionary<Guid, Guid> map)
  {
    var pin = (IPin)this;
    // Ids not found in the map are left unchanged.
    if (map.TryGetValue(pin.PinningTarget, out var id))
    {
      pin.PinningTarget = id;
    }
  }


  #region panel
  public override void AppendToInputPanel(InputPanel panel)
  {
    AppendUserNameInput(panel);
    AppendDataElements(panel);
    AppendStateInput(panel, true, false);
    // collection-specific
    AppendTopologyModifierElements(panel);
    AppendOrderingModifierElements(panel);
    AppendCleaningModifiers(panel);
  }
  #endregion


  #region expire

  /// <summary>
  /// Access is reset before the base expiry so recipients see item access.
  /// </summary>
  protected override void ExpireAllRecipients()
  {
    // force pins to always request as an item
    Access = Access.Item;

    base.ExpireAllRecipients();

    // tell second-order pin neighbors they need to request worked

    var id = ((IPin)this).PinningTarget;
    var neighbor = Document?.Objects.Find(id);
    // Groups and clusters receive PinTypeId through their pin-specific expiry; any other target is
    // simply expired.
    if (neighbor is GroupObject go)
    {
      go.ExpireDueToPin(PinTypeId);
    }
    else if (neighbor is Cluster c)
    {
      c.ExpireDueToPin(PinTypeId);
    }
    else if (neighbor is not null)
    {
      neighbor.Expire();
    }
  }

  void IRemovalAware.PrepareForRemoval(ActionList actions)
  {
    var neighbor = Document?.Objects.Find(((IPin)this).PinningTarget);
    // A group target is not expired when the pin is removed.
    if (neighbor is GroupObject)
    {
      return;
    }

    // this is an independent, first-order multi-recipient
    neighbor?.Expire();
  }
  #endregion
}
