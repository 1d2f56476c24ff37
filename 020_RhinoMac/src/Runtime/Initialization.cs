/*
 * Installs crash and exception reporting for the managed runtime and prepares Eto on macOS.
 * Unhandled domain exceptions and exceptions crossing the Objective-C/managed boundary all pass
 * through WriteException. WriteException joins the exception or a captured stack trace with a list
 * of loaded assemblies grouped by folder, and hands the text to the native crash writer. Both
 * marshalling handlers then ask the runtime to abort. Non-fatal reports from the host SDK go to a
 * lazily created Raygun client unless usage statistics are turned off, capped at one hundred per
 * session. Closing a document triggers two rounds of garbage collection a second apart.
 */
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Runtime.Loader;
using System.Text;
using System.Threading.Tasks;
using Foundation;
using ObjCRuntime;
using RhinoMac.Localization;
using Mindscape.Raygun4Net;
using Rhino;
using Rhino.Runtime;
using Rhino.UI;

namespace RhinoMac.Runtime
{
  public static class Initialization
  {
    /// <summary>
    /// Set by the first Start call; every later call returns at once.
    /// </summary>
    static bool g_runtime_initialized = false;
    static int g_exceptions_reported = 0;

    static RaygunClient g_raygun_client = null;

    /// <summary>
    /// Called once by the start-up shim (dotnetstart) before the host's user interface runs: hooks the
    /// crash reports (unhandled exceptions, exceptions crossing between Objective-C and managed code),
    /// the exception reporter and the collection after a document closes; initializes the host SDK;
    /// sets Eto up on macOS (the main-thread dispatchers, RhinoMac's handlers and styles, the host's
    /// styles) and attaches it to the running application; hands the text-field hook to the native
    /// core. Later calls do nothing.
    /// </summary>
    public static void Start(string args)
    {
      if (g_runtime_initialized)
        return;
      g_runtime_initialized = true;

      AppDomain.CurrentDomain.UnhandledException += UnhandledDomainException;
      ObjCRuntime.Runtime.MarshalObjectiveCException += Runtime_MarshalObjectiveCException;
      ObjCRuntime.Runtime.MarshalManagedException += Runtime_MarshalManagedException;
      HostUtils.OnExceptionReport += ExceptionReporter;
      RhinoDoc.CloseDocument += OnCloseDocument;

      HostUtils.InitializeRhinoCommon();

      // The same platform instance is passed to every registration below, so the styles land on
      // the platform the application is created with; a platform already set is reused rather than
      // replaced.
      var platform = Eto.Platform.Instance ?? new Eto.Mac.Platform();
      AsyncDebug.Register(platform);
      EtoStyles.Apply(platform);
      Rhino.UI.Runtime.EtoStyles.Apply(platform);
      // An application that already exists is left as it is and not attached again.
      if (Eto.Forms.Application.Instance == null)
        new Eto.Forms.Application(platform).Attach();

      PanelsServices.SetHooks();
    }

    [DllImport("RhinoCore", EntryPoint = "MacWriteCrashReport")]
    internal extern static void MacWriteCrashReport(string text);

    static void UnhandledDomainException(object sender, UnhandledExceptionEventArgs e)
    {
      // An exception object's text already carries its own stack trace; only when there is no
      // object is the current stack captured in its place.
      var stackTraceAlreadyAdded = e.ExceptionObject is not null;
      WriteException(e.ExceptionObject, stackTraceAlreadyAdded ? null : GetStackTrace(0));
    }

    static void Runtime_MarshalObjectiveCException(object sender, MarshalObjectiveCExceptionEventArgs args)
    {
      // Captured before building the message, skipping the first four frames of the current stack.
      var stackTrace = GetStackTrace(4);
      if (args.Exception is not null)
      {
        WriteException($"ObjectiveCException.{args.Exception.Name}: {args.Exception.Reason}", stackTrace);
      }
      else
      {
        WriteException(null, stackTrace);
      }

      // Abort makes the runtime end the process after the crash report has been written.
      args.ExceptionMode = MarshalObjectiveCExceptionMode.Abort;
    }

    static void Runtime_MarshalManagedException(object sender, MarshalManagedExceptionEventArgs args)
    {
      WriteException(args.Exception);

      args.ExceptionMode = MarshalManagedExceptionMode.Abort;
    }

    /// <summary>
    /// Report layout: one header line (the exception's text, or a stack trace marker when there is
    /// none), the optional stack trace, an end marker, a blank line, then the assembly listing.
    /// </summary>
    static void WriteException(object exception, string stackTrace = null)
    {
      var sb = new StringBuilder();
      if (exception is not null)
      {
        sb.AppendLine($"[ERROR] FATAL UNHANDLED EXCEPTION: {exception}");
      }
      else
      {
        sb.AppendLine("[ERROR] .NET STACK TRACE:");
      }

      if (stackTrace is not null)
        sb.Append(stackTrace);

      sb.AppendLine("[END ERROR]");

      sb.AppendLine();
      sb.Append(GetLoadedAssemblies());

      MacWriteCrashReport(sb.ToString());

    }

    static async void OnCloseDocument(object sender, DocumentEventArgs e)
    {
      // The second collection, run after finalizers have finished, reclaims objects those
      // finalizers released. Being async void, the handler returns to the caller at its await, so
      // the one-second pause does not block the close.
      GC.Collect();
      GC.WaitForPendingFinalizers();
      await Task.Delay(1000);
      GC.Collect();
      GC.WaitForPendingFinalizers();
    }


