using System;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Automation.Provider;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Media;
using Rhino;
using Rhino.PlugIns;
using Rhino.Runtime;
using Color = System.Drawing.Color;
using RhinoWindows.Forms;

namespace RhinoWindows
{
  /// <summary>
  /// Extensions to the Window class.
  /// </summary>
  public static class Extensions
  {
    /// <summary>
    /// Set the owner window handle of <paramref name="window"/> to the Rhino
    /// window's handle.
    /// </summary>
    public static WindowInteropHelper MakeRhinoMainWindowTheOwner(this Window window)
    {
      // The helper is returned so the caller can read the handle or change the owner again later.
      return new WindowInteropHelper(window) { Owner = RhinoApp.MainWindowHandle() };
    }

    /// <summary>
    /// Determine whether <paramref name="window"/> was opened as a dialog (ShowDialog).
    /// </summary>
    public static bool IsModal(this Window window)
    {
      // This reads a private WPF field by reflection. If a framework build renames the field, the
      // lookup fails and an ApplicationException is thrown instead of a wrong answer being
      // returned.
      const string managed_name = "_showingAsDialog";
      FieldInfo field = typeof(Window).GetField(managed_name, BindingFlags.NonPublic | BindingFlags.Instance);
      if (field == null)
        throw new ApplicationException("IsModal is unable to access field");
      return (bool)field.GetValue(window);
    }

    public static void SetIsModal(this Window window, bool modal)
    {
      const string managed_name = "_showingAsDialog";
      FieldInfo field = typeof(Window).GetField(managed_name, BindingFlags.NonPublic | BindingFlags.Instance);
      if (field == null)
        throw new ApplicationException("SetIsModal is unable to access field");
      // Writing the private flag changes what WPF believes about how the window was shown. This
      // affects DialogResult handling, which only works on windows shown as dialogs.
      field.SetValue(window, modal);
    }

    /// <summary>
    /// <para>Invokes the delegate pickFunction in a modal way. Use this method instead of blindly
    /// using manipulating the window's visibility, which may and will cause undesired side
    /// effects.</para>
    /// </summary>
    /// <param name="window">The window that should be "hidden".</param>
    /// <param name="pickFunction">The delegate to be invoked while the window is hidden.</param>
    /// <exception cref="ArgumentNullException">Thrown when named argument
    /// <paramref name="pickFunction"/> is <c>null</c>.</exception>
    public static void PushPickButton(this Window window, EventHandler<EventArgs> pickFunction)
    {
      if (pickFunction == null)
        throw new ArgumentNullException("pickFunction");
      System.Windows.Forms.IWin32Window win32Window = WindowsInterop.ObjectAsIWin32Window(window);
      if (win32Window == null) return;
      IntPtr hWnd = win32Window.Handle;
      if (IntPtr.Zero == hWnd) return;

      // A modal window is hidden by native code, which returns a token that restores it. A
      // modeless window is simply hidden and shown again.
      if (window.IsModal())
      {
        IntPtr ptr = UnsafeNativeMethods.RHC_PushPickButtonHide(hWnd);
        // A zero token means the window was not hidden, so the pick function is not run at all.
        if (ptr == IntPtr.Zero) return;

        try
        {
          RhinoApp.Wait();
          RhinoApp.SetFocusToMainWindow();
          pickFunction(window, EventArgs.Empty);
        }
        catch (Exception ex)
        {
          // Exceptions are reported rather than rethrown, so the window is always shown again
          // after a failing pick.
          Rhino.Runtime.HostUtils.ExceptionReport(ex);
        }

        UnsafeNativeMethods.RHC_PushPickButtonShow(ptr);
      }
      else
      {
        // On the modeless path an exception from pickFunction propagates and leaves the window
        // hidden.
        window.Hide();

        // Pending work is processed and focus is moved to the main window before picking, so input
        // goes to the viewports.
        RhinoApp.Wait();
        RhinoApp.SetFocusToMainWindow();
        pickFunction(window, EventArgs.Empty);

        window.Show();
      }
    }

    static PersistentSettings SettingsChildFromWindowType(Type type)
    {
      PlugIn plugin = PlugIn.Find(type.Assembly);
      if (plugin == null)
        return null; // ERROR
      // The layout is window-positions, then the full type name, under the plug-in's window
      // settings. Windows from an assembly that is not a plug-in get no settings, and both levels
      // are hidden from the settings UI.
      PersistentSettings persistentSettings = plugin.WindowPositionSettings.AddChild("window-positions");
      if (persistentSettings == null)
        return null; // ERROR
      persistentSettings.HiddenFromUserInterface = true;
      PersistentSettings windowType = persistentSettings.AddChild(type.FullName);
      if (windowType != null)
        windowType.HiddenFromUserInterface = true;
      return windowType;
    }

