/*
 * Declares three command refinements: one bound to an editor, one bound to an editor that also
 * names a LanguageSpec, and one that checks whether it can run with a given argument.
 */
using System.ComponentModel;
using Rhino.Runtime.Code.Editor.Models;
using Rhino.Runtime.Code.Execution;
using Rhino.Runtime.Code.Editor.Aspects;
using Rhino.Runtime.Code.Languages;

namespace Rhino.Runtime.Code.Editor.Commands;

public interface IEditorCommand : ICommand
{
    void Bind(IEditor editor);
}

public interface IEditorLanguageCommand : IEditorCommand
{
    LanguageSpec LanguageSpec { get; }
}

public interface IOneAnyCommand<T> : ICommand
{
    bool CanExecuteWith(T arg);
}
