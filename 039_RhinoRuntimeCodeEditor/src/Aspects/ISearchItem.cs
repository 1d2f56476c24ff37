/*
 * Declares an expandable search result entry that can be selected.
 */
namespace Rhino.Runtime.Code.Editor.Aspects;

using INotify = System.ComponentModel.INotifyPropertyChanged;
using Rhino.Runtime.Code.Editor.Models;

public interface ISearchItem : IExpandable
{
  bool IsSelected { get; set; }
}
