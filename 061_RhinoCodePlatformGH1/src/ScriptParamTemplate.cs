/*
 * Converts between script parameters stored in GH_IO chunks and the script platform's parameter
 * model. ScriptParamTemplate parses a parameter chunk into a GH.ScriptParam that is also a
 * GH.IScriptParameter. A TypeHintID in the chunk becomes a ScriptParamConverterId, and an optional
 * ConverterData entry, read as a ScriptParamConverterType, becomes the value type. ScriptParameter
 * wraps a plain GH.ScriptParam as an IScriptParameter and can rebuild one through
 * CreateScriptParam.
 */
using GH_IO;
using GH_IO.Serialization;
using Rhino.Runtime.Code.Execution;
using RhinoCodePlatform.GH1.Exceptions;
using RhinoCodePlatform.GH1.IO;
using System.Collections.Generic;

namespace RhinoCodePlatform.GH1;

public sealed class ScriptParamConverterId : ParamValueConverter
{
  /// <summary>
  /// Only the id comes from the caller. The name and namespace strings are fixed, and the target
  /// type is Any.
  /// </summary>
  public ScriptParamConverterId(System.Guid id) : base
  (
      new ParamConverterIdentity(id, "WrappedConverter", "teltera.gh1.rhino"),
      Rhino.Runtime.Code.ParamType.Any
  )
  { }
}

public class ScriptParamConverterType : Rhino.Runtime.Code.ParamDeferredType, GH_ISerializable
{
  public ScriptParamConverterType() : base() { }

  /// <summary>
  /// Records the simple name of the target type's assembly and the type's full name, which are the
  /// two values Read and Write store under AssemblyName and TypeName.
  /// </summary>
  public ScriptParamConverterType(IParamValueConverter converter)
  {
    this.AssemblyName = converter.TargetType.Type.Assembly.GetName().Name;
    this.TypeName = converter.TargetType.Type.FullName;
  }

  public bool Read(GH_IReader reader)
  {
    this.AssemblyName = reader.GetString("AssemblyName");
    this.TypeName = reader.GetString("TypeName");
    return true;
  }

  public bool Write(GH_IWriter writer)
  {
    writer.SetString("AssemblyName", this.AssemblyName);
    writer.SetString("TypeName", this.TypeName);
    return true;
  }
}

public sealed class ScriptParameter : GH.IScriptParameter
{
  public string VariableName { get; set; }
  public string PrettyName { get; set; }
  public string Description { get; set; }
  public GH.ScriptParamAccess Access { get; set; }
  public bool ExpandsItems { get; set; } = true;

  public IParamValueConverter Converter { get; set; }

  /// <summary>
  /// Used for a param without a converter. The pretty name repeats the variable name, the
  /// description is empty, and access is forced to Item whatever param.Access is. Converter stays
  /// null, so CreateScriptParam falls back to ParamType.Any.
  /// </summary>
  public ScriptParameter(GH.ScriptParam param)
  {
    this.VariableName = param.Name;
    this.PrettyName = param.Name;
    this.Description = string.Empty;
    this.Access = GH.ScriptParamAccess.Item;
    // A param whose Expands is unset counts as expanding.
    this.ExpandsItems = param.Expands.GetValueOrDefault(true);
  }

  public ScriptParameter(GH.ScriptParam param, System.Guid converterId)
  {
    this.VariableName = param.Name;
    this.PrettyName = param.PrettyName;
    this.Description = param.Description;
    this.Access = param.Access;
    this.ExpandsItems = param.Expands.GetValueOrDefault(true);
    this.Converter = new ScriptParamConverterId(converterId);
  }

  public GH.ScriptParam CreateScriptParam()
  {
    return new GH.ScriptParam
    (
        this.VariableName,
        this.Converter?.TargetType ?? Rhino.Runtime.Code.ParamType.Any,
        this.PrettyName,
        this.Description,
        this.Access,
        default,
        false,
        true,
        default,
        default,
        this.ExpandsItems
    );
  }
}

