using Rhino.Runtime.Code.Editor.Models;
using Rhino.Runtime.Code.Execution;
using Rhino.Runtime.Code.Storage;
using System;

namespace Rhino.Runtime.Code.Editor.Aspects;

/// <summary>
/// Represents a code item in code lists or containers.
/// </summary>
public interface ICodeItem : IAspect, IEquatable<ICodeItem>
{
    /// <summary>
    /// Gets the tab title.
    /// </summary>
    string Title { get; }

    /// <summary>
    /// Gets a description of the language.
    /// </summary>
    string LanguageDescription { get; }

    /// <summary>
    /// Gets a description of the storage (path and/or URL).
    /// </summary>
    string StorageDescription { get; }

    /// <summary>
    /// Gets a description of the item, combining aspects such as language and storage information.
    /// </summary>
    string Description { get; }

    /// <summary>
    /// Gets this item's code instance.
    /// </summary>
    Code Code { get; }

    /// <summary>
    /// Gets or sets whether this code is currently read-only.
    /// </summary>
    bool ReadOnly { get; }

    /// <summary>
    /// Gets whether this code is icon locked.
    /// </summary>
    bool Locked { get; }

    /// <summary>
    /// Gets whether this item is transient, or a "work in progress" (eg, unsaved).
    /// </summary>
    bool Attached { get; }

    /// <summary>
    /// Gets the storage status of this code.
    /// </summary>
    StorageStatus StoredStatus { get; }

    /// <summary>
    /// gets this code's sync policy.
    /// </summary>
    StorageSyncPolicy SyncPolicy { get; set; }

    /// <summary>
    /// Gets the identity group of contexts associated with this code.
    /// </summary>
    ContextIdentityGroup LockedContexts { get; }

    /// <summary>
    /// Gets the debug frame associated with this code item.
    /// </summary>
    ExecFrame DebugFrame { get; }

    /// <summary>
    /// Gets whether this code belongs to a project.
    /// </summary>
    bool IsProjectCode { get; }

    /// <summary>
    /// Gets whether this code is a test.
    /// </summary>
    bool IsTest { get; }

    /// <summary>
    /// Gets whether the code item has a result available from its run context.
    /// </summary>
    bool HasResult { get; }

    /// <summary>
    /// Gets the run kind attributed to the result.
    /// </summary>
    BuildKind? RunKind { get; }

    /// <summary>
    /// Gets or sets the result from this code's last run.
    /// </summary>
    /// <remarks>
    /// This can be set to <c>null</c> which will restore the <see cref="RunContext"/> to
    /// the default status.
    /// </remarks>
    RunResult LastResult { get; set; }

    /// <summary>
    /// Stops any debug sessions associated with this code item. If it is not executing, this
    /// method has no effect.
    /// </summary>
    void StopDebug();

    /// <summary>
    /// Resets the code item's <see cref="RunContext"/> to the default status.
    /// </summary>
    void ResetResult();

    /// <summary>
    /// Resets the code item's <see cref="RunContext"/> to the specified result.
    /// </summary>
    void ResetResult(RunResult result);
}
