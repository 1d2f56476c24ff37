namespace Rhino.Runtime.Code.Editor.Aspects;

/// <summary>
/// The watch panel that lists the variables of the debugged code.
/// </summary>
public interface IVariablesWatchAspect : IAspect
{
}