public sealed class ScriptParamTemplate : GH.ScriptParam, GH.IScriptParameter
{
  public static void SetConverterData(GH_IWriter writer, IParamValueConverter converter)
  {
    writer.SetConverterType(CONVERTER_DATA_CHUNK_NAME, new ScriptParamConverterType(converter));
  }

  public const string CONVERTER_DATA_CHUNK_NAME = "ConverterData";

  string GH.IScriptParameter.VariableName { get => this.Name; set => this.Name = value; }
  string GH.IScriptParameter.PrettyName { get => this.PrettyName; set => this.PrettyName = value; }
  string GH.IScriptParameter.Description { get => this.Description; set => this.Description = value; }
  GH.ScriptParamAccess GH.IScriptParameter.Access { get => this.Access; set => this.Access = value; }
  /// <summary>
  /// Stored apart from the base ScriptParam; the chunk constructor sets it from TypeHintID.
  /// </summary>
  IParamValueConverter GH.IScriptParameter.Converter { get; set; }
  /// <summary>
  /// Returns this instance, so changes made through the interface affect the same parameter.
  /// </summary>
  GH.ScriptParam GH.IScriptParameter.CreateScriptParam() => this;
  /// <summary>
  /// Reading an unset Expands gives true; setting it always stores an explicit value.
  /// </summary>
  bool GH.IScriptParameter.ExpandsItems { get => this.Expands.GetValueOrDefault(true); set => this.Expands = value; }

  public ScriptParamTemplate(GH_Chunk chunk, bool strict = true, bool optional = true) : base()
  {
    {
      int version = 0;
      // A chunk without ScriptParameterVersion, or with version 0 or 1, throws
      // InvalidScriptParameterVersion.
      if (!chunk.TryGetInt32("ScriptParameterVersion", ref version) || version < 2)
        throw new InvalidScriptParameterVersion();
    }

    // The chunk's NickName becomes the variable name and its Name becomes the pretty name.
    this.Name = chunk.GetString("NickName");
    this.PrettyName = chunk.GetString("Name");
    this.Description = chunk.GetString("Description");

    {
      int access = 0;
      // Access keeps the base default when the key is missing; otherwise the stored integer is
      // cast directly to the enum.
      if (chunk.TryGetInt32("ScriptParamAccess", ref access))
        this.Access = (GH.ScriptParamAccess)access;
    }

    this.Kind = GH.ScriptParamKind.Default;

    if (chunk.ItemExists("TypeHintID"))
    {
      (this as GH.IScriptParameter).Converter = new ScriptParamConverterId(chunk.GetGuid("TypeHintID"));

      var type = new ScriptParamConverterType();
      // type is passed by ref and replaced only when the ConverterData entry exists. If the chunk
      // has a hint id but no converter data, ValueType keeps its base default.
      if(chunk.TryGetConverterType(CONVERTER_DATA_CHUNK_NAME, ref type))
        this.ValueType = type;
    }

    // preview & optional
    {
      bool IGNORE_hidden_preview = false;
      // Hidden is the inverse of preview: Hidden true gives IsPreviewCapable false, and a missing
      // key gives true.
      if (chunk.TryGetBoolean("Hidden", ref IGNORE_hidden_preview))
        this.IsPreviewCapable = !IGNORE_hidden_preview;
      else this.IsPreviewCapable = true;

      bool optional_param = false;
      // The Optional key overrides the optional argument, which applies only when the key is
      // missing.
      if (chunk.TryGetBoolean("Optional", ref optional_param))
        this.IsOptional = optional_param;
      else this.IsOptional = optional;

      bool expands = true;
      if (chunk.TryGetBoolean("ExpandsItems", ref expands))
        this.Expands = expands;
      else this.Expands = true;
    }

    // IsHidden is always false here, so ScriptTemplate's component interface, which filters out
    // hidden params, always exposes these templates.
    this.IsStrict = strict;
    this.IsHidden = false;
  }
}
