/*
 * Records and restores any named property or field of a document object through reflection, so a
 * member of a supported type can be undone without a dedicated action class. The member's type is
 * classified once into a PropertyType code, and that code selects how values are read, written and
 * stored. The constructor captures the current value as the undo value. The redo value is captured
 * lazily in PrepareUndoInternal, just before the first undo overwrites it. Each perform method
 * throws if the value it needs was never captured.
 */
using System;
using Eto.Drawing;
using Point = Eto.Drawing.Point;
using Grasshopper2.Data;
using Grasshopper2.Doc;
using Grasshopper2.Extensions;
using Grasshopper2.Types;
using Grasshopper2.UI;
using GrasshopperIO;
using System.Reflection;
using static Grasshopper2.Prose;

namespace Grasshopper2.Undo.Actions
{
  [IoId("00000000-a35f-4afb-bb7a-9acc7e91e053")]
  [UiName("Custom Property")]
  public sealed class PropertyAction : ObjectAction
  {
    /// <summary>
    /// Public and non-public instance members are both searched, so private properties and fields
    /// can be targeted by name; static members are not found.
    /// </summary>
    private static readonly BindingFlags Binding =
      BindingFlags.Instance |
      BindingFlags.Public |
      BindingFlags.NonPublic;

    /// <summary>
    /// The numeric codes are stored as Integer32 under "Type" and cast straight back on reading, so
    /// each existing number must keep its meaning.
    /// </summary>
    private enum PropertyType
    {
      None = 0,
      Boolean = 1,
      Integer = 2,
      Single = 3,
      Double = 4,
      String = 5,
      Color = 6,
      Point = 7,
      PointF = 8,
      Size = 9,
      SizeF = 10,
      Rectangle = 11,
      RectangleF = 12,
      Storable = 13,
      Enum = 14,
      Guid = 15,
      Tree = 100,
    }

    /// <summary>
    /// Looks the member up on the object's runtime type, preferring a property over a field of the
    /// same name, and throws WrongObject if neither exists. Exact-type checks run first. The
    /// assignability checks then run in the order IStorable, Enum, ITree, so a type implementing
    /// both IStorable and ITree is classed as Storable.
    /// </summary>
    private PropertyType ResolveType(IDocumentObject obj)
    {
      var type = obj.GetType();

      var property = type.GetProperty(Name, Binding);
      if (property != null)
      {
        type = property.PropertyType;
      }
      else
      {
        var field = type.GetField(Name, Binding);
        if (field != null)
        {
          type = field.FieldType;
        }
        else
        {
          throw UndoException.WrongObject;
        }
      }

      if (type == typeof(bool))
      {
        return PropertyType.Boolean;
      }

      if (type == typeof(int))
      {
        return PropertyType.Integer;
      }

      if (type == typeof(float))
      {
        return PropertyType.Single;
      }

      if (type == typeof(double))
      {
        return PropertyType.Double;
      }

      if (type == typeof(string))
      {
        return PropertyType.String;
      }

      if (type == typeof(Guid))
      {
        return PropertyType.Guid;
      }

      if (type == typeof(Color))
      {
        return PropertyType.Color;
      }

      if (type == typeof(Point))
      {
        return PropertyType.Point;
      }

      if (type == typeof(PointF))
      {
        return PropertyType.PointF;
      }

      if (type == typeof(Size))
      {
        return PropertyType.Size;
      }

      if (type == typeof(SizeF))
      {
        return PropertyType.SizeF;
      }

      if (type == typeof(Rectangle))
      {
        return PropertyType.Rectangle;
      }

      if (type == typeof(RectangleF))
      {
        return PropertyType.RectangleF;
      }

      // These checks use assignability, so derived and implementing types qualify. A type such as
      // int? matches none of the checks and ends in the exception below.
      if (typeof(IStorable).IsAssignableFrom(type))
      {
        return PropertyType.Storable;
      }

      if (typeof(Enum).IsAssignableFrom(type))
      {
        return PropertyType.Enum;
      }

      if (typeof(ITree).IsAssignableFrom(type))
      {
        return PropertyType.Tree;
      }

      throw new UndoException(
        "Properties of type '" +
        Naming.Format(type, GrammarNumber.Singular, GrammarArticle.None, GrammarCasing.Lower) +
        "' cannot be used in 'PropertyAction' undo data.");
    }

