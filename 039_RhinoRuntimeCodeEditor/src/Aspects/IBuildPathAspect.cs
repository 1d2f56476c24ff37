namespace Rhino.Runtime.Code.Editor.Aspects;

/// <summary>
/// The folder a project is built to.
/// </summary>
public interface IBuildPathAspect : IBuildPathSelectAspect
{
}
