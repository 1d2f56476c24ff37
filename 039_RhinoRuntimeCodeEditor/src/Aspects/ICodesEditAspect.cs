using System;
using System.Threading.Tasks;

using Rhino.Runtime.Code.Diagnostics;
using Rhino.Runtime.Code.Display;
using Rhino.Runtime.Code.Editing;
using Rhino.Runtime.Code.Editor.Models;
using Rhino.Runtime.Code.Execution;
using Rhino.Runtime.Code.Storage;

namespace Rhino.Runtime.Code.Editor.Aspects;

/// <summary>
/// Implements an <see cref="ICodesAspect"/> for editable code items.
/// </summary>
public interface ICodesEditAspect : ICodesAspect
{
    /// <summary>
    /// Gets the number of code items.
    /// </summary>
    int Count { get; }

    /// <summary>
    /// Hides the base Current with the editable item type and adds a setter, so callers on this
    /// interface can select an item directly.
    /// </summary>
    ICodeEditItem Current {get;set;}

    /// <summary>
    /// Same as the base IndexOf, typed to editable items.
    /// </summary>
    int IndexOf(ICodeEditItem item);

    /// <summary>
    /// Each Find overload below narrows the base return type to ICodeEditItem and, like the base,
    /// returns null when nothing matches.
    /// </summary>
    ICodeEditItem Find(Guid codeId);

    ICodeEditItem Find(ICode code);

    ICodeEditItem Find(CodeReference reference);

    ICodeEditItem Find(Uri uri);

    /// <summary>
    /// Despite its name, the parameter is an execution frame; the match is by the frame's code
    /// location.
    /// </summary>
    ICodeEditItem Find(ExecFrame diagnostic);

    ICodeEditItem Find(Diagnostic diagnostic);

    /// <summary>
    /// The IsCurrent and TryGet/TryFind overloads that follow are the editable-item counterparts of
    /// the base members.
    /// </summary>
    bool IsCurrent(ICodeEditItem item);
    bool TryGetCurrent(out ICodeEditItem item);
    bool TryFind(ICode code, out ICodeEditItem match);
    bool TryFind(Guid id, out ICodeEditItem match);
    bool TryFind(CodeReference reference, out ICodeEditItem match);
    bool TryFind(Uri uri, out ICodeEditItem match);

    /// <summary>
    /// Whether to prefix <see cref="Code"/> items by their context identifiers or library names.
    /// </summary>
    bool PrefixContextId { get; set; }

    /// <summary>
    /// Gets or sets the search criteria.
    /// </summary>
    SearchCriteria SearchCriteria { get; set; }

    /// <summary>
    /// Gets and/or sets whether to filter by only the <see cref="Code"/> item whose
    /// <see cref="Base.IContextAspect.ContextId"/> is matches
    /// the search text. Ideal when you are only expecting one result
    /// and do not want interleaved child items.
    /// </summary>
    bool IsActiveCodeOnly { get; set; }

    /// <summary>
    /// Gets the shared <see cref="IOptionsAspect"/> instance.
    /// </summary>
    IOptionsAspect Options { get; set; }

    #region Find

    /// <summary>
    /// Attempts to find a locked code item by first testing for identity against
    /// the <see cref="Code"/> in the code item then by searching the <see cref="Code"/> collection.
    /// </summary>
    /// <param name="id">The identifier to use in the query.</param>
    /// <param name="context">The matching code item or editor, if any.</param>
    /// <returns><c>true</c> if a matching item was found; otherwise, <c>false</c>.</returns>
    bool TryFindEditor(Guid id, out ITextEditor context);

    /// <summary>
    /// Attempts to find a locked context item by first testing for bidirectional identity against
    /// the code item model and then searching by identifier.
    /// </summary>
    /// <param name="reference">The code reference to use in the query.</param>
    /// <param name="context">The matching code item or editor, if any.</param>
    /// <returns><c>true</c> if a matching item was found; otherwise, <c>false</c>.</returns>
    bool TryFindEditor(CodeReference reference, out ITextEditor context);

    /// <summary>
    /// Seeks for a preview item instance.
    /// </summary>
    /// <param name="context">The found preview item, if present.</param>
    /// <returns><c>true</c> if a matching item was found; otherwise, <c>false</c>.</returns>
    bool TryFindPreviewEditor(out IPreviewItem context);
    #endregion

    /// <summary>
    /// Raised with the editable item whose error was clicked.
    /// </summary>
    event CodeItemHandler<ICodeEditItem> ErrorClicked;

    /// <summary>
    /// Raised with the editable item whose errors were cleared.
    /// </summary>
    event CodeItemHandler<ICodeEditItem> ErrorCleared;

    #region Diagnositcs

    /// <summary>
    /// Asynchronously evaluate all available <see cref="Code"/> within the collection for diagnositcs.
    /// </summary>
    /// <returns>Async task.</returns>
    Task DiagnoseAll();

    #endregion
}
