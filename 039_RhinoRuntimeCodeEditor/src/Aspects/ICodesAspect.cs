using System;
using System.Collections.Generic;
using System.Threading.Tasks;

using Rhino.Runtime.Code.Diagnostics;
using Rhino.Runtime.Code.Execution;
using Rhino.Runtime.Code.Execution.Debugging;
using Rhino.Runtime.Code.Execution.Profiling;
using Rhino.Runtime.Code.Editor.Models;

namespace Rhino.Runtime.Code.Editor.Aspects
{
    /// <summary>
    /// Represents an aspect of a code container that maintains a list of code items.
    /// </summary>
    public interface ICodesAspect : IChoiceListAspect<ICodeItem>, IAspectWithPrefs
    {
        /// <summary>
        /// Gets the <see cref="ICodesList"/> dictionary.
        /// </summary>
        ICodesList CodesList { get; }

        /// <summary>
        /// Gets whether there is at least one <see cref="Code"/> in the list.
        /// </summary>
        bool HasCodes { get; }

        #region Find

        /// <summary>
        /// Gets the index of the specified <see cref="ICodeItem"/> in the list.
        /// </summary>
        /// <param name="item">The item whose index in the list is to be found.</param>
        /// <returns>The index of the item in the list.</returns>
        int IndexOf(ICodeItem item);

        /// <summary>
        /// Indicates whether the <see cref="Code"/> with the specified <see cref="Guid"/> identifier is present.
        /// </summary>
        /// <param name="codeId">The identifier identifier of the <see cref="Code"/> whose presence in the list is to be tested.</param>
        /// <returns><c>true</c> if a corresponding <see cref="Code"/> is present; <c>false</c> otherwise.</returns>
        bool Contains(Guid codeId);

        /// <summary>
        /// Indicates whether the specified <see cref="Code"/> instance is present.
        /// </summary>
        /// <param name="code">The <see cref="Code"/> instance whose presence in the list is to be tested.</param>
        /// <returns><c>true</c> if the instance is present; <c>false</c> otherwise.</returns>
        bool Contains(ICode code);

        /// <summary>
        /// Indicates whether a <see cref="Code"/> matching the specified <see cref="CodeReference"/> is present.
        /// </summary>
        /// <param name="reference">The <see cref="CodeReference"/> whose presence in the list is to be tested.</param>
        /// <returns><c>true</c> if a matching <see cref="Code"/> is present; <c>false</c> otherwise.</returns>
        bool Contains(CodeReference reference);

        /// <summary>
        /// Indicates whether a <see cref="Code"/> matching the location in the specified <see cref="ExecFrame"/>.
        /// </summary>
        /// <param name="frame">The <see cref="ExecFrame"/> whose presence in the list is to be tested.</param>
        /// <returns><c>true</c> if a matching <see cref="Code"/> is present; <c>false</c> otherwise.</returns>
        bool Contains(ExecFrame frame);

        /// <summary>
        /// Indicates whether a <see cref="Code"/> matching the location in the specified <see cref="Diagnostic"/> is present.
        /// </summary>
        /// <param name="diagnostic">The <see cref="Diagnostic"/> whose presence in the dictionary is to be tested.</param>
        /// <returns><c>true</c> if a matching <see cref="Code"/> is present; <c>false</c> otherwise.</returns>
        bool Contains(Diagnostic diagnostic);

        /// <summary>
        /// Attempts to find the <see cref="Code"/> matching this identifier in the list.
        /// Will return <c>null</c> if no matching <see cref="Code"/> is found.
        /// </summary>
        /// <param name="codeId">The ID to find. Can be <c>null</c>.</param>
        /// <returns>The found code object, or <c>null</c>.</returns>
        ICodeItem Find(Guid codeId);

        /// <summary>
        /// Attempts to find the <see cref="Code"/> matching this code in the dictionary.
        /// Will return <c>null</c> if no matching <see cref="Code"/> is found.
        /// </summary>
        /// <param name="code">The code instance to find. Can be <c>null</c>.</param>
        /// <returns>The found code object, or <c>null</c>.</returns>
        ICodeItem Find(ICode code);

        /// <summary>
        /// Attempts to find the <see cref="Code"/> matching this reference in the dictionary.
        /// Will return <c>null</c> if no matching <see cref="Code"/> is found.
        /// </summary>
        /// <param name="reference">The <see cref="CodeReference"/> to find. Can be <c>null</c>.</param>
        /// <returns>The found code object, or <c>null</c>.</returns>
        ICodeItem Find(CodeReference reference);