    /// <summary>
    /// Construction fails unless the name is non-blank and the member exists with a supported type,
    /// because ResolveType and GetValue throw otherwise.
    /// </summary>
    public PropertyAction(
      IDocumentObject obj,
      string property,
      Effects response = Effects.ExpireSolution,
      bool autoExtend = true)
      : base(obj.InstanceId, response)
    {
      if (string.IsNullOrWhiteSpace(property))
      {
        throw new ArgumentNullException(nameof(property));
      }

      Name = property;
      Type = ResolveType(obj);
      AutoExtend = autoExtend;

      // Only the undo side is known here. The member's current value is the state to return to,
      // and the redo side stays empty until the first undo.
      HasUndoValue = true;
      HasRedoValue = false;

      UndoValue = GetValue(obj);
      RedoValue = null;
    }
    public PropertyAction(IReader reader)
      : base(reader)
    {
      Name = reader.String("Name");
      Type = (PropertyType)reader.Integer32("Type");

      if (reader.HasItem("AutoExtend")) // old files don't have this
      {
        AutoExtend = reader.Boolean("AutoExtend");
      }
      else
      {
        AutoExtend = true;
      }

      HasUndoValue = reader.Boolean("HasUndoValue");
      HasRedoValue = reader.Boolean("HasRedoValue");

      if (HasUndoValue)
      {
        UndoValue = ReadValue(reader, "UndoValue", Type);
      }

      if (HasRedoValue)
      {
        RedoValue = ReadValue(reader, "RedoValue", Type);
      }
    }
    public override void Store(IWriter writer)
    {
      base.Store(writer);
      writer.String("Name", Name);
      writer.Integer32("Type", (int)Type);
      writer.Boolean("AutoExtend", AutoExtend);

      writer.Boolean("HasUndoValue", HasUndoValue);
      writer.Boolean("HasRedoValue", HasRedoValue);

      if (HasUndoValue)
      {
        WriteValue(writer, "UndoValue", Type, UndoValue);
      }

      if (HasRedoValue)
      {
        WriteValue(writer, "RedoValue", Type, RedoValue);
      }
    }

    /// <summary>
    /// Reads one value under the given name according to the type code. Enums come back as a boxed
    /// Int32, which SetValue turns back into the member's enum type.
    /// </summary>
    private static object ReadValue(IReader reader, Name location, PropertyType type)
    {
      switch (type)
      {
        case PropertyType.Boolean:
          return reader.Boolean(location);

        case PropertyType.Integer:
        case PropertyType.Enum:
          return reader.Integer32(location);

        case PropertyType.Single:
          return reader.Number32(location);

        case PropertyType.Double:
          return reader.Number64(location);

        case PropertyType.String:
          return reader.HasItem(location) ? reader.String(location) : null;

        case PropertyType.Guid:
          return reader.Guid128(location);

        case PropertyType.Color:
          return reader.EtoColor(location);

        case PropertyType.Size:
          return reader.EtoSize(location);

        case PropertyType.SizeF:
          return reader.EtoSizeF(location);

        case PropertyType.Point:
          return reader.EtoPoint(location);

        case PropertyType.PointF:
          return reader.EtoPointF(location);

        case PropertyType.Rectangle:
          return reader.EtoRectangle(location);

        case PropertyType.RectangleF:
          return reader.EtoRectangleF(location);

        case PropertyType.Storable:
          return reader.HasItem(location) ? reader.Storable(location) : null;

        // A tree is kept in a nested child node rather than a single item, so presence is tested
        // with HasNode and the subtree gets its own reader.
        case PropertyType.Tree:
          return reader.HasNode(location) ? Garden.ReadITree(reader.FindReader(location)) : null;

        default:
          throw new UndoException($"Unknown property type: {type}");
      }
    }
    /// <summary>
    /// Writes one value with the writer method for its type code, casting the boxed object back to
    /// that type. Null strings, storables and trees write nothing, and ReadValue reads a missing
    /// entry back as null.
    /// </summary>
    private static void WriteValue(IWriter writer, Name location, PropertyType type, object value)
    {
      switch (type)
      {
        case PropertyType.Boolean:
          writer.Boolean(location, (bool)value);
          break;

        case PropertyType.Integer:
        case PropertyType.Enum:
          writer.Integer32(location, (int)value);
          break;

        case PropertyType.Single:
          writer.Number32(location, (float)value);
          break;

        case PropertyType.Double:
          writer.Number64(location, (double)value);
          break;

        case PropertyType.String:
          if (value != null)
          {
            writer.String(location, (string)value);
          }
          break;

        case PropertyType.Guid:
          writer.Guid128(location, (Guid)value);
          break;

        case PropertyType.Color:
          writer.EtoColor(location, (Color)value);
          break;

        case PropertyType.Size:
          writer.EtoSize(location, (Size)value);
          break;

        case PropertyType.SizeF:
          writer.EtoSizeF(location, (SizeF)value);
          break;

        case PropertyType.Point:
          writer.EtoPoint(location, (Point)value);
          break;

        case PropertyType.PointF:
          writer.EtoPointF(location, (PointF)value);
          break;

        case PropertyType.Rectangle:
          writer.EtoRectangle(location, (Rectangle)value);
          break;

        case PropertyType.RectangleF:
          writer.EtoRectangleF(location, (RectangleF)value);
          break;

        case PropertyType.Storable:
          if (value != null)
          {
            writer.Storable(location, (IStorable)value);
          }
          break;

        case PropertyType.Tree:
          if (value != null)
          {
            Garden.WriteITree(writer.CreateWriter(location), (ITree)value);
          }
          break;

        default:
          throw new UndoException($"Unknown property type: {type}");
      }
    }

