namespace Rhino.Runtime.Code.Editor;

/// <summary>
/// An object whose property changes can be bound to.
/// </summary>
public interface INotifier : System.ComponentModel.INotifyPropertyChanged
{
}