        /// <summary>
        /// Attempts to find the <see cref="Code"/> matching this URI in the dictionary. Will return <c>null</c> if no matching <see cref="Code"/> is found.
        /// </summary>
        /// <param name="uri">The URI to find. Can be <c>null</c>.</param>
        /// <returns>The found code object, or <c>null</c>.</returns>
        ICodeItem Find(Uri uri);

        /// <summary>
        /// Attempts to find the <see cref="Code"/> for the specified <see cref="ExecFrame"/> in the dictionary.
        /// Will return <c>null</c> if no matching <see cref="Code"/> is found.
        /// </summary>
        /// <param name="frame">The <see cref="ExecFrame"/> instance to use when finding the corresponding code object. Can be <c>null</c>.</param>
        /// <returns>The found code object, or <c>null</c>.</returns>
        ICodeItem Find(ExecFrame frame);

        /// <summary>
        /// Attempts to find the <see cref="Code"/> for the specified <see cref="Diagnostic"/> in the dictionary.
        /// Will return <c>null</c> if no matching <see cref="Code"/> is found.
        /// </summary>
        /// <param name="diagnostic">The <see cref="Diagnostic"/> instance to use when finding the corresponding code object. Can be <c>null</c>.</param>
        /// <returns>The found code object, or <c>null</c>.</returns>
        ICodeItem Find(Diagnostic diagnostic);

        /// <summary>
        /// Indicates whether the specified code instance reflect the current state of the list.
        /// </summary>
        /// <param name="item">The code instance to compare.</param>
        /// <returns><c>true</c> if identical; <c>false</c> otherwise.</returns>
        bool IsCurrent(ICodeItem item);

        /// <summary>
        /// Indicates whether the specified <see cref="Guid"/> reflects the current state of the list.
        /// </summary>
        /// <param name="codeId">The identifier to compare.</param>
        /// <returns><c>true</c> if identical; <c>false</c> otherwise.</returns>
        bool IsCurrent(Guid codeId);

        /// <summary>
        /// Indicates whether the <see cref="Code"/> matching this code's identifier reflect the current state of the list.
        /// </summary>
        /// <param name="code">The code instance to compare.</param>
        /// <returns><c>true</c> if identical; <c>false</c> otherwise.</returns>
        bool IsCurrent(ICode code);

        /// <summary>
        /// Indicates whether the <see cref="Code"/> matching this reference reflect the current state of the list.
        /// </summary>
        /// <param name="reference">The <see cref="CodeReference"/> to compare.</param>
        /// <returns><c>true</c> if identical; <c>false</c> otherwise.</returns>
        bool IsCurrent(CodeReference reference);

        /// <summary>
        /// Indicates whether the <see cref="Code"/> that contains the status stack reference for this execution frame is current.
        /// </summary>
        /// <param name="frame">The <see cref="ExecFrame"/> to compare.</param>
        /// <returns><c>true</c> if identical; <c>false</c> otherwise.</returns>
        bool IsCurrent(ExecFrame frame);

        /// <summary>
        /// Indicates whether the <see cref="Code"/> that contains the specified <see cref="Diagnostic"/> is current.
        /// </summary>
        /// <param name="diagnostic">The <see cref="Diagnostic"/> to compare.</param>
        /// <returns><c>true</c> if identical; <c>false</c> otherwise.</returns>
        bool IsCurrent(Diagnostic diagnostic);
        #endregion

        #region Set

        /// <summary>
        /// Sets the current <see cref="Code"/>, if it is currently found in the list.
        /// </summary>
        /// <param name="code">The code instance to set as current.</param>
        /// <returns><c>true</c> if set; <c>false</c> if the code instance was not found.</returns>
        bool TrySetCurrent(ICode code);

        /// <summary>
        /// Sets the current <see cref="Code"/> by its identifier, if a <see cref="Code"/> with that identifier is currently found in the list.
        /// </summary>
        /// <param name="id">The identifier to search.</param>
        /// <returns><c>true</c> if set; <c>false</c> if the code instance was not found.</returns>
        bool TrySetCurrent(Guid id);

        /// <summary>
        /// Sets the current <see cref="Code"/> by matching the reference, if a <see cref="Code"/> with a matching identifier is currently found in the list.
        /// </summary>
        /// <param name="reference">The reference to search.</param>
        /// <returns><c>true</c> if set; <c>false</c> if the code instance was not found.</returns>
        bool TrySetCurrent(CodeReference reference);

