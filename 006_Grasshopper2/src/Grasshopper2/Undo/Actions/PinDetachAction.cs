/*
 * Mirrors attaching a pin: it records a pin being detached from a pin cushion, so undo attaches it
 * again at PinningIndex and redo detaches it. Each call resolves both objects by instance id. A
 * step does nothing if either object is missing, if either lacks the expected interface, or if the
 * pin is already in the target state.
 */
using System;
using Grasshopper2.Doc;
using Grasshopper2.Extensions;
using Grasshopper2.Parameters;
using Grasshopper2.UI;
using GrasshopperIO;

namespace Grasshopper2.Undo.Actions
{
  [IoId("00000000-e096-432a-8d57-9b7b804486eb")]
  [UiName("Detach Pin")]
  public sealed class PinDetachAction : Action
  {
    public PinDetachAction(Guid pinId, Guid cushionId, int pinningIndex)
      : base(Effects.ExpireLayout | Effects.InvalidateSolution)
    {
      PinId = pinId;
      CushionId = cushionId;
      PinningIndex = pinningIndex;
    }
    public PinDetachAction(IReader reader)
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
    /// Redo replaces this with the position the pin held just before it is unpinned, so the next
    /// undo pins it back into that slot; the constructor's value is used only until then.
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
          if (!cushion.Pins.IsPinned(pin, out var _))
          {
            Pins.Pin(pin, padObject, PinningIndex, null);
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
          if (cushion.Pins.IsPinned(pin, out var index))
          {
            Pins.Unpin(pin, null);
            PinningIndex = index;
          }
        }
      }
    }
  }
}
