namespace Rhino.Runtime.Code.Editor.Aspects;

/// <summary>
/// The folder of a project's tests.
/// </summary>
public interface IBuildTestsAspect : IBuildPathSelectAspect
{
}
