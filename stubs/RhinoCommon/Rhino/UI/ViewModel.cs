// Stand-in for the host SDK: Rhino.UI.ViewModel, the base of the view models that Eto controls bind to.
using System.ComponentModel;

namespace Rhino.UI
{
  public abstract class ViewModel : INotifyPropertyChanged
  {
    public event PropertyChangedEventHandler PropertyChanged;

    /// <summary>Sets the field and raises PropertyChanged; false when the value is unchanged.</summary>
    protected bool SetProperty<T>(T value, ref T field, [System.Runtime.CompilerServices.CallerMemberName] string propertyName = null)
    {
      if (System.Collections.Generic.EqualityComparer<T>.Default.Equals(field, value))
        return false;
      field = value;
      PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
      return true;
    }
  }
}