        /// <summary>
        /// Sets the current <see cref="Code"/> by its right mouse context location, if a <see cref="Code"/> with a matching identifier is currently found in the list.
        /// </summary>
        /// <param name="frame">The frame to search.</param>
        /// <returns><c>true</c> if set; <c>false</c> if the code instance was not found.</returns>
        bool TrySetCurrent(ExecFrame frame);

        /// <summary>
        /// Sets the current <see cref="Code"/> by its right mouse context location, if a <see cref="Code"/> with a matching identifier is currently found in the list.
        /// </summary>
        /// <param name="diagnostic">The diagnostic to search.</param>
        /// <returns><c>true</c> if set; <c>false</c> if the code instance was not found.</returns>
        bool TrySetCurrent(Diagnostic diagnostic);

        #endregion

        #region Get

        /// <summary>
        /// Attempts to get the current <see cref="Code"/>.
        /// </summary>
        /// <param name="code">The current <see cref="Code"/> instance, if any.</param>
        /// <returns><c>true</c> if a current code is available; otherwise, <c>false</c>.</returns>
        bool TryGetCurrent(out Code code);

        /// <summary>
        /// Attempts to get the <see cref="Code"/> at the specified index.
        /// </summary>
        /// <param name="index">The index.</param>
        /// <param name="item">The <see cref="Code"/> instance at the specified index, if found.</param>
        /// <returns><c>true</c> if found; otherwise, <c>false</c>.</returns>
        bool TryGet(int index, out ICodeItem item);

        /// <summary>
        /// Attempts to get the <see cref="Code"/> at the specified index.
        /// </summary>
        /// <param name="index">The index.</param>
        /// <param name="code">The <see cref="Code"/> instance at the specified index, if found.</param>
        /// <returns><c>true</c> if found; otherwise, <c>false</c>.</returns>
        bool TryGet(int index, out Code code);

        /// <summary>
        /// Attempts to find a code item matching the specified code instance.
        /// </summary>
        /// <param name="code">The code used in the query.</param>
        /// <param name="match">The matching code item, if any.</param>
        /// <returns><c>true</c> if a matching code item was found; otherwise, <c>false</c>.</returns>
        bool TryFind(ICode code, out ICodeItem match);

        /// <summary>
        /// Attempts to find a code item matching the specified code instance.
        /// </summary>
        /// <param name="code">The code used in the query.</param>
        /// <param name="match">The matching code item, if any.</param>
        /// <returns><c>true</c> if a matching code item was found; otherwise, <c>false</c>.</returns>
        bool TryFind(ICode code, out Code match);

        /// <summary>
        /// Attempts to find a code item matching the specified identifier.
        /// </summary>
        /// <param name="id">The identifier used in the query.</param>
        /// <param name="match">The matching code item, if any.</param>
        /// <returns><c>true</c> if a matching code item was found; otherwise, <c>false</c>.</returns>
        bool TryFind(Guid id, out ICodeItem match);

        /// <summary>
        /// Attempts to find a code item matching the specified identifier.
        /// </summary>
        /// <param name="id">The identifier used in the query.</param>
        /// <param name="match">The matching code item, if any.</param>
        /// <returns><c>true</c> if a matching code item was found; otherwise, <c>false</c>.</returns>
        bool TryFind(Guid id, out Code match);

        /// <summary>
        /// Attempts to find a code item matching the specified code reference.
        /// </summary>
        /// <param name="reference">The reference used in the query.</param>
        /// <param name="match">The matching code item, if any.</param>
        /// <returns><c>true</c> if a matching code item was found; otherwise, <c>false</c>.</returns>
        bool TryFind(CodeReference reference, out ICodeItem match);

        /// <summary>
        /// Attempts to find a code item matching the specified code reference.
        /// </summary>
        /// <param name="reference">The reference used in the query.</param>
        /// <param name="match">The matching code item, if any.</param>
        /// <returns><c>true</c> if a matching code item was found; otherwise, <c>false</c>.</returns>
        bool TryFind(CodeReference reference, out Code match);

        /// <summary>
        /// Attempts to find a code item matching the specified URI.
        /// </summary>
        /// <param name="uri">The URI used in the query.</param>
        /// <param name="match">The matching code item, if any.</param>
        /// <returns><c>true</c> if a matching code item was found; otherwise, <c>false</c>.</returns>
        bool TryFind(Uri uri, out ICodeItem match);

