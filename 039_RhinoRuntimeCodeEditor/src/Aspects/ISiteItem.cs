/*
 * Adds a flag telling whether the item is a Git repository.
 */
namespace Rhino.Runtime.Code.Editor.Aspects;

using INotify = System.ComponentModel.INotifyPropertyChanged;
using Rhino.Runtime.Code.Editor.Models;

public interface ISiteItem : ILibraryItem
{
  bool IsGitRepository { get; }
}
