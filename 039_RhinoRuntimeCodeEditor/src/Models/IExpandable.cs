/*
 * Items that may carry a message and report whether they can expand and are expanded.
 * IExpandStates looks up an item's expanded flag through a Try-style call.
 */
using System.ComponentModel;

namespace Rhino.Runtime.Code.Editor.Models;

public interface IExpandStates<TItem> where TItem: IExpandable
{
   bool TryGetExpanded(TItem item, out bool expanded);    
}
    
public interface IExpandable : IBinder
{
   bool HasMessage { get; }
   Message Message { get; }
      
   public bool IsExpandable { get; }
   public bool Expanded { get; }
}
