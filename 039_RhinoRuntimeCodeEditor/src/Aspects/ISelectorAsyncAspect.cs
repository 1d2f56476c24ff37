/*
 * Adds a flag telling whether the selector is still querying items.
 */
namespace Rhino.Runtime.Code.Editor.Aspects;

public interface ISelectorAsyncAspect<T> : ISelectorAspect<T>
{
  bool IsQuerying { get; }
}
