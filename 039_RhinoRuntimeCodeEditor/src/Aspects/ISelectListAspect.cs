/*
 * Adds a selected item and a flag for its presence to lists.
 */
namespace Rhino.Runtime.Code.Editor.Aspects;

public interface ISelectListAspect<T> : IListAspect<T>
{
  bool HasSelected { get; }

  T Selected { get; set; }
}