    static string GetStackTrace(int skipFrames)
    {
      var stackTrace = new StackTrace(skipFrames);
      if (stackTrace.FrameCount == 0)
        return null;
      return stackTrace.ToString();
    }

    static string GetStackTrace()
    {
      return GetStackTrace(2);
    }

    static string GetLoadedAssemblies()
    {
      var sb = new StringBuilder();
      sb.Append("[LOADED ASSEMBLIES]");
      try
      {
        var bundlePath = NSBundle.MainBundle.BundlePath;
        // All three paths lead to the same Resources folder, reached through the framework root,
        // Versions/Current and Versions/A respectively.
        var resourcesPath = Path.Combine(bundlePath, "Contents/Frameworks/RhCore.framework", "Resources/");
        var resourcesCurrentPath = Path.Combine(bundlePath, "Contents/Frameworks/RhCore.framework", "Versions", "Current", "Resources/");
        var resourcesAPath = Path.Combine(bundlePath, "Contents/Frameworks/RhCore.framework", "Versions", "A", "Resources/");
        var frameworkPath = Path.Combine(resourcesPath, "dotnet/");

        var loadedAssemblies = AppDomain.CurrentDomain.GetAssemblies()
          .Select(assembly =>
          {
            var filename = assembly.IsDynamic
              ? null
              : assembly.Location;

            if (filename is not null)
            {
              // We have a few assemblies that like where we load them from since we keep them in Versions/A. We'll replace those without Versions/A and use a canonical path so that we don't have duplicates.
              if (filename.StartsWith(resourcesAPath))
              {
                // Example: .../RhCore.framework/Versions/A/Resources/dotnet/X.dll becomes
                // .../RhCore.framework/Resources/dotnet/X.dll, which then matches frameworkPath
                // and is left out of the listing.
                filename = resourcesPath + filename.Substring(resourcesAPath.Length);
              }
              else if (filename.StartsWith(resourcesCurrentPath))
              {
                filename = resourcesPath + filename.Substring(resourcesCurrentPath.Length);
              }
            }

            string prefix;
            string name;
            if (string.IsNullOrEmpty(filename))
            {
              prefix = "dynamic/unknown";
              name = assembly.FullName;
            }
            else if (filename.StartsWith(frameworkPath))
            {
              // A null prefix marks assemblies from the runtime folder; their whole group is
              // skipped when the listing is written.
              prefix = null;
              name = null;
            }
            else
            {
              if (filename.StartsWith(resourcesPath))
              {
                prefix = resourcesPath;
              }
              else if (filename.StartsWith(bundlePath))
              {
                prefix = bundlePath;
              }
              else
              {
                try
                {
                  prefix = Path.GetDirectoryName(filename) + Path.DirectorySeparatorChar;
                }
                catch
                {
                  // "unknown" starts no real path, so the full filename is then used as the name.
                  prefix = "unknown";
                }
              }

              if (filename.StartsWith(prefix))
              {
                name = filename.Substring(prefix.Length);
              }
              else
              {
                name = filename;
              }
            }

            return new AssemblyInfo
            {
              Assembly = assembly,
              Path = prefix,
              Name = name
            };
          });
        // Groups come out in the order in which each prefix first appears among the loaded
        // assemblies.
        foreach (var kvp in loadedAssemblies.GroupBy(r => r.Path))
        {
          if (kvp.Key is null)
            continue;
          // The header is written without a line break, so this always holds: it ends the header
          // line before the first group and leaves a blank line between later groups.
          if (sb.Length > 0)
            sb.AppendLine();
          sb.AppendLine(kvp.Key);
          foreach (var v in kvp)
          {
            sb.Append("\t");
            sb.AppendLine(v.Name);
          }
        }
      }
      catch (Exception ex)
      {
        // A failure while listing is written into the report instead, and the closing marker is
        // still appended.
        sb.Append("Error listing loaded assemblies: ");
        sb.Append(ex.ToString());
      }

      sb.AppendLine("[END LOADED ASSEMBLIES]");
      return sb.ToString();
    }

    private static void ExceptionReporter(string source, Exception ex)
    {
      if (!NSUserDefaults.StandardUserDefaults.BoolForKey("MRUsageStatisticsDisabled"))
      {
        // The counter rises before the check, so reports one to one hundred are sent and later
        // ones dropped; nothing is counted while statistics are disabled.
        g_exceptions_reported++;
        if (g_exceptions_reported > 100)
        {
          return;
        }
        try
        {
          // Created on the first report with the host version and, when one is present, the user
          // id; reused for all later reports.
          if (g_raygun_client == null)
          {
            g_raygun_client = new RaygunClient("RAYGUN_API_KEY_PLACEHOLDER")
            {
              ApplicationVersion = RhinoApp.Version.ToString()
            };
            var user_id = Analytics.UserId.ToString();
            if (!string.IsNullOrWhiteSpace(user_id))
              g_raygun_client.User = user_id;
          }

          g_raygun_client.SendInBackground(ex);
        }
        catch (Exception reporter_exception)
        {
          // Failures while reporting go to the debug output and are not rethrown to the caller.
          HostUtils.DebugString(reporter_exception.ToString());
        }
      }
    }

    /// <summary>
    /// Path is the grouping key in the listing; Assembly is carried along but not printed.
    /// </summary>
    struct AssemblyInfo
    {
      public Assembly Assembly;
      public string Name;
      public string Path;
    }
  }
}
