/*
 * Extends a command prompt with site filters and toggles for enumerating projects or any entries.
 */
namespace Rhino.Runtime.Code.Editor.Aspects;

using Rhino.Runtime.Code.Editor.Commands;

public interface ISitePromptAspect : ICommandsPromptAspect
{
  ISiteFiltersAspect FiltersAspect { get; }

  IToggleCommand ToggleEnumerateProjectsCommand { get; }

  IToggleCommand ToggleEnumerateAnyCommand { get; }
}
