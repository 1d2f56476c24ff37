/*
 * Describes a Grasshopper 1 script parameter that carries its own persistent data tree. It can
 * resolve type names either directly or through the registered Grasshopper converters. The
 * persistent data survives serialization by packing the tree into a binary GH archive, which is
 * stored as a base64 string under "embeddedData". Read reverses this after the base parameter
 * fields are read.
 */
using System.Collections.Generic;

using Grasshopper;
using Grasshopper.GUI.HTML;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Parameters;
using Grasshopper.Kernel.Types;

using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Serialization;
using Rhino.Runtime.Code.Execution;
using Rhino.Runtime.Code.Languages;
using RhinoCodePlatform.GH;

using GH_IO.Serialization;
using Grasshopper.Kernel;
using Rhino.Runtime.Code.Storage;
using System.Linq;

namespace RhinoCodePlatform.PriviZa.Languages.GH1.Params;

public class GH_ScriptParam : ScriptParam
{
  private static readonly string s_objTypeFullName;
  private static readonly string s_objTypeName;

  static GH_ScriptParam()
  {
    s_objTypeFullName = typeof(object).FullName;
    s_objTypeName = typeof(object).Name;
  }

  /// <summary>
  /// Tries a direct type lookup first, then matches the name against converter target types, so a
  /// converter's id name can also stand for a type name.
  /// </summary>
  public static bool TryGetParamType(string name, out ParamType paramType)
  {
    if (ParamType.TryGetType(name, out paramType))
      return true;

    if (TryGetParamTypeFromConverter(name, out paramType))
      return true;

    return false;
  }
  public static bool TryGetParamType(IEnumerable<string> namespaces, string name, out ParamType paramType)
  {
    if (ParamType.TryGetType(namespaces, name, out paramType))
      return true;

    foreach (var item in namespaces)
    {
      if (TryGetParamType(name, out paramType))
        return true;
    }

    return false;
  }
  public static bool TryGetParamTypeFromConverter(string typeName, out ParamType converterType)
  {
    converterType = default;
    // Both the short and the full name of object return false here, so the object type can only
    // come from the direct lookup.
    if (s_objTypeName == typeName || s_objTypeFullName == typeName)
      return false;

    // Returns the first converter whose target type matches the name by its full form, its alias
    // form or the converter's Id.Name. The result wraps that converter's target type.
    foreach (var converter in Grasshopper1.GetConverters())
    {
      var type = converter.TargetType.Type;
      var typeFullName = ParamType.GetTypeRepr(type, false);
      var typeAlias = ParamType.GetTypeRepr(type, true);
      if (typeFullName == typeName || typeAlias == typeName || converter.Id.Name == typeName)
      {
        converterType = new ParamType(converter.TargetType.Type);
        return true;
      }
    }

    return false;
  }

  /// <summary>
  /// Starts as an empty tree, and the constructor keeps this empty tree when it is given null, so
  /// Write has a structure to test.
  /// </summary>
  public GH_Structure<IGH_Goo> PersistentData { get; protected set; } = new GH_Structure<IGH_Goo>();

  [DataConstructor] protected GH_ScriptParam() : base() { }

  public GH_ScriptParam(
    string name,
    ParamType paramType,
    string prettyName,
    string description,
    ScriptParamAccess access,
    GH_Structure<IGH_Goo> persistentData,
    ScriptParamKind kind = ScriptParamKind.Default,
    bool isHidden = false,
    bool isStrict = true,
    bool isPreviewCapable = true,
    bool isOptional = false,
    bool expands = true)
    : base(name, paramType, prettyName, description, access, kind, isHidden, isStrict, isPreviewCapable, isOptional, expands)
  {
    PersistentData = persistentData ?? PersistentData;
  }

  #region serialization
  public override void Read(IReader reader)
  {
    base.Read(reader);

    // A missing key leaves PersistentData unchanged. If the archive has no "PersistentData" entry,
    // the decoded tree is dropped and the current data is kept.
    if (reader.TryReadString("embeddedData", out var base64))
    {
      var bytes = StorageData.BytesFromBase64(base64);

      var arch = new GH_IO.Serialization.GH_Archive();
      arch.Deserialize_Binary(bytes);

      var persistentData = new GH_Structure<IGH_Goo>();
      if (arch.ExtractObject(persistentData, "PersistentData"))
      {
        PersistentData = persistentData;
      }
    }
  }
  public override void Write(IWriter writer)
  {
    base.Write(writer);

    // Empty trees are not written, so reading such a parameter back leaves the default empty tree
    // in place.
    if (PersistentData is GH_Structure<IGH_Goo> persistentData && !persistentData.IsEmpty)
    {
      var arch = new GH_IO.Serialization.GH_Archive();
      arch.AppendObject(persistentData, "PersistentData");

      var bytes = arch.Serialize_Binary();
      writer.WriteString("embeddedData", StorageData.ToBase64(bytes));
    }
  }
  #endregion
}