    /// <summary>
    /// Saves a window’s position to persistent settings.
    /// </summary>
    /// <param name="window">Window whose position to save.</param>
    public static void SavePosition(this Window window)
    {
      PersistentSettings persistentSettings = SettingsChildFromWindowType(window.GetType());
      if (persistentSettings == null)
        return; // ERROR

      // RestoreBounds is saved instead of the current bounds, so a maximised or minimised window
      // stores its normal size. The fractional device-independent units are truncated to integers.
      var bounds = window.RestoreBounds;
      // The font is saved alongside the bounds because RestorePosition rejects the bounds when the
      // font differs.
      persistentSettings.SetString("FontFamily", window.FontFamily.Source);
      persistentSettings.SetDouble("FontSize", window.FontSize);
      persistentSettings.SetRectangle("RestoreBounds", Rectangle.FromLTRB((Int32)bounds.Left, (int)bounds.Top, (int)bounds.Right, (int)bounds.Bottom));
    }

    /// <summary>
    /// Ensures a System.Drawing Rectangle fits within the nearest screen.
    /// </summary>
    /// <param name="rectangle">The Rectangle to adjust.</param>
    /// <returns>Rectangle which now fits within a nearest screens bounds.</returns>
    private static Rectangle ForceToNearestScreen(Rectangle rectangle)
    {
      var result = new Rectangle(rectangle.Location, rectangle.Size);
      var screenBounds = System.Windows.Forms.Screen.GetBounds(rectangle);
      // The rectangle is pushed right-then-down first and left-then-up last, so a rectangle larger
      // than the screen ends up aligned to the screen's top-left corner.
      if(result.Right > screenBounds.Right)
        result.Offset(screenBounds.Right - result.Right, 0);
      if (result.Bottom > screenBounds.Bottom)
        result.Offset(0, screenBounds.Bottom - result.Bottom);
      if (result.Left < screenBounds.Left)
        result.Offset(screenBounds.Left - result.Left, 0);
      if (result.Top < screenBounds.Top)
        result.Offset(0, screenBounds.Top - result.Top);
      return result;
    }

    /// <summary>
    /// Restores a window’s position from persistent settings. The window is moved and resized
    /// to match the saved setting.
    /// </summary>
    /// <param name="window">Window whose position to restore.</param>
    /// <returns>
    /// true if the window has actually been moved or resized, otherwise false. The window is
    /// only moved or resized when <paramref name="window"/> uses the same font as it
    /// did during saving (<see cref="SavePosition"/>) and the saved bounds are visible to
    /// any of the displays, so the window hopefully won’t be hidden by just restoring its
    /// position.
    /// </returns>
    /// <seealso cref="SavePosition"/>
    public static bool RestorePosition(this Window window)
    {
      PersistentSettings persistentSettings = SettingsChildFromWindowType(window.GetType());
      if (persistentSettings == null)
        return false; // ERROR

      string fontFamily;
      if (!persistentSettings.TryGetString("FontFamily", out fontFamily))
        return false;

      double fontSize;
      if (!persistentSettings.TryGetDouble("FontSize", out fontSize))
        return false;

      Rectangle restoreBounds;
      // Missing or empty bounds cancel the restore, so the window keeps its default placement.
      if (!persistentSettings.TryGetRectangle("RestoreBounds", out restoreBounds) || restoreBounds.IsEmpty)
        return false;

      if (fontFamily != window.FontFamily.Source || fontSize != window.FontSize || restoreBounds.IsEmpty)
        return false; // we can't use it then

      // The screen bounds are grown by one pixel on every side, so a rectangle that exactly fills
      // the screen still passes the Contains test.
      Rectangle boundsFordisplay = System.Windows.Forms.Screen.GetBounds(restoreBounds);
      boundsFordisplay.Inflate(1, 1);
      // The shifted rectangle is tested against the original screen. Only a rectangle that was
      // larger than that screen fails the test.
      restoreBounds = ForceToNearestScreen(restoreBounds);
      if (!boundsFordisplay.Contains(restoreBounds))
        return false;

      var bounds = new System.Windows.Rect(restoreBounds.Left, restoreBounds.Top, restoreBounds.Width, restoreBounds.Height);
      var winBounds = window.RestoreBounds;
      // The startup location is set to Manual first; otherwise WPF would override the Top and Left
      // values set next.
      window.WindowStartupLocation = WindowStartupLocation.Manual;
      window.Top = bounds.Top;
      window.Left = bounds.Left;
      // Size is applied only to resizable windows, so fixed-size dialogs keep their own layout
      // size.
      if (window.ResizeMode == ResizeMode.CanResize || window.ResizeMode == ResizeMode.CanResizeWithGrip)
      {
        window.Width = bounds.Width;
        window.Height = bounds.Height;
      }
      // The result compares RestoreBounds before and after, so restoring identical bounds reports
      // false.
      return window.RestoreBounds != winBounds;
    }

