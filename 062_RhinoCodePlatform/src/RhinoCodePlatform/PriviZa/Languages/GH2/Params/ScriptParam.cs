using System.Collections.Generic;
using System.Linq;

using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Execution;

using GH = RhinoCodePlatform.GH;

namespace RhinoCodePlatform.PriviZa.Languages.GH2.Params;

/// <summary>
/// Implements a script language parameter that is native to Grasshopper2 language and runtime.
/// </summary>
public class ScriptParam : GH.ScriptParam
{
  static readonly string s_objTypeFullName = typeof(object).FullName;
  static readonly string s_objTypeName = typeof(object).Name;
  public const bool DEFAULT_PICK_PEARS = false;

  /// <summary>
  /// Tries to find a Grasshopper2 converter type by the specified servicing type name.
  /// </summary>
  /// <param name="typeName">Full name of the value type to find.</param>
  /// <param name="converterType">The parameter type of found value converter or <see langword="null"/>.</param>
  /// <returns><see langword="true"/> if the specified parameter type could be found and retrieved, otherwise <see langword="false"/>.</returns>
  public static bool TryGetParamTypeFromConverter(string typeName, out ParamType converterType)
  {
    converterType = null;
    // "Object" and "System.Object" are never resolved through converters, so a general object type
    // does not get bound to whichever converter is found first.
    if (s_objTypeName == typeName || s_objTypeFullName == typeName)
      return false;

    // A converter matches on the full or short representation of its target type, or on its id
    // name. The query runs lazily at FirstOrDefault, and the first match in GetConverters order
    // wins.
    var runtimematches = from conv in Grasshopper2.GetConverters()
                         let t = conv.TargetType.Type
                         let reprnoshort = ParamType.GetTypeRepr(t, false)
                         let reprshort = ParamType.GetTypeRepr(t, true)
                         where reprnoshort == typeName || reprshort == typeName
                         || conv.Id.Name == typeName
                         select conv;

    var converter = runtimematches.FirstOrDefault();
    if (converter is null)
      return false;

    // The result is a ParamType for the converter's target type, not for the converter itself.
    converterType = new ParamType(converter.TargetType.Type);
    return true;
  }

  /// <summary>
  /// Tries to find the parameter type with the specified name meant to be defined inside <b>System</b> namespace
  /// and other core language namespaces if search name is not qualified or found under <b>GH2</b> runtime namespace.
  /// </summary>
  /// <param name="name">Name of the parameter type to find in default namespaces.</param>
  /// <param name="paramType">The found parameter type or <see langword="null"/>.</param>
  /// <returns><see langword="true"/> if the specified parameter type could be found and retrieved, otherwise <see langword="false"/>.</returns>
  public static bool TryGetParamType(string name, out ParamType paramType)
  {
    // Types that ParamType already resolves take precedence. Converters are consulted only when
    // that lookup fails.
    if (ParamType.TryGetType(name, out paramType))
      return true;
    else return TryGetParamTypeFromConverter(name, out paramType);
  }
  /// <summary>
  /// Tries to find the parameter type with the specified name meant to be defined inside given list of namespaces
  /// or <b>GH2</b> runtime namespace if not found in given list of namespaces first.
  /// </summary>
  /// <param name="namespaces">A list of namespaces to search for the parameter type.</param>
  /// <param name="name">Name of the parameter type to find in default namespaces.</param>
  /// <param name="paramType">The found parameter type or <see langword="null"/>.</param>
  /// <returns><see langword="true"/> if the specified parameter type could be found and retrieved, otherwise <see langword="false"/>.</returns>
  public static bool TryGetParamType(IEnumerable<string> namespaces, string name, out ParamType paramType)
  {
    // Search order is the given namespaces, then the default namespaces, then converters.
    if (ParamType.TryGetType(namespaces, name, out paramType))
      return true;
    else return TryGetParamType(name, out paramType);
  }

  /// <summary>
  /// Called during recomposition from text.
  /// </summary>
  [Rhino.Runtime.Code.Serialization.DataConstructor]
  protected ScriptParam() { }

  /// <summary>
  /// Primary constructor. Meant to be used by the Grasshopper2 language.
  /// </summary>
  public ScriptParam(string name, ParamType paramType, string prettyName, string description,
    GH.ScriptParamAccess access, GH.ScriptParamKind kind = default, bool isHidden = false,
    bool isStrict = true, bool isPreviewCapable = true, bool isOptional = false, bool expands = true)
  : base(name, paramType, prettyName, description, access, kind, isHidden, isStrict, isPreviewCapable,
         isOptional, expands)
  {
  }
}
