/*
 * Undoes a change to any named property of a document object, reading and writing it through
 * reflection. The constructor captures the value before the change as UndoValue. RedoValue is
 * captured lazily by the prepare step of the first undo, when the object still holds the changed
 * value. Both values are serialised according to a PropertyType code, which is resolved once from
 * the property's declared type.
 */
using System;
using System.Reflection;

using GrasshopperIO;

using Eto.Drawing;

using Rhino.Display;

using Grasshopper;
using Grasshopper.Doc;
using Grasshopper.Extensions;
using Grasshopper.UI;
using Grasshopper.UI.Icon;
using Grasshopper.Types;

namespace Grasshopper.Undo.Actions
{
  [IoId("00000000-a35f-4afb-bb7a-9acc7e91e053")]
  public sealed class PropertyAction : ObjectAction
  {
    /// <summary>
    /// Stored as its integer in Store, so reordering or inserting members changes how saved actions
    /// read back.
    /// </summary>
    private enum PropertyType
    {
      None = 0,

      Boolean,

      Integer,
      Single,
      Double,
      String,

      Color,
      Point,
      PointF,
      Size,
      SizeF,
      Rectangle,
      RectangleF,

      Storable,
      Enum
    }

    private static readonly IIcon _icon = AbstractIcon.FromResource(
      typeof(PropertyAction));

    /// <summary>
    /// Exact type matches are checked first. Any IStorable type then maps to Storable, and any enum
    /// maps to Enum. Every other type throws, so unsupported properties fail when the action is
    /// constructed rather than at undo time.
    /// </summary>
    private PropertyType ResolveType(IDocumentObject obj)
    {
      var info = Info(obj);
      if (info.PropertyType == typeof(bool)) return PropertyType.Boolean;

      if (info.PropertyType == typeof(Int32)) return PropertyType.Integer;
      if (info.PropertyType == typeof(Single)) return PropertyType.Single;
      if (info.PropertyType == typeof(Double)) return PropertyType.Double;
      if (info.PropertyType == typeof(String)) return PropertyType.String;

      if (info.PropertyType == typeof(Color)) return PropertyType.Color;
      if (info.PropertyType == typeof(Point)) return PropertyType.Point;
      if (info.PropertyType == typeof(PointF)) return PropertyType.PointF;
      if (info.PropertyType == typeof(Size)) return PropertyType.Size;
      if (info.PropertyType == typeof(SizeF)) return PropertyType.SizeF;
      if (info.PropertyType == typeof(Rectangle)) return PropertyType.Rectangle;
      if (info.PropertyType == typeof(RectangleF)) return PropertyType.RectangleF;

      if (typeof(IStorable).IsAssignableFrom(info.PropertyType))
        return PropertyType.Storable;

      if (typeof(Enum).IsAssignableFrom(info.PropertyType))
        return PropertyType.Enum;

      throw new UndoException(
        $"Properties of type '{info.PropertyType.Format(Prose.GrammarNumber.Singular, Prose.GrammarArticle.None, Prose.GrammarCasing.Lower)}' " +
        $"cannot be used in '{nameof(PropertyAction)}' undo data.");
    }

    /// <summary>
    /// The caller must construct this before changing the property, because the current value
    /// becomes UndoValue. The redo value stays unset until the first undo prepares it.
    /// </summary>
    public PropertyAction(IDocumentObject obj, string property,
      Effects response = Effects.ExpireSolution)
      : base(obj.InstanceId, response)
    {
      if (string.IsNullOrWhiteSpace(property))
        throw new ArgumentNullException(nameof(property));

      Name = property ?? throw new ArgumentNullException(nameof(property));
      Type = ResolveType(obj);

      HasUndoValue = true;
      HasRedoValue = false;
      UndoValue = GetProperty(obj);
      RedoValue = null;
    }
    /// <summary>
    /// Values are read only when their Has flag was stored as true, matching the conditional writes
    /// in Store.
    /// </summary>
    public PropertyAction(IReader reader) : base(reader)
    {
      Name = reader.String(nameof(Name));
      Type = (PropertyType)reader.Integer32(nameof(Type));
      HasUndoValue = reader.Boolean(nameof(HasUndoValue));
      HasRedoValue = reader.Boolean(nameof(HasRedoValue));
      if (HasUndoValue)
      {
        UndoValue = ReadValue(reader, nameof(UndoValue), Type);
      }
      if (HasRedoValue)
      {
        RedoValue = ReadValue(reader, nameof(RedoValue), Type);
      }
    }
    public override void Store(IWriter writer)
    {
      base.Store(writer);

      writer.String(nameof(Name), Name);
      writer.Integer32(nameof(Type), (int)Type);
      writer.Boolean(nameof(HasUndoValue), HasUndoValue);
      writer.Boolean(nameof(HasRedoValue), HasRedoValue);
      if (HasUndoValue)
      {
        WriteValue(writer, nameof(UndoValue), Type, UndoValue);
      }
      if (HasRedoValue)
      {
        WriteValue(writer, nameof(RedoValue), Type, RedoValue);
      }
    }

