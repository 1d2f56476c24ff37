using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using GH_IO.Serialization;

using Grasshopper.Kernel;
using Grasshopper.Kernel.Parameters;
using Grasshopper.Kernel.Undo;

using Rhino.Runtime.Code.Execution;
using Rhino.Runtime.Code.Languages;
using Rhino.Runtime.Code.Storage;

using RhinoCodePlatform.GH;

using RhinoCodePluginGH.Parameters;

namespace RhinoCodePluginGH.Components
{
  // The special parameters of a script component (script and library inputs, script and standard outputs, which
  // lead the variable ones), the indices they shift the variable parameters by, the script's parameter sets,
  // undo records, the parameters' copy and paste, and the script templates.
  public abstract partial class BaseScriptComponent<TScriptParam, TLibraryParam>
  {
    static readonly SiteTemplateLibrary<SourceCode> TemplatesLibrary;
    static readonly SiteTemplateLibrary<SourceCode> ExamplesLibrary;

    #region special parameters
    /// <summary>Whether the script comes from the first input instead of the component.</summary>
    public bool UsingScriptInputParam
    {
      get => m_useScriptInputParam;
      set
      {
        if (value == m_useScriptInputParam)
          return;

        int prevFirstInputIndex = GetFirstInputIndex();
        if (value)
          Params.RegisterInputParam(new TScriptParam { Name = ScriptInputParamName, NickName = ScriptInputParamName, Description = ScriptInputParamDesc, Access = GH_ParamAccess.item }, 0);
        else
          Params.UnregisterInputParameter(Params.Input[0]);

        m_useScriptInputParam = value;
        UpdatePrincipalInputParam(value, prevFirstInputIndex);
        OnSpecialParamsChanged();
      }
    }

    /// <summary>Whether the libraries come from an input, after the script input.</summary>
    public bool UsingLibraryInputParam
    {
      get => m_useLibraryInputParam;
      set
      {
        if (value == m_useLibraryInputParam)
          return;

        int prevFirstInputIndex = GetFirstInputIndex();
        int index = GetInputLibraryParamIndex();
        if (value)
          Params.RegisterInputParam(new TLibraryParam { Name = LibraryInputParamName, NickName = LibraryInputParamName, Description = LibraryInputParamDesc, Access = GH_ParamAccess.list }, index);
        else
          Params.UnregisterInputParameter(Params.Input[index]);

        m_useLibraryInputParam = value;
        UpdatePrincipalInputParam(value, prevFirstInputIndex);
        OnSpecialParamsChanged();
      }
    }

    /// <summary>Whether the first output gives the script that ran.</summary>
    public bool UsingScriptOutputParam
    {
      get => m_useScriptOutputParam;
      set
      {
        if (value == m_useScriptOutputParam)
          return;

        if (value)
          Params.RegisterOutputParam(new TScriptParam { Name = SCRIPT_OUTPUT_PARAM_NAME, NickName = SCRIPT_OUTPUT_PARAM_NAME, Description = SCRIPT_OUTPUT_PARAM_DESCRIPTION, Access = GH_ParamAccess.item }, 0);
        else
          Params.UnregisterOutputParameter(Params.Output[0]);

        m_useScriptOutputParam = value;
        OnSpecialParamsChanged();
      }
    }

    /// <summary>Whether an output gives what the script printed, after the script output.</summary>
    public bool UsingStandardOutputParam
    {
      get => m_useStandardOutputParam;
      set
      {
        if (value == m_useStandardOutputParam)
          return;

        int index = GetStandardOutputParamIndex();
        if (value)
          Params.RegisterOutputParam(new Param_String { Name = SCRIPT_OUTPUT_STREAM_PARAM_NAME, NickName = SCRIPT_OUTPUT_STREAM_PARAM_NAME, Description = SCRIPT_OUTPUT_STREAM_PARAM_DESCRIPTION, Access = GH_ParamAccess.list }, index);
        else
          Params.UnregisterOutputParameter(Params.Output[index]);

        m_useStandardOutputParam = value;
        OnSpecialParamsChanged();
      }
    }

    /// <summary>Whether the standard output gives one item a line instead of one text.</summary>
    public bool GraftStandardOutputLines
    {
      get => m_graftStandardOutputLines;
      set => m_graftStandardOutputLines = value;
    }

    void OnSpecialParamsChanged()
    {
      // The component registers its parameters while it is constructed, before it has canvas attributes.
      if (m_attributes is not null)
        Params.OnParametersChanged();
    }

    int GetInputScriptParamIndex() => 0;
    int GetInputLibraryParamIndex() => UsingScriptInputParam ? 1 : 0;
    int GetFirstInputIndex() => (UsingScriptInputParam ? 1 : 0) + (UsingLibraryInputParam ? 1 : 0);
    int GetStandardOutputParamIndex() => UsingScriptOutputParam ? 1 : 0;
    int GetFirstOutputIndex() => (UsingScriptOutputParam ? 1 : 0) + (UsingStandardOutputParam ? 1 : 0);
    #endregion

    #region script parameters
    ScriptParamSet GetInputParams()
    {
      var inputs = new ScriptParamSet(ConvertDirection.Incoming);
      foreach (var param in Params.Input.OfType<IScriptParameter>())
        inputs.Add(param.CreateScriptParam());
      return inputs;
    }

    ScriptParamSet GetOutputParams()
    {
      var outputs = new ScriptParamSet(ConvertDirection.Outgoing);
      foreach (var param in Params.Output.OfType<IScriptParameter>())
        outputs.Add(param.CreateScriptParam());
      return outputs;
    }

