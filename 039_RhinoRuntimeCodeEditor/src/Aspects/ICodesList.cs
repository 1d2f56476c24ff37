using System;

using Rhino.Runtime.Code.Diagnostics;
using Rhino.Runtime.Code.Execution;
using Rhino.Runtime.Code.Execution.Debugging;

namespace Rhino.Runtime.Code.Editor.Aspects
{
    /// <summary>
    /// Represents a list with dependable indexing and a current selection.
    /// </summary>
    public interface ICodesList : IListAspect<Code>, IBinderBindings
    {
        /// <summary>
        /// TryGetCurrent and Current are only meaningful while this is true.
        /// </summary>
        bool HasCurrent { get; }

        /// <summary>
        /// Returns false instead of throwing when there is no current item.
        /// </summary>
        bool TryGetCurrent(out Code code);

        /// <summary>
        /// Gets and/or sets the current code item.
        /// </summary>
        Code Current { get; }

        /// <summary>
        /// Gets and/or sets the index of the <see cref="Current"/> item in the collection,
        /// or <see cref="Constants.InvalidIndex"/> if the item is not part of the collection.
        /// </summary>
        int CurrentIndex { get; }

        /// <summary>
        /// Each TryFind returns false and leaves match unset in meaning when nothing matches the
        /// code, identifier or reference.
        /// </summary>
        bool TryFind(ICode code, out Code match);
        bool TryFind(Guid id, out Code match);
        bool TryFind(CodeReference reference, out Code match);

        /// <summary>
        /// Gets the <see cref="RunResult"/> available for the <see cref="Current"/>
        /// code item have a <see cref="RunContext"/>.
        /// </summary>
        RunResult CurrentResult { get; }

        /// <summary>
        /// Gets the <see cref="IRunContextAspect" /> for the <see cref="Current"/> code item. A code aspect must
        /// have a run context in order execute.
        /// </summary>
        IRunContextAspect RunContext { get; }

        /// <summary>
        /// Gets the <see cref="IDebugControls"/> for the <see cref="Current"/> code item. This aspect may not
        /// be available for code aspects that do not allow debug interaction.
        /// </summary>
        IDebugControls DebugControls { get; }

        /// <summary>
        /// Returns <c>true</c> if any items in this list are diagnosing.
        /// </summary>
        bool IsDiagnosing { get; }
    }
}
