using System;
using System.Linq;
using System.Text;
using System.Threading.Tasks;

using Rhino;
using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Diagnostics;
using Rhino.Runtime.Code.Execution;
using Rhino.Runtime.Code.Execution.Debugging;
using Rhino.Runtime.Code.Execution.Profiling;
using Rhino.Runtime.Code.Storage;

namespace RhinoCodePlatform.GH.Context
{
  public abstract partial class ScriptContext<TScript>
  {
    #region General

    /// <summary>
    /// Get the code of this script context.
    /// </summary>
    /// <param name="code">Code of this context.</param>
    /// <returns>True if a code could be retrieved.</returns>
    public bool TryGetCode(out Code code)
    {
      code = null;
      // Returns the code already cached on the script; this never creates code, unlike
      // TryPrepareCode.
      var scriptCode = Script?.GetCode();

      if (scriptCode != null)
      {
        code = scriptCode;
        return true;
      }

      return false;
    }

    public virtual Rhino.Runtime.Code.Languages.LanguageSpec GetLanguageSpec()
    {
      return Script?.LanguageSpec ?? Rhino.Runtime.Code.Languages.LanguageSpec.Any;
    }

    public virtual Rhino.Runtime.Code.Languages.ILanguage GetDefaultLanguage()
    {
      // Get default language from properties (user's choice)
      var spec = ScriptConfigs.Current.DefaultLanguage;

      // LanguageSpec.Any means the user made no explicit choice, so the configured default is
      // skipped.
      if (spec != Rhino.Runtime.Code.Languages.LanguageSpec.Any)
      {
        var defaultLanguage = SupportedLanguages.QueryLatest(spec);

        if (defaultLanguage != null)
          return defaultLanguage;
      }

      // Or get Python as default
      var lang = SupportedLanguages.QueryLatest(Rhino.Runtime.Code.Languages.LanguageSpec.Python);

      if (lang != null)
        return lang;

      // Or get first available language
      var supported = SupportedLanguages.Query().FirstOrDefault();

      if (supported != null)
        return supported;

      // If all else fails, return null

      return null;
    }

    /// <summary>
    /// Begin editing the script.
    /// </summary>
    /// <param name="window">Parent window.</param>
    /// <param name="culture"></param>
    /// <param name="defaultCulture"></param>
    /// <returns>True if editing began, false if not.</returns>
    public virtual bool BeginEdit(Eto.Forms.Window window, System.Globalization.CultureInfo culture, System.Globalization.CultureInfo defaultCulture)
    {
      if (HasScript)
      {
        return ScriptEditor.BeginEdit(window, Script, culture, defaultCulture);
      }

      // Editing requires a script; SetText creates one when none exists yet.
      throw new Exception("Context does not have a script yet");
    }

    /// <summary>
    /// End editing the script, when editing the script.
    /// </summary>
    /// <returns>True if editing was successfully ended, false if editing was cancelled.</returns>
    public virtual bool EndEdit()
    {
      // The script is disposed before the editor is closed; the editor result decides the return
      // value, and without an editor this returns false.
      Script?.Dispose();

      return ScriptEditor?.EndEdit() ?? false;
    }

    public virtual void BeginSolution()
    {
      m_isDisconnected = false;
    }

    public virtual void EndSolution()
    {
      m_isDisconnected = false;
    }
    #endregion

    #region Execution

    public RunContext PrepareContext(BuildKind buildKind)
    {
      var context = CreateContext(buildKind);

      return PrepareContext(context);
    }

    public RunContext PrepareContext(Code code, BuildKind buildKind)
    {
      var context = CreateContext(buildKind);

      return PrepareContext(code, context);
    }

    public virtual RunContext PrepareContext(RunContext context)
    {
      context.ProgressReporter = new ScriptRestoreProgressReporter(m_scriptObj);
      context.CachePolicy = CachePolicy.All; // Cache everything
      // Both overloads that take a Code pass through here, so every prepared context caches
      // everything and never saves code.
      context.SaveCode = false; // Never save during execution to avoid performance issues.

      return context;
    }

    public virtual RunContext PrepareContext(Code code, RunContext context)
    {
      PrepareContext(context);
      // Storage state is attached only when the code is actually stored; otherwise it stays null
      // so no stale state is carried into the run.
      context.StorageState = StorageStatus.Stored == code.StoredStatus ? code.Storage?.LastState : null;

      return context;
    }