        /// <summary>
        /// Attempts to find a code item matching the specified URI.
        /// </summary>
        /// <param name="uri">The URI used in the query.</param>
        /// <param name="match">The matching code item, if any.</param>
        /// <returns><c>true</c> if a matching code item was found; otherwise, <c>false</c>.</returns>
        bool TryFind(Uri uri, out Code match);
        #endregion

        #region Add

        /// <summary>
        /// Attempts to add the specified <see cref="Code"/> instance immediately after the current code item, if present.
        /// If there is no current code item, the corresponding <see cref="Code"/> is appended.
        /// </summary>
        /// <param name="code">The code item to add.</param>
        /// <returns><c>true</c> if added; otherwise, <c>false</c>.</returns>
        Task<bool> TryAddAfterCurrent(ICode code);

        /// <summary>
        /// Adds after the current item like the single-argument overload, with the given AddOptions
        /// applied to the add.
        /// </summary>
        Task<bool> TryAddAfterCurrent(ICode code, AddOptions options);

        /// <summary>
        /// Adds a copy of the given code rather than the instance itself, placed after the current
        /// item, or appended when nothing is current.
        /// </summary>
        Task<bool> TryAddCopyAfterCurrent(ICode code);

        /// <summary>
        /// Adds a copy after the current item with the given AddOptions applied.
        /// </summary>
        Task<bool> TryAddCopyAfterCurrent(ICode code, AddOptions options);

        /// <summary>
        /// Attempts to add the specified <see cref="Code"/> instance to the end of the list.
        /// </summary>
        /// <param name="code">The code item to add.</param>
        /// <returns><c>true</c> if added; otherwise, <c>false</c>.</returns>
        Task<bool> TryAdd(ICode code);

        /// <summary>
        /// Appends to the end of the list with the given AddOptions applied.
        /// </summary>
        Task<bool> TryAdd(ICode code, AddOptions options);

        /// <summary>
        /// Appends a copy of the given code rather than the instance itself.
        /// </summary>
        Task<bool> TryAddCopy(ICode code);

        /// <summary>
        /// Appends a copy with the given AddOptions applied.
        /// </summary>
        Task<bool> TryAddCopy(ICode code, AddOptions options);

        /// <summary>
        /// Attempts to insert the specified <see cref="Code"/> instance into the list at the given index.
        /// </summary>
        /// <param name="index">The position at which to insert.</param>
        /// <param name="code">The code item to add.</param>
        /// <returns><c>true</c> if added; otherwise, <c>false</c>.</returns>
        Task<bool> TryInsert(int index, ICode code);

        /// <summary>
        /// Inserts at the given index with the given AddOptions applied.
        /// </summary>
        Task<bool> TryInsert(int index, ICode code, AddOptions options);

        /// <summary>
        /// Inserts a copy of the given code at the given index rather than the instance itself.
        /// </summary>
        Task<bool> TryInsertCopy(int index, ICode code);

        /// <summary>
        /// Inserts a copy at the given index with the given AddOptions applied.
        /// </summary>
        Task<bool> TryInsertCopy(int index, ICode code, AddOptions options);

        /// <summary>
        /// Duplicates the current item; the result tells whether a duplicate was added, so callers
        /// should expect false when nothing is current.
        /// </summary>
        Task<bool> TryDuplicateCurrent();

        /// <summary>
        /// Duplicates the list item matching the given code; returns false when no duplicate was
        /// added.
        /// </summary>
        Task<bool> TryDuplicate(ICode item);

        /// <summary>
        /// Duplicates the list item with the given identifier; returns false when no duplicate was
        /// added.
        /// </summary>
        Task<bool> TryDuplicate(Guid id);

        #endregion

        #region Read

        /// <summary>
        /// Reads the source of the given code asynchronously and returns a new Code built from it.
        /// </summary>
        Task<Code> ReadSourceAndCreateCodeAsync(ICode code);

        /// <summary>
        /// Same as the single-argument overload, but the created Code takes the given identifier.
        /// </summary>
        Task<Code> ReadSourceAndCreateCodeAsync(ICode code, Guid id);

        #endregion

        #region Remove

        /// <summary>
        /// Removes (unregisters and deletes) the specified <see cref="Code"/> instance.
        /// </summary>
        /// <param name="code">The <see cref="Code"/> instance to remove..</param>
        void Remove(ICode code);