    public string Name { get; }
    private PropertyType Type { get; }
    public bool AutoExtend { get; }

    private bool HasUndoValue { get; set; }
    private bool HasRedoValue { get; set; }

    private object UndoValue { get; set; }
    private object RedoValue { get; set; }

    /// <summary>
    /// Reads the member's current value by reflection, property first and then field, in the same
    /// order as ResolveType and SetValue. Enum values are converted to a boxed Int32 so they can be
    /// stored with Integer32.
    /// </summary>
    private object GetValue(IDocumentObject obj)
    {
      var type = obj.GetType();
      var property = type.GetProperty(Name, Binding);
      if (property != null)
      {
        var value = property.GetValue(obj);
        if (Type == PropertyType.Enum)
        {
          return (int)value;
        }
        else
        {
          return value;
        }
      }
      else
      {
        var field = type.GetField(Name, Binding);
        if (field != null)
        {
          var value = field.GetValue(obj);
          if (Type == PropertyType.Enum)
          {
            return (int)value;
          }
          else
          {
            return value;
          }
        }
      }

      throw UndoException.WrongObject;
    }
    /// <summary>
    /// Assigns a value back by reflection, property first and then field. An enum's stored Int32 is
    /// rebuilt as the member's own enum type with Enum.ToObject before it is assigned.
    /// </summary>
    private void SetValue(IDocumentObject obj, object value)
    {
      var type = obj.GetType();
      var property = type.GetProperty(Name, Binding);
      if (property != null)
      {
        if (Type == PropertyType.Enum)
        {
          value = Enum.ToObject(property.PropertyType, (int)value);
        }
        property.SetValue(obj, value);
        return;
      }

      var field = type.GetField(Name, Binding);
      if (field != null)
      {
        if (Type == PropertyType.Enum)
        {
          value = Enum.ToObject(field.FieldType, (int)value);
        }
        field.SetValue(obj, value);
        return;
      }

      throw UndoException.WrongObject;
    }

    /// <summary>
    /// Runs before an undo. The first time, it captures the member's current value, which is the
    /// state after the change, as the redo value. Example: the action is created while the member
    /// holds 5, and the member is then set to 8. The first undo stores 8 here and writes 5 back, so
    /// a redo can restore 8.
    /// </summary>
    protected override void PrepareUndoInternal(Document doc, IDocumentObject obj)
    {
      if (!HasRedoValue)
      {
        HasRedoValue = true;
        RedoValue = GetValue(obj);
      }
    }
    protected override void PerformUndoInternal(Document doc, IDocumentObject obj)
    {
      if (!HasUndoValue)
      {
        throw UndoException.MissingUndoData;
      }

      SetValue(obj, UndoValue);
    }

    /// <summary>
    /// This only has an effect when HasUndoValue is false, which only a stored action can produce
    /// because the constructor always sets it; the current value is then captured before redo
    /// overwrites it.
    /// </summary>
    protected override void PrepareRedoInternal(Document doc, IDocumentObject obj)
    {
      // Postcondition: we must have saved "the undo value" so far

      if (!HasUndoValue)
      {
        HasUndoValue = true;
        UndoValue = GetValue(obj);
      }
    }
    protected override void PerformRedoInternal(Document doc, IDocumentObject obj)
    {
      if (!HasRedoValue)
      {
        throw UndoException.MissingRedoData;
      }

      SetValue(obj, RedoValue);
    }

    /// <summary>
    /// With AutoExtend on, accepts an action with the same Id that targets the same member name and
    /// type code; with it off, no action is ever accepted.
    /// </summary>
    public override bool Extends(Action action)
    {
      if (!AutoExtend)
      {
        return false;
      }

      return action is PropertyAction p
            && Id == p.Id
            && Type == p.Type
            && Name == p.Name;
    }
  }
}