    /// <summary>Gives every variable parameter the converters of the language.</summary>
    void UpdateParamConverters(LanguageSpec spec)
    {
      foreach (var param in Params.Input.Concat(Params.Output).OfType<ScriptVariableParam>())
        param.UpdateConverter(spec);
    }

    /// <summary>Makes the variable inputs those the script declares, in its order; inputs of the same name are kept with their wires.</summary>
    void UpdateInputParameters(LanguageIdentity language, IEnumerable<ScriptParamSpec> specs)
    {
      int first = GetFirstInputIndex();
      var current = Params.Input.Skip(first).ToList();
      var wanted = new List<IGH_Param>();
      foreach (var spec in specs)
      {
        var param = current.OfType<ScriptVariableParam>().FirstOrDefault(p => p.VariableName == spec.Name)
          ?? new ScriptVariableParam(spec.Name) { Optional = true, AllowTreeAccess = true, ShowHints = true };
        if (spec.HasAccess)
          param.Access = (GH_ParamAccess)spec.Access.Value;
        param.UpdateConverter(language, spec.ValueType);
        wanted.Add(param);
      }

      ReplaceVariableParams(Params.Input, current, wanted, p => Params.UnregisterInputParameter(p), p => Params.RegisterInputParam(p));
    }

    /// <summary>Makes the variable outputs those the script declares, in its order.</summary>
    void UpdateOutputParameters(LanguageIdentity language, IEnumerable<ScriptParamSpec> specs)
    {
      int first = GetFirstOutputIndex();
      var current = Params.Output.Skip(first).ToList();
      var wanted = new List<IGH_Param>();
      foreach (var spec in specs)
      {
        var param = current.OfType<ScriptVariableParam>().FirstOrDefault(p => p.VariableName == spec.Name)
          ?? new ScriptVariableParam(spec.Name);
        param.UpdateConverter(language, spec.ValueType);
        wanted.Add(param);
      }

      ReplaceVariableParams(Params.Output, current, wanted, p => Params.UnregisterOutputParameter(p), p => Params.RegisterOutputParam(p));
    }

    void ReplaceVariableParams(List<IGH_Param> side, List<IGH_Param> current, List<IGH_Param> wanted, Func<IGH_Param, bool> unregister, Func<IGH_Param, bool> register)
    {
      if (current.SequenceEqual(wanted))
        return;

      foreach (var param in current)
        unregister(param);
      foreach (var param in wanted)
        register(param);

      OnSpecialParamsChanged();
    }
    #endregion

    #region undo
    void RecordParameterUndoEvent(string name, ParamUndoAction.Param param) =>
      OnPingDocument()?.UndoUtil.RecordEvent(new GH_UndoRecord(name, new ParamUndoAction(this, param)));

    void RecordTooltipUndoEvent(string name) =>
      OnPingDocument()?.UndoUtil.RecordEvent(new GH_UndoRecord(name, new TooltipUndoAction(this)));

    void RecordScriptUndoEvent(string name) =>
      OnPingDocument()?.UndoUtil.RecordEvent(new GH_UndoRecord(name));
    #endregion

    #region copy and paste of parameters
    // The variable inputs (chunk 0) and outputs (chunk 1) go to the clipboard as an archive.
    void CopyParameters() => CopyToClipboard(copyInputs: true, copyOutputs: true);
    void CopyInputs() => CopyToClipboard(copyInputs: true, copyOutputs: false);
    void CopyOutputs() => CopyToClipboard(copyInputs: false, copyOutputs: true);

    void PasteParameters() => PasteFromClipboard(pasteInputs: true, pasteOutputs: true);
    void PasteInputs() => PasteFromClipboard(pasteInputs: true, pasteOutputs: false);
    void PasteOutputs() => PasteFromClipboard(pasteInputs: false, pasteOutputs: true);

    void CopyToClipboard(bool copyInputs, bool copyOutputs)
    {
      var archive = new GH_Archive();
      var chunk = archive.GetRootNode.CreateChunk(COPY_CHUNK);
      if (copyInputs)
        WriteParameters(chunk, 0, Params.Input.Skip(GetFirstInputIndex()));
      if (copyOutputs)
        WriteParameters(chunk, 1, Params.Output.Skip(GetFirstOutputIndex()));

      new Eto.Forms.Clipboard { Text = archive.Serialize_Xml() };
    }

    void PasteFromClipboard(bool pasteInputs, bool pasteOutputs)
    {
      var archive = new GH_Archive();
      if (!archive.Deserialize_Xml(new Eto.Forms.Clipboard().Text ?? string.Empty))
        return;

      var chunk = archive.GetRootNode.FindChunk(COPY_CHUNK);
      if (chunk is null)
        return;

      if (pasteInputs)
        foreach (var param in ReadParameters(chunk, 0))
          Params.RegisterInputParam(param);
      if (pasteOutputs)
        foreach (var param in ReadParameters(chunk, 1))
          Params.RegisterOutputParam(param);

      OnSpecialParamsChanged();
      VariableParameterMaintenance();
      ExpireSolution(true);
    }
    #endregion

    protected abstract partial class ScriptTransformCommand
    {
      /// <summary>Transforms the text of the editor's code of the id; false when there is no such code or no transformer for it.</summary>
      protected bool ExecuteTransform(string text, Guid id, out Task task)
      {
        task = Task.CompletedTask;
        if (!m_editor.Codes.TryFind(id, out Rhino.Runtime.Code.Code code) || !TryGetTransformer(code, out var transformer))
          return false;

        task = TransformText(code, transformer);
        return true;
      }
    }
  }
}
