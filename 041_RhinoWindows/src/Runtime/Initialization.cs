using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Win32;
using static Rhino.PersistentSettings;
using Rhino.Runtime;
using Rhino.UI.Runtime;
using RhinoWindows.Controls;
using RhinoWindows.Updates;
using Xceed.Wpf.Toolkit;
using Application = Eto.Forms.Application;

namespace RhinoWindows.Runtime
{
  /// <summary>
  /// Host entry point that wires crash handling, Eto and WPF styling, platform services and native
  /// callbacks; runs once per process.
  /// </summary>
  public static class Initialization
  {
    private static bool g_runtime_initialized;

    /// <summary>
    /// Returns 1 on success, or 0 when the crash handlers could not be installed; later calls do
    /// nothing and return 1.
    /// </summary>
    public static int Start(string s)
    {
      int ret_val = 1;
      if (g_runtime_initialized)
      {
        return ret_val;
      }
      // Set before any setup step, so a second call returns early even if this one throws partway
      // through.
      g_runtime_initialized = true;

      // Only the exact, case-sensitive text "headless" counts; null or any other value means a
      // normal UI start.
      bool headless = "headless".Equals(s, System.StringComparison.Ordinal);

      if (!headless)
      {
        try
        {
          try
          {
            // Works around bug that's due Microsoft's WindowsFormsIntegration.dll (System.Windows.Forms.Integration)
            // See https://connect.microsoft.com/VisualStudio/feedback/details/733210
            System.Windows.Forms.Application.SetUnhandledExceptionMode(
              System.Windows.Forms.UnhandledExceptionMode.CatchException);
          }
          catch (InvalidOperationException)
          {
            // When running with the automation dll file, this will throw an Exception.
            // No big deal, continue
          }

          // Both WinForms and WPF dispatcher exceptions are routed to the host handler so either
          // UI stack reports crashes the same way.
          System.Windows.Forms.Application.ThreadException += new System.Threading.ThreadExceptionEventHandler(HostUtils.UnhandledThreadException);
          System.Windows.Threading.Dispatcher.CurrentDispatcher.UnhandledException += (sender, args) =>
          {
            HostUtils.RhinoCommonExceptionHandler("System.Windows.Threading.Dispatcher.CurrentDispatcher.UnhandledException", sender, args.Exception);
          };
        }
        catch (Exception)
        {
          ret_val = 0;
        }
      }

      // RhinoCommon must be initialized before the Eto platform and services below, which depend
      // on it.
      HostUtils.InitializeRhinoCommon();

      ComInterop.DeferUiThreadComCleanupToIdle(headless);

      Microsoft.Win32.SystemEvents.InvokeOnEventsThread(new Action(() =>
      {
        // Do nothing on purpose.  This creates the WPF MessageLoop...
        // which we need for the RDP Client (wybrdpclient dll)
      }));

      // Turns off binding trace output and limits resource dictionary tracing to critical
      // messages.
      PresentationTraceSources.DataBindingSource.Switch.Level = SourceLevels.Off;
      PresentationTraceSources.ResourceDictionarySource.Switch.Level = SourceLevels.Critical;

      // Reuses an Eto platform created earlier; the cast throws if that platform is not the WPF
      // one.
      Eto.Wpf.Platform platform = (Eto.Wpf.Platform)Eto.Platform.Instance ?? new Eto.Wpf.Platform();
      EtoStyles.Apply(platform);
      Rhino.UI.Runtime.EtoStyles.Apply(platform);

      if (RhinoAppSettings.TryGetBool("Rhino.Options.EnableHotReload", out var enable_hot_reload)
        && enable_hot_reload)
      {
        Eto.HotReloadService.Initialize();
      }

      // Attach hooks Eto onto the existing WPF application instead of starting a new message loop.
      if (Application.Instance == null)
      {
        new Application(platform).Attach();
      }

      EtoStyles.SetDefaultFont();
      // Needs a current WPF Application, which the Eto attach above guarantees.
      System.Windows.Application.Current.Resources.MergedDictionaries.Add(EtoStyles.WpfColorDictionary);
      System.Windows.Application.Current.Resources.MergedDictionaries.Add(new System.Windows.ResourceDictionary()
      {
        Source = new Uri("pack://application:,,,/RhinoWindows;component/themes/WpfStyles.xaml", UriKind.RelativeOrAbsolute)
      });

      if (!headless)
      {
        // Builds a throwaway IconButton inside a panel; the result is not kept.
        var test = new DockPanel();
        test.Children.Add(new IconButton());
        ForceLeftAlignedMenus();
      }
      // The same instance is published through both providers so both see one service.
      var service = new WinPlatformService();
      PlatformServiceProvider.Service = service;
      PlatformServiceProviderExtension.Service = service;
      Rhino.UI.Runtime.Initialization.Initialize();

      HostedEtoCollapsibleSection.SetCppHooks();

      // Lets native code forward app activation so Eto's IsActive stays in step with the host
      // window.
      HostUtils.RegisterNamedCallback("CRhUiDockBarManagerWnd::OnActivateAppEx", CWinAppOnActivateApp);
      HostUtils.RegisterNamedCallback("RhinoInitializationComplete", CallsFromCpp.RhinoInitializationComplete);
      HostUtils.RegisterNamedCallback("ShowMessageBox", CallsFromCpp.ShowMessageBox);

      HostUtils.RegisterNamedCallback("Toolbars.RhinoXmlUiRuiManager.UpdateNvidiaDriverMessageHook", Nvidia.UpdateNvidiaDriverMessage);
      return ret_val;
    }

