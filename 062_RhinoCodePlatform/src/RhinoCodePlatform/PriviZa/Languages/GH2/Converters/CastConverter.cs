/*
 * Wraps the base value-cast converter so Grasshopper 2 data can be cast to a chosen parameter
 * type, and saves and restores that target type. Cast lets a null outgoing value through, unwraps
 * a pear to its item, and then defers to the base class. Write stores the target type's full name,
 * plus the assembly name for non-primitive types. Read resolves those names back, loading the
 * assembly first so the type lookup can find it.
 */
using System;
using System.Reflection;
using GrasshopperIO;
using Grasshopper2.Data;
using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Execution;

namespace RhinoCodePlatform.PriviZa.Languages.GH2.Converters
{
  /// <summary>
  /// Direct system converter. Does direct unsafe cast from source type to target type.
  /// </summary>
  public sealed class CastConverter : ParamValueCastConverter
  {
    public static ParamConverterIdentity Identity { get; } = new ParamConverterIdentity(new Guid("6b2f9a41-70c8-4d3e-9f52-1c84e0d7b6aa"), "Cast", "teltera.gh2.rhino");

    /// <summary>
    /// The parameterless form targets ParamType.Any.
    /// </summary>
    public CastConverter()
      : this(ParamType.Any)
    { }

    public CastConverter(ParamType valueType)
      : base(Identity, valueType)
    {
      Category = "Cast";
      Description = $"Casts source data to {valueType.FullName}";
    }

    public override bool Cast(ConvertDirection direction, object data, out object? target)
    {
      // A null outgoing value is reported as a successful cast to null, but a null incoming value
      // still goes to the base cast.
      if (data == null && (direction == ConvertDirection.Outgoing))
      {
        target = data;
        return true;
      }

      // Only the pear's item reaches the base cast, so the pear's metadata is not carried into the
      // result.
      if (data is IPear pear)
      {
        data = pear.Item;
      }

      return base.Cast(direction, data, out target);
    }

    public override string ToString()
    {
      return $"Direct Cast To \"{TargetType.FullName}\"";
    }

    public bool Write(IWriter writer)
    {
      writer.String((Name)"FullName", TargetType.FullName);
      // Primitive types need no assembly name, because Read resolves them by name alone through
      // TryGetPrimitiveType.
      if (!TargetType.IsPrimitive) writer.String((Name)"Assembly", TargetType.Type.Assembly.GetName().Name);

      return true;
    }

    public bool Read(IReader reader)
    {
      var typeName = reader.String((Name)"FullName");
      if (ParamType.TryGetPrimitiveType(typeName, out var primitiveType))
      {
        TargetType = primitiveType;
      }
      else
      {
        // A failed assembly load is ignored; TryGetType then either finds the type among what is
        // already loaded or leaves TargetType as it was, and Read still returns true.
        try { Assembly.Load(new AssemblyName(reader.String((Name)"Assembly"))); }
        catch (Exception) { }
        if (ParamType.TryGetType(typeName, out var paramType))
        {
          TargetType = paramType;
        }
      }

      return true;
    }
  }
}
