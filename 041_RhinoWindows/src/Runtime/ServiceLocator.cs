/*
 * Hands out platform services by requested type. GetService returns a new instance of the first
 * fixed implementation that the requested type is assignable from, or null if none matches. The
 * ZooClient implementation comes from loading ZooClient.dll from this assembly's folder and
 * creating its first exported, non-abstract type that implements the interface.
 * WinSettingsWriteErrorService keeps per-file success and failure counters in the registry. After
 * enough failures, it shows SettingsWriteErrorPanel's dialog at most once per file name per
 * process.
 */
using System;
using System.IO;
using System.Windows.Forms;
using Eto.Forms;
using Rhino.Commands;
using static Rhino.PersistentSettings;
using Rhino.Runtime;
using Rhino.Runtime.InteropWrappers;
using Rhino.UI;
using Rhino.UI.Forms;
using Rhino.UI.Runtime;
using RhinoWindows.Forms;
using RhinoWindows.Properties;
using RhinoWindows.WindowsLocalization;
using System.Collections.Generic;

namespace RhinoWindows.Runtime
{
  /// <summary>
  /// Platform service locator for more complicated interfaces that don't have
  /// corresponding services.
  /// </summary>
  public class ServiceLocator : IPlatformServiceLocator
  {
    public T GetService<T>() where T : class
    {
      var t = typeof(T);
      // IsAssignableFrom also matches a request for any base type or interface of an
      // implementation, and the first match wins. For example, asking for object returns a
      // LocalizationUtils.
      if (t.IsAssignableFrom(typeof(LocalizationUtils)))
        return new LocalizationUtils() as T;

      if (t.IsAssignableFrom(typeof(DialogServices)))
        return new DialogServices() as T;

      if (t.IsAssignableFrom(typeof(PanelsServices)))
      {
        var service = new PanelsServices();
        return service as T;
      }

      if(t.IsAssignableFrom(typeof(StackedDialogPageService)))
        return new StackedDialogPageService() as T;

      if (t.IsAssignableFrom(typeof(EtoStylePageService)))
        return new EtoStylePageService() as T;

      // This does the assembly load and type scan again on each such request.
      if (t.IsAssignableFrom(typeof(IZooClientUtilities)))
        return GetZooClientInterface() as T;

      if (t.IsAssignableFrom(typeof(WinSettingsWriteErrorService)))
        return new WinSettingsWriteErrorService() as T;

      if (t.IsAssignableFrom(typeof(WindowsOperatingSystemInformation)))
        return new WindowsOperatingSystemInformation() as T;

      if (t.IsAssignableFrom(typeof(WindowsAwsCloudHost)))
        return new WindowsAwsCloudHost() as T;

      return null;
    }

    /// <summary>
    /// Created separately to allow this method to remain a separate practice
    /// compared with the GetService<T>() - and eventually be relocated to its
    /// own assembly.
    /// </summary>
    static IZooClientUtilities GetZooClientInterface()
    {
      var type = typeof(IZooClientUtilities);
      var assembly = HostUtils.LoadAssemblyFrom(System.IO.Path.Combine(System.IO.Path.GetDirectoryName(typeof(ServiceLocator).Assembly.Location), "ZooClient.dll"));
      var types = assembly.GetExportedTypes();
      foreach (var t in types)
      {
        // Abstract types are skipped, and the first implementing type in export order is created.
        // Activator.CreateInstance needs a public parameterless constructor. Null comes back when
        // no exported type qualifies.
        if (t.IsAbstract)
          continue;
        if (type.IsAssignableFrom(t))
          return System.Activator.CreateInstance(t) as IZooClientUtilities;
      }

      return null;
    }
  }

  class WinSettingsWriteErrorService : ISettingsWriteErrorService
  {
    /// <summary>
    /// Static, so it is shared by every instance for the life of the process. It holds the file
    /// names whose dialog has already been shown.
    /// </summary>
    static readonly List<string> g_displayed = new List<string>();
    public void GeErrorInfo(string fileName, out int successCount, out int failureCount)
    {
      // Opens the key without the writable flag, so only reading takes place.
      var registryKey = SettingsWriteErrorRegistry.GetRegistryKey(fileName, false);
      SettingsWriteErrorRegistry.CountersFromRegistryKey(registryKey, out successCount, out failureCount);
    }

    public void LogSuccess(string fileName)
    {
      WriteErrorInfo(fileName, true, out _, out _);
    }

    public void LogFailure(string fileName, Exception exception)
    {
      // The counts are the values after this failure was added. Nothing else happens if they could
      // not be written.
      if (!WriteErrorInfo(fileName, false, out var successCount, out var failureCount))
        return;

      // determine if we should display the error reporting dialog
      bool shouldDisplay = false;
      // heuristics: if we hit this counter, then there is a local problem. measurements show that
      // out of 700 failures, only 5 had less than 10 failures.
      if (failureCount < 10)
        return;
      // The rate is failures over successes, not over all writes. For example, 12 failures and 50
      // successes gives 0.24, which shows the dialog; 12 and 100 gives 0.12, which does not. Ten
      // or more failures with no successes always qualify.
      if (successCount < 1)
        shouldDisplay = true;
      else
      {
        float failureRate = (float)failureCount / (float)successCount;
        shouldDisplay = (failureRate >= 0.2f);
      }

      // don't constantly show the same error
      if (shouldDisplay && !g_displayed.Contains(fileName))
      {
        g_displayed.Add(fileName);
        SettingsWriteErrorPanel.ShowErrorDialog(fileName, successCount, failureCount, exception);
      }

    }


    private bool WriteErrorInfo(string fileName, bool successful, out int successCount, out int failureCount)
    {
      try
      {
        // A success for a file with no key yet writes nothing and returns false with zero counts.
        // Files that never failed therefore stay out of the registry.
        if (successful && SettingsWriteErrorRegistry.GetRegistryKey(fileName, false) == null)
          failureCount = successCount = 0;
        else
        {
          var registryKey = SettingsWriteErrorRegistry.GetRegistryKey(fileName, true);
          if (registryKey != null)
          {
            SettingsWriteErrorRegistry.CountersFromRegistryKey(registryKey, out successCount, out failureCount);
            // Only the counter for this outcome is incremented, both in the out value and in the
            // registry.
            SettingsWriteErrorRegistry.SetCounter(registryKey, successful, successful ? ++successCount : ++failureCount);
            return true;
          }
          else
          {
            failureCount = successCount = 0;
            return false;
          }
        }
      }
      catch
      {
        // Any exception reports -1 for both counts and returns false.
        failureCount = successCount = -1;
      }
      return false;
    }
  }
}
