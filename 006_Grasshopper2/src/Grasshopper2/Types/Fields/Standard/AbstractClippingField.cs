/*
 * Subclasses supply only the IsInside test; this class handles the clipping, and its type follows
 * the wrapped field. The wrapped field and the invert flag are saved and loaded under fixed keys.
 */
using System;

using Rhino.Geometry;

using Grasshopper2.Types.Fields;
using GrasshopperIO;

namespace Grasshopper2.Types.Fields.Standard
{
  /// <summary>
  /// Base for fields that return zero wherever IsInside does not hold, or, when inverted, wherever
  /// it does.
  /// </summary>
  public abstract class AbstractClippingField : Field
  {
    private readonly Field _field;
    private readonly bool _invert;

    protected abstract bool IsInside(Point3d point);

    protected AbstractClippingField(Field field, bool invert)
    {
      // A null wrapped field throws here, when the field is built, rather than at its first
      // evaluation.
      this._field = field ?? throw new ArgumentNullException(nameof(field));
      this._invert = invert;
    }

    protected AbstractClippingField(IReader reader)
    {
      // These keys must match the ones written in Store.
      this._field = reader.Storable<Field>("_field");
      this._invert = reader.Boolean("_invert");
    }

    public override void Store(IWriter writer)
    {
      writer.Storable("_field", this._field);
      writer.Boolean("_invert", this._invert);
    }

    public override FieldType Type => this._field.Type;

    public override double ScalarAt(Point3d point)
    {
      // Clip outside normally, clip inside when inverted.
      bool clip = this.IsInside(point) == this._invert;
      // For example, with invert false an outside point gives false == false, so it is clipped to
      // 0. With invert true an inside point gives true == true, so it is clipped too.
      return clip ? 0 : this._field.ScalarAt(point);
    }

    public override Vector3d VectorAt(Point3d point)
    {
      bool clip = this.IsInside(point) == this._invert;
      return clip ? Vector3d.Zero : this._field.VectorAt(point);
    }
  }
}