    /// <summary>
    /// Reverses WriteValue case by case. Enum values come back as plain Int32, and SetProperty
    /// turns them back into the enum.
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

        // A missing String or Storable item means the value was null when written.
        case PropertyType.String:
          if (reader.HasItem(location))
            return reader.String(location);
          return null;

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
          if (reader.HasItem(location))
            return reader.Storable(location);
          return null;

        default:
          throw new UndoException($"Unknown property type: {type}");
      }
    }
    /// <summary>
    /// Each value is cast to the type implied by its code, so the code must match the object that
    /// was captured. Null String and Storable values are skipped rather than written.
    /// </summary>
    private static void WriteValue(IWriter writer,
      Name location, PropertyType type, object value)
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
          	writer.String(location, (string)value);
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
          	writer.Storable(location, (IStorable)value);
          break;

        default:
          throw new UndoException($"Unknown property type: {type}");
      }
    }

    public string Name { get; }
    private PropertyType Type { get; }
    private bool HasUndoValue { get; set; }
    private bool HasRedoValue { get; set; }
    private object UndoValue { get; set; }
    private object RedoValue { get; set; }

    public override IIcon Icon => _icon;

    /// <summary>
    /// Searches public and non-public instance properties of the runtime type by Name. An object
    /// without such a property throws WrongObject.
    /// </summary>
    private PropertyInfo Info(
      IDocumentObject obj)
    {
      var info = obj.GetType().GetProperty(
        Name, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
      if (info == null) throw UndoException.WrongObject;
      return info;
    }
    private object GetProperty(
      IDocumentObject obj)
    {
      var info = Info(obj);
      var value = info.GetValue(obj);
      // Enums are held as Int32 so they serialise with the Integer path.
      if (Type == PropertyType.Enum) value = (int)value;
      return value;
    }
    private void SetProperty(
      IDocumentObject obj, object value)
    {
      var info = Info(obj);
      // Rebuilds the enum from the stored integer, because SetValue needs the property's own enum
      // type.
      if (Type == PropertyType.Enum)
        value = Enum.ToObject(info.PropertyType, (int)value);
      info.SetValue(obj, value);
    }

    /// <summary>
    /// Captures the current value as the redo value only once. For example, Width is 10 at
    /// construction and the caller sets it to 20. The first undo prepare records 20, perform sets
    /// 10, and a later redo sets 20 again.
    /// </summary>
    protected override void PrepareUndoInternal(
      Document doc, IDocumentObject obj)
    {
      if (!HasRedoValue)
      {
        HasRedoValue = true;
        RedoValue = GetProperty(obj);
      }
    }
    /// <summary>
    /// Throws if there is nothing to restore; otherwise writes the saved pre-change value back.
    /// </summary>
    protected override void PerformUndoInternal(
      Document doc, IDocumentObject obj)
    {
      if (!HasUndoValue) throw UndoException.MissingUndoData;
      SetProperty(obj, UndoValue);
    }
    /// <summary>
    /// Fills UndoValue from the current value only if it was never captured, mirroring the lazy
    /// redo capture.
    /// </summary>
    protected override void PrepareRedoInternal(
      Document doc, IDocumentObject obj)
    {
      if (!HasUndoValue)
      {
        HasUndoValue = true;
        UndoValue = GetProperty(obj);
      }
    }
    /// <summary>
    /// Redo fails unless a prior undo prepare, or stored data, supplied the redo value.
    /// </summary>
    protected override void PerformRedoInternal(
      Document doc, IDocumentObject obj)
    {
      if (!HasRedoValue) throw UndoException.MissingRedoData;
      SetProperty(obj, RedoValue);
    }
  }
}