        /// <summary>
        /// Removes (unregisters and deletes) the corresponding <see cref="Code"/> matching the specified <see cref="Guid"/> identifier.
        /// </summary>
        /// <param name="id">The identifier of the <see cref="Code"/> to remove.</param>
        void Remove(Guid id);

        /// <summary>
        /// Removes (unregisters and deletes) each of the specified <see cref="Code"/> instances.
        /// </summary>
        /// <param name="codes">The sequence of <see cref="Code"/> instances to remove.</param>
        void Remove(IEnumerable<ICode> codes);

        /// <summary>
        /// Removes (unregisters and deletes) each of the corresponding <see cref="Code"/> instances matching the
        /// specified <see cref="Guid"/> identifiers.
        /// </summary>
        /// <param name="id">The sequence of identifiers.</param>
        void Remove(IEnumerable<Guid> id);

        /// <summary>
        /// Removes (unregisters and deletes) all <see cref="Code"/> instances currently in the list.
        /// </summary>
        void RemoveAll();

        #endregion

        #region Move

        /// <summary>
        /// Moves the specified code item to the given index in the list, if present.
        /// </summary>
        /// <param name="code">The code item to move.</param>
        /// <param name="newIndex">The target index in the list.</param>
        void Move(ICode code, int newIndex);

        /// <summary>
        /// Moves the code item with the specified identifier to the given index in the list, if present.
        /// </summary>
        /// <param name="id">The identifier of the code item to move.</param>
        /// <param name="newIndex">The target index in the list.</param>
        void Move(Guid id, int newIndex);
        #endregion

        #region Get
        /// <summary>
        /// Returns a sequence of all <see cref="ICodeItem"/> objects, optionally excluding the currently selected code item.
        /// </summary>
        /// <param name="includeCurrent">
        /// If <c>true</c>, includes the current code item in the sequence.
        /// If <c>false</c>, excludes it and returns only the other code items.
        /// </param>
        /// <returns>
        /// An enumerable sequence of <see cref="ICodeItem"/> objects.
        /// </returns>
        IEnumerable<ICodeItem> GetItems(bool includeCurrent);
        #endregion

        #region Previews

        /// <summary>
        /// Gets whether this collection has a preview code instance.
        /// </summary>
        bool HasPreview { get; }

        /// <summary>
        /// While <see cref="Preview"/> is sourced asynchronously, we need a way to indicate that
        /// the view model is still waiting for the item.
        /// </summary>
        bool IsSourcingPreview { get; }

        /// <summary>
        /// Gets or sets the preview code instance. The setter makes no attempt to manage async I/O operations
        /// and assumes the speciifed code is already available in memory.
        /// </summary>
        ICode Preview { get; set; }

        /// <summary>
        /// If there is a preview <see cref="Code"/> instance being sourced
        /// asynchronously then it we may go out of scope before this completes,
        /// in which case the source should be cancelled.
        /// </summary>
        void CancelPendingPreviews();

        /// <summary>
        /// Removes the specified preview code instance if currently set.
        /// This may be placed into a no-op or swapped immediately with a real instance.
        /// </summary>
        /// <param name="code">The code instance to remove.</param>
        void MaybeRemovePreview(ICode code);

        /// <summary>
        /// Removes the preview code instance matching the specified URI if currently set.
        /// </summary>
        /// <param name="uri">The URI to match the preview code instance.</param>
        void MaybeRemovePreview(Uri uri);
        #endregion

        #region Policies
        /// <summary>
        /// Gets or sets whether code items should freeze upon beginning a run.
        /// </summary>
        FreezePolicy ReadOnlyOnExecutePolicy { get; set; }

        /// <summary>
        /// Gets or sets whether code items should lock their evaluation context upon beginning a run.
        /// </summary>
        FreezePolicy LockOnExecutePolicy { get; set; }

        /// <summary>
        /// Gets or sets whether code items should commit their source to the undo registry upon beginning a run.
        /// </summary>
        bool RecordUndoOnExecute { get; set; }

        /// <summary>
        /// Gets or sets whether code items should save their source when beginning a run.
        /// </summary>
        bool SaveOnExecute { get; set; }

        /// <summary>
        /// Gets or sets whether output tracing calls are piped to the underlying execution platform. This
        /// will generally result in output appearing in traditional host terminals.
        /// </summary>
        bool PlatformWriteOutputs { get; set; }

