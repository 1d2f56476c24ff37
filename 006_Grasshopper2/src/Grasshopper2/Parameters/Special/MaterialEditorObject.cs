/*
 * A parameter that holds one DisplayMaterial as its persistent data, together with the fore and
 * back preview rotations and the link flag read by its editor attributes. Setting Material
 * replaces the persistent data with a single-item tree at Path.Zero and schedules a delayed expiry
 * when the object is in a document. Store writes only the material and the link flag, and the
 * reader constructor restores just those two.
 */
using System;
using Grasshopper2.Data;
using Grasshopper2.Doc;
using Grasshopper2.Eto.Forms;
using Grasshopper2.Extensions;
using Grasshopper2.Eto.Drawing;
using Grasshopper2.UI;
using Grasshopper2.Undo;
using GrasshopperIO;
using Rhino.Display;

namespace Grasshopper2.Parameters.Special
{
  [IoId("00000000-A1C4-4471-BBAC-62B59F5D508A")]
  [Author("JaneQ")]
  public sealed class MaterialEditorObject : Parameter<DisplayMaterial>, ISolutionPriority
  {
    private DisplayMaterial _material;

    public RotationF ForeRotation     { get; set; }
    public RotationF BackRotation     { get; set; }
    public bool      IdenticalForeAndBack { get; set; }

    public DisplayMaterial Material
    {
      // Lazily creates a crimson default, so after a null is assigned the next read yields
      // crimson.
      get => _material ??= new DisplayMaterial() { Diffuse = StandardColours.Crimson.ToGdi(), };
      set
      {
        // Only a non-null instance that is already held is skipped; a null always goes through.
        if (value != null && ReferenceEquals(value, _material)) { return; }

        _material      = value;
        // Reads the Material property rather than the field, so a null assignment stores the
        // crimson default in the data tree.
        PersistentData = Tree<DisplayMaterial>.Empty.Add(Path.Zero, Material);
        // Does nothing while the object has no document, for example during construction.
        Document?.Solution.DelayedExpire(this);
      }
    }

    public MaterialEditorObject()
      : this("mat", null) { }

    public MaterialEditorObject(string userName, DisplayMaterial material) : base(new Nomen("Display Material", "Display material.", "Params", "Input", 10, Rank.Obscure), Access.Item)
    {
      UserName = userName;
      Material = material;
      ForeRotation = RotationF.Standard;
      BackRotation = RotationF.Standard;
    }
    protected override IAttributes CreateAttributes() => new MaterialEditorAttributes(this);

    public override void AppendToInputPanel(UI.InputPanel.InputPanel panel)
    {
      AppendUserNameInput(panel);
    }

    public MaterialEditorObject(IReader reader) : base(reader)
    {
      Material = reader.Material("Material");
      IdenticalForeAndBack = reader.Boolean("IdenticalForeAndBack");
    }
    public override void Store(IWriter writer)
    {
      base.Store(writer);

      writer.Material("Material", Material);
      writer.Boolean("IdenticalForeAndBack", IdenticalForeAndBack);
    }
  }
}
