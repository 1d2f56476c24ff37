using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Rhino.Runtime.Code.Storage;
using Rhino.Runtime.Code.Editor.Models;
using Rhino.Runtime.Code.Editor.UI;
using Rhino.Runtime.Code.Editing;
using Rhino.Runtime.Code.Environments;
using Rhino.Runtime.Code.Execution;
using Rhino.Runtime.Code.Execution.SpecTags;
using Rhino.Runtime.Code.Execution.Profiling;
using Rhino.Runtime.Code.Execution.Debugging;
using Rhino.Runtime.Code.Languages;
using Rhino.Runtime.Code.Text;
using Rhino.Runtime.Code.Testing;
using Rhino.Runtime.Code.Serialization;
using Rhino.Runtime.Code.Projects;
using Rhino.Runtime.Code.Platform;

namespace Rhino.Runtime.Code.Editor.Aspects
{
  public interface ICodesAspect : IListAspect<ICodeItem>{
    ICode Preview { get; set; }
    ICodesList CodesList { get; }
    bool HasCodes { get; }
    FreezePolicy ReadOnlyOnExecutePolicy { get; set; }
    FreezePolicy LockOnExecutePolicy { get; set; }
    bool SaveOnExecute { get; set; }
    bool RecordUndoOnExecute { get; set; }
    bool PlatformWriteOutputs { get; set; }
    bool PlatformWriteErrors { get; set; }
    bool WatchStorage { get; set; }
    bool PromptExpiredStorage { get; set; }
    bool AutoClearTerminal { get; set; }
    Rhino.Runtime.Code.Execution.BuildKind? RunKind { get; }
    bool IsRunning { get; }
    bool HasRunFailures { get; }
    IRunContextAspect RunContext { get; }
    IDebugControls DebugControls { get; }
    bool HasDebugControls { get; }
    DebugControlsState DebugControlsState { get; }
    bool IsDiagnosing { get; set; }
    IProfiler Profiler { get; }
    bool HasProfiler { get; }
    bool CanTrace { get; }
    bool CanDebug { get; }
    bool CanProfile { get; }

    ILanguagesAspect Languages { get; }
    IPromptsAspect Prompts { get; }

    ITerminalAspect Terminal { get; }

    IProjectsAspect Projects { get; }

    IRecentsAspect Recents { get; }

    ITestsAspect Tests { get; }

    int IndexOf(ICodeItem item);
    bool Contains(Guid codeId);

    bool Contains(ICode code);
    bool Contains(CodeReference reference);
    bool Contains(ExecFrame frame);
    bool Contains(Diagnostics.Diagnostic diagnostic);

    ICodeItem Find(Guid codeId);

    ICodeItem Find(ICode code);
    ICodeItem Find(CodeReference reference);
    ICodeItem Find(Uri uri);
    ICodeItem Find(ExecFrame frame);
    ICodeItem Find(Diagnostics.Diagnostic diagnostic);

    bool IsCurrent(ICodeItem item);
    bool IsCurrent(Guid codeId);
    bool IsCurrent(ICode code);
    bool IsCurrent(CodeReference reference);
    bool IsCurrent(ExecFrame frame);
    bool IsCurrent(Diagnostics.Diagnostic diagnostic);

    bool TrySetCurrent(ICode code);
    bool TrySetCurrent(Guid id);
    bool TrySetCurrent(CodeReference reference);
    bool TrySetCurrent(ExecFrame frame);
    bool TrySetCurrent(Diagnostics.Diagnostic diagnostic);

    bool TryGetCurrent(out ICodeItem item);

    bool TryGet(int index, out ICodeItem item);

    bool TryFind(Guid id, out ICodeItem item);
    bool TryFind(ICode code, out ICodeItem item);
    bool TryFind(CodeReference reference, out ICodeItem item);
    bool TryFind(Uri uri, out ICodeItem item);

    /// <summary>
    /// Reads source text if deferred, picks up language, then tries to add code
    /// to this model after current selected.  If any of those things fails, the
    /// add will fail.  If the code is a storage entry
    /// </summary>
    /// <param name="code">Code item to add</param>
    Task<bool> TryAddAfterCurrent(ICode code);

    Task<bool> TryAddAfterCurrent(ICode code, AddOptions options);

    /// <summary>
    /// Reads source text if deferred, picks up language, then tries to add a 
    /// copy of the code to this model after current selected.  The copy will 
    /// have a new identifier and not be stored.  If any of those things fails,
    /// the add will fail.
    /// </summary>
    /// <param name="code">Code item to add</param>
    Task<bool> TryAddCopyAfterCurrent(ICode code);

    Task<bool> TryAddCopyAfterCurrent(ICode code, AddOptions options);

    /// <summary>
    /// Reads source text if deferred, picks up language, then tries to add code
    /// to the end of this model.  You may want to select it afterwards.
    /// </summary>
    /// <param name="code">Code item to add</param>
    Task<bool> TryAdd(ICode code);

    Task<bool> TryAdd(ICode code, AddOptions options);

    /// <summary>
    /// Reads source text if deferred, picks up language, then tries to add a 
    /// copy of the code to the end of this model.  The copy will have a new id 
    /// and not be stored.
    /// </summary>
    /// <param name="code">Code item to add</param>
    Task<bool> TryAddCopy(ICode code);

    Task<bool> TryAddCopy(ICode code, AddOptions options);