        /// <summary>
        /// Gets or sets whether error tracing calls are piped to the underlying execution platform. This
        /// will generally result in output appearing in traditional host terminals.
        /// </summary>
        bool PlatformWriteErrors { get; set; }

        /// <summary>
        /// Gets or sets whether code items should watch for changes to their backing store if
        /// applicable.
        /// </summary>
        bool WatchStorage { get; set; }

        /// <summary>
        /// Gets or sets whether code items should prompt if their backing store source has changed since
        /// last observed.
        /// </summary>
        bool PromptExpiredStorage { get; set; }

        /// <summary>
        /// Gets or sets whether te terminal should automatically clear text before run start.
        /// </summary>
        bool AutoClearTerminal { get; set; }
        #endregion

        #region State
        /// <summary>
        /// Gets whether there are any diagnostic tasks running.
        /// </summary>
        /// <remarks>Lint diagnostics typically complete as soon as it is invoked; it
        /// is only <see cref="ICodesList.IsDiagnosing"/> that we care about at this time.</remarks>
        bool IsDiagnosing { get; }

        /// <summary>
        /// Indicates whether a connected script group is running.
        /// </summary>
        bool IsGroupRunning { get; }

        /// <summary>
        /// Indicates whether this list has any <see cref="Code"/> items executing.
        /// </summary>
        bool IsRunning { get; }

        /// <summary>
        /// Gets the <see cref="BuildKind"/> of the current run.
        /// </summary>
        BuildKind? RunKind { get; }

        /// <summary>
        /// Gets whether there are any code items with <see cref="RunFailureStatus"/>. Short-circuitss for
        /// implicit bool statements.
        /// </summary>
        bool HasRunFailures { get; }

        /// <summary>
        /// Gets whether the code producing the listing  has <see cref="IControlsAspect"/> available.
        /// </summary>
        bool HasDebugControls { get; }

        /// <summary>
        /// Gets whether the code producing the listing  has an <see cref="IProfiler"/> available.
        /// </summary>
        bool HasProfiler { get; }

        /// <summary>
        /// Gets whether the code producing the listing has runtime call tracing available
        /// for debug or profile.
        /// </summary>
        bool CanTrace { get; }
        /// <summary>
        /// Gets whether a debugger is available.
        /// </summary>
        bool CanDebug { get; }

        /// <summary>
        /// Gets whether a profiler is available for the current <see cref="Code"/>.
        /// </summary>
        bool CanProfile { get; }
        #endregion
        #region Connected Code

        /// <summary>
        /// Gets the collective <see cref="IRunContextAspect"/> for the <see cref="Code"/> items in this
        /// collection. This is a facade, where each individual code item has a corresponding
        /// <see cref="IRunContextAspect"/>.
        /// </summary>
        IRunContextAspect RunContext { get; }

        /// <summary>
        ///  Gets the <see cref="IDebugControls"/> for the current connected to the current debugging
        ///  or profiling session for the <see cref="Code">script</see> collection.  This is a facade, where each individual
        ///  code item has a corresponding <see cref="IDebugControls"/>.
        /// </summary>
        IDebugControls DebugControls { get; }

        /// <summary>
        /// Gets the <see cref="TracerState"/> for the current <see cref="DebugControls"/>.
        /// </summary>
        TracerState DebuggerState { get; }

        /// <summary>
        /// Gets the <see cref="Execution.Debugging.DebugControlsState"/> for the current <see cref="DebugControls"/>.
        /// </summary>
        DebugControlsState DebugControlsState { get; }

        /// <summary>
        /// Gets the <see cref="IProfiler"/> for the current <see cref="Code"/>, if applicable.
        /// </summary>
        IProfiler Profiler { get; }

        /// <summary>
        /// Gets the <see cref="TracerState"/> for the current <see cref="IProfiler"/>, if applicable.
        /// </summary>
        TracerState ProfilerState { get; }

        /// <summary>
        /// Gets the <see cref="DebugPauseOnExceptionPolicy"/> for the current <see cref="Code"/>
        /// just a shortcut for <see cref="DebugControls?.PauseOnExceptionPolicy"/>.
        /// </summary>
        DebugPauseOnExceptionPolicy PauseOnExceptionPolicy { get; }

        /// <summary>
        /// Sets the <see cref="DebugPauseOnExceptionPolicy"/> for the current <see cref="Code"/>.
        /// </summary>
        /// <param name="policy">The policy to apply.</param>
        void SetPauseOnExceptionPolicy(DebugPauseOnExceptionPolicy policy);

