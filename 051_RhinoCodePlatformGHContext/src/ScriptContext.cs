/*
 * Holds the shared state of a script context: the script object that receives errors and progress,
 * the editor, a one-shot task for language readiness and a flag for disconnected debugging.
 * Subclasses supply the decisions the base methods call into: the build kind, the run, debug and
 * profile groups that scope execution, notifications when code is created or changed, and the
 * actual language loading. The public init, build and exec methods run their fixed steps around
 * these hooks. Script stays null until a subclass sets it or SetText creates one.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Eto.Forms;
using Microsoft.CodeAnalysis.CSharp;
using Rhino;
using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Diagnostics;
using Rhino.Runtime.Code.Editing;
using Rhino.Runtime.Code.Execution;
using Rhino.Runtime.Code.Execution.Debugging;
using Rhino.Runtime.Code.Execution.Profiling;
using Rhino.Runtime.Code.Languages;
using Rhino.Runtime.Code.Registry;
using Rhino.Runtime.Code.Storage;
using Rhino.Runtime.Code.Text;

namespace RhinoCodePlatform.GH.Context
{
  /// <summary>
  /// Describes context state of a Script.
  /// </summary>
  public abstract partial class ScriptContext<TScript> where TScript : Script, new()
  {
    #region Fields

    protected readonly IScriptObject m_scriptObj;
    
    /// <summary>
    /// Completed with true once a language matching the requested spec is registered, or with false
    /// when the first initialization leaves it unregistered; only the first completion counts.
    /// </summary>
    protected readonly TaskCompletionSource<bool> m_initLock = new TaskCompletionSource<bool>();

    /// <summary>
    /// Set after a debug execution when the debug controls report Disconnected; while true,
    /// TryExecCode runs code as plain Run regardless of the context's build kind, and BeginSolution
    /// and EndSolution clear it.
    /// </summary>
    protected bool m_isDisconnected;

    #endregion

    #region Constructor

    public ScriptContext(IScriptObject scriptObject, IScriptEditor scriptEditor)
    {
      m_scriptObj = scriptObject;
      ScriptEditor = scriptEditor;
    }

    #endregion

    #region Protected

    /// <summary>
    /// TryBeginExec switches on this result; a value other than Run, Debug or Profile makes it
    /// throw, which its catch turns into an error diagnosis.
    /// </summary>
    protected abstract BuildKind GetBuildKind(Code code);

    protected abstract RunGroup CreateRunGroup(Code code);

    protected abstract DebugGroup CreateDebugGroup(Code code);

    protected abstract ProfileGroup CreateProfileGroup(Code code);

    /// <summary>
    /// These context-taking overloads scope the action passed to TryExecCode in a using block, so
    /// the group is disposed even when the action throws.
    /// </summary>
    protected abstract RunGroup CreateRunGroup(Code code, RunContext context);

    protected abstract DebugGroup CreateDebugGroup(Code code, DebugContext context);

    protected abstract ProfileGroup CreateProfileGroup(Code code, ProfileContext context);

    protected abstract void OnCodeCreated(Code code);

    protected abstract void OnCodeChanged(Code code);

    /// <summary>
    /// A null inputs or outputs argument means the script's specifiers did not describe that side.
    /// </summary>
    protected abstract void OnCodeChanged(Code code, IEnumerable<ScriptParamSpec> inputs = null,
      IEnumerable<ScriptParamSpec> outputs = null);

    protected abstract void OnScriptObjectChanged(Code code);

    #region Init language

    /// <summary>
    /// The public InitLanguages wrappers judge success afterwards by querying the registry, not by
    /// anything these loaders return.
    /// </summary>
    protected abstract void InitLanguages(LanguageQueryResponder responder, LanguageSpec languageSpec);

    protected abstract void InitLanguages(LanguageSpec languageSpec);

    protected abstract Task InitLanguagesAsync(LanguageQueryResponder responder, LanguageSpec languageSpec);

    protected abstract Task InitLanguagesAsync(LanguageSpec languageSpec);

    #endregion

    public abstract class StatusResponder : LanguageQueryResponder
    {
      protected readonly IScriptObject m_scriptObj;

      public StatusResponder(IScriptObject scriptObj)
      {
        m_scriptObj = scriptObj;
      }

      /// <summary>
      /// With console reporting enabled, progress is written only to the Rhino command line and the
      /// script object gets nothing.
      /// </summary>
      public override void LoadProgressChanged(LanguageLoadProgressReport report)
      {
        string progressMessage = $"Loading \"{report.LanguageSpec}\"";

        if (RhinoCode.ReportProgressToConsole)
        {
          RhinoApp.WriteLine(progressMessage);
          return;
        }

        // Report to master
        m_scriptObj.ShowProgress(report.Value, progressMessage);
      }

      public override void StatusChanged(ILanguage language, ProgressChangedEventArgs args)
      {
        if (RhinoCode.ReportProgressToConsole)
        {
          RhinoApp.WriteLine(language.Status.Progress.Message);
          return;
        }

        // Report to master
        m_scriptObj.ShowProgress(language.Status.Progress.Value, language.Status.Progress.Message);
      }
    }

    #endregion

    #region Properties

    public TScript Script { get; protected set; }

    public IScriptEditor ScriptEditor { get; }

    public bool HasScript => Script != null;

    public bool HasEditor =>
      ScriptEditor?.HasEditor ?? false;

    public bool HasVisibleEditor =>
      ScriptEditor?.HasVisibleEditor ?? false;

    /// <summary>
    /// GetDefaultLanguage chooses from this filtered set, so a language that cannot execute or is
    /// not edited as code is never a default.
    /// </summary>
    public LanguageRegistryQuery SupportedLanguages =>
      RhinoCode.Languages.WherePasses(l => l.Capabilities.CanExecute && l.Capabilities.EditorKind == EditorKind.Code);

    #endregion
  }
}