    /// <summary>
    /// Tries to begin a code execution (with any kind).
    /// </summary>
    /// <param name="execGroup">execGroup scope that is returned on scoping enabled runs.</param>
    /// <param name="context">Context of the build and execution, or null if the code could not have been built.</param>
    /// <param name="diagnosis">Set if errors during building occurred.</param>
    /// <returns>True if executing the code, false if building the code failed.</returns>
    public virtual bool TryBeginExec(ContextIdentity contextId, out RunGroup execGroup, out RunContext context, out Diagnosis diagnosis)
    {
      execGroup = null;
      context = null;

      // Try to get the code
      if (!TryPrepareCode(out var code, out diagnosis))
      {
        // Without code there is no context yet, so the error is added without one.
        m_scriptObj.AddError(diagnosis);

        return false;
      }

      // Try to execute the code
      try
      {
        BuildKind buildKind = GetBuildKind(code);

        context = PrepareContext(code, buildKind);

        // Try to build the code for this context
        if (TryBuildCode(code, context, out diagnosis))
        {
          // Clearing happens only after a successful build, so compile errors from a failed build
          // stay visible in the console.
          if (ScriptEditor?.AutoClearConsole ?? false)
          {
            ScriptEditor.ClearOutput();
          }


          switch (buildKind)
          {
            case BuildKind.Run:
              execGroup = code.RunWith(CreateRunGroup(code), contextId);
              break;

            case BuildKind.Debug:
              execGroup = code.DebugWith(CreateDebugGroup(code), contextId);
              // Debug controls and the profiler are reset after the group is opened so each
              // execution starts with fresh stepping or timing state.
              code.DebugControls.Reset();
              break;

            case BuildKind.Profile:
              execGroup = code.ProfileWith(CreateProfileGroup(code), contextId);
              code.Profiler.Reset();
              break;

            default:
              // Unknown build kinds end up in the catch below and are reported as a build error.
              throw new ArgumentOutOfRangeException(nameof(buildKind), buildKind, null);
          }

          return true;
        }

        // Compile errors go to both the editor, so it can mark the source, and the component's
        // error list.
        ScriptEditor.NotifyCompileError(code, context.Id, new CompileException(diagnosis));

        m_scriptObj.AddError(context, diagnosis);

        return false;
      }
      catch (Exception ex)
      {
        // Build failed with errors
        diagnosis = new Diagnosis(new Diagnostic(DiagnosticSeverity.Error, ex.Message));

        m_scriptObj.AddError(context, ex);

        return false;
      }
    }

    public Task ReBuild()
    {
      return m_scriptObj.ReBuild();
    }

    public Task ReCompute()
    {
      return m_scriptObj.ReCompute(BuildKind.Run);
    }

    /// <summary>
    /// Will run code with script scope enabled - references to libraries in output objects are cache and refreshed at execution.
    /// This is the default way to execute code.
    /// </summary>
    /// <param name="code">Code to execute.</param>
    /// <param name="output">Output from execution if the code was executed, empty otherwise.</param>
    /// <returns>True if the code was executed, false if execution failed or was cancelled.</returns>
    public bool TryExecCode(Code code, RunContext context, out string output, out Exception exception)
    {
      exception = null;

      // After a debug disconnect, code runs normally instead of reattaching the debugger. For
      // example, with the flag set, a Debug context still takes the Run branch.
      BuildKind buildKind = m_isDisconnected ? BuildKind.Run : context.BuildKind;

      switch (buildKind)
      {
        case BuildKind.Run:
          try
          {
            code.Run(context);
          }
          catch (ParamConvertException ex)
          {
            m_scriptObj.AddError(context, ex);

            output = GetOutput(context);
            exception = ex;

            return false;
          }
          catch (ExecuteException ex)
          {
            // A debug stop counts as handled and is not reported again to the editor as an
            // execution error.
            if (!TryHandleKnownExceptions(context, ex))
            {
              m_scriptObj.AddError(context, ex);
              ScriptEditor.NotifyExecuteError(code, context.Id, ex);
            }

            output = GetOutput(context);
            exception = ex;

            return false;
          }
          catch (Exception ex)
          {
            m_scriptObj.AddError(context, ex);

            output = GetOutput(context);
            exception = ex;

            return false;
          }

          break;

        case BuildKind.Debug:
          try
          {
            // The cast assumes the context was created for Debug; a plain RunContext with that
            // build kind throws here and is reported by the general catch.
            code.Debug((DebugContext) context);

            // The disconnected state is only recorded after a debug run that returned; if the run
            // threw, the flag keeps its previous value.
            m_isDisconnected = code.DebugControls.State == DebugControlsState.Disconnected;
          }
          catch (ParamConvertException ex)
          {
            m_scriptObj.AddError(context, ex);

            output = GetOutput(context);
            exception = ex;

            return false;
          }
          catch (ExecuteException ex)
          {
            if (!TryHandleKnownExceptions(context, ex))
            {
              m_scriptObj.AddError(context, ex);
              ScriptEditor.NotifyExecuteError(code, context.Id, ex);
            }

            output = GetOutput(context);
            exception = ex;

            return false;
          }
          catch (Exception ex)
          {
            m_scriptObj.AddError(context, ex);

            output = GetOutput(context);
            exception = ex;

            return false;
          }

          break;

        case BuildKind.Profile:
          try
          {
            code.Profile((ProfileContext) context);
          }
          catch (ParamConvertException ex)
          {
            m_scriptObj.AddError(context, ex);

            output = GetOutput(context);
            exception = ex;

            return false;
          }
          catch (ExecuteException ex)
          {
            if (!TryHandleKnownExceptions(context, ex))
            {
              m_scriptObj.AddError(context, ex);
              ScriptEditor.NotifyExecuteError(code, context.Id, ex);
            }

            output = GetOutput(context);
            exception = ex;

            return false;
          }
          catch (Exception ex)
          {
            m_scriptObj.AddError(context, ex);

            output = GetOutput(context);
            exception = ex;

            return false;
          }
          break;
      }

      output = GetOutput(context);

      return true;
    }

