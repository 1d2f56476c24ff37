/*
 * Swaps an ActiveObject's colour override with the stored Colour on every undo and redo, so one
 * action toggles back and forth between the two states. Only the preview is expired afterwards.
 */
using GrasshopperIO;

using Rhino.Geometry;
using Rhino.Display;

using Grasshopper;
using Grasshopper.Doc;
using Grasshopper.Types;
using Grasshopper.Types.Colour;
using Grasshopper.UI;
using Grasshopper.UI.Icon;

namespace Grasshopper.Undo.Actions
{
  [IoId("00000000-e3b4-4395-aa85-21d86fe5a1fa")]
  public sealed class ObjectColourAction : ObjectAction
  {
    public ObjectColourAction(ActiveObject obj)
      : base(obj.InstanceId, Effects.ExpirePreview)
    {
      Colour = obj.ColourOverride;
    }
    public ObjectColourAction(IReader reader) : base(reader)
    {
      Colour = reader.Storable<Colour>(nameof(Colour));
    }
    public override void Store(IWriter writer)
    {
      base.Store(writer);

      // A null Colour, meaning no override, is not written at all.
      if (Colour != null) writer.Storable(nameof(Colour), Colour);
    }

    public Colour Colour { get; set; }

    protected override void PerformUndoInternal(Document doc, IDocumentObject obj)
    {
      // Objects that are not ActiveObject are left unchanged without an error, although
      // AutoResponse still runs on them.
      if (obj is ActiveObject ao)
      {
        var opposite = ao.ColourOverride;
        var target = Colour;
        Colour = opposite;
        ao.ColourOverride = target;
      }
    }
    protected override void PerformRedoInternal(Document doc, IDocumentObject obj)
    {
      PerformUndoInternal(doc, obj);
    }
  }
}
