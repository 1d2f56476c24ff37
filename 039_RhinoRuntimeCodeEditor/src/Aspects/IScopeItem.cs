/*
 * Declares an expandable, debuggable scope item of an execution frame, tagged with its scope kind
 * and inspectability.
 */
namespace Rhino.Runtime.Code.Editor.Aspects;

using INotify = System.ComponentModel.INotifyPropertyChanged;
using Rhino.Runtime.Code.Editor.Models;

public interface IScopeItem : IExecFrameItem,
                              IExpandable,
                              IDebugItem
{
  ScopeItemKind ScopeKind { get; }

  bool CanInspect { get; }
}