        /// <summary>
        /// Restores the default <see cref="DebugPauseOnExceptionPolicy"/> for the current <see cref="Code"/>.
        /// </summary>
        void ResetPauseOnExceptionPolicy();
        #endregion

        #region Debugging Events

        /// <summary>
        /// Subscribe for precancellable debug connections.
        /// </summary>
        event CodeItemHandler<ICodeItem> DebuggerAttached;

        /// <summary>
        /// Subscribe for precancellable debug disconnections.
        /// </summary>
        event CodeItemHandler<ICodeItem> DebuggerDetached;
        #endregion

        #region APIs (Env)

        /// <summary>
        /// Asynchronously re-assembles, or <b>restores</b>, code objects within one or more libraries
        /// matching the specified reference.
        /// </summary>
        /// <param name="item">The code item to restore.</param>
        /// <returns><c>true</c> if one of more libraries were restored; <c>false</c> otherwise.</returns>
        /// <remarks>This is an atyopmic operation that will complete in its entirety or abort on first encounter
        /// with a failure.</remarks>
        Task<bool> Restore(ICodeItem item);

        /// <summary>
        /// Asynchronously re-assembles, or <b>restores</b>, code objects within one or more libraries
        /// matching the specified reference.
        /// </summary>
        /// <param name="item">The code item to restore.</param>
        /// <param name="reporter">A <see cref="IProgress{T}"/> to subscribe for reporting.</param>
        /// <returns><c>true</c> if one of more libraries were restored; <c>false</c> otherwise.</returns>
        /// <remarks>This is an atyopmic operation that will complete in its entirety or abort on first encounter
        /// with a failure.</remarks>
        Task<bool> Restore(ICodeItem item, IProgress<ProgressReport> reporter);

        /// <summary>
        /// Asynchronously re-assembles, or <b>restores</b>, code objects within one or more libraries
        /// matching the specified reference.
        /// </summary>
        /// <param name="code">The code object to restore.</param>
        /// <returns><c>true</c> if one of more libraries were restored; <c>false</c> otherwise.</returns>
        /// <remarks>This is an atyopmic operation that will complete in its entirety or abort on first encounter
        /// with a failure.</remarks>
        Task<bool> Restore(ICode code);

        /// <summary>
        /// Asynchronously re-assembles, or <b>restores</b>, code objects within one or more libraries
        /// matching the specified reference.
        /// </summary>
        /// <param name="code">The code object to restore.</param>
        /// <param name="reporter">A <see cref="IProgress{T}"/> to subscribe for reporting.</param>
        /// <returns><c>true</c> if one of more libraries were restored; <c>false</c> otherwise.</returns>
        /// <remarks>This is an atyopmic operation that will complete in its entirety or abort on first encounter
        /// with a failure.</remarks>
        Task<bool> Restore(ICode code, IProgress<ProgressReport> reporter);

        /// <summary>
        /// For the specified code item, asynchronously re-assembles, or <b>restores</b>, code objects
        /// within one or more libraries  matching the specified reference and then executes them. If the 
        /// restore phase fails, the execution phase is auto-aborted.
        /// </summary>
        /// <param name="item">The code item to restore and run.</param>
        /// <returns><c>true</c> if restore and run were successful; <c>false</c> otherwise.</returns>
        /// <remarks>This is an atyopmic operation that will complete in its entirety or abort on first encounter
        /// with a failure.</remarks>
        Task<bool> RestoreAndRun(ICodeItem item);

        /// <summary>
        /// For the specified code item, asynchronously re-assembles, or <b>restores</b>, code objects
        /// within one or more libraries  matching the specified reference and then executes them. If the 
        /// restore phase fails, the execution phase is auto-aborted.
        /// </summary>
        /// <param name="item">The code item to restore and run.</param>
        /// <param name="reporter">A <see cref="IProgress{T}"/> to subscribe for reporting.</param>
        /// <returns><c>true</c> if restore and run were successful; <c>false</c> otherwise.</returns>
        /// <remarks>This is an atyopmic operation that will complete in its entirety or abort on first encounter
        /// with a failure.</remarks>
        Task<bool> RestoreAndRun(ICodeItem item, IProgress<ProgressReport> reporter);

