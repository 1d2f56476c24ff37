/*
 * Base for explorer aspects whose HasLibrary is fixed to true at construction and has no setter.
 */
using Rhino.Runtime.Code.Execution;
using Rhino.Runtime.Code.Languages;
using Rhino.Runtime.Code.Serialization;

namespace Rhino.Runtime.Code.Editor.Aspects
{
  public abstract class ExplorerAspect : Aspect, IExplorerAspect
  {
    public bool HasLibrary { get; } = true;
    protected ExplorerAspect() { }
  }
}
