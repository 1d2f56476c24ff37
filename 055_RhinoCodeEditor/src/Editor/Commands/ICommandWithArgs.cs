/*
 * A command with optional arguments; the struct constraint is what lets Arguments be a nullable
 * TArgType.
 */
using RhinoCodeEditor.Commands;

namespace RhinoCodeEditor.Editor.Commands;

interface ICommandWithArgs<TArgType> : ICommand
    where TArgType : struct
{
    TArgType? Arguments { get; set; }
    void Execute(TArgType args);
}
