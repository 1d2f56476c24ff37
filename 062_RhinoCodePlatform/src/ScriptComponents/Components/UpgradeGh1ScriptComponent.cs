using System;
using Grasshopper2.Components;
using Grasshopper2.Doc;
using Grasshopper2.Interop;
using Rhino.Runtime.Code.Languages;

using RhinoCodePlatform.GH;
using RhinoCodePlatform.GH.Context;

namespace ScriptComponents.Components {

  /// <summary>
  /// Base class for different language component updates.
  /// </summary>
  public abstract class UpgradeGh1ScriptComponent : IUpgradeGh1Component {

    /// <summary>
    /// Gets the guid to upgrade.
    /// </summary>
    protected abstract Guid GetGuid();

    /// <summary>
    /// Creates an appropriate component.
    /// </summary>
    protected abstract Component CreateComponent(
        LanguageSpec langSpec,
        string title,
        string source);

    /// <summary>
    /// Upgrade lookups match an old block by this id, so each subclass must return the id of the
    /// block it converts.
    /// </summary>
    Guid IUpgradeGh1Component.Grasshopper1Id => GetGuid();

    IDocumentObject IUpgradeGh1Component.Upgrade(IGH_Component gh1Component) {
      // Assert UnderlyingObject is an IScriptObject
      // This should never fail!
      if (gh1Component.UnderlyingObject is not IScriptObject co) throw new UpgradeException(
          $"'{gh1Component.Name}' is not a RhinoCode script component.");

      // NickName will be empty if the user hasn't set one, we still want useful names to show up in Graph Editor
      string title = string.IsNullOrWhiteSpace(co.NickName) ? gh1Component.Name : co.NickName;
      string source = co.Text ?? string.Empty;
      // The cast requires every CreateComponent override to return a BaseScriptComponent; any
      // other Component type throws InvalidCastException here.
      BaseScriptComponent sc = (BaseScriptComponent)CreateComponent(co.LanguageSpec, title, source);

      // There may be different script types to upgrade.
      // IScriptComponent is shared amongst them.

      ((IScriptComponent)sc).MarshInputs = co.MarshInputs;
      ((IScriptComponent)sc).MarshOutputs = co.MarshOutputs;
      ((IScriptComponent)sc).MarshGuids = co.MarshGuids;

      ((IScriptObject)sc).CaptureOutput = co.CaptureOutput;
      ((IScriptObject)sc).GraftOutput = co.GraftOutput;

      // Inputs must be transferred before VariableParameterMaintenance runs, so that maintenance
      // sees the final parameter list.
      UpgradeGh1ScriptVariableParameter.TransferParameters(
          gh1Component,
          sc,
          Side.Input,
          langSpec: co.LanguageSpec);

      UpgradeGh1ScriptVariableParameter.TransferParameters(
          gh1Component,
          sc,
          Side.Output,
          langSpec: co.LanguageSpec);

      // Runs after both sides are rebuilt so the component state matches the replaced parameters.
      sc.VariableParameterMaintenance();
      gh1Component.TransferObjectName(sc);

      return sc;
    }
  }
}
