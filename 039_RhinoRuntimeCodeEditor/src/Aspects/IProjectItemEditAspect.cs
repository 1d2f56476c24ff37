/*
 * Base contract for project item editors: a message tip, its message stack, and a read-only title.
 */
using Rhino.Runtime.Code.Editor.Models;

namespace Rhino.Runtime.Code.Editor.Aspects
{
  public interface IProjectItemEditAspect : IAspectWithPrefs
  {
    IMessageTipAspect Tip { get; }
    Models.MessageStack Messages { get; }
    string Title { get; }
  }
}