    /// <summary>
    /// Will run code that is represented in an action with script scope enabled - references to libraries in output objects are cached and refreshed at execution.
    /// This is the default way to execute code. External code should not have to call this directly, instead it is called in TryExecCode.
    /// </summary>
    /// <param name="action">Action that will call the external code - all external code should be called from here.</param>
    /// <param name="code">Code to execute.</param>
    /// <param name="context">Context of execution.</param>
    /// <param name="output">Output from execution if the code was executed, empty otherwise.</param>
    /// <param name="exception">Exception from execution if the code was not successfully executed, null otherwise.</param>
    /// <returns>True if the code was executed, false if execution failed or was cancelled.</returns>
    public bool TryExecCode(Action action, Code code, RunContext context, out string output, out Exception exception)
    {
      exception = null;

      BuildKind buildKind = m_isDisconnected ? BuildKind.Run : context.BuildKind;

      switch (buildKind)
      {
        case BuildKind.Run:
          try
          {
            // The run group is opened around the action, so the action's external calls execute
            // inside the script scope and the group is disposed even when the action throws.
            using (code.RunWith(CreateRunGroup(code, context), context))
            {
              action();
            }
          }
          catch (ParamConvertException ex)
          {
            m_scriptObj.AddError(context, ex);

            context.TryWriteException(ex);

            output = GetOutput(context);
            exception = ex;

            return false;
          }
          catch (Exception ex)
          {
            // Raw exceptions are passed through code.Throw to get an execution exception tied to
            // this code before handling and reporting.
            var exx = code.Throw(context, ex);
            if (!TryHandleKnownExceptions(context, exx))
            {
              m_scriptObj.AddError(context, exx);
              ScriptEditor.NotifyExecuteError(code, context.Id, exx);
            }

            // The exception is also written to the context's error stream so it appears in the
            // collected output returned below.
            context.TryWriteException(exx);
            output = GetOutput(context);

            exception = exx;

            return false;
          }

          break;

        case BuildKind.Debug:
          try
          {
            var debugContext = (DebugContext)context;
            using (code.DebugWith(CreateDebugGroup(code, debugContext), debugContext))
            {
              action();

              // This is read inside the using block, before the debug group is disposed.
              m_isDisconnected = code.DebugControls.State == DebugControlsState.Disconnected;
            }
          }
          catch (ParamConvertException ex)
          {
            m_scriptObj.AddError(context, ex);

            context.TryWriteException(ex);
            output = GetOutput(context);

            exception = ex;

            return false;
          }
          catch (Exception ex)
          {
            var exx = code.Throw(context, ex);
            if (!TryHandleKnownExceptions(context, exx))
            {
              m_scriptObj.AddError(context, exx);
              ScriptEditor.NotifyExecuteError(code, context.Id, exx);
            }

            context.TryWriteException(exx);
            output = GetOutput(context);

            exception = exx;

            return false;
          }

          break;

        case BuildKind.Profile:
          try
          {
            var profileContext = (ProfileContext)context;
            using (code.ProfileWith(CreateProfileGroup(code, profileContext), profileContext))
            {
              action();
            }
          }
          catch (ParamConvertException ex)
          {
            m_scriptObj.AddError(context, ex);

            context.TryWriteException(ex);

            output = GetOutput(context);
            exception = ex;

            return false;
          }
          catch (Exception ex)
          {
            var exx = code.Throw(context, ex);
            if (!TryHandleKnownExceptions(context, exx))
            {
              m_scriptObj.AddError(context, exx);
              ScriptEditor.NotifyExecuteError(code, context.Id, exx);
            }

            context.TryWriteException(exx);
            output = GetOutput(context);

            exception = exx;

            return false;
          }

          break;
      }

      output = GetOutput(context);

      return true;
    }

