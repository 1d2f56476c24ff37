using Rhino.Runtime.Code.Editor.Commands;
using System;

namespace Rhino.Runtime.Code.Editor.Aspects
{
    //- make changes, catch states, drop or insert entries,
    //- possible undo / redo stack search.
    //- by default codes and labels use separate stack.
    public interface IActionsAspect : IActionStack, IAspectWithPrefs
    {
        //- all code actions should have a proper code token?..
        ICodesList Codes { get; set; }

        //- it's kind of bad design... because we probably would like to
        //- have the same access as to others via indexer and perform
        //- operations on the stack manually instead of using current model;.
        ActionStack CurrentCodeStack { get; }

        /// <summary>
        /// Stacks are kept per code id; false means no stack exists yet for that id.
        /// </summary>
        bool TryGetStack(Guid id, out CodeActionStack stack);
    }
}
