/*
 * Marks a command that carries a language specification.
 */
using Rhino.Runtime.Code.Editor.Commands;
using Rhino.Runtime.Code.Languages;

namespace RhinoCodeEditor.Commands;

public interface ILanguageItemCommand : Rhino.Runtime.Code.Editor.Commands.ICommand
{
  LanguageSpec Language { get; }
}
