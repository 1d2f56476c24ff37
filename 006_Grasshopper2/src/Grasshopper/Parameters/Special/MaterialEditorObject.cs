/*
 * Holds a single display material as an editable input parameter. The Material setter replaces
 * null with a crimson default and ignores the instance it already holds. Otherwise it stores the
 * material, mirrors it into persistent data as a one-item tree, and schedules a delayed expiry on
 * the owning document's solution. The rotation properties and IdenticalForeAndBack are plain state
 * exposed alongside the material. The reading constructor and Store round-trip the material and
 * the IdenticalForeAndBack flag under matching keys.
 */
using Eto.Drawing;
using Grasshopper.Doc;
using Grasshopper.Extensions;
using Grasshopper.UI;
using GrasshopperIO;
using System;

namespace Grasshopper.Parameters.Special
{
  ///<summary>The unique ID number for the <see cref = "MaterialEditorObject"/> class.</summary>
  [IoId("00000000-A1C4-4471-BBAC-62B59F5D508A")]
  public sealed class MaterialEditorObject : Parameter<Rhino.Display.DisplayMaterial>, ISolutionPriority
  {
    /// <summary>
    /// Holds the last material assigned through Material; the setter never stores null here.
    /// </summary>
    private Rhino.Display.DisplayMaterial _material;

    /// <summary>
    /// Initializes a new instance of the <see cref="MaterialEditorObject"/> class.
    /// </summary>
    public MaterialEditorObject() : this("mat", new Rhino.Display.DisplayMaterial { Diffuse = Colors.Crimson.ToGdi() })
    {
    }
    /// <summary>
    /// Initializes a new instance of the <see cref="MaterialEditorObject"/> class.
    /// </summary>
    public MaterialEditorObject(string userName, Rhino.Display.DisplayMaterial material) : base(new Nomen(
      "Display Material", "Display material.", "Params", "Input", 1, UI.Rank.Normal, null), Parameters.Access.Item)
    {
      this.UserName = userName;
      // Assigning through the property rather than the field is what fills PersistentData with the
      // material.
      this.Material = material;

      this.ForeRotation = Eto.Forms.RotationF.Standard;
      this.BackRotation = Eto.Forms.RotationF.Standard;
    }

    protected override Doc.IAttributes CreateAttributes()
    {
      return new MaterialEditorAttributes(this);
    }

    public override void AppendToInputPanel(UI.InputPanel.InputPanel panel)
    {
      this.AppendUserNameInput(panel);
    }

#pragma warning disable CS1591 // Missing XML comment for publicly visible type or member
    public Eto.Forms.RotationF ForeRotation { get; set; }
    public Eto.Forms.RotationF BackRotation { get; set; }
    public bool IdenticalForeAndBack { get; set; }
#pragma warning restore CS1591 // Missing XML comment for publicly visible type or member

    public Rhino.Display.DisplayMaterial Material
    {
      // The gray fallback is a fresh instance on each call and is never stored, so it applies only
      // while no material has been assigned yet.
      get => this._material ?? new Rhino.Display.DisplayMaterial { Diffuse = Colors.Gray.ToGdi() };
      set
      {
        // Default
        value = value ?? new Rhino.Display.DisplayMaterial { Diffuse = Colors.Crimson.ToGdi() };

        // Compare
        if (ReferenceEquals(value, this._material))
          return;

        // Store
        this._material = value;
        // Persistent data is replaced wholesale by a tree with one branch at path zero holding
        // only this material, so the parameter carries exactly one item.
        this.PersistentData = Data.Tree<Rhino.Display.DisplayMaterial>.Empty.Add(Data.Path.Zero, this._material);

        // Mutate Document
        this.Document?.Solution.DelayedExpire(this);
      }
    }

    public MaterialEditorObject(GrasshopperIO.IReader reader) : base(reader)
    {
      // If the reader yields null, the setter substitutes the crimson default.
      this.Material = reader.Material("Material");
      this.IdenticalForeAndBack = reader.Boolean("IdenticalForeAndBack");
    }
    public override void Store(GrasshopperIO.IWriter writer)
    {
      base.Store(writer);
      // Writes the getter's value under the same key the reading constructor uses.
      writer.Material("Material", this.Material);
      writer.Boolean("IdenticalForeAndBack", this.IdenticalForeAndBack);
    }
  }
}
