/*
 * Prepares WinForms forms and controls to run inside the host: it applies the host font, attaches
 * localization on Load, stores each form's position and size in the owning plug-in's settings,
 * hands a dialog back to the main window while a point is picked, and shows forms semi-modally.
 * InitializeForm attaches three handlers, and its Load handler reads the values that its
 * FormClosing handler wrote. Both use a settings node named after the form's type. That node is
 * found through the plug-in whose assembly defines the form's type. Forms from an assembly with no
 * plug-in therefore get no stored position.
 */
namespace RhinoWindows.Forms;

using System;
using System.Drawing;
using System.Windows.Forms;
using Rhino;
using Rhino.Input.Custom;
using Rhino.PlugIns;
using Rhino.Runtime;
using Rhino.Runtime.InteropWrappers;
using RhinoWindows.Runtime;
using RhinoWindows.WindowsLocalization;

public static class FormUtilities
{
  public static string ApplicationName
  {
    get
    {
      // The StringHolder wraps a native string buffer that the native call fills; the using block
      // disposes it after the text has been copied out by ToString.
      using (var sh = new StringHolder())
      {
        UnsafeNativeMethods.RHC_RhGetApplicationName(sh.NonConstPointer());
        return sh.ToString();
      }
    }
    set
    {
      UnsafeNativeMethods.RHC_RhSetApplicationName(value);
    }
  }

  public static void Initialize(Form form)
  {
    try
    {
      // The font is replaced only when the host's normal font exists; an exception while reading
      // or assigning it falls back to the system message box font.
      if (form != null && Rhino.UI.Fonts.NormalFont != null)
        form.Font = Rhino.UI.Fonts.NormalFont;
    }
    catch
    {
      form.Font = SystemFonts.MessageBoxFont;
    }
  }

  public static void InitializeUserControl(Control control)
  {
    try
    {
      if (control != null && Rhino.UI.Fonts.NormalFont != null)
        control.Font = Rhino.UI.Fonts.NormalFont;
    }
    catch
    {
      control.Font = SystemFonts.MessageBoxFont;
    }
  }

  public static void SetCursor(this GetPoint getPoint, Cursor cursor)
  {
    // A null cursor is passed to the native side as a zero handle.
    var hcursor = cursor == null ? (IntPtr)0 : cursor.Handle;
    UnsafeNativeMethods.CRhinoGetPoint_SetGetPointCursor(Rhino.Runtime.Interop.NativeNonConstPointer(getPoint), hcursor);
  }

  /// <summary>
  /// Hides the form, gives focus to the main window and runs pickFunction so the user can pick in
  /// the viewports, then shows the form again; a null form, a null callback or a zero window handle
  /// does nothing.
  /// </summary>
  public static void PushPickButton(this Form form, EventHandler<EventArgs> pickFunction)
  {
    if (form == null || pickFunction == null)
      return;

    var hwnd = form.Handle;
    if (IntPtr.Zero == hwnd)
      return;

    if (form.Modal)
    {
      // For a modal dialog the native side hides it and returns a context that is needed to show
      // it again; a zero context means nothing was hidden, so the pick is not run.
      var context = UnsafeNativeMethods.RHC_PushPickButtonHide(hwnd);
      if (context == IntPtr.Zero)
        return;
      try
      {
        RhinoApp.Wait();
        RhinoApp.SetFocusToMainWindow();
        pickFunction(form, EventArgs.Empty);
      }
      catch (Exception ex)
      {
        // Exceptions from the pick callback are reported rather than rethrown, so the dialog is
        // always shown again below.
        HostUtils.ExceptionReport(ex);
      }
      UnsafeNativeMethods.RHC_PushPickButtonShow(context);
    }
    else
    {
      // A modeless form is hidden and restored by toggling Visible directly.
      form.Visible = false;
      RhinoApp.Wait();
      RhinoApp.SetFocusToMainWindow();
      pickFunction(form, EventArgs.Empty);
      form.Visible = true;
    }
  }

  public static DialogResult ShowSemiModal(this Form form, object parent)
  {
    if (form == null)
      throw new ArgumentNullException(nameof(form));

    var frmHelper = new SemiModalFormHelper(form);
    // Load registers the form's handle with SemiModalHelper and HandleDestroyed releases it; the
    // returned value is the DialogResult captured by the helper.
    form.Load += (sender, args) => SemiModalHelper.SetHandle(sender);
    form.HandleDestroyed += (sender, args) => SemiModalHelper.Done(sender);
    frmHelper.ShowDialog(parent);
    return frmHelper.Result;
  }


  public static void InitializeUserControl(UserControl control)
  {
    InitializeUserControl(control, true);
  }

  public static void InitializeUserControl(UserControl control, bool localize)
  {
    if (localize)
    {
      control.Load += (sender, e) =>
      {
        control.LocalizeControl();
      };
    }
  }

  public static void InitializeForm(Form form)
  {
    InitializeForm(form, true);
  }

