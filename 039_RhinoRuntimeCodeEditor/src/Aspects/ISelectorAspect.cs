/*
 * Declares a searchable chooser with a current item and prompt; the TrySelect methods move the
 * selection, while the TryGet methods only peek at neighbours.
 */
namespace Rhino.Runtime.Code.Editor.Aspects;

using Rhino.Runtime.Code.Editor.Models;

public interface ISelectorAspect<T> : IChoiceListAspect<T>, IBinder
{
  T Current { get; set; }

  string Prompt { get; }

  bool HasSearchTerm { get; }

  string SearchTerm { get; set; }

  bool TrySelectPrev(out T current);

  bool TrySelectNext(out T current);

  bool TryGetPrev(out T prevItem);

  bool TryGetNext(out T nextItem);

  MessageStack Messages { get; }
}
