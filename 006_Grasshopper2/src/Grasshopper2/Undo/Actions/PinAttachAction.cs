/*
 * Records a pin being attached to a pin cushion so the change can be reversed: undo detaches the
 * pin and redo attaches it again at a remembered index. Each call looks up both objects by
 * instance id. A step does nothing unless both objects are found with the expected interfaces and
 * the pin is not already in the target state. Undo overwrites PinningIndex with the position the
 * pin actually held, so the following redo pins it back to that position.
 */
using System;
using Grasshopper2.Doc;
using Grasshopper2.Extensions;
using Grasshopper2.Parameters;
using Grasshopper2.UI;
using GrasshopperIO;

namespace Grasshopper2.Undo.Actions
{
  [IoId("00000000-a75e-41b5-9ad5-653b2e5e4999")]
  [UiName("Attach Pin")]
  public sealed class PinAttachAction : Action
  {
    public PinAttachAction(Guid pinId, Guid cushionId, int pinningIndex)
      : base(Effects.ExpireLayout | Effects.InvalidateSolution)
    {
      PinId = pinId;
      CushionId = cushionId;
      PinningIndex = pinningIndex;
    }
    public PinAttachAction(IReader reader)
      : base(reader)
    {
      PinId = reader.Guid128("PinId");
      CushionId = reader.Guid128("CushionId");
      PinningIndex = reader.Integer32("PinningIndex");
    }
    public override void Store(IWriter writer)
    {
      base.Store(writer);
      writer.Guid128("PinId", PinId);
      writer.Guid128("CushionId", CushionId);
      writer.Integer32("PinningIndex", PinningIndex);
    }

    public Guid PinId { get; }
    public Guid CushionId { get; }
    /// <summary>
    /// Settable because undo replaces the constructor's index with the position read from the
    /// cushion just before unpinning.
    /// </summary>
    public int PinningIndex { get; private set; }

    protected override void PerformUndoInternal(Document doc)
    {
      var pinObject = doc.Objects.Find(PinId);
      var padObject = doc.Objects.Find(CushionId);

      if (pinObject is IPin pin)
      {
        if (padObject is IPinCushion cushion)
        {
          if (cushion.Pins.IsPinned(pin, out var index))
          {
            Pins.Unpin(pin, null);
            PinningIndex = index;
          }
        }
      }
    }

    protected override void PerformRedoInternal(Document doc)
    {
      var pinObject = doc.Objects.Find(PinId);
      var padObject = doc.Objects.Find(CushionId);

      if (pinObject is IPin pin)
      {
        if (padObject is IPinCushion cushion)
        {
          if (!cushion.Pins.IsPinned(pin, out var _))
          {
            Pins.Pin(pin, padObject, PinningIndex, null);
          }
        }
      }
    }
  }
}
