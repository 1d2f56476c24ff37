using System;
using System.ComponentModel;

using Eto.Drawing;
using Eto.Forms;

using RhinoGreet.Layers;
using RhinoGreet.Pages;

namespace RhinoGreet
{
  /// <summary>
  /// The greet dialog that RhinoGreetSkin shows (missing from the first commit, written from its callers):
  /// the home page over the model given as DataContext. Command keys go to the model, and the dialog
  /// closes once the model stops greeting; closing it asks the model to end the greeting.
  /// </summary>
  class RhinoGreet : Dialog
  {
    readonly PageHome m_home = new PageHome();
    bool m_closing;

    public RhinoGreet()
    {
      ClientSize = new Size(Ruler.FormDefaultWidth, Ruler.FormDefaultHeight);
      Resizable = false;
      Content = m_home;
    }

    RhinoGreetModel Model => DataContext as RhinoGreetModel;

    public DialogResult ShowChildDialog(CommonDialog dialog) => dialog.ShowDialog(this);

    public void ShowChildDialog(Dialog dialog) => dialog.ShowModal(this);

    protected override void OnDataContextChanged(EventArgs e)
    {
      base.OnDataContextChanged(e);
      if (Model == null)
        return;
      Model.PropertyChanged += OnModelChanged;
      // The page is themed once it has its model to show.
      m_home.Theme ??= new Layers.Theme();
    }

    protected override void OnKeyDown(KeyEventArgs e)
    {
      base.OnKeyDown(e);
      if (!e.Handled && Model != null)
        e.Handled = Model.HandleCommandKey(e.KeyData, this);
    }

    protected override void OnClosing(CancelEventArgs e)
    {
      base.OnClosing(e);
      if (m_closing || Model == null || !Model.IsGreeting)
        return;
      // Closed by the user: the model decides whether the greeting may end now.
      m_closing = true;
      Model.CloseGreeting();
      if (Model.IsGreeting)
      {
        e.Cancel = true;
        m_closing = false;
      }
    }

    protected override void OnClosed(EventArgs e)
    {
      if (Model != null)
        Model.PropertyChanged -= OnModelChanged;
      base.OnClosed(e);
    }

    void OnModelChanged(object sender, PropertyChangedEventArgs e)
    {
      if (e.PropertyName == nameof(RhinoGreetModel.IsGreeting) && !Model.IsGreeting && !m_closing)
      {
        m_closing = true;
        Close();
      }
    }
  }
}
