using System;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;

using Rhino;
using Rhino.Runtime;

using Rhino.UI;

using Application = System.Windows.Application;
using FontFamily = System.Windows.Media.FontFamily;
using FontStretch = System.Windows.FontStretch;
using FontStyle = System.Windows.FontStyle;
using FontWeight = System.Windows.FontWeight;
using Image = Eto.Drawing.Image;
using Window = Eto.Forms.Window;

namespace RhinoWindows.Runtime
{
  static class CallsFromCpp
  {
    [DllImport("kernel32.dll", CharSet = CharSet.Auto)]
    public static extern IntPtr GetModuleHandle(string lpModuleName);
    [DllImport("shell32", CharSet = CharSet.Unicode)]
    static extern IntPtr ExtractIconW(IntPtr hInst, string pszExeFileName, int nIconIndex);

    /// <summary>
    /// The key's open command is rewritten unless force is false, the stored Version is at least
    /// the running version, and the registered executable still exists. For example, with a stored
    /// version of 8.5, running 8.4 leaves the key alone while running 8.6 rewrites it. A null key
    /// does nothing.
    /// </summary>
    static void RegisterUrlHandler(Microsoft.Win32.RegistryKey key, bool force)
    {
      if (key == null)
        return;

      bool doit = true;
      var version = key.GetValue("Version") as string;
      if (!string.IsNullOrWhiteSpace(version) && !force)
      {
        var v = new Version(version);
        if (RhinoApp.Version <= v)
        {
          // default rhino:// handler is up to date or newer
          var cmd = key.OpenSubKey(@"shell\open\command");
          if (cmd != null)
          {
            string reg = cmd.GetValue(null) as string;
            if (!string.IsNullOrWhiteSpace(reg))
            {
              string filename = "";
              // Both branches split on double quotes and drop empty pieces, so
              // "\"C:\\R\\Rhino.exe\" \"%1\"" yields the executable path as its first piece, while
              // a command containing no quotes yields the whole string.
              if (reg.StartsWith("\""))
              {
                var parts = reg.Split("\"".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
                if (parts.Length > 0)
                  filename = parts[0];
              }
              else
              {
                var parts = reg.Split("\"".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
                if (parts.Length > 0)
                  filename = parts[0];
              }
              // Only an existing file keeps the current registration; any other result falls
              // through and overwrites it.
              if (System.IO.File.Exists(filename))
              {
                doit = false;
              }
            }
          }
        }
      }
      if (doit)
      {
        var cmd = key.CreateSubKey(@"shell\open\command");
        var filename = System.Diagnostics.Process.GetCurrentProcess().MainModule.FileName;
        // Quoting both the path and %1 keeps paths and URLs containing spaces as single arguments.
        var value = $"\"{filename}\" \"%1\"";
        cmd.SetValue(null, value);
        key.SetValue(null, "URL:Rhino");
        // The empty "URL Protocol" value is what makes Windows treat this key as a URL scheme.
        key.SetValue("URL Protocol", "");
        // Records the writing version for the comparison on later startups.
        key.SetValue("Version", RhinoApp.Version.ToString());
      }
    }

    /// <summary>
    /// The shared rhino key only moves forward in version, while the major-version key is forced
    /// and always points at whichever matching executable ran last. Nothing is registered when the
    /// user hive or Software\Classes cannot be opened.
    /// </summary>
    static void RegisterFileAssociationsAndUrlHandlers()
    {
      if (Rhino.Runtime.HostUtils.RunningOnWindows && !Rhino.Runtime.HostUtils.RunningAsRhinoInside)
      {
        var key = Microsoft.Win32.RegistryKey.OpenBaseKey(Microsoft.Win32.RegistryHive.CurrentUser, Microsoft.Win32.RegistryView.Default);
        if (key == null)
          return;
        // Opened writable because the handler keys are created beneath it.
        Microsoft.Win32.RegistryKey classesKey = key.OpenSubKey(@"Software\Classes", true);
        if (classesKey == null)
          return;

        // update "rhino://" handler
        RegisterUrlHandler(classesKey.CreateSubKey("rhino"), false);

        // update "rhinoX://" handler
        RegisterUrlHandler(classesKey.CreateSubKey($"rhino{RhinoApp.Version.Major}"), true);
      }
    }

    public static void RhinoInitializationComplete(object sender, NamedParametersEventArgs args)
    {
      RegisterFileAssociationsAndUrlHandlers();
      
    }

    public static void ShowMessageBox(object sender, NamedParametersEventArgs args)
    {
      // Without a "type" parameter no dialog is shown and no "result" is set.
      int type;
      if (!args.TryGetInt("type", out type))
        return;
      var dlg = new Eto.Forms.ThemedControls.ThemedMessageBox();
      dlg.Title = args.TryGetString("title", out string title) ? title : System.Diagnostics.Process.GetCurrentProcess().ProcessName;
      if( args.TryGetString("text", out string text))
      {
        dlg.Text = text;
      }
      // The owner is chosen in order: the RhMessageBoxParent window, then a nonzero "hwnd"
      // parameter converted to an Eto window, otherwise none.
      var parent = Rhino.UI.Dialogs.RhMessageBoxParent as Eto.Forms.Window;
      if (parent is not null)
      {
        dlg.Owner = parent;
      }
      else
      {
        if (args.TryGetWindowHandle( "hwnd", out var hwnd) && hwnd != IntPtr.Zero)
        {
          var owner = Eto.Forms.WpfHelpers.ToEtoWindow(hwnd);
          dlg.Owner = owner;
        }
      }

      var def = 0; // default button
      // Bits 8–11 select the default button index in native order. For example, type 0x103
      // (MB_YESNOCANCEL with MB_DEFBUTTON2) gives def 1, which is No. Unlisted values keep the
      // first button.
      switch (type & 0x00000F00)
      {
        case 0x00000000:
        default:
          break;
        case 0x00000100: //MB_DEFBUTTON2
          def = 1; 
          break;
        case 0x00000200: //MB_DEFBUTTON3
          def = 2;
          break;
        case 0x00000300: //MB_DEFBUTTON4
          def = 3;
          break;
      }

      // Button results are the Win32 IDOK (1), IDCANCEL (2), IDABORT (3), IDRETRY (4),
      // IDIGNORE (5), IDYES (6), IDNO (7), IDTRYAGAIN (10) and IDCONTINUE (11) values
      switch (type & 0x0000000F)
      {
        // Buttons are added in reverse of native order, so index 0 (OK, Abort, Yes, Retry or
        // Cancel) is always added last. The final argument is true only for Cancel buttons and for
        // a default lone OK.
        case 0x00000000: // MB_OK
        default:
          dlg.AddButton(Localization.LocalizeString("OK", 15), 1, def == 0, def == 0);
          break;
        case 0x00000001: // MB_OKCANCEL
          dlg.AddButton(Localization.LocalizeString("Cancel", 16), 2, def == 1, true);
          dlg.AddButton(Localization.LocalizeString("OK", 17), 1, def == 0, false);
          break;
        case 0x00000002: // MB_ABORTRETRYIGNORE
          dlg.AddButton(Localization.LocalizeString("Ignore", 18), 5, def == 2, false);
          dlg.AddButton(Localization.LocalizeString("Retry", 19), 4, def == 1, false);
          dlg.AddButton(Localization.LocalizeString("Abort", 20), 3, def == 0, false);
          break;
        case 0x00000003: // MB_YESNOCANCEL
          dlg.AddButton(Localization.LocalizeString("Cancel", 21), 2, def == 2, true);
          dlg.AddButton(Localization.LocalizeString("&No", 22), 7, def == 1, false);
          dlg.AddButton(Localization.LocalizeString("&Yes", 23), 6, def == 0, false);
          break;
        case 0x00000004: // MB_YESNO
          dlg.AddButton(Localization.LocalizeString("&No", 24), 7, def == 1, false);
          dlg.AddButton(Localization.LocalizeString("&Yes", 25), 6, def == 0, false);
          break;
        case 0x00000005: // MB_RETRYCANCEL
          dlg.AddButton(Localization.LocalizeString("Cancel", 26), 2, def == 1, true);
          dlg.AddButton(Localization.LocalizeString("Retry", 27), 4, def == 0, false);
          break;
        case 0x00000006: // MB_CANCELTRYCONTINUE
          dlg.AddButton(Localization.LocalizeString("Continue", 28), 11, def == 2, false);
          dlg.AddButton(Localization.LocalizeString("Retry", 29), 10, def == 1, false);
          dlg.AddButton(Localization.LocalizeString("Cancel", 30), 2, def == 0, true);
          break;
      }

      // Process MB_ICON* (0x000000F0L)
      switch (type & 0x000000F0)
      {
        // Each recognized icon bit value loads a 32×32 image from imageres.dll; other values leave
        // the dialog without an image.
        case 0x00000010: //MB_ICONERROR, MB_ICONHAND, MB_ICONSTOP
          dlg.Image = GetSystemIcon("imageres.dll", 93).ToEto().WithSize(32, 32);
          break;
        case 0x00000020: //MB_ICONQUESTION
          dlg.Image = GetSystemIcon("imageres.dll", 94).ToEto().WithSize(32, 32);
          break;
        case 0x00000040://MB_ICONASTERISK, MB_ICONINFORMATION
          dlg.Image = GetSystemIcon("imageres.dll", 76).ToEto().WithSize(32, 32);
          break;
        case 0x00000030: //MB_ICONEXCLAMATION, MB_ICONWARNING
          dlg.Image = GetSystemIcon("imageres.dll", 79).ToEto().WithSize(32, 32);
          break;
      }

      // Bit 0x00080000 right-aligns the message text.
      if ((type & 0x00080000) == 0x00080000)
        dlg.TextAlignment = Eto.Forms.TextAlignment.Right;

      // Either style bit is enough to make the dialog topmost.
      bool topmost = (type & 0x00040000) == 0x00040000 || (type & 0x00001000) == 0x00001000;
      if (topmost)
      {
        dlg.Topmost = true;
      }

      try
      {
        dlg.ShowModal();
      }
      catch (Exception ex)
      {
        // Reports the failure and closes a still-visible dialog, then falls through so that a
        // result is still written.
        Rhino.Runtime.HostUtils.ExceptionReport(ex);
        if (dlg.Visible)
          dlg.Close();
      }
      // A result that is not an int, such as when no button was chosen, is reported as 0.
      args.Set("result", (dlg.Result as int?) ?? 0);
    }

    static System.Drawing.Icon GetSystemIcon(string filePath, int index, bool largeIcon = true)
    {
      if (filePath == null)
      {
        throw new ArgumentNullException(nameof(filePath));
      }

      // The module handle of the host executable is passed as the instance argument, and the icon
      // is read from filePath at the given index. A zero handle means no icon was found and
      // becomes null. The largeIcon argument is never read.
      IntPtr hInst = GetModuleHandle(null);
      IntPtr hIcon = ExtractIconW(hInst, filePath, index);
      if (hIcon == IntPtr.Zero)
      {
        return null;
      }
      return System.Drawing.Icon.FromHandle(hIcon);
    }
  }
}
