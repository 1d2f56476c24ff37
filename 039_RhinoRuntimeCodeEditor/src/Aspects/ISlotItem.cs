/*
 * Declares a scope item bound to an execution slot, with a switch to show slot types.
 */
namespace Rhino.Runtime.Code.Editor.Aspects;

using INotify = System.ComponentModel.INotifyPropertyChanged;
using Rhino.Runtime.Code.Editor.Models;
using Rhino.Runtime.Code.Execution;

public interface ISlotItem : IScopeItem,
                             IExecExprItem
{
  ExecSlot Slot { get; }

  bool ShowSlotTypes { get; set; }
}
