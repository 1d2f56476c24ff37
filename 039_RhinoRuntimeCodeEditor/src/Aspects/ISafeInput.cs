/*
 * Declares a bound input holding a typed value alongside a status result, message tip and message
 * stack.
 */
namespace Rhino.Runtime.Code.Editor.Aspects;

using INotify = System.ComponentModel.INotifyPropertyChanged;
using Rhino.Runtime.Code.Editor.Models;

public interface ISafeInput<T> : IBinder
{
  IMessageTipAspect Tip { get; }

  Result Status { get; }

  T Value { get; set; }

  MessageStack Messages { get; }
}
