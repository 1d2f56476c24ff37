// Stand-in for the host SDK: Rhino.UI.ViewModel, the base of the view models that Eto controls bind to.
using System.ComponentModel;

namespace Rhino.UI
{
  public abstract class ViewModel : INotifyPropertyChanged
  {
    public event PropertyChangedEventHandler PropertyChanged;
  }
}