  public static void InitializeForm(Form form, bool localize)
  {
    // Outside the host no handlers are attached at all.
    if (!HostUtils.RunningInRhino)
      return;

    // Load event is called before the first time the form is shown
    form.Load += (s, e) =>
    {
      var f = s as Form;
      if (f != null)
      {
        if (localize)
        {
          f.LocalizeForm();
        }

        var app_settings = GetSettings(f, false);
        if (app_settings != null)
        {
          app_settings.HiddenFromUserInterface = true;

          // Load the location and size of the form
          var location = app_settings.GetPoint("Location", f.Location);
          // Only sizable forms restore size and position; for other border styles the saved
          // location is read but never applied.
          if (f.FormBorderStyle == FormBorderStyle.Sizable || f.FormBorderStyle == FormBorderStyle.SizableToolWindow)
          {
            var width = app_settings.GetInteger("Width", f.Width);
            var height = app_settings.GetInteger("Height", f.Height);
            // Example: saved 400x300, designed 300x200, same font name and height as at the last
            // close, so the form opens at 400x300. If the font height changed from 13 to 16, the
            // designed size is kept.
            if (width > 20 && height > 20 && (width != f.Width || height != f.Height))
            {
              // Form size is different than last time. Only restore the size
              // if the last font size is the same as the current font.
              string font_name;
              int font_height;
              if (app_settings.TryGetString("FontName", out font_name) &&
                app_settings.TryGetInteger("FontHeight", out font_height))
              {
                if (f.Font.Name.Equals(font_name, StringComparison.Ordinal) && f.Font.Height == font_height)
                {
                  f.Width = width;
                  f.Height = height;
                }
              }
            }

            // Only restore the form position if the "work area" where the form
            // is going to be located contains the entire form rectangle
            var proposedRect = new Rectangle(location.X, location.Y, width, height);
            if (Screen.FromRectangle(proposedRect).WorkingArea.Contains(proposedRect))
            {
              f.StartPosition = FormStartPosition.Manual;
              f.Location = proposedRect.Location;
            }
            else if (f.StartPosition == FormStartPosition.Manual)
            {
              f.StartPosition = FormStartPosition.WindowsDefaultLocation;
            }
          }
        }
      }
    };

    // FormClosing event is called before the form is closed
    form.FormClosing += (s, e) =>
    {
      var f = s as Form;
      if (f != null)
      {
        // Closing passes true so the first close creates the node, while Load passes false so
        // opening a form never creates one.
        var app_settings = GetSettings(f, true);
        if (app_settings != null)
        {
          // Save the form location and size and font size
          app_settings.SetPoint("Location", f.Location);
          if (f.FormBorderStyle == FormBorderStyle.Sizable || f.FormBorderStyle == FormBorderStyle.SizableToolWindow)
          {
            app_settings.SetInteger("Width", f.Width);
            app_settings.SetInteger("Height", f.Height);
            // The font is saved with the size so that Load can tell whether the stored size still
            // fits the current font.
            app_settings.SetString("FontName", f.Font.Name);
            app_settings.SetInteger("FontHeight", f.Font.Height);

          }
        }
      }
    };

    form.Activated += (s, e) =>
    {
      var f = s as Form;
      if (f != null)
      {
        f.BringToFront();
      }
    };
  }

  static string SettingsNamePrefix(Form form)
  {
    // Only the short type name is used, so form classes with the same name in different namespaces
    // of one plug-in share a settings node.
    return form.GetType().Name;
  }

  static PersistentSettings GetSettings(Form f, bool createIfNotFound)
  {
    var main_settings = GetWindowPositionSettings(f);
    if (main_settings == null)
      return null;

    var position_settings = main_settings.AddChild("window-positions");
    if (position_settings == null)
      return null;

    position_settings.HiddenFromUserInterface = true;

    var prefix = SettingsNamePrefix(f);
    PersistentSettings rc;
    // The return value is ignored; rc stays null when no child exists for this form.
    position_settings.TryGetChild(prefix, out rc);

    if (rc == null && createIfNotFound)
    {
      rc = position_settings.AddChild(prefix);
    }

    if (rc != null)
    {
      rc.HiddenFromUserInterface = true;
    }
    return rc;
  }

  static PersistentSettings GetWindowPositionSettings(object o)
  {
    var plugIn = GetPlugIn(o);
    return plugIn is null ? null : plugIn.WindowPositionSettings;
  }

  static PlugIn GetPlugIn(object o)
  {
    // The plug-in is looked up from the assembly that defines the object's type.
    return PlugIn.Find(o.GetType().Assembly);
  }

  /// <summary>
  /// Adapts a WinForms Form to SemiModalHelper by showing it with ShowDialog and mapping the OK and
  /// cancel requests onto its buttons.
  /// </summary>
  class SemiModalFormHelper : SemiModalHelper
  {
    private readonly Form m_form;

    public SemiModalFormHelper(Form form)
      : base(form)
    {
      m_form = form;
      // Until ShowDialog returns, Result reports the form's current DialogResult.
      Result = form.DialogResult;
    }

    public DialogResult Result { get; private set; }

    public override bool? ShowDialog(object parent)
    {
      if (parent == null)
      {
        parent = RhinoWinApp.MainWindow;
      }

      var win32Window = WindowsInterop.ObjectAsIWin32Window(parent);
      Result = m_form.ShowDialog(win32Window);

      // Convert DialogResult to bool? as wpf does
      switch (Result)
      {
        case DialogResult.Cancel:
        case DialogResult.No:
          return false;
        case DialogResult.OK:
        case DialogResult.Retry:
        case DialogResult.Yes:
          return true;
        default:
          return null;
      }
    }

    public override void OnCancel()
    {
      // Clicking the form's CancelButton runs that button's own handlers; only a form without one
      // is closed directly with Cancel.
      if (m_form.CancelButton != null)
      {
        m_form.CancelButton.PerformClick();
        return;
      }

      m_form.DialogResult = DialogResult.Cancel;
      m_form.Close();
    }

    public override void OnOk()
    {
      // Clicking the form's AcceptButton runs that button's own handlers; only a form without one
      // is closed directly with OK.
      if (m_form.AcceptButton != null)
      {
        m_form.AcceptButton.PerformClick();
        return;
      }

      m_form.DialogResult = DialogResult.OK;
      m_form.Close();
    }

    public override bool IsVisible
    {
      get { return m_form.Visible; }
    }

    public override IWin32Window Win32Window
    {
      get { return m_form; }
    }
  }
}
