/*
 * Adds project enumeration kind, with a capability flag, to library filters.
 */
namespace Rhino.Runtime.Code.Editor.Aspects;

public interface ISiteFiltersAspect : ILibraryFiltersAspect
{
  bool CanEnumerateProjects { get; }

  EnumerateProjectKind EnumerateProjectsKind { get; set; }
}
