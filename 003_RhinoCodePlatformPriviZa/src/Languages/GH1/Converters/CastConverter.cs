using System;

using Grasshopper;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using Grasshopper.Kernel.Parameters;

using GH_IO;
using GH_IO.Serialization;
using Rhino.Runtime.Code;

using Rhino.Runtime.Code.Execution;
using Rhino.Runtime.Code.Extensions;

namespace RhinoCodePlatform.PriviZa.Languages.GH1.Converters;

/// <summary>
/// Direct cast waives off much of the additional checks specified by the interface.
/// Use for rapid conversions where there is no need to cross-check or correctly
/// convert to specific structures and types. Useful for no-data conversions, like when
/// converting to System.object.
/// </summary>
public sealed class CastConverter : ParamValueCastConverter, GH_ISerializable, IGH_TypeHint
{
  public static ParamConverterIdentity Identity { get; }
  static CastConverter()
  {
    // The fixed Guid identifies this converter, and HintID reports it.
    Identity = new ParamConverterIdentity(
      new Guid("AFC03D93-D5A7-40F0-B738-00778E112D50"),
      "Cast",
      "teltera.converter.gh1");
  }

  public CastConverter() : this(ParamType.Any) { }

  public CastConverter(ParamType valueType) : base(Identity, valueType)
  {
    this.Category = "Cast";
    this.Description = "Casts source data to " + valueType.FullName;
  }

  /// <summary>
  /// Direct cast waives off much of the additional checks specified by the interface.
  /// Use for rapid conversions where there is no need to cross-check or correctly
  /// convert to specific structures and types. Useful for no-data conversions, like when
  /// converting to System.object.
  /// </summary>
  public override bool Cast(ConvertDirection direction, object data, out object target)
  {
    // Null passes straight through only in the Right direction. A null going Left still reaches
    // the base cast.
    if (data is null && ConvertDirection.Outgoing == direction)
    {
      target = data;
      return true;
    }

    // Goo wrappers are unwrapped to their script value first, so the base cast sees the plain
    // value rather than the wrapper.
    if (data is IGH_Goo goo)
    {
      data = goo.ScriptVariable();
    }

    return base.Cast(direction, data, out target);
  }

  public override string ToString()
    => "Direct Cast To \"" + TargetType.FullName + "\"";

  #region IGH_TypeHint
  public Guid HintID => Id.Id;
  /// <summary>
  /// Type-hint casts always run Left, so a null input is not passed through early.
  /// </summary>
  public bool Cast(object data, out object target)
    => Cast(ConvertDirection.Incoming, data, out target);
  #endregion
  #region GH_ISerializable methods
  public bool Write(GH_IWriter writer)
  {
    writer.SetString("FullName", TargetType.FullName);
    // Primitive types are stored by name only. Other types also record the assembly name that Read
    // loads.
    if (!TargetType.IsPrimitive)
      writer.SetString("Assembly", TargetType.Type.Assembly.GetName().Name);

    return true;
  }
  public bool Read(GH_IReader reader)
  {
    string fullyQualifiedName = string.Empty;
    // Lower-case keys are tried first, then the capitalised keys that Write produces.
    if (!reader.TryGetString("name", ref fullyQualifiedName))
      fullyQualifiedName = reader.GetString("FullName");

    if (ParamType.TryGetPrimitiveType(fullyQualifiedName, out var primitiveType))
    {
      base.TargetType = primitiveType;
    }
    else
    {
      string assemblyName = string.Empty;
      if (!reader.TryGetString("assembly", ref assemblyName))
        assemblyName = reader.GetString("Assembly");

      // A name that does not resolve, or whose assembly is missing, leaves TargetType
      // unchanged, and Read returns true either way.
      try { System.Reflection.Assembly.Load(new System.Reflection.AssemblyName(assemblyName)); }
      catch (Exception) { }

      if (ParamType.TryGetType(fullyQualifiedName, out var type))
        base.TargetType = type;
    }

    return true;
  }
  #endregion
}
