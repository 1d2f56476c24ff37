/*
 * Rebuilds the script-variable parameters of an upgraded script component from a GH1 component's
 * parameters, and maps each GH1 value converter onto a GH2 one. TransferParameters first clears
 * the existing ScriptVariableParameters on one side, then upgrades each GH1 script parameter,
 * replaces its converter with one chosen using the component's language spec, and appends it.
 * UpgradeConverter matches known GH1 converter ids first, then tries a language lookup, and falls
 * back to PearConverter.
 */
using System;
using System.Collections;
using System.Linq;

using Grasshopper2.Components;
using Grasshopper2.Doc;
using Grasshopper2.Interop;

using Rhino.Runtime.Code.Execution;
using Rhino.Runtime.Code.Languages;

using RhinoCodePlatform.GH;
using RhinoCodePlatform.GH1.IO;
using RhinoCodePlatform.PriviZa.Languages.GH2.Converters;

using static RhinoCodePlatform.PriviZa.Languages.GH2.Grasshopper2;

namespace ScriptComponents.Components {

  /// <summary>
  /// Upgrader of <see cref="IScriptParameter"/>.
  /// </summary>
  public sealed class UpgradeGh1ScriptVariableParameter : IUpgradeGh1Parameter {
    /// <summary>
    /// Transfer parameters from one component to another.
    /// </summary>
    public static void TransferParameters(IGH_Component gh1Component, BaseScriptComponent gh2Component, Side side, LanguageSpec? langSpec) {
      bool input = side == Side.Input;

      // GetParams returns an array snapshot, so removing parameters inside this loop does not
      // disturb the enumeration; parameters of other types on this side stay.
      foreach (Parameters.ScriptVariableParameter p in GetParams(gh2Component, side)) {
        if (input) {
          _ = gh2Component.Parameters.RemoveInput(gh2Component.Parameters.IndexOfInput(p));
        } else {
          _ = gh2Component.Parameters.RemoveOutput(gh2Component.Parameters.IndexOfOutput(p));
        }
      }

      int ct = input ? gh1Component.InputCount : gh1Component.OutputCount;
      // GH1 parameters not backed by IScriptParameter, or whose upgrade yields no
      // ScriptVariableParameter, are skipped, so this side may end up with fewer parameters than
      // ct.
      for (int i = 0; i < ct; i++) {
        IGH_Param gh1Param = input ? gh1Component.Input(i) : gh1Component.Output(i);

        // Try to convert to GH1's IScriptParameter
        if (gh1Param.UnderlyingObject is not IScriptParameter gh1Obj) continue;

        // Try to convert to ScriptVariableParameter.
        // Try to upgrade the parameter.
        Parameters.ScriptVariableParameter? gh2Param =
            gh1Param.Upgrade().FirstOrDefault()
            as Parameters.ScriptVariableParameter;

        if (gh2Param is null) continue;

        ((IScriptParameter)gh2Param).Converter = UpgradeConverter(langSpec, gh1Obj.Converter);

        // Using the current count as the index appends, keeping GH1 order; with two parameters
        // already added, the next goes at index 2.
        int dex = input ? gh2Component.Parameters.InputCount : gh2Component.Parameters.OutputCount;

        if (input) {
          gh2Component.Parameters.AddInput(gh2Param, dex);
        } else {
          gh2Component.Parameters.AddOutput(gh2Param, dex);
        }
      }
    }

    /// <summary>
    /// Gets existing ScriptVariableParameters on this side.
    /// </summary>
    public static Parameters.ScriptVariableParameter[] GetParams(BaseScriptComponent gh2Component, Side side) {
      // Casting to non-generic IEnumerable gives both branches a common type for OfType.
      return (side == Side.Input ? (IEnumerable)gh2Component.Parameters.Inputs : gh2Component.Parameters.Outputs)
          .OfType<Parameters.ScriptVariableParameter>().ToArray();
    }

    /// <summary>
    /// Attempts to convert from gh1 to gh2
    /// </summary>
    public static IParamValueConverter UpgradeConverter(LanguageSpec? langSpec, IParamValueConverter? converter) {
      // A null spec becomes Any so the language lookup below still has a spec.
      langSpec ??= LanguageSpec.Any;

      // Default upgrade if the converter is null
      if (converter is null) {
        return PearConverter;
      }

      // Check for converter types.
      Guid guid = converter.Id.Id;

      if (GH_ArchiveIO.GH1GooConverter == guid) {
        return PearConverter;
      }

      if (GH_ArchiveIO.GH1PythonDynamicConverter == guid) {
        return PythonDynamicConverter;
      }

      if (GH_ArchiveIO.GH1FilePathConverter == guid) {
        return FilePathConverter;
      }

      if (GH_ArchiveIO.GH1CastConverter == guid) {
        // The cast converter is rebuilt around the GH1 converter's target type.
        return new CastConverter(converter.TargetType);
      }

      if (GH_ArchiveIO.GH1MissingConverter == guid) {
        // The missing converter keeps the GH1 id and the converter's text.
        return new MissingConverter(guid, $"{converter}");
      }

      // Any other id is looked up by target type under the given language.
      if (TryGetConverter(langSpec, converter.TargetType.Type, out var gh2Conv)) {
        return gh2Conv;
      }
      return PearConverter;
    }

    Guid IUpgradeGh1Parameter.Grasshopper1Id => GH_ArchiveIO.GH1ScriptVariable;

    IDocumentObject IUpgradeGh1Parameter.Upgrade(IGH_Param parameter) {
      var sp = new Parameters.ScriptVariableParameter();

      // Again, shouldn't fail
      if (parameter.UnderlyingObject is IScriptParameter gh1Obj) {
        ((IScriptParameter)sp).VariableName = gh1Obj.VariableName ?? string.Empty;
        ((IScriptParameter)sp).Access = gh1Obj.Access;
        ((IScriptParameter)sp).Converter = UpgradeConverter(langSpec: null, gh1Obj.Converter);
        // These values are copied only when the underlying object is an IScriptParameter;
        // otherwise a default parameter is returned.
        sp.ExpandsItems = gh1Obj.ExpandsItems;
      }
      return sp;
    }
  }
}
