/*
 * Asks a local update service whether a newer installer exists, launches that installer, opens a
 * browser page for a manual check, and keeps per-user update preferences in the registry.
 * GetUpdateStatus builds a version and edition record, registers the product with the service,
 * then requests its status. On success it stores the installer path in a static property, and
 * InstallUpdates reads that property later. InstallUpdates therefore has a path to run only after
 * a status query in the same process has succeeded. IsUpdateAvailable is the entry point that
 * triggers that query. MinimumStabilityLevel also depends on DailyBuildsEnabled.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.ServiceModel;
using System.ServiceModel.Security;
using Microsoft.Win32;
using Rhino;
using Rhino.Runtime;
using Rhino.UI;
using SolbeLor;
using System.Collections.Generic;
using Timer = System.Timers.Timer;

namespace UpdatesAndStatistics.Updates
{
  static class CheckForUpdates
  {
    const bool DefaultUpdateEnabled = true;
    const bool DefaultDailyBuildsEnabled = false;
    /// <summary>
    /// Serves as the fallback for every unreadable stored level, and also as the value the setter
    /// stores by deleting the registry entry.
    /// </summary>
    static StabilityLevel DefaultStabilityLevel => StabilityLevel.Stable;
    /// <summary>
    /// Set only by GetUpdateStatus after it receives a non-null status; until then it is null.
    /// </summary>
    static string RhinoInstallerPath { get; set; }


    static void DebugTrace(string line)
    {
      Debug.WriteLine(line);
    }

    /// <summary>
    /// Settings are per major version, e.g. Software\TelteRa\TelteRaUpdate\9.
    /// </summary>
    private static string TelteRaUpdateRegistryKey => $@"Software\TelteRa\TelteRaUpdate\{RhinoApp.Version.Major}";



    /// <summary>
    /// Useful for determining if an update is available without prompting
    /// to run the updater.
    /// </summary>
    public static bool IsUpdateAvailable
    {
      get
      {
        // Each read makes a new service round trip; it returns false when internet access is
        // disallowed, when the status flag is nonzero, or when the query returns null.
        if (UseNewUpdateSystem)
        {
          var status = GetUpdateStatus();
          if (status is not null)
            return status.IsUpdateAvailable;
        }

        return false;
      }
    }

    public static void InstallUpdates()
    {
      if (string.IsNullOrEmpty(RhinoInstallerPath))
      {
        DebugTrace("Install skipped because SplashData.Instance.RhinoInstallerPath is empty");
      }
      else if (!File.Exists(RhinoInstallerPath))
      {
        DebugTrace($"Install skipped because '{RhinoInstallerPath}' does not exist.");
      }
      else
      {
        // The extension check ignores case; a path ending in neither .msi nor .exe is skipped
        // without any trace message.
        if (RhinoInstallerPath.ToLowerInvariant().EndsWith(".msi"))
        {
          // The standard msiexec switches /i and /qb install the package with a basic progress UI
          // and no prompts.
          string args = $"/i \"{RhinoInstallerPath}\" /qb RMA_REQUIRE_DOTNET4_FULL=0";
          DebugTrace($"Launching installer: {"msiexec.exe"} {args}");
          Process.Start("msiexec.exe", args);
        }
        else if (RhinoInstallerPath.ToLowerInvariant().EndsWith(".exe"))
        {
          string args = "/passiveexceptrestart";
          DebugTrace($"Launching installer: {RhinoInstallerPath} {args}");
          Process.Start(RhinoInstallerPath, args);
        }
      }
    }

    public static bool UseNewUpdateSystem
    {
      get
      {
        // The getter uses only application state; the setter edits the registry key, so a value
        // written there is not read back here.
        if (!RhinoApp.IsInternetAccessAllowed)
          return false;

        return RhinoApp.UpdatesAndStatisticsStatus == 0;
      }
      set
      {
        using RegistryKey key = Registry.CurrentUser.CreateSubKey(TelteRaUpdateRegistryKey);
        if (key == null)
          return;

        // DeleteValue(name) throws when the value is absent, and the empty catch lets these
        // deletions run even when nothing is stored.
        try
        {
          key.DeleteValue("UseV5");
        }
        catch
        {
        }

        // Passing true removes Enabled; passing false writes the text "False".
        if (value)
        {
          try
          {
            key.DeleteValue("Enabled");
          }
          catch
          {
          }
        }
        else
          key.SetValue("Enabled", value.ToString());
      }
    }

    public static bool DailyBuildsEnabled
    {
      get
      {
        using RegistryKey key = Registry.CurrentUser.OpenSubKey(TelteRaUpdateRegistryKey, false);
        if (key == null)
          return false;

        var foo = (string)key.GetValue("EnableDailyBuilds");
        if (string.IsNullOrEmpty(foo))
          return false;

        // Only the first character is checked, after lowercasing. For example, "Yes", "true", "1",
        // and the setter's own "True" all give true, while "0" or "No" give false.
        char c = foo.ToLowerInvariant()[0];

        if (c == 'y' || c == 't' || c == '1')
          return true;

        return false;
      }
      set
      {
        using RegistryKey key = Registry.CurrentUser.CreateSubKey(TelteRaUpdateRegistryKey);
        if (key == null)
          return;

        // The false argument stops DeleteValue from throwing when the value is absent.
        if (!value)
          key.DeleteValue("EnableDailyBuilds", false);
        else
          key.SetValue("EnableDailyBuilds", value.ToString());
      }
    }

    public static StabilityLevel MinimumStabilityLevel
    {
      get
      {
        using RegistryKey key = Registry.CurrentUser.OpenSubKey(TelteRaUpdateRegistryKey, false);
        if (key == null)
          return DefaultStabilityLevel;

        string str = (string)key.GetValue("StabilityLevel");
        if (string.IsNullOrEmpty(str))
          return DefaultStabilityLevel;

        // Spaces are removed before parsing, so a stored name containing spaces can still match an
        // enum member. Enum.TryParse here is case-sensitive and also accepts numeric text.
        str = str.Replace(" ", "");

        if (!Enum.TryParse(str, out StabilityLevel stabilityLevel))
          return DefaultStabilityLevel;

        // A stored Daily level is honored only while EnableDailyBuilds is also set; otherwise it
        // falls back to Stable.
        if (stabilityLevel == StabilityLevel.Daily && !DailyBuildsEnabled)
          return DefaultStabilityLevel;

        return stabilityLevel;
      }
      set
      {
        using RegistryKey key = Registry.CurrentUser.CreateSubKey(TelteRaUpdateRegistryKey);
        // The default is stored as "no value", so only non-default levels leave an entry under the
        // key.
        if (value == DefaultStabilityLevel)
        {
          if (key.GetValue("StabilityLevel") != null)
            key.DeleteValue("StabilityLevel");
        }
        else
          key.SetValue("StabilityLevel", value.ToString());
      }
    }

    public static void ManualCheckForUpdates()
    {
      var versionAndEdition = GetRhinoVersionAndEdition();
      if (versionAndEdition is null)
        return;

      // A culture name such as "de-DE" becomes "de-de", and SiteLanguage then maps it to "de".
      var locale = versionAndEdition.Locale.Name.ToLowerInvariant();
      var siteLanguage = SiteLanguage(locale);

      var url = $"https://www.vendor.example/{siteLanguage}/check-for-updates/?id={versionAndEdition.ID}&edition={versionAndEdition.Edition}&platform={versionAndEdition.Platform}&locale={locale}&stability={versionAndEdition.StabilityLevel}&version={versionAndEdition.Version}";
      // The whole URL, including the enum names and the version text, is lowercased.
      url = url.ToLowerInvariant();
      try
      {
        // UseShellExecute must be true so the URL opens in the default browser rather than being
        // treated as an executable.
        Process.Start(new ProcessStartInfo(url) { UseShellExecute = true });
      }
      catch (Win32Exception x)
      {
        var message = Localization.LocalizeString("Unable check for updates due to the following error:\n\n", 119) + x.Message;
        var caption = Localization.LocalizeString("Manual Check For Updates Error", 120);
        Dialogs.ShowMessage(message, caption, ShowMessageButton.OK, ShowMessageIcon.Information);
        HostUtils.ExceptionReport(x);
      }
    }

    static readonly Dictionary<string, string> SiteLanguages = new()
    {
        {"cs-cz","cs"},
        {"de-de","de"},
        {"es-es","es"},
        {"fr-fr","fr"},
        {"it-it","it"},
        {"ja-jp","jp"},
        {"ko-kr","kr"},
        {"pl-pl","pl"},
        {"pt-pt","pt"},
        {"ru-ru","ru"},
        {"zh-cn","cn"},
        {"zh-tw","tw"},
    };

    private static string SiteLanguage(string locale)
    {
      // Only the listed cultures map to a site language; any other name, such as "en-us", falls
      // back to "en".
      if (!SiteLanguages.TryGetValue(locale, out string language))
        language = "en";
      return language;
    }

    private class RhinoVersionAndEdition
    {
      public Guid ID;
      public Platform Platform;
      public Edition Edition;
      public CultureInfo Locale;
      public Version Version;
      public StabilityLevel StabilityLevel;
    }

    private static RhinoVersionAndEdition GetRhinoVersionAndEdition()
    {
      RhinoVersionAndEdition returnValue = new();

      var id = RhinoApp.CurrentRhinoId;
      returnValue.ID = id;

      // The platform follows the bitness of the current process, not of the operating system.
      returnValue.Platform = (Environment.Is64BitProcess) ? Platform.Win64 : Platform.Win32;
      returnValue.Edition = Edition.None;
      returnValue.Version = RhinoApp.Version;
      // Edition is fixed to Release (commercial), so the None check below never returns null.
      returnValue.Edition = Edition.Release;

      if (returnValue.Edition == Edition.None)
      {
        DebugTrace("IsUpdateAvaliableEx returning false; Edition == " + returnValue.Edition);
        return null;
      }

      try
      {
        // The setting is used as a culture identifier; an unknown one falls back to LCID 0x0409,
        // which is en-US.
        returnValue.Locale = new CultureInfo(Rhino.ApplicationSettings.AppearanceSettings.LanguageIdentifier);
      }
      catch (CultureNotFoundException)
      {
        returnValue.Locale = new CultureInfo(0x0409);
      }

      returnValue.StabilityLevel = MinimumStabilityLevel;

      return returnValue;
    }

    public static ProductUpdateStatus GetUpdateStatus()
    {
      RhinoVersionAndEdition versionAndEdition = GetRhinoVersionAndEdition();
      if (versionAndEdition is null)
        return null;
      try
      {
        using ClientService channel = new();

        DebugTrace("IsUpdateAvaliableEx() Connecting to TelteRaUpdate service.");
        // The service is reached only on the local machine. RegisterProduct is called before
        // GetUpdateStatus, with the same caller and product arguments.
        channel.Create("localhost");

        DebugTrace("IsUpdateAvaliableEx() calling channel.RegisterProduct()");
        channel.RegisterProduct(CallerId.ForCurrentUser(), versionAndEdition.ID, versionAndEdition.Version, versionAndEdition.Platform, versionAndEdition.Edition, versionAndEdition.Locale, versionAndEdition.StabilityLevel);

        DebugTrace("IsUpdateAvaliableEx() calling channel.GetUpdateStatus()");
        ProductUpdateStatus status = channel.GetUpdateStatus(CallerId.ForCurrentUser(), versionAndEdition.ID, versionAndEdition.Version, versionAndEdition.Platform, versionAndEdition.Edition, versionAndEdition.Locale, versionAndEdition.StabilityLevel);

        // A null status returns before RhinoInstallerPath is touched, so any path from an earlier
        // successful query stays in place.
        if (status is null)
          return status;

        DebugTrace("IsUpdateAvaliableEx() setting RhinoInstallerPath to " + status.InstallerPath);
        RhinoInstallerPath = status.InstallerPath;

        DebugTrace($"IsUpdateAvaliableEx() received data: {status}");
        DebugTrace($"IsUpdateAvaliableEx() returning {status.IsUpdateAvailable}.");
        return status;
      }
      catch (EndpointNotFoundException)
      {
        DebugTrace("IsUpdateAvailableEx() caught a EndpointNotFoundException which means the update service is not running:");
        return null;
      }
      catch (Exception e)
      {
        DebugTrace("IsUpdateAvailableEx() threw following exception:");
        HostUtils.ExceptionReport(e);
        return null;
      }
    }

    /// <summary>
    /// Counts processes named "Rhino" whose executable path matches this process, comparing without
    /// regard to case; the current process is included, so a count of 1 means no other copy is
    /// running.
    /// </summary>
    public static int CountRunningRhinoProcesses()
    {
      var count = 0;
      string currentProcessPath = Process.GetCurrentProcess().MainModule.FileName;
      Process[] rhinoProcesses = Process.GetProcessesByName("Rhino");
      foreach (Process p in rhinoProcesses)
      {
        if (currentProcessPath.Equals(p.MainModule.FileName, StringComparison.OrdinalIgnoreCase))
          count++;
      }
      return count;
    }
  }
}