    /// <summary>
    /// Shows a dialog which is semi-modal to a parent. The parent will be disabled, but this
    /// window will not block the Rhino user interface.
    /// </summary>
    /// <param name="window">The dialog that will be shown.</param>
    /// <param name="parent">
    /// Owner of the dialog. If owner is <c>null</c> the dialog’s parent will be Rhinoceros.
    /// </param>
    /// <returns>
    /// Same return value as <see cref="Window.ShowDialog"/>:
    /// "A nullable value of type Boolean that specifies whether the activity was accepted
    /// (true) or canceled (false). The return value is the value of the DialogResult
    /// property before a window closes.
    /// </returns>
    public static bool? ShowSemiModal(this Window window, object parent)
    {
      if (window == null)
        throw new ArgumentNullException("window");

      var helper = new ShowSemiModalHelperWindow(window);
      // Each call adds new handlers, so showing the same window semi-modally twice attaches them
      // twice.
      window.ContentRendered += (Object sender, EventArgs args) => RhinoWindows.Runtime.SemiModalHelper.SetHandle(sender);
      window.Closed += (Object sender, EventArgs args) => RhinoWindows.Runtime.SemiModalHelper.Done(sender);
      return helper.DoModal(parent);
    }

    class ShowSemiModalHelperWindow : RhinoWindows.Runtime.SemiModalHelper
    {
      readonly Window m_window;
      readonly Button m_default_button;
      readonly Button m_cancel_button;
      System.Windows.Forms.IWin32Window m_win32_window;

      public ShowSemiModalHelperWindow(Window window)
        : base(window)
      {
        m_window = window;
        FindDefaultAndCancelButtons(window, ref m_default_button, ref m_cancel_button);
      }

      public override System.Windows.Forms.IWin32Window Win32Window
      {
        get
        {
          if (m_win32_window != null)
            return m_win32_window;
          // The wrapper is computed lazily and cached. A null result is not cached, so the lookup
          // is retried on the next read.
          m_win32_window = (m_window==null) ? null : WindowsInterop.ObjectAsIWin32Window(m_window);
          return m_win32_window;
        }
      }

      public override bool? ShowDialog(object parent)
      {
        ConnectToWindow(parent);
        return m_window.ShowDialog();
      }

      public override void OnCancel()
      {
        OnOkCancel(m_cancel_button, false);
      }

      public override void OnOk()
      {
        OnOkCancel(m_default_button, true);
      }

      public override bool IsVisible { get { return m_window.Visibility == Visibility.Visible; } }

      private void ConnectToWindow(object parent)
      {
        Window owner = parent as Window;
        if (null == owner)
          m_window.MakeRhinoMainWindowTheOwner();
        else
          m_window.Owner = owner;
      }

      private void OnOkCancel(Button button, bool? dialogResult)
      {
        // A real button is invoked through automation so that its own click logic, including any
        // validation, runs. Setting DialogResult directly is only the fallback when no such button
        // was found.
        if (PressButton(button))
          return;

        m_window.DialogResult = dialogResult;
        m_window.Close();
      }

      private static bool PressButton(Button button)
      {
        if (null == button)
          return false;
        var peer = new ButtonAutomationPeer(button);
        var provider = peer.GetPattern(PatternInterface.Invoke) as IInvokeProvider;
        if (null != provider)
          provider.Invoke();
        return (null != provider);
      }

      private static void FindDefaultAndCancelButtons(UIElement element, ref Button defaultButton, ref Button cancelButton)
      {
        if (null == element)
          return;
        // The search stops as soon as both buttons are found, so the first match in tree order
        // wins.
        if (defaultButton != null && cancelButton != null)
          return;

        var button = element as Button;
        if (null != button)
        {
          if (null == defaultButton)
          {
            if (button.IsDefault || button.IsDefaulted)
              defaultButton = button;
          }
          if (null == cancelButton && button.IsCancel)
            cancelButton = button;
        }
        else if (element is Panel)
        {
          // The search walks the logical content model (panels, decorators, content and items)
          // rather than the visual tree. Buttons that exist only in templates are never found.
          foreach (UIElement child in ((Panel)element).Children)
            FindDefaultAndCancelButtons(child, ref defaultButton, ref cancelButton);
        }
        else if (element is Decorator)
          FindDefaultAndCancelButtons(((Decorator)element).Child, ref defaultButton, ref cancelButton);
        else if (element is ContentControl)
          FindDefaultAndCancelButtons(((ContentControl)element).Content as UIElement, ref defaultButton, ref cancelButton);
        else if (element is ItemsControl)
        {
          if (element is HeaderedItemsControl)
            FindDefaultAndCancelButtons(((HeaderedItemsControl)element).Header as UIElement, ref defaultButton, ref cancelButton);
          if (element is ListView)
            FindDefaultAndCancelButtonsInViewBase(((ListView)element).View, ref defaultButton, ref cancelButton);

          foreach (object item in (System.Collections.IEnumerable)((ItemsControl)element).Items)
            FindDefaultAndCancelButtons(item as UIElement, ref defaultButton, ref cancelButton);
        }
      }

      private static void FindDefaultAndCancelButtonsInViewBase(ViewBase view, ref Button defaultButton, ref Button cancelButton)
      {
        if (view == null)
          return;

        if (defaultButton != null && cancelButton != null)
          return;

        GridView gridView = view as GridView;
        if (null == gridView)
          return;

        foreach (GridViewColumn column in gridView.Columns)
        {
          if (null != column)
            FindDefaultAndCancelButtons(column.Header as UIElement, ref defaultButton, ref cancelButton);
        }
      }
    }
  }
}