    public void PrepareStreams(RunContext context)
    {
      // Streams are chosen per build kind; EndExec disposes them, so they must be replaced before
      // the context is reused.
      context.OutputStream = ScriptEditor.GetStandardOutput(context.BuildKind);
      context.ErrorStream = ScriptEditor.GetStandardError(context.BuildKind);
    }

    /// <summary>
    /// Builds code in Script and adds a diagnostics log.
    /// Remember to configure process and log if running process with context source.
    /// </summary>
    /// <param name="context">Script context.</param>
    /// <param name="diagnosis">Set if errors during building happened.</param>
    /// <returns></returns>
    public bool TryBuildCode(RunContext context, out Diagnosis diagnosis)
    {
      if (!TryPrepareCode(out var code, out diagnosis) || !TryBuildCode(code, context, out diagnosis))
      {
        m_scriptObj.AddError(context, diagnosis);

        return false;
      }

      return true;
    }

    /// <summary>
    /// Ends execution of code started by BeginExec.
    /// To be used after calling a ScriptContext run method.
    /// </summary>
    /// <param name="scope">Scope created in BeginExec</param>
    public virtual void EndExec(RunGroup scope, RunContext context)
    {
      // Handle output streams
      context.OutputStream?.Dispose();
      context.ErrorStream?.Dispose();

      // Streams are disposed before the scope, so output written while the scope closes has no
      // stream to go to.
      scope.Dispose();
    }

    #endregion

    #region Script shortcuts

    public string GetTitle()
    {
      return HasScript ? Script.Title : Code.DefaultTitle;
    }

    public void SetTitle(string title)
    {
      if (HasScript)
      {
        Script.Title = title;

        if (TryGetCode(out var code))
        {
          // The title is kept in both the script and any existing code so the two agree; without
          // code, only the script is updated.
          code.Title = title;
        }
      }
    }

    public string GetText()
    {
      if (HasScript)
      {
        // The code text is preferred over the script text because edits are applied to the code
        // when it exists.
        if (TryGetCode(out var code))
        {
          return code.Text;
        }

        return Script.Text;
      }

      return string.Empty;
    }

    public void SetText(string text)
    {
      // Null becomes an empty string so neither the script nor the code ever holds null text.
      text = text ?? string.Empty;
      if (HasScript)
      {
        Script.Text = text;

        if (TryGetCode(out var code))
        {
          code.Text.Set(text);
        }
      }
      else
      {
        // With no script yet, setting text creates one; no code is created here.
        var script = new TScript {Text = text};

        Script = script;
      }
    }

    #endregion

    #region Events

    public void OnScriptObjectChanged()
    {
      if (TryGetCode(out var code))
      {
        OnScriptObjectChanged(code);
      }
    }

