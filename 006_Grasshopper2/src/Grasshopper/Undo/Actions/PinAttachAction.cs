/*
 * Records that a pin was attached to a cushion: undo detaches it and redo attaches it again. Pin
 * and cushion are looked up by id on every step. If either one is missing, has the wrong type, or
 * is already in the target state, the step does nothing and does not throw.
 */
using System;
using GrasshopperIO;
using Grasshopper.Doc;
using Grasshopper.Parameters;
using Grasshopper.Framework;

namespace Grasshopper.Undo.Actions
{
  [IoId("00000000-a75e-41b5-9ad5-653b2e5e4999")]
  public sealed class PinAttachAction : Action
  {
    public PinAttachAction(Guid pinId, Guid cushionId, Int32 pinningIndex)
      : base(Effects.ExpireLayout | Effects.InvalidateSolution)
    {
      PinId = pinId;
      CushionId = cushionId;
      PinningIndex = pinningIndex;
    }
    public PinAttachAction(IReader reader) : base(reader)
    {
      PinId = reader.Guid128(nameof(PinId));
      CushionId = reader.Guid128(nameof(CushionId));
      PinningIndex = reader.Integer32(nameof(PinningIndex));
    }
    public override void Store(IWriter writer)
    {
      base.Store(writer);

      writer.Guid128(nameof(PinId), PinId);
      writer.Guid128(nameof(CushionId), CushionId);
      writer.Integer32(nameof(PinningIndex), PinningIndex);
    }

    public Guid PinId { get; }
    public Guid CushionId { get; }
    public Int32 PinningIndex { get; private set; }

    protected override void PerformUndoInternal(Document doc)
    {
      var oPin = doc.Objects.Find(PinId);
      var oCushion = doc.Objects.Find(CushionId);
      // The index found at undo time replaces the stored one, so redo puts the pin back where it
      // was. For example, pinned at 2, undo records 2, and redo pins at 2.
      if (oPin is IPin pin && oCushion is IPinCushion cushion && cushion.Pins.IsPinned(pin, out var index))
      {
        Pins.Unpin(pin);
        PinningIndex = index;
      }
    }
    protected override void PerformRedoInternal(Document doc)
    {
      var oPin = doc.Objects.Find(PinId);
      var oCushion = doc.Objects.Find(CushionId);
      // Skipped when already pinned, which prevents a second attachment.
      if (oPin is IPin pin && oCushion is IPinCushion cushion && !cushion.Pins.IsPinned(pin, out _))
      {
        Pins.Pin(pin, oCushion, PinningIndex);
      }
    }
  }
}
