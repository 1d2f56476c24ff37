/*
 * Abstract base for a variables watch aspect that adds no members of its own.
 */
namespace Rhino.Runtime.Code.Editor.Aspects
{
  public abstract class VariablesWatchAspect : Aspect, IVariablesWatchAspect
  {
    protected VariablesWatchAspect() : base() { }
  }
}
