/*
 * Defines how fields behave: equality and ordering by runtime type and string form, storage as a
 * storable object, text formatting, text parsing that builds constant fields or modifies an
 * existing one, interactive picking, and transformation. Copies share the instance, and
 * transforming wraps the field in a TransformField instead of changing it.
 */
using System;
using GrasshopperIO;
using Grasshopper2.Data;
using Grasshopper2.Types.Fields;
using Grasshopper2.Parsing;
using Grasshopper2.UI.Icon;

namespace Grasshopper2.Types.Assistants
{
  public sealed class FieldTypeAssistant : Assistant.TypeAssistant<Field>
  {
    public override IIcon Icon { get; } = StandardIcons.Parameters.Field;
    public FieldTypeAssistant() : base("field") { }

    public override bool Same(Field a, Field b)
    {
      if (ReferenceEquals(a, b))
        return true;

      if (a is null || b is null)
        return false;

      // Fields with the same text but different runtime types are not the same; the ordinal text
      // comparison decides only within a single type.
      if (a.GetType() != b.GetType())
        return false;

      return string.Equals(a.ToString(), b.ToString(), StringComparison.Ordinal);
    }
    /// <summary>
    /// Nulls sort first, mixed types are ordered by full type name, and fields of one type are
    /// ordered by their ordinal text, in line with the rules in Same.
    /// </summary>
    public override int Sort(Field a, Field b)
    {
      if (ReferenceEquals(a, b))
        return 0;

      if (a is null)
        return -1;

      if (b is null)
        return +1;

      if (a.GetType() != b.GetType())
        return string.CompareOrdinal(a.GetType().FullName, b.GetType().FullName);

      return string.CompareOrdinal(a.ToString(), b.ToString());

    }

    public override Prose.Text Text(Field instance) => "field:" + instance.ToString();
    public override Field Copy(Field instance) => instance;

    public override bool Write(IWriter writer, Name location, Field instance)
    {
      writer.Storable(location, instance);
      return true;
    }

    public override bool Read(IReader reader, Name location, out Field instance)
    {
      instance = reader.Storable<Field>(location);

      // A missing entry that comes back as null reports failure.
      return instance is not null;
    }

    public override bool Test(Field instance, out string invalidReason)
    {
      // Every field passes, and no reason is given.
      invalidReason = null;

      return true;
    }

    public override string DescribePrimary(Pear<Field> pear) => Format(pear.Item);
    public override string DescribeSecondary(Pear<Field> pear) => pear.Item.Name;

    public override string Format(Field instance) => instance.Format();

    public override Result<Field> Parse(string constructor, string text, Pear<Field> existing)
    {
      var fragments = Fragments.Create(text, Fragmentation.Default);

      // A number is tried first and a vector next, so text that reads as a number never becomes a
      // vector field; any other text needs an existing field.
      var number = Interpret.Number(fragments);

      // Simple case: it's a constant field constructed via a number.
      if (number.Success)
        return number.WithValue<Field>((Field)number.Value);

      var vector = Interpret.Vector3(fragments);

      // Simple case: it's a constant field constructed via a vector.
      if (vector.Success)
        return vector.WithValue<Field>((Field)vector.Value);

      var model = existing?.Item;

      // Hard case: it's an existing field, and we must try to modify it instead of constructing it from scratch.
      if (model is null)
        return Result<Field>.Fail("Only constant scalar and vector fields can be created from scratch via text.", text);

      // An exception thrown while modifying becomes a failed result that carries its message, so
      // Parse returns instead of throwing.
      try
      {
        return model.TryModify(text);
      }
      catch (Exception k)
      {
        return Result<Field>.Fail(k.Message, text);
      }
    }

    public override bool Pick(Pear<Field> existing, out Pear<Field> pear)
    {
      pear = null;

      // Any picker outcome other than Success leaves pear null and returns false.
      if (Parameters.Pickers.StandardPickers.GetField(out Field field) != Rhino.Commands.Result.Success)
        return false;

      pear = Pear<Field>.Create(field);
      return true;
    }

    /// <summary>
    /// The original field is wrapped together with the matrix and is not altered.
    /// </summary>
    public override object Transform(Field instance, Rhino.Geometry.Transform matrix) => new Fields.Standard.TransformField(instance, matrix);
  }

}