    /// <summary>
    /// Update archetype, creates code if needed.
    /// </summary>
    public void OnScriptChanged()
    {
      if (TryPrepareCode(out var code, out var diagnosis))
      {
        // Attempt inspecting params from script
        if (code.Text.Specifiers.TrySpecify(out ParamSpecResult result))
        {
          // When the script specifies only one side, null is passed for the other, which tells
          // OnCodeChanged to keep those parameters unchanged.
          bool isSpecInput = result.IsSpecifyingInputs;
          var inputs = isSpecInput
            ? result.InputSpecs.OfType<ScriptParamSpec>()
            : Enumerable.Empty<ScriptParamSpec>();

          bool ifSpecOutput = result.IsSpecifyingOutputs;
          var outputs = ifSpecOutput
            ? result.OutputSpecs.OfType<ScriptParamSpec>()
            : Enumerable.Empty<ScriptParamSpec>();

          // set up parameters if inspection successful
          if (isSpecInput || ifSpecOutput)
          {
            // Parameter specification always builds as a plain run, whatever build kind is used
            // when executing.
            RunContext context = PrepareContext(BuildKind.Run); // Always RUN for specifying
            context.ProgressReporter = new ScriptRestoreProgressReporter(m_scriptObj, "Building Script...");
            context.CachePolicy = CachePolicy.All;

            if (Script.TryBuild(context, out var buildDiagnosis))
            {
              OnCodeChanged(
                code,
                isSpecInput ? inputs : null,
                ifSpecOutput ? outputs : null);
            }
            else
            {
              m_scriptObj.AddError(context, buildDiagnosis);
            }
          }
          else
          {
            OnCodeChanged(code);
          }
        }
      }
      else
      {
        m_scriptObj.AddError(diagnosis);
      }
    }

    #endregion

    #region Store

    public virtual void Store()
    {
      // Only code that is already stored in writable storage is saved; unsaved or read-only code
      // is left alone.
      if (HasScript && TryGetCode(out var code) && StorageStatus.Stored == code.StoredStatus && !code.Storage.IsReadOnly)
      {
        code.Store();
      }
    }

    public virtual void ExpireCache()
    {
      Script?.ExpireCache();
    }

    public void ResetStreams(RunContext context)
    {
      // Reset output streams
      (context.OutputStream as RunContextStream)?.Reset();
      (context.ErrorStream as RunContextStream)?.Reset();
    }

    #endregion

    #region Callbacks

    protected virtual void OnExited(int exitCode)
    {

    }

    protected virtual void OnDebugStopped()
    {
    }

    #endregion

    #region Helpers

    protected virtual RunContext CreateContext(BuildKind buildKind)
    {
      RunContext context;

      switch (buildKind)
      {
        case BuildKind.Debug:
          context = new DebugContext(false, false);
          break;

        case BuildKind.Profile:
          context = new ProfileContext(false, false);
          break;

        case BuildKind.Run:
        default:
          context = new RunContext(false, false);
          break;
      }

      return context;
    }

    protected bool TryPrepareCode(out Code code, out Diagnosis diagnosis)
    {
      diagnosis = null;
      // Cached code is reused; otherwise it is created from the script and the creation hook runs
      // only for newly made code.
      code = Script?.GetCode();

      if (code == null)
      {
        // Attempt to build code
        if (HasScript && Script.TryCacheCode(m_scriptObj.Base, out code, out diagnosis))
        {
          // Notifications
          OnCodeCreated(code);
        }
        else
        {
          // This path fails without a diagnosis when no script exists, so callers may receive a
          // null diagnosis.
          return false;
        }
      }

      return true;
    }

    private bool TryBuildCode(Code code, RunContext context, out Diagnosis diagnosis)
    {
      var libraries = m_scriptObj.SharedLibraries.ToArray();
      // set libraries if needed
      if (code.Libraries.Signature != libraries.ComputeSignature())
      {
        code.Libraries.Set(libraries);
      }

      return Script.TryBuild(context, out diagnosis);
    }

    private bool TryHandleKnownExceptions(RunContext context, ExecuteException ex)
    {
      if (BuildKind.Debug == context.BuildKind && TryHandleDebugStopException(context, ex))
      {
        // Known exceptions here
        return true;
      }

      return false;
    }

    private bool TryHandleDebugStopException(RunContext context, ExecuteException ex)
    {
      // A debug stop may be the exception itself or wrapped as its inner exception.
      if ((ex as DebugStopException ?? ex.InnerException as DebugStopException) is DebugStopException dsEx)
      {
        OnDebugStopped();

        m_scriptObj.AddError(context, dsEx);

        return true;
      }

      return false;
    }

    private static string GetOutput(RunContext context)
    {
      StringBuilder output = new StringBuilder();

      // Only RunContextStream contents are collected; output comes before error text, and any
      // other stream type adds nothing.
      var oContent = (context.OutputStream as RunContextStream)?.GetContents();
      if (oContent != null)
      {
        output.Append(oContent);
      }

      var eContent = (context.ErrorStream as RunContextStream)?.GetContents();
      if (eContent != null)
      {
        output.Append(eContent);
      }

      return output.ToString();
    }

    #endregion
  }
}
