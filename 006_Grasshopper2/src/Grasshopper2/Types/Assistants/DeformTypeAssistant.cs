/*
 * Supports Deform objects, comparing and ordering them through their detailed string form rather
 * than any structural comparison. Values are stored as storables and read back with a type check,
 * and transforming a deform wraps it in a TransformedDeform instead of altering it.
 */
using System;
using Grasshopper2.Data;
using Grasshopper2.Types.Assistant;
using Grasshopper2.Types.Shapes;
using Grasshopper2.UI.Icon;
using GrasshopperIO;

using RhinoTransform = Rhino.Geometry.Transform;

namespace Grasshopper2.Types.Assistants
{
  /// <summary>
  /// Assistant for the <see cref="Deform"/> class.
  /// </summary>
  public class DeformTypeAssistant : TypeAssistant<Deform>
  {
    /// <inheritdoc/>
    public override IIcon Icon { get; } = StandardIcons.Parameters.Deform;

    /// <inheritdoc/>
    public DeformTypeAssistant()
      : base("deformation")
    {
    }

    /// <inheritdoc/>
    public override bool Same(Deform a, Deform b)
    {
      // Deforms that pass the == check, including two nulls, are the same, and a single null never
      // matches a non-null deform.
      if (a == b)
      {
        return true;
      }

      if (a is null | b is null)
      {
        return false;
      }

      // Equality is ordinal text equality of the detailed description, so two deforms with
      // identical details count as the same.
      return string.Equals(a.ToStringDetails(), b.ToStringDetails(), StringComparison.Ordinal);
    }

    /// <inheritdoc/>
    public override int Sort(Deform a, Deform b)
    {
      if (a == b)
      {
        return 0;
      }

      // Nulls sort first; non-null deforms sort by ordinal order of their detail strings.
      if (a is null)
      {
        return -1;
      }

      if (b is null)
      {
        return 1;
      }

      return string.CompareOrdinal(a.ToStringDetails(), b.ToStringDetails());
    }

    /// <inheritdoc/>>
    public override Prose.Text Text(Deform instance)
    {
      return Prose.Text.Parse(instance.ToStringDetails(), true);
    }

    /// <inheritdoc/>>
    public override Deform Copy(Deform instance)
    {
      // The instance is shared, not duplicated.
      return instance;
    }

    /// <inheritdoc/>
    public override bool Write(IWriter writer, Name location, Deform instance)
    {
      writer.Storable(location, instance);
      return true;
    }

    /// <inheritdoc/>
    public override bool Read(IReader reader, Name location, out Deform instance)
    {
      if (reader.HasItem(location))
      {
        // A stored item of another type becomes null and reports false.
        instance = reader.Storable(location) as Deform;
        return instance is not null;
      }

      instance = null;
      return false;
    }

    /// <inheritdoc/>
    public override bool Test(Deform instance, out string invalidReason)
    {
      return instance.IsValid(out invalidReason);
    }

    /// <inheritdoc/>
    public override string DescribePrimary(Pear<Deform> pear)
    {
      // A null pear is described rather than dereferenced.
      if (pear is null)
      {
        return "null deformation";
      }

      return pear.Item.ToString();
    }

    /// <inheritdoc/>
    public override string DescribeSecondary(Pear<Deform> pear)
    {
      if (pear is null)
      {
        return string.Empty;
      }

      return pear.Item.ToStringDetails();
    }

    /// <inheritdoc/>
    public override object Transform(Deform instance, RhinoTransform matrix)
    {
      // The matrix and the original deform are kept together in a new object.
      return new TransformedDeform(matrix, instance);
    }
  }
}