    // Forcibly set MenuDropAlignment to false unconditionally to deal with
    // a SystemParameter startup race condition on x64 Win7
    private static void ForceLeftAlignedMenus()
    {
      // Applied once now and again on each menu or general preference change, because Windows may
      // turn the setting back on.
      SetMenuDropAlignment();

      // Handle preference changes laer
      Microsoft.Win32.SystemEvents.UserPreferenceChanged +=
          new Microsoft.Win32.UserPreferenceChangedEventHandler((object sender, UserPreferenceChangedEventArgs args) =>
          {
            if (args.Category == UserPreferenceCategory.Menu || args.Category == UserPreferenceCategory.General)
              SetMenuDropAlignment();
          });
    }

    private static void SetMenuDropAlignment()
    {
      try
      {
        // Returns early when the value is already false, so the private field is written only when
        // needed.
        if (SystemParameters.MenuDropAlignment == false)
          return;

        // Writes the private WPF cache field by reflection; if the field is missing the
        // null-conditional skips the write.
        typeof(SystemParameters).GetField("_menuDropAlignment", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static)
          ?.SetValue(null, false);
      }
      catch (Exception ex)
      {
        HostUtils.ExceptionReport(ex);
      }
    }

    private static void CWinAppOnActivateApp(object sender, Rhino.Runtime.NamedParametersEventArgs args)
    {
      // Leaves IsActive unchanged when the "active" parameter is absent.
      if (args.TryGetBool("active", out var b))
      {
        Eto.Wpf.Forms.ApplicationHandler.Instance.IsActive = b;
      }
    }

    private static string _user_email;
    /// <summary>
    /// Read from the registry once and cached; when the key is missing or cannot be opened the
    /// cache holds an empty string and there is no retry.
    /// </summary>
    public static string UserEmail
    {
      get
      {
        if (_user_email == null)
        {
          //not found in cache, have to look in registry
          // When doing it for the first time, I didn't check for NULL RegistryKeys.
          // The problem was that the RegistryKey might be NULL, because windows denied permisison to open it.
          // Ex: Citrix - Group Policy.
          // Since we don't really have a "GetValueOrDefault" in RegistryKey, I had to add a middle key
          // so I can check if the export key was null or not.
          using (var teltera_key = Registry.CurrentUser.OpenSubKey("Software\\TelteRa"))
          {
            if (teltera_key != null)
            {
              // A value that is missing or not a string becomes null, so the registry is read
              // again on the next access.
              _user_email = teltera_key.GetValue("email") as string;
            }
            else
            {
              _user_email = "";
            }

          }
        }
        return _user_email;
      }
    }
  }
}
