using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using GH_IO.Serialization;

using Grasshopper.GUI;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;

using RhinoCodePlatform.GH;
using RhinoCodePlatform.GH.Context;
using RhinoCodePlatform.GH1;
using RhinoCodePlatform.PriviZa.Languages.GH1;
using RhinoCodePlatform.PriviZa.Languages.GH1.Contexts;
using RhinoCodePlatform.PriviZa.Languages.GH1.Legacy;

using Rhino.UI;
using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Diagnostics;
using Rhino.Runtime.Code.Execution;
using Rhino.Runtime.Code.Languages;
using Rhino.Runtime.Code.Storage;

using RhinoCodePluginGH.Parameters;
using RhinoCodePluginGH.Types;

using TextContainer = Rhino.Runtime.Code.Text.TextContainer;

namespace RhinoCodePluginGH.Components
{
  public abstract partial class BaseScriptComponent<TScriptParam, TLibraryParam> : GH_Component,
    IScriptObject, IScriptComponent, IScriptAttribute, IScriptCommand, IGH_VariableParameterComponent
    where TScriptParam : BaseScriptParam, new()
    where TLibraryParam : BaseScriptLibraryParam, new()
  {
    #region Component Menu Options

    private void Menu_SaveScriptClicked(object sender, EventArgs e)
    {
      var strageSite = RhinoCode.StorageSites
        .LocalSite<Eto.Forms.Form>();
      if (strageSite is null)
        return;

      var code = ((Script)Context.Script).GetCode();
      if (code is null)
        return;

      try
      {
        using (var context = strageSite.Open(RhinoEtoApp.MainWindow, StorageSiteTheme.Empty))
        {
          var storage = context.Store(
            code.Language.Specifiers,
            "Export Code As",
            code.Title);
          if (storage is not null)
            code.StoreCopy(storage);
        }
      }
      catch (Exception ex)
      {
        AddRuntimeMessage(GH_RuntimeMessageLevel.Error, ex.Message);
      }
    }

    private void Menu_DestroyAssemblyCaches(object sender, EventArgs e)
    {
      Context?.ExpireCache();
      Context?.ReCompute();
    }

#if WINFORMS // context menus are Windows Forms menus: only in the build on the older SDK's Windows Forms build
    private void Menu_TooltipKeyDown(GH_MenuTextBox sender, System.Windows.Forms.KeyEventArgs e)
    {
      if (System.Windows.Forms.Keys.Return != e.KeyCode) return;
      var tooltip = sender.Text?.Trim() ?? string.Empty;
      // An unchanged tooltip returns before recording undo, which prevents an empty undo entry.
      if(tooltip == Tooltip) return;
      RecordTooltipUndoEvent("Script Tooltip Changed");
      Tooltip = tooltip;
      if (Context.HasScript)
        ((ScriptTemplate) Context.Script).Description = tooltip;
    }
#endif

    void Menu_MarshalInputs(object sender, EventArgs e)
    {
      RecordParameterUndoEvent(
        "Toggle Marshalling Inputs", ParamUndoAction.Param.MarshInputs);
      MarshInputs = !MarshInputs;
      ExpireSolution(true);
    }

    void Menu_MarshalOutputs(object sender, EventArgs e)
    {
      RecordParameterUndoEvent(
        "Toggle Marshalling Outputs", ParamUndoAction.Param.MarshOutputs);
      MarshOutputs = !MarshOutputs;
      ExpireSolution(true);
    }

    /// <summary>
    /// The converter choice is a global setting saved to the configuration, not a property of this
    /// component.
    /// </summary>
    void Menu_SelectGooConverter(object sender, EventArgs e)
    {
      ScriptConfigs.Current.DefaultPythonHint = Grasshopper1.GooConverter.Id.Id;
      ScriptConfigs.Save();
    }

    void Menu_SelectPythonDynamicConverter(object sender, EventArgs e)
    {
      ScriptConfigs.Current.DefaultPythonHint = Grasshopper1.PythonDynamicConverter.Id.Id;
      ScriptConfigs.Save();
    }

    void Menu_CopyParams(object sender, EventArgs e)
    {
      CopyParameters();
    }

    void Menu_CopyInputs(object sender, EventArgs e)
    {
      CopyInputs();
    }

    void Menu_CopyOutputs(object sender, EventArgs e)
    {
      CopyOutputs();
    }

    void Menu_PasteParams(object sender, EventArgs e)
    {
      PasteParameters();
    }

    void Menu_PasteInputs(object sender, EventArgs e)
    {
      PasteInputs();
    }

    void Menu_PasteOutputs(object sender, EventArgs e)
    {
      PasteOutputs();
    }
    #endregion
    #region Exchanging Inputs and Outputs
    /// <summary>
    /// Every parameter read gets new instance GUIDs and no proxy sources. This means pasted
    /// parameters are disconnected copies and never clash with the originals.
    /// </summary>
    private static IEnumerable<ScriptVariableParam> ReadParameters(GH_IReader reader, int index)
    {
      var chunk = reader.FindChunk(PARAMS_CHUNK, index);
      if (chunk is not null)
      {
        var count = chunk.GetInt32(COUNT_ENTRY);
        for (int i = 0; i < count; i++)
        {
          var param = new ScriptVariableParam();
          var pchunk = chunk.FindChunk(PARAM_CHUNK, i);
          param.Read(pchunk);
          param.ClearProxySources();
          param.NewInstanceGuid();
          yield return param;
        }
      }
    }

    /// <summary>
    /// Writes the count first, then one chunk per index. ReadParameters depends on exactly this
    /// layout to read them back.
    /// </summary>
    private static void WriteParameters(
      GH_IWriter writer, 
      int index, 
      IEnumerable<IGH_Param> parameters)
    {
      var chunk = writer.CreateChunk(PARAMS_CHUNK, index);
      var count = parameters.Count();
      chunk.SetInt32(COUNT_ENTRY, count);
      for (int i = 0; i < count; i++)
      {
        IGH_Param param = parameters.ElementAt(i);
        var pchunk = chunk.CreateChunk(PARAM_CHUNK, i);
        param.Write(pchunk);
      }
    }
    #endregion
    #region Solving

    #region Setups

    /// <summary>
    /// Runs once per solve, before any iteration. It leaves _state describing what SolveInstance
    /// may do. The three paths are: script supplied through an input parameter, the component's own
    /// script, and no script. Each path returns right after setting _state, so a later path never
    /// overwrites an earlier one.
    /// </summary>
    protected override void BeforeSolveInstance()
    {
      // The proxy document is cleared here so that objects added during the previous solve do not
      // leak into this one.
      Context.ProxyDocument.Objects.Clear();
      var hasParameterError = false;

      // Parameter errors are only collected at this point, not acted on. SolveInstance checks
      // HasParamError and skips every iteration when any input carries an error.
      foreach (var input in Params.Input)
      {
        if (input is ScriptVariableParam scriptVariableParam)
        {
          hasParameterError |= scriptVariableParam.HasErrors;
          continue;
        }

        hasParameterError |= input.RuntimeMessages(GH_RuntimeMessageLevel.Error).Any();
      }

      if (UsingScriptInputParam)
      {
        var languageScope = LanguageSpec.Any;
        UpdateParamConverters(languageScope);

        var prep = Context.PrepareContext(
          new RunContext(false, false));

        PrepareParams(out var inputs, out var outputs);

        var error = false;
        // For each script arriving on the script input, code that is already present is only
        // checked against this component's parameters. Otherwise the code is cached and built with
        // the component's inputs and outputs. A failure marks an error but the loop continues, so
        // every script reports its own diagnosis.
        foreach (var scriptParam in GetInputScripts())
        {
          if(scriptParam.HasCode)
          {
            EnsureParamTypes(scriptParam.GetCode(), inputs, outputs);
            continue;
          }

          if (!scriptParam.TryCacheCode(m_baseUri, out var code, out var diagnosis))
          {
            AddDiagnosisError(prep, diagnosis);
            error = true;
            continue;
          }

          // Inputs and outputs must be set on the code before TryBuild, because the build uses
          // this parameter set, which also includes the document and environment parameters.
          code.Inputs.Set(inputs);
          code.Outputs.Set(outputs);

          if (!scriptParam.TryBuild(prep, out diagnosis))
          {
            AddDiagnosisError(prep, diagnosis);
            error = true;
          }
        }
        _state = ScriptSolveState.WithScriptInput(
          error, hasParameterError);

        return;
      }

      if (Context.HasScript)
      {
        // TryBeginExec opens a solve group that must be closed by EndExec in AfterSolveInstance.
        // _state carries solveGroup and solveContext across to that call.
        var prepared = Context.TryBeginExec(
          new Grasshopper1ContextIdentity(), out var solveGroup,
          out var solveContext, out var diagnosis);
        if (prepared)
        {
          var instanceError = false;
          // BeforeRunScript only runs when the code defines a script instance. It runs once here,
          // before iteration zero.
          solveContext.CachePolicy = CachePolicy.WhenIdentical;
          if (Context.TryGetCode(out var code)
            && GetInstanceInfo(code, solveContext) is { HasInstance:true })
          {
            if(((Script)Context.Script).TryGetInstance(out var instance))
            {
              // Renaming the context only happens for builds above Assure. It labels this call
              // "Before Run" with index -1, so it sorts ahead of iteration zero.
              if (solveContext.BuildKind > BuildKind.Run)
                solveContext.Rename(new Grasshopper1ContextIdentity(
                  "Before Run",
                  -1));

              Context.TryExecCode(
                () => ((dynamic)instance).BeforeRunScript(),
                code,
                solveContext, out var beforeRunCode,
                out var runException);
            }
            else
            {
              instanceError = true;
              AddRuntimeMessage(
                GH_RuntimeMessageLevel.Error,
                "Error getting GH_ScriptInstance instance");
            }
          }
          _state = ScriptSolveState.WithScript(
            solveGroup, solveContext, instanceError, hasParameterError);

          return;
        }
        else
        {
          _state = ScriptSolveState.WithError(
            true, hasParameterError, Diagnosis.Empty);

          return;
        }
      }

      _state = ScriptSolveState.WithError(
        true, hasParameterError, Diagnosis.Empty);

      AddRuntimeMessage(
        GH_RuntimeMessageLevel.Warning,
        "No script to execute. Choose a language from component menu.");
    }

    /// <summary>
    /// Called once per data iteration. Streams are reset only from iteration 1 onward, so output
    /// from BeforeRunScript stays part of the first iteration's output.
    /// </summary>
    protected override void SolveInstance(IGH_DataAccess da)
    {
      if (ScriptContext.IsDebugStopped)
      {
        ResetStreams(da);
        ReportBeforeSolveErrors(da);
        return;
      }

      // Errors from BeforeSolveInstance make every iteration a no-op that only clears streams. The
      // collected errors are reported to standard output once, on iteration zero.
      if (_state.HasBeforeSolveError || _state.HasParamError)
      {
        ResetStreams(da);
        ReportBeforeSolveErrors(da);
        return;
      }

      if (UsingScriptInputParam)
      {
        var scriptInput = new ScriptType();
        // When the script comes from an input, each iteration prepares its own run context and
        // passes ghenv bound to this iteration's data access. This path never uses
        // _state.SolveContext.
        if (da.GetData(
          GetInputScriptParamIndex(), ref scriptInput) && 
          scriptInput.Value.TryGetCode(out var code))
        {
          var run = Context.PrepareContext(code, new RunContext(false, false));
          run.Inputs.Set("ghenv",
            new ProxyScriptEnv(
            Context.ProxyDocument, da));

          ExecCode(da, code, run);
        }

        return;
      }

      if (!_state.HasSolveContext)
        return;      

      // The iteration count is estimated only on iteration zero and reused afterwards. Every
      // iteration relabels the shared solve context with its index out of that estimate.
      if (_state.SolveContext.BuildKind > BuildKind.Run)
      {
        if (da.Iteration == 0)
        {
          _state.SetIterations(this.IterationGuesstimate());
        }

        _state.SolveContext.Rename(new Grasshopper1ContextIdentity(
          da.Iteration,
          _state.Iterations));
      }

      // The instance path is preferred over running the code as a plain script. Plain execution is
      // the fallback when no instance is available.
      if (TryGetInstance(out var instance, out var instanceCode))
      {
        SetInputs(da, _state.SolveContext);
        ResetStreams(da);
        
        var success = Context.TryExecCode(() =>
          Grasshopper1Script.RunScript(
          _state.SolveContext, instanceCode, (dynamic)instance, this, da),
          instanceCode,
          _state.SolveContext, out var token, out var runException);

        PostSolve(success, da, _state.SolveContext, token, instanceCode);
        return;
      }

      if (Context.TryGetCode(out var scriptCode))
      {
        ExecCode(da, scriptCode, _state.SolveContext);
      }
    }

    /// <summary>
    /// Runs once after all iterations. Every path ends with _state.End(). When a solve context
    /// exists, EndExec is called even if BeforeSolveInstance failed, which balances TryBeginExec.
    /// The script-input path never opened a group, so it only ends the state.
    /// </summary>
    protected override void AfterSolveInstance()
    {
      if (!UsingScriptInputParam)
      {
        if (_state.HasBeforeSolveError)
        {
          if (_state.HasSolveContext)
          {
            Context.EndExec(_state.SolveGroup, _state.SolveContext);
          }

          _state.End();
          return;
        }

        if (_state.HasSolveContext)
        {
          if (TryGetInstance(out var instance, out var instanceCode))
          {
            // int.MaxValue as the index labels the "After Run" step so it sorts after every real
            // iteration.
            if (_state.SolveContext.BuildKind > BuildKind.Run)
              _state.SolveContext.Rename(new Grasshopper1ContextIdentity(
                "After Run",
                int.MaxValue));

            ResetStreams();
            // AfterRunScript is skipped while a debug session is stopped. EndExec below still runs
            // either way.
            if (!ScriptContext.IsDebugStopped)
            {
              Context.TryExecCode(
                () => ((dynamic)instance).AfterRunScript(),
                instanceCode,
                _state.SolveContext, out var afterRunCode,
                out var runException);

              AppendStandardOutput(afterRunCode);
            }
          }

          Context.EndExec(_state.SolveGroup, _state.SolveContext);
        }
      }

      _state.End();
    }
    #endregion
    #region Running Helpers
    private bool TryGetInstance(
      out object instance,
      out Code code)
    {
      instance = null;
      code = null;

      // Both out values are null unless the component has a script, an instance could be obtained
      // and the code could be read. The && chain stops at the first failure.
      return Context.HasScript && ((Script)Context.Script).TryGetInstance(out instance) &&
        Context.TryGetCode(out code);
    }

    private static Grasshopper1Script.ScriptInstanceInfo GetInstanceInfo(Code code, RunContext context)
    {
      // When the context has a storage state, the text is read through the serializer from that
      // state rather than from the code's own text.
      string text = context.StorageState is null
        ? (string)(TextContainer)code.Text
        : code.Serializer.Read(context.StorageState, code).Text;

      return Grasshopper1Script.GetInstanceInfo(code, text, Grasshopper1Script.ScriptInstanceInfo.Empty);
    }

    private void ExecCode(
      IGH_DataAccess da,
      Code code, RunContext context)
    {
      SetInputs(da, context);
      ResetStreams(da);
      var success = Context.TryExecCode(code, context,
        out var codeOut, out var runException);
      PostSolve(success, da, context, codeOut, code);
    }

    private void ResetSolveState()
    {
      // The state is never replaced while a solve is in progress, because the solve methods depend
      // on its context and group.
      if(_state.IsSolving) return;
      _state = ScriptSolveState.Idle();
    }

    private void ResetStreams(IGH_DataAccess da)
    {
      // Iteration zero keeps whatever was written before it, such as BeforeRunScript output.
      if (da.Iteration > 0)
      {
        ResetStreams(_state.SolveContext);
      }
    }

    private void ResetStreams()
    {
      ResetStreams(_state.SolveContext);
    }

    private void ResetStreams(RunContext context)
    {
      if (context is  null) return;
      if (context.OutputStream is RunContextStream outRcs)
        outRcs.Reset();
      if (context.ErrorStream is RunContextStream errRcs)
        errRcs.Reset();
    }

    private void ReportBeforeSolveErrors(IGH_DataAccess da)
    {
      if (da.Iteration == 0 && _state.HasBeforeSolveError)
      {
        var error = new StringBuilder();
        foreach (var message in RuntimeMessages(GH_RuntimeMessageLevel.Error))
          error.Append(message);
        SetStandardOutput(da, error.ToString(), false);
      }
    }

    /// <summary>
    /// Builds ahead of a solve. It mirrors the preparation in BeforeSolveInstance but records no
    /// error flags. Diagnoses go only to runtime messages, and the result of TryBuildCode is
    /// ignored.
    /// </summary>
    private void PreBuild(BuildKind kind)
    {
      var prep = Context.PrepareContext(kind);

      if (UsingScriptInputParam)
      {
        PrepareParams(out var inputs, out var outputs);

        foreach (var scriptParam in GetInputScripts())
        {
          if (!scriptParam.TryCacheCode(m_baseUri, out var code, out var diagnosis))
          {
            AddDiagnosisError(prep, diagnosis);
            continue;
          }

          code.Inputs.Set(inputs);
          code.Outputs.Set(outputs);

          if (!scriptParam.TryBuild(prep, out diagnosis))
          {
            AddDiagnosisError(prep, diagnosis);
          }
        }

        return;
      }

      if (Context.HasScript)
      {
        var _ = Context.TryBuildCode(prep, out var diagnosis);
        return;
      }
    }

    private void PostSolve(
      bool success, IGH_DataAccess da,
      RunContext context, string codeOut, Code code)
    {
      // The standard output flag is false on failure and null on success. Outputs are only
      // assigned when the run succeeded, so a failed iteration leaves them empty.
      _state.SetError(!success);
      SetScriptOutput(da, code);
      SetStandardOutput(
        da, 
        codeOut, 
        success ? null : false);

      if (success)
        SetOutputs(context, da);
    }

    private IEnumerable<Grasshopper1Script> GetInputScripts()
    {
      // If the script input holds no GH_Structure of ScriptType, this yields nothing.
      if (Params.Input[GetInputScriptParamIndex()].VolatileData is GH_Structure<ScriptType> scripts)
        foreach (var scriptType in scripts.OfType<ScriptType>().Select(st => st.Value))
          yield return scriptType;
    }

    /// <summary>
    /// The document and environment parameters are appended after the component's own inputs, so
    /// scripts can reach them alongside the user-defined inputs.
    /// </summary>
    private void PrepareParams(out ScriptParamSet inputs, out ScriptParamSet outputs)
    {
      inputs = GetInputParams();
      inputs.Add(Grasshopper1Script.DocumentParam);
      inputs.Add(Grasshopper1Script.EnvironParam);

      outputs = GetOutputParams();
    }

    /// <summary>
    /// Only warns, never stops the solve. A hidden script parameter is ignored. An input is flagged
    /// when the component's type cannot be assigned to the script's type, or when the input is
    /// missing entirely. Outputs are only checked for presence by name.
    /// </summary>
    private void EnsureParamTypes(Code code,
      ScriptParamSet inputs, ScriptParamSet outputs)
    {
      var hasInputs = code.Inputs.Any();
      if (hasInputs)
      {
        var names = inputs.Select(p => p.Name);

        foreach (var scriptInput in code.Inputs.OfType<RhinoCodePlatform.GH.ScriptParam>())
        {
          if (scriptInput.IsHidden) continue;
          if (names.Contains(scriptInput.Name))
          {
            inputs.TryGet(scriptInput.Name, out var input);
            if (!scriptInput.ValueType.Type.IsAssignableFrom(input.ValueType.Type))
              AddRuntimeMessage(
                GH_RuntimeMessageLevel.Warning,
                $@"Input parameter ""{scriptInput.Name}"" (""{input.ValueType.Name}"") " +
                $@"is not compatible with input ""{scriptInput.Name}"" (""{scriptInput.ValueType.Name}"") " +
                $@"of script ""{code.Title}""");
          }
          else
            AddRuntimeMessage(
              GH_RuntimeMessageLevel.Warning,
              $@"Script ""{code.Title}"" requires input ""{scriptInput.Name}"" (""{scriptInput.ValueType.Name}"") " +
              "that is not defined on this component");
        }
      }

      var hasOutputs = code.Outputs.Any();
      if (hasOutputs)
      {
        var names = outputs.Select(p => p.Name);

        foreach (var scriptOutput in code.Outputs.OfType<RhinoCodePlatform.GH.ScriptParam>())
        {
          if (scriptOutput.IsHidden) continue;
          if (!names.Contains(scriptOutput.Name))
            AddRuntimeMessage(
              GH_RuntimeMessageLevel.Warning,
              $@"Script ""{code.Title}"" provides output ""{scriptOutput.Name}"" (""{scriptOutput.ValueType.Name}"") " +
              "that is not defined on this component");
        }
      }
    }

    private void PrepareConverters(Code code, RunContext context)
    {
      foreach (var scriptParam in Params.Input.OfType<ScriptVariableParam>())
        Grasshopper1Script.PrepareInputConverters(code,
          scriptParam,
          context,
          Context.ProxyDocument);

      foreach (var scriptParam in Params.Output.OfType<ScriptVariableParam>())
        Grasshopper1Script.PrepareOutputConverters(
          scriptParam,
          context,
          Context.ProxyDocument,
          MarshGuids);
    }
    #endregion
    #endregion
  }
}