        /// <summary>
        /// For the specified code object, asynchronously re-assembles, or <b>restores</b>, code objects
        /// within one or more libraries  matching the specified reference and then executes them. If the 
        /// restore phase fails, the execution phase is auto-aborted.
        /// </summary>
        /// <param name="code">The code object to restore and run.</param>
        /// <returns><c>true</c> if restore and run were successful; <c>false</c> otherwise.</returns>
        /// <remarks>This is an atyopmic operation that will complete in its entirety or abort on first encounter
        /// with a failure.</remarks>
        Task<bool> RestoreAndRun(ICode code);

        /// <summary>
        /// For the specified code object, asynchronously re-assembles, or <b>restores</b>, code objects
        /// within one or more libraries  matching the specified reference and then executes them. If the 
        /// restore phase fails, the execution phase is auto-aborted.
        /// </summary>
        /// <param name="code">The code object to restore and run.</param>
        /// <param name="reporter">A <see cref="IProgress{T}"/> to subscribe for reporting.</param>
        /// <returns><c>true</c> if restore and run were successful; <c>false</c> otherwise.</returns>
        /// <remarks>This is an atyopmic operation that will complete in its entirety or abort on first encounter
        /// with a failure.</remarks>
        Task<bool> RestoreAndRun(ICode code, IProgress<ProgressReport> reporter);

        /// <summary>
        /// For the specified code item, asynchronously re-assembles, or <b>restores</b>, code objects
        /// within one or more libraries  matching the specified reference and then attaches a
        /// debugger. If the restore phase fails, the debug phase is auto-aborted.
        /// </summary>
        /// <param name="item">The code item to restore and debug.</param>
        /// <returns><c>true</c> if restore and debug were successful; <c>false</c> otherwise.</returns>
        /// <remarks>This is an atyopmic operation that will complete in its entirety or abort on first encounter
        /// with a failure.</remarks>
        Task<bool> RestoreAndDebug(ICodeItem item);

        /// <summary>
        /// For the specified code item, asynchronously re-assembles, or <b>restores</b>, code objects
        /// within one or more libraries  matching the specified reference and then attaches a
        /// debugger. If the restore phase fails, the debug phase is auto-aborted.
        /// </summary>
        /// <param name="item">The code item to restore and debug.</param>
        /// <param name="reporter">A <see cref="IProgress{T}"/> to subscribe for reporting.</param>
        /// <returns><c>true</c> if restore and debug were successful; <c>false</c> otherwise.</returns>
        /// <remarks>This is an atyopmic operation that will complete in its entirety or abort on first encounter
        /// with a failure.</remarks>
        Task<bool> RestoreAndDebug(ICodeItem item, IProgress<ProgressReport> reporter);

        /// <summary>
        /// Checks if there is an active debugger attached that allows detachment
        /// and prompts the user based on options to abort stop.
        /// </summary>
        /// <returns><c>true</c> if the debugger exits or was stopped; <c>false</c> otherwise.</returns>
        Task<QuestionResponse> PromptStopDebug();

        /// <summary>
        /// This tears down any debug sessions for the child code items.
        /// </summary>
        /// <remarks>Does nothing if not attached.</remarks>
        void StopDebug();
        #endregion

        #region Code Aspects

        /// <summary>
        /// Gets the <see cref="ILanguagesAspect"/> instance.
        /// </summary>
        ILanguagesAspect Languages { get; set; }

        /// <summary>
        /// Gets the <see cref="IPromptsAspect"/> instance.
        /// </summary>
        IPromptsAspect Prompts { get; set; }

        /// <summary>
        /// Gets the <see cref="ITerminalAspect"/> instance.
        /// </summary>
        ITerminalAspect Terminal { get; set; }
        #endregion

        #region Shared List Aspects

        /// <summary>
        /// Gets the shared <see cref="IProjectsAspect"/> instance. May be <c>null</c>.
        /// </summary>
        IProjectsAspect Projects { get; set; }

        /// <summary>
        /// Gets the shared <see cref="IRecentsAspect"/> instance.
        /// </summary>
        IRecentsAspect Recents { get; set; }

        /// <summary>
        /// Gets the shared <see cref="ITestsAspect"/> container instance.
        /// </summary>
        ITestsAspect Tests { get; set; }
        #endregion

        /// <summary>
        /// Gets the <see cref="MessageStack"/>. This is subordinate message 
        /// collection bound to this <see cref="IAspect"/> and cleared when the
        /// aspect is shutdown or a derived class decides to clear it at an interval. It
        /// holds messages that otherwise would have nowhere else to go.
        /// </summary>
        MessageStack Messages { get; set; }
    }
}
