using System;
using System.Threading.Tasks;
using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Diagnostics;
using Rhino.Runtime.Code.Languages;
using Rhino.Runtime.Code.Registry;

namespace RhinoCodePlatform.GH.Context
{
  public abstract partial class ScriptContext<TScript>
  {
    /// <summary>
    /// Are all languages ready?
    /// </summary>
    /// <returns>Returns a task that provides a boolean result, whether all languages are ready.</returns>
    ///
    /// <remarks>
    /// This respresent a boolean that turns true after <see cref="InitLanguages()"/> completed successfully,
    /// or in the opposite, after a faulty call (creates diagnosis error) or after having been cancelled.
    /// </remarks>
    public Task<bool> LanguagesReady()
    {
      return m_initLock.Task;
    }
    
    public bool IsInitialized
    {
      // Reads Result only after completion, so this never blocks; a completion with false reads as
      // not initialized.
      get => m_initLock.Task.IsCompleted && m_initLock.Task.Result;
      // Only the first assignment completes the task; later ones (a retry after a failed
      // initialization) leave it as it is.
      set => m_initLock.TrySetResult(value);
    }

    public void InitLanguages(StatusResponder responder = null)
    {
      // Script
      if (HasScript)
      {
        InitLanguages(Script.LanguageSpec, responder);
      }

      // General
      else
      {
        InitLanguages(LanguageSpec.Any, responder);
      }
    }

    public void InitLanguages(LanguageSpec languageSpec, StatusResponder responder = null)
    {
      // Once initialized, later calls return early even if a different language spec is requested.
      if (IsInitialized) return;

      if (responder != null)
      {
        InitLanguages(responder, languageSpec);
      }
      else
      {
        InitLanguages(languageSpec);
      }

      // Success is judged by whether the language is now registered, not by the loader call
      // itself; on failure LanguagesReady() completes with false.
      if (RhinoCode.Languages.QueryLatest(languageSpec) != null)
      {
        IsInitialized = true;
      }
      else
      {
        IsInitialized = false;
        m_scriptObj.AddError(new Diagnosis(new Diagnostic(DiagnosticSeverity.Error, $"Language {languageSpec} is not registered")));
      }
    }

    public Task InitLanguagesAsync(StatusResponder responder = null)
    {
      // Script
      if (HasScript)
      {
        return InitLanguagesAsync(Script.LanguageSpec, responder);
      }

      // General
      return InitLanguagesAsync(LanguageSpec.Any, responder);

      
    }

    public async Task InitLanguagesAsync(LanguageSpec languageSpec, StatusResponder responder = null)
    {
      // Only once
      if (IsInitialized) return;

      if (responder != null)
      {
        await InitLanguagesAsync(responder, languageSpec);
      }
      else
      {
        await InitLanguagesAsync(languageSpec);
      }

      // Did that actually work?
      if (RhinoCode.Languages.QueryLatest(languageSpec) != null)
      {
        IsInitialized = true;
      }
      else
      {
        IsInitialized = false;
        m_scriptObj.AddError(new Diagnosis(new Diagnostic(DiagnosticSeverity.Error, $"Language {languageSpec} is not registered")));
      }
    }
  }
}
