namespace Rhino.Runtime.Code.Editor.Aspects;

/// <summary>
/// The package builds a project is published for.
/// </summary>
public interface IBuildTargetsAspect : IBuildChoiceListAspect<Rhino.Runtime.Code.Projects.ProjectPackageBuild>
{
}
