/*
 * Adds an optional test result filter kind with a presence flag.
 */
namespace Rhino.Runtime.Code.Editor.Aspects;

public interface ITestsFiltersAspect : ISiteFiltersAspect
{
  bool HasResultFilter { get; }

  TestsFilterKind? Kind { get; set; }
}