    /// <summary>
    /// Reads source text if deferred, picks up language, then tries to add code
    /// to this model at given index.
    /// </summary>
    /// <param name="index">Index to add code</param>
    /// <param name="code">Code item to add</param>
    Task<bool> TryInsert(int index, ICode code);

    Task<bool> TryInsert(int index, ICode code, AddOptions options);

    /// <summary>
    /// Reads source text if deferred, picks up language, then tries to add a 
    /// copy of the code to this model at given index.  The copy will have a 
    /// new identifier and not be stored.
    /// </summary>
    /// <param name="index">Index to add code</param>
    /// <param name="code">Code item to add</param>
    Task<bool> TryInsertCopy(int index, ICode code);

    Task<bool> TryInsertCopy(int index, ICode code, AddOptions options);

    Task<bool> TryDuplicateCurrent();

    Task<bool> TryDuplicate(ICode code);

    Task<bool> TryDuplicate(Guid id);

    Task<Code> ReadSourceAndCreateCodeAsync(ICode code);
    Task<Code> ReadSourceAndCreateCodeAsync(ICode code, Guid id);

    IEnumerable<ICodeItem> GetItems(bool includeCurrent);

    /// <summary>
    /// Restores given code.
    /// </summary>
    /// <param name="item">Code to restore.</param>
    Task<bool> Restore(ICodeItem item);

    /// <summary>
    /// Restores given code reporting on provider.
    /// </summary>
    /// <param name="item">Code to restore.</param>
    /// <param name="reporter">Restore progress reporter.</param>
    Task<bool> Restore(ICodeItem item, IProgress<ProgressReport> reporter);

    /// <summary>
    /// Reads source text if deferred, picks up language, then restores code.
    /// </summary>
    /// <param name="code">Code to restore.</param>
    Task<bool> Restore(ICode code);

    /// <summary>
    /// Reads source text if deferred, picks up language, then restores code 
    /// reporting on provider.
    /// </summary>
    /// <param name="code">Code to restore.</param>
    /// <param name="reporter">Restore progress reporter.</param>
    Task<bool> Restore(ICode code, IProgress<ProgressReport> reporter);

    /// <summary>
    /// Restores and then runs code.
    /// </summary>
    /// <param name="item">Code to run.</param>
    Task<bool> RestoreAndRun(ICodeItem item);

    /// <summary>
    /// Restores and then runs code reporting code restore progress.
    /// </summary>
    /// <param name="item">Code to restore.</param>
    /// <param name="reporter">Restore progress reporter.</param>
    Task<bool> RestoreAndRun(ICodeItem item, IProgress<ProgressReport> reporter);

    /// <summary>
    /// Reads source text if deferred, picks up language, then restores and 
    /// then runs code.
    /// </summary>
    /// <param name="code">Code to run.</param>
    Task<bool> RestoreAndRun(ICode code);
    
    /// <summary>
    /// Reads source text if deferred, picks up language, restores and then 
    /// runs code reporting restore progess.
    /// </summary>
    /// <param name="code">Code to run.</param>
    /// <param name="reporter">Restore progress reporter.</param>
    Task<bool> RestoreAndRun(ICode code, IProgress<ProgressReport> reporter);

    /// <summary>
    /// Restores and then debugs code.
    /// </summary>
    /// <param name="item">Code to debug.</param>
    Task<bool> RestoreAndDebug(ICodeItem item);

    /// <summary>
    /// Restores and then debugs code reporting code restore progress.
    /// </summary>
    /// <param name="item">Code to restore.</param>
    /// <param name="reporter">Restore progress reporter.</param>
    Task<bool> RestoreAndDebug(ICodeItem item, IProgress<ProgressReport> reporter);

    /// <summary>
    /// Debug the source code of given code.
    /// </summary>
    /// <param name="code">Code to debug</param>
    Task<bool> Debug(ICode code);

    /// <summary>
    ///   Remove the refernced code. If the code does not belong it does nothing.
    /// </summary>
    /// <param name="code">Code to remove.</param>
    void Remove(ICode code);

    void Remove(Guid id);

    /// <summary>
    ///   Removes codes with references not nullable and belonging to this list. 
    /// </summary>
    /// <param name="codes">Codes to remove.</param>
    void Remove(IEnumerable<ICode> codes);

    void Remove(IEnumerable<Guid> ids);

    /// <summary>
    /// Remove all codes from this list and set the current code to null.
    /// </summary>
    void RemoveAll();

    /// <summary>
    /// Move specified code to the given index if belonging to this list.
    /// </summary>
    /// <param name="code">The code to move.</param>
    /// <param name="newIndex">The new code position.</param>
    void Move(ICode code, int newIndex);

    void Move(Guid id, int newIndex);

    void CancelPendingPreviews();

    void SetPauseOnExceptionPolicy(DebugPauseOnExceptionPolicy policy);

    void ResetPauseOnExceptionPolicy();

    /// <summary>
    /// Prompts the user if the debug are running, and then stop if required. 
    /// </summary>
    /// <returns>True, response YES or not running, otherwise false.</returns>
    Task<QuestionResponse> PromptStopDebug();

    /// <summary>
    /// Stops debug all debug running codes in this model. 
    /// </summary>
    void StopDebug();

    void MaybeRemovePreview(ICode code);

    void MaybeRemovePreview(Uri uri);

    // Load and store

    void StorePrefs(IAspectPrefs prefs);

    void LoadPrefs(IAspectPrefs prefs);
  }
}
