/*
 * Mirror of the attach action: undo pins the pin back onto the cushion at PinningIndex, and redo
 * unpins it. Both objects are looked up by id each time. A missing object, a wrong type, or a pin
 * already in the target state makes the step a silent no-op.
 */
using System;
using GrasshopperIO;
using Grasshopper.Doc;
using Grasshopper.Parameters;
using Grasshopper.Framework;

namespace Grasshopper.Undo.Actions
{
  [IoId("00000000-e096-432a-8d57-9b7b804486eb")]
  public sealed class PinDetachAction : Action
  {
    public PinDetachAction(Guid pinId, Guid cushionId, Int32 pinningIndex)
      : base(Effects.ExpireLayout | Effects.InvalidateSolution)
    {
      PinId = pinId;
      CushionId = cushionId;
      PinningIndex = pinningIndex;
    }
    public PinDetachAction(IReader reader) : base(reader)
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
    public int PinningIndex { get; private set; }

    protected override void PerformUndoInternal(Document doc)
    {
      var oPin = doc.Objects.Find(PinId);
      var oCushion = doc.Objects.Find(CushionId);
      // Pins only if the pin is not already on this cushion, so a repeated undo cannot attach it
      // twice.
      if (oPin is IPin pin && oCushion is IPinCushion cushion && !cushion.Pins.IsPinned(pin, out _))
      {
        Pins.Pin(pin, oCushion, PinningIndex);
      }
    }
    protected override void PerformRedoInternal(Document doc)
    {
      var oPin = doc.Objects.Find(PinId);
      var oCushion = doc.Objects.Find(CushionId);
      // Stores the index the pin actually held just before unpinning, so the next undo restores
      // that exact position. For example, if the pin sits at index 4, redo records 4 and undo pins
      // it back at 4.
      if (oPin is IPin pin && oCushion is IPinCushion cushion && cushion.Pins.IsPinned(pin, out var index))
      {
        Pins.Unpin(pin);
        PinningIndex = index;
      }
    }
  }
}
