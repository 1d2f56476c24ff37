namespace Rhino.Runtime.Code.Editor.Aspects;

/// <summary>
/// A prompt that lets the user pick one of a set of commands.
/// </summary>
public interface ICommandsPromptAspect : ISelectorAspect<Rhino.Runtime.Code.Editor.Commands.ICommand>
{
}
