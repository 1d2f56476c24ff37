using System;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Input;
using Rhino.Commands;
using Rhino.UI;
using RhinoWindows.Forms;
using RhinoWindows.Input;
using RhinoWindows.WindowsLocalization;
using Point = System.Drawing.Point;
using Rectangle = System.Drawing.Rectangle;

namespace RhinoWindows.ViewModels
{
  /// <summary>
  /// Base class for managing standalone ViewModels. ViewModel must have
  /// </summary>
  /// <example>
  /// public class MyViewModel : ViewModelBase
  /// {}
  /// 
  /// MyViewModel vm = new MyViewModel();
  /// vm.ShowDialog("MyViewModelWindow"); // vm.Window will be a MyViewModelWindow
  /// </example>
  public abstract class ViewModelBase : NotificationObject
  {
    private Window m_window;

    /// <summary>
    /// Initialize the base Window ViewModel
    /// Don't use this unless you can't inherit.
    /// </summary>
    protected ViewModelBase()
    {
      OK = new DelegateCommand(OkButtonClicked);
      Cancel = new DelegateCommand(CancelButtonClicked);
      Help = new DelegateCommand(HelpButtonClicked);
    }

    /// <summary>
    /// Call this method when the user clicks OK to let ViewModel determine if
    /// the input is OK.
    /// </summary>
    public virtual bool OkToClose(object parent)
    {
      return true;
    }

    /// <summary>
    /// Ties the logic of this view model class to a window instance.
    /// </summary>
    public void ConnectToWindow(Window window, Window owner)
    {
      if (window == null)
        throw new ArgumentNullException("window", "You must provide a window to connect to");

      // do it now, because we know it has a content control
      // (and the window in WindowSourceInitialized will not)
      window.LocalizeContentControl(String.Empty);

      // Position is restored once a native handle exists and saved while closing, so every
      // connected window remembers its placement per window type.
      window.SourceInitialized += windowSourceInitialized;
      window.Closing += WindowClosing;

      m_window = window;
      // Window here reads the virtual property, which an override may make return something other
      // than the window just stored.
      Window.DataContext = this;

      if (owner == null)
        window.MakeRhinoMainWindowTheOwner();
      else
        window.Owner = owner;
    }

    void WindowClosing(object sender, CancelEventArgs e)
    {
      Window window = sender as Window;
      if (window != null)
        window.SavePosition();
    }

    void windowSourceInitialized(object sender, EventArgs e)
    {
      Window window = sender as Window;
      if(window != null)
        window.RestorePosition();
    }

    /// <summary>
    /// Looks for a Window in the ViewModel's assembly whose name matches.
    /// If a window is found, the ViewModel is tied to the window by
    /// setting the DataContext property on the Window to this ViewModel
    /// instance.
    /// </summary>
    /// <param name="windowClassName">Class name of the window you want to bind to. Exclude the Namespace.</param>
    /// <param name="owner">The instance of the Window that should become the parent of the
    /// Window instance we will instantiate</param>
    public Window CreateWindowAndAttach(string windowClassName, Window owner)
    {
      // Only exported (public) types of the view model's assembly are searched,
      // case-insensitively. The first name match wins even if it is in another namespace.
      Type path = GetType().Assembly.GetExportedTypes().FirstOrDefault(t => t.Name.Equals(windowClassName, StringComparison.OrdinalIgnoreCase));
      if (path == null)
        throw new Exception("Unable to find class with name " + windowClassName);

      // A matched type that is not a Window becomes null here, and ConnectToWindow then throws
      // ArgumentNullException.
      Window mywindow = Activator.CreateInstance(path) as Window;
      ConnectToWindow(mywindow, owner);
      return mywindow;
    }

    /// <summary>
    /// Looks for a Window in the ViewModel's assembly whose name matches.
    /// If a window is found, the ViewModel is tied to the window by
    /// setting the DataContext property on the Window to this ViewModel
    /// instance.
    /// </summary>
    /// <param name="windowClassName">Class name of the window you want to bind to. Exclude the Namespace.</param>
    public Window CreateWindowAndAttach(string windowClassName)
    {
       return CreateWindowAndAttach(windowClassName, null);
    }

    /// <summary>
    /// Shows a dialog (blocking) using the ViewModel. Windows only.
    /// </summary>
    public Result ShowDialog(string windowClassName)
    {
      CreateWindowAndAttach(windowClassName);
      Window.ShowDialog();
      return CommandResult;
    }

    /// <summary>
    /// Shows a dialog (blocking) using the Window. Windows only.
    /// </summary>
    public Result ShowDialog(string windowClassName, System.Windows.Window owner)
    {
      CreateWindowAndAttach(windowClassName, owner);
      Window.ShowDialog();
      return CommandResult;
    }

    /// <summary>
    /// Evaluates the input state and closes the Window.
    /// </summary>
    public virtual void OkButtonClicked()
    {
      if (Window == null)
        return;

      // No matter what, we need to reset this value from a previous instance
      // Just as VS does.
      Window.DialogResult = null;
      if (OkToClose(Window) == false)
        return;
      // Only close if still visible. The call to ok-to-close could have put up a
      // MessageBox and the user could have already closed it him-/herself.
      if (Window.IsVisible)
      {
        Window.DialogResult = true;
        Window.Close();
      }
    }

    /// <summary>
    /// Resets the user input and closes the Window.
    /// </summary>
    public virtual void CancelButtonClicked()
    {
      if (Window == null)
        return;

      try
      {
        // Throws InvalidOperationException if the window is not visible yet.
        Window.DialogResult = false;
      }
      catch
      {
      }
      finally
      {
        Window.Close();
      }
    }

    /// <summary>
    /// Launches Rhino's Help system.
    /// </summary>
    public virtual void HelpButtonClicked()
    {
      Dialogs.ShowMessage(Rhino.UI.Localization.LocalizeString("Help not specified for this item yet", 5), Rhino.UI.Localization.LocalizeString("Help Button", 6));
    }

    /// <summary>
    /// Returns the concrete WPF window.
    /// </summary>
    public virtual Window Window
    {
      get { return m_window; }
    }

    /// <summary>
    /// Indicates the OK button was clicked.
    /// </summary>
    public ICommand OK
    {
      get;
      private set;
    }

    /// <summary>
    /// Indicates the Cancel button was clicked.
    /// </summary>
    public ICommand Cancel
    {
      get;
      private set;
    }

    /// <summary>
    /// Indicates the Help button was clicked.
    /// </summary>
    public ICommand Help
    {
      get;
      private set;
    }

    /// <summary>
    /// Determines if the code is Running in the Visual Studio/Blend IDE designer or
    /// at run-time from the .exe.
    /// </summary>
    public bool InDesignMode
    {
      get
      {
        // A new DependencyObject is used because the design-mode flag is inherited, so its default
        // value reflects the designer state.
        return DesignerProperties.GetIsInDesignMode(new DependencyObject());
      }
    }

    /// <summary>
    /// Indicates that the user has presse Ok button or close the dialog with red button.
    /// Indicates that the user has press Cancel or close the dialog with red button.
    /// </summary>
    public Result CommandResult
    {
      get
      {
        if (Window == null)
          return Result.Failure;
        // Closing the window any way other than OK leaves DialogResult false or null, and both map
        // to Cancel.
        return Window.DialogResult == true ? Result.Success : Result.Cancel;
      }
    }
  }
}
