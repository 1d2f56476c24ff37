using System.ComponentModel;

using Eto;
using Eto.Forms;
using Eto.Drawing;

using Rhino;
using Rhino.FileIO;
using Rhino.UI.Controls;
using RhinoGreet.Controls;

namespace RhinoGreet.Pages
{
// Keeping a similar appearance in all the Greeting Pages.

abstract class Page : BaseDrawable, INotifyPropertyChanged
{
  #region main
  //-------------------------- Fields --------------------------

  protected bool m_canMoveWindow; // CanMoveWindow

  //---------------------------- Bindings --------------------------

  public BindableBinding<Page, bool> CanMoveWindowBinding => new BindableBinding<Page, bool>(this, Binding.Property<bool>("CanMoveWindow"));
  /// <summary>
  /// The change event is raised only when the value actually differs, so equal assignments do not
  /// trigger the bound controls.
  /// </summary>
  public bool CanMoveWindow { get { return m_canMoveWindow; } set { if (m_canMoveWindow != value) { m_canMoveWindow = value; OnPropertyChanged(); } } }

  #endregion

  #region methods
  //---------------------------- Static --------------------------

  protected static Panel NewPanel(Padding padding, int height, Control c) { var p = NewPanel(padding, c); p.Height = height; return p; }
  protected static Panel NewPanel(Padding padding, Control c) { return new Panel() { Padding = padding, Content = c }; }

  //---------------------------- Ctor --------------------------

  /// <summary>
  /// Keeping a similar appearance in all the Greeting Pages.
  /// </summary>
  protected Page()
  {

  }
  #endregion
}
}
