/*
 * Repairs a broken Windows Installer based installation from a console window. Main prepares the
 * console and crash handling, and Run reads the flags, starts a transcript, then branches to a
 * read-only dry run, a diagnostics collection or an elevated recovery. An unelevated run
 * relaunches itself through UAC and passes a result-file path; the elevated child appends its
 * summary lines there for the parent to print. Recovery first fixes registration state (source
 * lists, orphaned registrations, corrupt cache copies, missing language pack sources), then
 * downloads each resolved target's installer and runs it twice. Log writes to the console and the
 * transcript at _logPath, while Handoff buffers the shorter summary that FlushHandoff writes out
 * at exit.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Security.Principal;
using System.Text;
using System.Text.RegularExpressions;
using Microsoft.Win32;

namespace RhinoInstallRepair
{
  // Recovers a Rhino installation that is broken by a corrupt local MSI cache
  // and can only be fixed by re-running the full installer.
  //
  // What it does (all elevated):
  //   1. Restores any SourceList PackageName that was wiped out (the
  //      "blank PackageName" failure that produces MSI errors 1610/1714), clears
  //      orphaned registrations, moves damaged cache copies aside and re-downloads
  //      missing language pack packages.
  //   2. Re-downloads the exact installer for each installed Rhino version to
  //      %TEMP%, taking version + build date from the registry (or the bundle's
  //      Apps & Features entry).
  //   3. Seeds INSTALL_<LOC>=1 in the registry from the installed locales so
  //      the bundle never tries to uninstall a language pack.
  //   4. Runs the installer twice: '-passive -norestart [flags] -log' then
  //      '-repair -passive -norestart [flags] -log'.
  //
  // Run with no arguments to elevate and do the work. '--dry-run' reports the
  // versions and resolved URLs without changing anything.
  // '--diagnose' writes a support report and zips the installer logs.
  internal static class Program
  {
    /// <summary>
    /// Transcript path, set once by StartTranscript. It is null when no file could be written, and
    /// Log then prints to the console only. RelaunchElevated forwards it as --log-file so the
    /// parent and the elevated child append to one file.
    /// </summary>
    private static string _logPath;
    /// <summary>
    /// HKLM subkey, read through the 64-bit view, whose numeric child keys such as "8.0" are the
    /// installed major versions that GetRepairTargets enumerates; TakeInventory only tests whether
    /// it exists.
    /// </summary>
    private const string RhinoRegistryRoot = @"SOFTWARE\TelteRa\Rhinoceros";

    private static readonly int[] SuccessExitCodes = { 0, 3010, 1641 }; // 3010/1641: reboot needed (still fine)
    private static readonly int[] BenignExitCodes = { 1638 };           // 1638: newer compatible version already installed
    /// <summary>
    /// A target counts as SUCCESS in Recover only when both installer passes land in one of these
    /// lists. For example, reinstall 1638 and repair 3010 is a success, while 1603 on either pass
    /// is a failure.
    /// </summary>
    private static bool IsAcceptableExit(int code)
    {
      return Array.IndexOf(SuccessExitCodes, code) >= 0 || Array.IndexOf(BenignExitCodes, code) >= 0;
    }
    /// <summary>
    /// Maps the lower-cased locale taken from a language pack's Apps &amp; Features name to the
    /// code in its INSTALL_&lt;code&gt;=1 bundle property, e.g. "de-de" gives INSTALL_DE=1. Keys
    /// compare case-insensitively, and a locale missing here produces no flag in InstallFlagsFor.
    /// </summary>
    private static readonly Dictionary<string, string> LocaleInstallFlag = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
    {
      { "en-us", "EN" }, { "fr-fr", "FR" }, { "it-it", "IT" }, { "de-de", "DE" },
      { "es-es", "ES" }, { "ko-kr", "KO" }, { "ja-jp", "JA" }, { "zh-tw", "TW" },
      { "zh-cn", "CN" }, { "pl-pl", "PL" }, { "cs-cz", "CS" }, { "pt-pt", "PT" },
      { "ru-ru", "RU" }
    };

    /// <summary>
    /// Taken from --result-file in Run. While it is null, FlushHandoff writes nothing, so an
    /// unelevated run started without the option keeps its summary on the console only.
    /// </summary>
    private static string _resultFile; // non-null when running elevated: summary goes here for the original console
    /// <summary>
    /// Summary lines kept in the order Handoff added them and written together by FlushHandoff.
    /// They are separate from the transcript and hold only what the launching console should show.
    /// </summary>
    private static readonly List<string> _handoff = new List<string>();

    // --- Hold the console window -------------------------------------------------
    // File Explorer launches a console app, waits for it to exit, then closes the
    // console host - taking the whole window (and the summary in it) with it, so the
    // window is held at the end.
    // We hold the window only when we own it (the window was opened for us) and the
    // user has not passed --no-pause. If the console is shared with a parent shell
    // (cmd, PowerShell, VS Code) the user sees the output there, so holding would just
    // leave the shell frozen; in that case we leave it alone.
    [DllImport("kernel32.dll", SetLastError = true)]
    private static extern IntPtr GetStdHandle(int nStdHandle);
    /// <summary>
    /// Win32 identifier for standard input; QuickEdit is a mode of the console input buffer, so
    /// this is the handle whose mode is changed.
    /// </summary>
    private const int STD_INPUT_HANDLE = -10;
    [DllImport("kernel32.dll")]
    private static extern bool GetConsoleMode(IntPtr hConsoleHandle, out uint lpMode);
    [DllImport("kernel32.dll")]
    private static extern bool SetConsoleMode(IntPtr hConsoleHandle, uint dwMode);

    // If "QuickEdit" mode is on, a single left-click anywhere in the console enters
    // SELECTION and freezes the display (stdout blocks until the selection ends) -
    // the classic "grab a snapshot of the console" hang. Disable it for this window.
    private const uint ENABLE_QUICK_EDIT_MODE = 0x0040;
    private const uint ENABLE_EXTENDED_FLAGS = 0x0080;
    /// <summary>
    /// Clears the QuickEdit bit and sets ENABLE_EXTENDED_FLAGS, because the console applies a
    /// QuickEdit change only when that flag is present in the same call. A zero or invalid (-1)
    /// handle, as with absent input, skips the change, and any failure is ignored so it cannot stop
    /// the run.
    /// </summary>
    private static void TryDisableConsoleQuickEdit()
    {
      try
      {
        IntPtr h = GetStdHandle(STD_INPUT_HANDLE);
        uint mode;
        if (h != IntPtr.Zero && h != new IntPtr(-1) && GetConsoleMode(h, out mode))
        {
          SetConsoleMode(h, (mode & ~ENABLE_QUICK_EDIT_MODE) | ENABLE_EXTENDED_FLAGS);
        }
      }
      catch { }
    }

    [DllImport("kernel32.dll", SetLastError = true)]
    private static extern uint GetConsoleProcessList(uint[] lpdwProcessList, uint dwProcessCount);

    /// <summary>True when this process attached to its own (new) console window, i.e. it
    /// is not sharing a console with a parent. Holds the window when the exe was opened
    /// by double-click (file association) or Terminal launches via CreateNewConsole; it
    /// does not fire when run from cmd.exe or PowerShell.</summary>
    private static bool OwnsConsoleWindow()
    {
      // The buffer has room for four ids, but only the returned count is used. A count of exactly
      // one means this process is alone on the console, so the window was created for it; a parent
      // shell attached to the same console makes the count two or more. Any failure returns false,
      // so the window is not held.
      try { uint[] ids = new uint[4]; return GetConsoleProcessList(ids, (uint)ids.Length) == 1; }
      catch { return false; }
    }

    /// <summary>
    /// Set by the first WaitForUser call so that a second call returns at once.
    /// </summary>
    private static bool _windowHeld;

    /// <summary>
    /// Decides once, before any work, whether to hold the window, then runs Run inside a try so
    /// that any exception becomes exit code 1 after ReportCrash. The finally block makes sure the
    /// handoff ends with a Log line and is written even when Run threw, so the parent of an
    /// elevated run still has something to print.
    /// </summary>
    private static int Main(string[] args)
    {
      TryDisableConsoleQuickEdit();
      bool holdWindow = !HasFlag(args, "--no-pause") && OwnsConsoleWindow();
      // Handles exceptions that escape the try below. It repeats the crash report, the handoff
      // flush and the window hold, because the process ends after this handler.
      AppDomain.CurrentDomain.UnhandledException += (s, e) =>
      {
        ReportCrash(e.ExceptionObject as Exception);
        FlushHandoff();
        if (holdWindow) WaitForUser();
      };

      int exitCode;
      try
      {
        exitCode = Run(args);
      }
      catch (Exception ex)
      {
        ReportCrash(ex);
        exitCode = 1;
      }
      finally
      {
        // Adds the transcript path unless a "Log: " line is already buffered; Recover adds one
        // with its summary, and this check keeps it from appearing twice.
        if (_logPath != null && !_handoff.Any(l => l.StartsWith("Log: ", StringComparison.Ordinal)))
          Handoff("Log: " + _logPath);
        FlushHandoff();
      }

      // The elevated child receives --no-pause from RelaunchElevated, so its holdWindow is false;
      // the parent prints the child's summary and holds its own window instead.
      if (holdWindow)
      {
        Console.WriteLine();
        Console.WriteLine("Finished - " + ExitText(exitCode) + " (exit code " + exitCode + ").");
        if (_logPath != null)
          Console.WriteLine("A transcript of this run is at: " + _logPath);
        WaitForUser();
      }
      return exitCode;
    }

    /// <summary>
    /// The order of steps matters. The transcript starts before any elevation check, so the
    /// unelevated parent's log path can be forwarded and the child appends to the same file.
    /// --diagnose elevates before doing anything, and --dry-run returns before the admin check.
    /// Otherwise targets are resolved unelevated and resolved again when the elevated child reaches
    /// this point.
    /// </summary>
    private static int Run(string[] args)
    {
      bool dryRun = HasFlag(args, "--dry-run");
      bool diagnose = HasFlag(args, "--diagnose");
      // The default download folder, the user's temp, is open to unelevated processes: no installer found there is reused.
      bool force = HasFlag(args, "--force-download") || GetOption(args, "--download-dir") == null;
      bool clearPendingReboot = HasFlag(args, "--clear-pending-reboot");
      // Fallback locale, used only when no language pack is found in Apps & Features for a major
      // version; in that case it also chooses the locale part of the installer URL for majors
      // before 9.
      string locale = GetOption(args, "--locale") ?? "en-us";
      string downloadDir = GetOption(args, "--download-dir") ?? Path.GetTempPath();
      // In the unelevated parent this is set only when the user passed the option; when the user
      // did not, RelaunchElevated picks a path for the child.
      _resultFile = GetOption(args, "--result-file");

      // Adds TLS 1.2 to the protocols already enabled, for the HEAD requests and downloads that
      // follow.
      ServicePointManager.SecurityProtocol |= SecurityProtocolType.Tls12;
      StartTranscript(downloadDir, GetOption(args, "--log-file"));

      if (diagnose)
      {
        if (!IsAdmin()) return RelaunchElevated(args);
        WriteDiagnostics(downloadDir);
        return 0;
      }

      List<Target> targets = GetRepairTargets(locale);
      if (dryRun) return Report(targets);

      if (!IsAdmin()) return RelaunchElevated(args);

      // Created only on the elevated path; StartTranscript may already have created it.
      Directory.CreateDirectory(downloadDir);
      return Recover(targets, downloadDir, force, clearPendingReboot);
    }

    /// <summary>
    /// A preferred path (the --log-file the parent forwards) is appended to after a blank line, so
    /// the child's header follows the parent's text. If that path cannot be written, a new
    /// timestamped .log in downloadDir is tried. If both fail, _logPath stays null and logging goes
    /// to the console only.
    /// </summary>
    private static void StartTranscript(string downloadDir, string preferredPath)
    {
      string header = VersionBanner() + Environment.NewLine +
        "Started " + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + (IsAdmin() ? " (elevated)" : " (not elevated)") + Environment.NewLine +
        "Command line: " + Environment.CommandLine + Environment.NewLine;

      if (preferredPath != null)
      {
        try
        {
          File.AppendAllText(preferredPath, Environment.NewLine + header, Encoding.UTF8);
          _logPath = preferredPath;
          return;
        }
        catch { }
      }

      try
      {
        Directory.CreateDirectory(downloadDir);
        string path = Path.Combine(downloadDir, "RhinoRepair_" + DateTime.Now.ToString("yyyyMMdd_HHmmss") + ".log");
        File.AppendAllText(path, header, Encoding.UTF8);
        _logPath = path;
      }
      catch
      {
        _logPath = null;
      }
    }

    /// <summary>
    /// Uses FileVersion from the exe's version resource and falls back to the assembly version when
    /// that is null. The build time is the exe's last-write time, or "unknown" if that cannot be
    /// read. The banner heads the transcript, the recovery output and the dry run.
    /// </summary>
    internal static string VersionBanner()
    {
      Assembly asm = Assembly.GetExecutingAssembly();
      string version = FileVersionInfo.GetVersionInfo(asm.Location).FileVersion ?? asm.GetName().Version.ToString();
      string built;
      try { built = File.GetLastWriteTime(asm.Location).ToString("yyyy-MM-dd HH:mm"); }
      catch { built = "unknown"; }
      return "Rhino Install Repair " + version + "   (built " + built + ")";
    }

    /// <summary>
    /// Collection is delegated to Diagnostics.Run, which receives the transcript path. Either
    /// output path may come back null, and when both do, nothing is logged or handed off. The paths
    /// are logged for this console and also handed off, so the parent of an elevated run prints
    /// them as well.
    /// </summary>
    private static void WriteDiagnostics(string outputDir)
    {
      Log("");
      Log("Collecting diagnostics ...");
      string reportPath, zipPath;
      Diagnostics.Run(outputDir, _logPath, out reportPath, out zipPath);
      if (reportPath == null && zipPath == null) return;

      Log("");
      Log("Please send these file(s) to TelteRa technical support:");
      if (reportPath != null) Log("  " + reportPath);
      if (zipPath != null) Log("  " + zipPath);

      Handoff("Send these file(s) to TelteRa technical support:");
      if (reportPath != null) Handoff("  " + reportPath);
      if (zipPath != null) Handoff("  " + zipPath);
    }

    private static void Handoff(string line)
    {
      _handoff.Add(line);
    }

    /// <summary>
    /// Appends all buffered lines in one write. It does nothing without a result file or with
    /// nothing buffered, and write errors are ignored so the exit can proceed.
    /// </summary>
    private static void FlushHandoff()
    {
      if (_resultFile == null || _handoff.Count == 0) return;
      try
      {
        File.AppendAllText(_resultFile, string.Join(Environment.NewLine, _handoff) + Environment.NewLine, Encoding.UTF8);
      }
      catch { }
    }

    /// <summary>
    /// Returns a folder under the machine-wide ProgramData for the .reg undo files that
    /// MsiRegistration.Purge writes. On failure it logs the reason and returns null, and Recover
    /// then uses the download folder instead.
    /// </summary>
    private static string UndoDirectory()
    {
      string dir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "TelteRa", "RhinoInstallRepair");
      try
      {
        Directory.CreateDirectory(dir);
        return dir;
      }
      catch (Exception ex)
      {
        Log("  (could not create " + dir + ": " + ex.Message + " - undo files go to the download folder)");
        return null;
      }
    }

    /// <summary>
    /// Runs four registration repairs in a fixed order before touching any installer: source lists,
    /// orphans, corrupt local cache copies, then missing language pack sources; their counts are
    /// used only for reporting. Only targets with Status "ok" and a URL get installer passes, and a
    /// pending reboot stops the run with 3010 unless --clear-pending-reboot was given. For each
    /// target it downloads the installer, restores a missing bundle cache copy, seeds locale flags,
    /// runs both passes and records a Result.
    /// </summary>
    private static int Recover(List<Target> targets, string downloadDir, bool force, bool clearPendingReboot)
    {
      Log(VersionBanner());
      Log("Repairing Rhino installations (elevated).");
      Log("Downloading to: " + downloadDir);

      int sourceListsRestored = RestoreBrokenSourceLists();
      // The targets are passed in so that registrations whose version a repairable target is about
      // to reinstall are left to the installer passes instead of being purged.
      int orphansCleared = ClearOrphanedRegistrations(targets, UndoDirectory() ?? downloadDir);
      int localPackagesReset = ResetCorruptLocalPackages();
      int sourcesRestored = RestoreMissingMsiSources();

      List<Target> repairable = targets.Where(t => t.Status == "ok" && t.Url != null).ToList();
      if (repairable.Count == 0)
        return NothingToRepair(targets, sourceListsRestored, orphansCleared, localPackagesReset, sourcesRestored, downloadDir);

      // Only repairable targets whose bundle has a pending-reboot flag count here; a flag on a
      // skipped target does not block the run.
      List<Target> pending = repairable.Where(t => t.PendingRebootKey != null).ToList();
      if (pending.Count > 0 && !clearPendingReboot)
      {
        Log("");
        Log("*** A RESTART IS REQUIRED BEFORE THIS CAN RUN ***");
        foreach (Target target in pending)
          Log("  Rhino " + target.Product + ": reboot pending, flagged at " + target.PendingRebootKey);
        Log("");
        Log("A previous installer run asked for a restart that never happened. Until the");
        Log("machine restarts, the Rhino installer will decline to change anything and");
        Log("fails with exit 350 (ERROR_FAIL_NOACTION_REBOOT).");
        Log("");
        Log("  1. Restart this computer.");
        Log("  2. Run this tool again.");
        Log("");
        Log("If you have already restarted and this message persists, the flag is stale;");
        Log("re-run with --clear-pending-reboot to remove it and continue.");

        Handoff("A RESTART IS REQUIRED before RhinoInstallRepair can run the installer. Reboot, then run it again.");
        foreach (Target target in pending)
          Handoff("  reboot flag: " + target.PendingRebootKey);
        if (sourceListsRestored > 0)
          Handoff(string.Format("  (already done: {0} installer source registration(s) restored)", sourceListsRestored));
        if (orphansCleared > 0)
          Handoff(string.Format("  (already done: {0} orphaned registration(s) cleared)", orphansCleared));
        if (localPackagesReset > 0)
          Handoff(string.Format("  (already done: {0} damaged cache copy(ies) moved aside)", localPackagesReset));
        if (sourcesRestored > 0)
          Handoff(string.Format("  (already done: {0} language pack package(s) re-sourced)", sourcesRestored));
        // 3010 is a success-with-reboot code, so the parent sees a non-failing exit while the
        // handoff tells the user to restart. The repairs already done are listed so the user knows
        // they were kept.
        return 3010;
      }

      // Reached only with --clear-pending-reboot or with no pending targets. A flag that could not
      // be cleared is left in place, and the passes still run.
      foreach (Target target in pending)
      {
        if (MsiInventory.ClearPendingRebootFlag(target.BundleId))
          Log("Cleared stale pending-reboot flag: " + target.PendingRebootKey);
      }

      List<Result> results = new List<Result>();
      bool aborted = false;
      foreach (Target target in repairable)
      {
        Log("");
        Log(string.Format("Rhino {0}  ({1}, locales: {2})", target.Product, target.Version, string.Join(", ", target.Locales)));
        Result result = new Result { Product = target.Product, Version = target.Version, Locale = target.Locale };

        // The installer keeps the last path segment of its URL as its file name inside
        // downloadDir, so a later run with --download-dir can find and reuse it.
        string exe = Path.Combine(downloadDir, FileNameFromUrl(target.Url));
        // Both pass logs share one timestamp so they sort together, and the major and version in
        // the names keep targets from colliding.
        string stamp = DateTime.Now.ToString("yyyyMMdd_HHmmss");
        string reinstallLog = Path.Combine(downloadDir, string.Format("RhinoRepair_{0}_{1}_reinstall_{2}.log", target.Major, target.Version, stamp));
        string repairLog = Path.Combine(downloadDir, string.Format("RhinoRepair_{0}_{1}_repair_{2}.log", target.Major, target.Version, stamp));

        try
        {
          Log("  Downloading " + target.Url + " ...");
          // Any exception here (network error, size mismatch, empty file) ends the whole loop, not
          // just this target. Later targets get no Result, and aborted forces exit 1.
          SaveInstaller(target.Url, exe, !force);
        }
        catch (Exception ex)
        {
          result.Detail = "Download failed: " + ex.Message;
          Log("  " + result.Detail);
          results.Add(result);
          aborted = true;
          break;
        }

        // When the bundle's Apps & Features entry names a cache path that no longer exists, the
        // fresh download is copied there, creating the folder first, so the bundle has its cached
        // copy again before the passes run.
        if (!string.IsNullOrEmpty(target.BundleCachePath) && !File.Exists(target.BundleCachePath))
        {
          Directory.CreateDirectory(Path.GetDirectoryName(target.BundleCachePath));
          File.Copy(exe, target.BundleCachePath, true);
          result.CacheRestored = true;
          Log("  Restored missing bundle cache -> " + target.BundleCachePath);
        }

        // Flags are produced only for majors up to 8, so an empty array there means no known
        // locale was found; that is why the warning is limited to majors 8 and below.
        string[] flags = InstallFlagsFor(target);
        if (flags.Length != 0)
        {
          Log("  Preserving language packs: " + string.Join(" ", flags));
          // The flags go into the registry as well as onto the command line of both passes.
          SeedInstallFlagsInRegistry(target, flags);
        }
        else if (target.Major <= 8)
        {
          Log("  WARNING: no installed locale detected - the bundle may remove its language pack.");
        }

        Log("  Pass 1/2 reinstall (log: " + reinstallLog + ") ...");
        // Pass 1 has no action word, so the bundle runs its default action; pass 2 repeats with
        // -repair. Both passes run even when pass 1 failed.
        int reinstallExit = RunBundle(exe, "", flags, reinstallLog);
        Log("  Pass 2/2 repair    (log: " + repairLog + ") ...");
        int repairExit = RunBundle(exe, "-repair", flags, repairLog);

        result.ReinstallExit = reinstallExit;
        result.RepairExit = repairExit;
        result.Success = IsAcceptableExit(reinstallExit) && IsAcceptableExit(repairExit);
        result.Detail = string.Format("reinstall: {0}; repair: {1}", ExitText(reinstallExit), ExitText(repairExit));
        Log("  Result: " + result.Detail);
        results.Add(result);
      }

      Log("");
      Log("=== Summary ===");
      Handoff("=== Summary ===");
      if (sourceListsRestored > 0)
      {
        string line = string.Format("  Restored {0} lost installer source registration(s) - the error 1610 / 1714 case", sourceListsRestored);
        Log(line);
        Handoff(line);
      }
      if (orphansCleared > 0)
      {
        string line = string.Format("  Cleared {0} orphaned Windows Installer registration(s) - a Rhino that was gone except for the registration blocking its reinstall", orphansCleared);
        Log(line);
        Handoff(line);
      }
      if (localPackagesReset > 0)
      {
        string line = string.Format("  Reset {0} damaged Windows Installer cache copy(ies) - see the log for which", localPackagesReset);
        Log(line);
        Handoff(line);
      }
      if (sourcesRestored > 0)
      {
        string line = string.Format("  Re-sourced {0} language pack(s) whose installer package was gone - the error 1612 / 1706 case", sourcesRestored);
        Log(line);
        Handoff(line);
      }
      foreach (Result r in results)
      {
        string line = string.Format("  Rhino {0} {1} [{2}]  reinstall={3} repair={4} cacheRestored={5} => {6}",
          r.Product, r.Version, r.Locale, Show(r.ReinstallExit), Show(r.RepairExit), r.CacheRestored, r.Success ? "SUCCESS" : "FAILED");
        Log(line);
        Handoff(line);
        if (!string.IsNullOrEmpty(r.Detail))
          Handoff("      " + r.Detail);
      }
      Log("Log: " + _logPath);
      Handoff("Log: " + _logPath);

      // An aborted download or any unsuccessful Result returns 1 and gathers diagnostics. A run
      // whose passes all ended acceptably returns 0, even when they reported a needed reboot.
      bool failed = aborted || results.Any(x => !x.Success);
      if (failed)
      {
        Log("");
        Log("Recovery did not fully succeed. Gathering diagnostics for support ...");
        WriteDiagnostics(downloadDir);
      }
      return failed ? 1 : 0;
    }

    /// <summary>
    /// Reached when no target can get the installer passes. If any registration repair changed
    /// something, that counts as progress: the user is told to retry and 0 is returned without
    /// diagnostics. Otherwise it inventories the remaining traces, explains why nothing could be
    /// repaired and writes diagnostics, still returning 0.
    /// </summary>
    private static int NothingToRepair(List<Target> targets, int sourceListsRestored, int orphansCleared, int localPackagesReset, int sourcesRestored, string downloadDir)
    {
      if (sourceListsRestored + orphansCleared + localPackagesReset + sourcesRestored > 0)
      {
        Log("");
        Log("No Rhino installation needs the installer passes.");
        if (sourceListsRestored > 0)
          Handoff(string.Format("Restored {0} lost installer source registration(s). Try the install or uninstall again.", sourceListsRestored));
        if (orphansCleared > 0)
          Handoff(string.Format("Cleared {0} orphaned Windows Installer registration(s) left behind by a Rhino that is no longer installed. Try installing Rhino again.", orphansCleared));
        if (localPackagesReset > 0)
          Handoff(string.Format("Moved {0} damaged Windows Installer cache copy(ies) aside. Try the install again.", localPackagesReset));
        if (sourcesRestored > 0)
          Handoff(string.Format("Re-sourced {0} language pack installer package(s). Try the install, repair or uninstall again.", sourcesRestored));
        return 0;
      }

      Traces traces = TakeInventory();
      Log("");
      Log("Nothing on this computer could be repaired by this tool.");
      ReportTraces(traces, true);
      ReportUnusableTargets(targets);
      ReportComponentCacheHealth();
      Log("");
      // AnyTrace separates a machine with nothing registered anywhere from one where the product
      // is registered but no target resolved.
      if (!traces.AnyTrace)
      {
        Log("No Rhino installation was found on this computer.");
        Log("");
        Log("This tool repairs an installation that Windows still records; it does not");
        Log("install Rhino, and it cannot recover an install that has left no trace. If");
        Log("Rhino should be on this computer, install it from https://www.cad-downloads.example/download.");
        Log("");
        Log("If installing Rhino is what is failing here, that is worth reporting: a machine");
        Log("with no Rhino registered anywhere should have nothing left to block an install.");
        Handoff("No Rhino installation was found on this computer, so there was nothing to repair.");
        Handoff("If Rhino should be installed, install it from https://www.cad-downloads.example/download.");
      }
      else
      {
        Log("Rhino is registered on this computer, but no installation could be identified");
        Log("for the installer passes to repair - see what was found above.");
        Log("");
        Log("  1. Try repairing or uninstalling Rhino from Settings > Apps > Installed apps.");
        Log("  2. If that fails, reinstall from https://www.cad-downloads.example/download.");
        Log("  3. If the install itself fails, send the file(s) below to TelteRa support.");
        Handoff("Rhino is registered on this computer, but nothing could be identified to repair.");
        Handoff("Try repairing or reinstalling Rhino; if that fails, send the file(s) below.");
      }
      WriteDiagnostics(downloadDir);
      return 0;
    }

    /// <summary>
    /// Each of the three probes is caught separately, so one unreadable source does not hide the
    /// others. A failure stores its message, and the list for that source stays empty.
    /// </summary>
    private static Traces TakeInventory()
    {
      Traces traces = new Traces();
      try
      {
        using (RegistryKey hklm = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64))
        using (RegistryKey root = hklm.OpenSubKey(RhinoRegistryRoot))
        {
          traces.RegistryRoot = root != null;
        }
      }
      catch (Exception ex)
      {
        traces.RegistryError = ex.Message;
      }
      try
      {
        traces.Arp = MsiInventory.GetArpEntries();
      }
      catch (Exception ex)
      {
        traces.ArpError = ex.Message;
      }
      try
      {
        traces.Msi = MsiInventory.GetTelteRaProducts();
      }
      catch (Exception ex)
      {
        traces.MsiError = ex.Message;
      }
      return traces;
    }

    /// <summary>
    /// An error message takes precedence over the found / not-found text, so "NOT FOUND" appears
    /// only when the root key was read and is absent. The dry run passes false, because it lists
    /// the packages again in its component cache table.
    /// </summary>
    private static void ReportTraces(Traces t, bool listPackages = true)
    {
      Log("");
      Log("What this tool looked for on this computer:");
      Log(string.Format("  {0,-58}: {1}", "Rhino's own registry keys (HKLM\\SOFTWARE\\TelteRa\\Rhinoceros)",
        t.RegistryError != null ? "could not be read - " + t.RegistryError : (t.RegistryRoot ? "present" : "NOT FOUND")));
      Log(string.Format("  {0,-58}: {1}", "Rhino entries in Apps & Features",
        t.ArpError != null ? "could not be read - " + t.ArpError : (t.Arp.Count == 0 ? "none" : t.Arp.Count + " found")));
      foreach (ArpEntry entry in t.Arp)
        Log("      " + entry.DisplayName + (string.IsNullOrEmpty(entry.DisplayVersion) ? "" : "  " + entry.DisplayVersion));
      Log(string.Format("  {0,-58}: {1}", "TelteRa packages registered with Windows Installer",
        t.MsiError != null ? "could not be read - " + t.MsiError : (t.Msi.Count == 0 ? "none" : t.Msi.Count + " found")));
      if (listPackages)
      {
        foreach (MsiProduct product in t.Msi.OrderBy(p => p.DisplayName))
          Log("      " + (product.DisplayName ?? product.PackageName ?? product.ProductCode) + (string.IsNullOrEmpty(product.DisplayVersion) ? "" : "  " + product.DisplayVersion));
      }
      if (!t.RegistryRoot && t.RegistryError == null)
      {
        Log("");
        Log("  Rhino's registry keys are where this tool starts: they name the version that is");
        Log("  installed, which decides what to download and what to repair. Their absence is");
        Log("  itself a finding - an install that failed, rolled back or was removed by hand can");
        Log("  take them with it while Windows Installer still holds a registration underneath.");
      }
    }

    /// <summary>
    /// Uses the inverse of Recover's repairable filter, so every target that would not be run is
    /// listed with its Note or a default reason.
    /// </summary>
    private static void ReportUnusableTargets(List<Target> targets)
    {
      List<Target> unusable = targets.Where(t => t.Status != "ok" || t.Url == null).ToList();
      if (unusable.Count == 0) return;
      Log("");
      Log("Rhino versions found in the registry that could not be repaired:");
      foreach (Target target in unusable)
        Log("  Rhino " + target.Product + ": " + (target.Note ?? "no installer could be identified for it"));
    }

    /// <summary>
    /// Writes each flag's name (the text before '=', e.g. INSTALL_EN from INSTALL_EN=1) as DWORD 1
    /// under the major version's Install key in the 64-bit view. A missing key is not created, and
    /// the run then relies on the command-line flags alone, as it does when the write fails.
    /// </summary>
    private static void SeedInstallFlagsInRegistry(Target t, string[] flags)
    {
      string keyPath = string.Format(@"SOFTWARE\TelteRa\Rhinoceros\{0}.0\Install", t.Major);
      try
      {
        using (RegistryKey hklm = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64))
        using (RegistryKey key = hklm.OpenSubKey(keyPath, true))
        {
          if (key == null)
          {
            Log("    (no " + keyPath + " key - skipping registry seed)");
            return;
          }
          foreach (string flag in flags)
          {
            string name = flag.Split('=')[0];
            key.SetValue(name, 1, RegistryValueKind.DWord);
          }
          Log("    seeded " + keyPath + " (" + string.Join(", ", flags.Select(f => f.Split('=')[0])) + ")");
        }
      }
      catch (Exception ex)
      {
        Log("    (could not seed registry: " + ex.Message + " - relying on the command line)");
      }
    }

    /// <summary>
    /// Returns an empty array for major 9 and later. Example: locales [de-de, en-us, xx-yy] give
    /// INSTALL_DE=1 and INSTALL_EN=1; the unmapped locale is dropped, and Distinct removes codes
    /// that repeat.
    /// </summary>
    private static string[] InstallFlagsFor(Target t)
    {
      if (t.Major > 8 || t.Locales == null) return new string[0];
      return t.Locales
        .Select(loc =>
        {
          string code;
          return LocaleInstallFlag.TryGetValue(loc, out code) ? code : null;
        })
        .Where(flag => flag != null)
        .Distinct()
        .Select(flag => "INSTALL_" + flag + "=1")
        .ToArray();
    }

    /// <summary>
    /// Touches only products whose source list is reported broken, and only when
    /// MsiSourceList.FindPackage locates a package on this computer to take the file name from.
    /// Products without one are skipped and stay in the report. Returns the number restored.
    /// </summary>
    private static int RestoreBrokenSourceLists()
    {
      List<MsiProduct> broken;
      try
      {
        broken = MsiInventory.GetTelteRaProducts().Where(p => p.SourceListBroken).ToList();
      }
      catch (Exception ex)
      {
        Log("  Could not inventory MSI products: " + ex.Message);
        return 0;
      }
      if (broken.Count == 0) return 0;

      Log("");
      Log(string.Format("Restoring {0} damaged installer source registration(s):", broken.Count));
      int restored = 0;
      foreach (MsiProduct product in broken)
      {
        Log("  " + (product.DisplayName ?? product.ProductCode) + "  " + product.ProductCode);
        Log("    SourceList: " + MsiSourceList.Label(product.SourceListStatus) + " - Windows Installer reports this registration as corrupt (1610)");
        PackageLocation package = MsiSourceList.FindPackage(product);
        if (package == null)
        {
          Log("    SKIPPED: no package for this product could be found on this computer, so");
          Log("             there is nothing to prove what its file name should be.");
          continue;
        }
        string detail;
        if (MsiSourceList.Restore(product, package, out detail))
        {
          restored++;
          Log("    PackageName -> " + package.FileName + "   (" + detail + ")");
          Log("    source      -> " + package.Directory);
        }
        else
        {
          Log("    FAILED to restore it: " + detail);
        }
      }
      // Invalidated only when something changed, before the next step queries MsiInventory.
      if (restored > 0)
      {
        MsiInventory.Invalidate();
        Log("  These products can be repaired and removed again.");
      }
      return restored;
    }

    private static List<MsiProduct> FindOrphanedRegistrations(List<Target> targets)
    {
      HashSet<string> healing = new HashSet<string>(
        targets.Where(t => t.Status == "ok" && t.Url != null).Select(t => t.Version),
        StringComparer.OrdinalIgnoreCase);
      return MsiInventory.GetProducts()
        .Where(p => p.IsOurs)
        .Where(p => !healing.Contains(NormalizeVersion(p.DisplayVersion ?? "")))
        .Where(p => !CanBeReSourced(p))
        .Where(MsiRegistration.IsUnremovable)
        .ToList();
    }

    /// <summary>
    /// Mirrors what RestoreMissingMsiSources needs to build a download URL (a locale and a
    /// decodable version), plus HasInstallProperties; products that pass are kept out of the orphan
    /// purge.
    /// </summary>
    private static bool CanBeReSourced(MsiProduct p)
    {
      if (p.IsLanguagePack && p.HasInstallProperties && !string.IsNullOrEmpty(p.Locale))
      {
        DecodedVersion decoded;
        return TryDecodeVersion(NormalizeVersion(p.DisplayVersion ?? ""), out decoded);
      }
      return false;
    }

    /// <summary>
    /// Purge receives backupDir for the .reg undo file and reports per product; a failure is logged
    /// and not counted. An exception while finding orphans skips the whole step with a count of 0.
    /// </summary>
    private static int ClearOrphanedRegistrations(List<Target> targets, string backupDir)
    {
      List<MsiProduct> orphans;
      try
      {
        orphans = FindOrphanedRegistrations(targets);
      }
      catch (Exception ex)
      {
        Log("  Could not inventory MSI products: " + ex.Message);
        return 0;
      }
      if (orphans.Count == 0) return 0;

      Log("");
      Log(string.Format("Clearing {0} orphaned Windows Installer registration(s):", orphans.Count));
      int cleared = 0;
      foreach (MsiProduct product in orphans)
      {
        Log("  " + (product.DisplayName ?? product.ProductCode) + "  " + product.ProductCode + (string.IsNullOrEmpty(product.DisplayVersion) ? "" : "  " + product.DisplayVersion));
        Log("    ours: " + product.OwnershipEvidence);
        Log("    No package for this product code is left anywhere on this computer, so Windows Installer");
        Log("    cannot repair, modify or uninstall it - and no download can supply one, because");
        Log("    every Rhino build has its own product code. Installing Rhino finds this");
        Log("    registration, fails to remove it (1610 / 1714) and rolls back (1603).");
        string undoFile, detail;
        if (MsiRegistration.Purge(product, backupDir, out undoFile, out detail))
        {
          cleared++;
          Log("    removed: " + detail);
          Log("    undo file: " + undoFile);
        }
        else
        {
          Log("    NOT removed: " + detail);
        }
      }
      if (cleared > 0)
      {
        MsiInventory.Invalidate();
        Log("  Rhino can be installed again. Any files the old install left behind are");
        Log("  overwritten by the new one.");
        Log("  Component client entries naming these products are left behind, under");
        Log("  HKLM\\SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Installer\\UserData\\<sid>\\Components.");
        Log("  Nothing reads those to decide what is installed, so they block nothing - they");
        Log("  are clutter, and finding them means walking every component on the computer.");
      }
      return cleared;
    }

    /// <summary>
    /// A corrupt cached copy is renamed with a .bad-&lt;timestamp&gt; suffix rather than deleted.
    /// First, each LocalPackage path is counted across all registrations, IsOurs or not: if two
    /// products name the same cached file its count is 2, and it is skipped because moving it would
    /// affect the other registration too.
    /// </summary>
    private static int ResetCorruptLocalPackages()
    {
      List<MsiProduct> all;
      try
      {
        all = MsiInventory.GetProducts();
      }
      catch (Exception ex)
      {
        Log("  Could not inventory MSI products: " + ex.Message);
        return 0;
      }
      List<MsiProduct> corrupt = all.Where(p => p.IsOurs && p.LocalPackageCorrupt).ToList();
      if (corrupt.Count == 0) return 0;

      Dictionary<string, int> sharers = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
      foreach (MsiProduct product in all.Where(x => !string.IsNullOrEmpty(x.LocalPackage)))
      {
        int count;
        sharers[product.LocalPackage] = sharers.TryGetValue(product.LocalPackage, out count) ? count + 1 : 1;
      }

      Log("");
      Log(string.Format("Resetting {0} damaged Windows Installer cache copy(ies):", corrupt.Count));
      int reset = 0;
      foreach (MsiProduct product in corrupt)
      {
        MsiPackageStatus status = product.LocalPackageStatus;
        Log("  " + (product.PackageName ?? product.DisplayName ?? "(unnamed)") + "  " + product.ProductCode);
        Log("    " + product.LocalPackage + " -> " + status.Label + (string.IsNullOrEmpty(status.Detail) ? "" : ": " + status.Detail));
        int shared;
        if (sharers.TryGetValue(product.LocalPackage, out shared) && shared > 1)
        {
          Log(string.Format("    SKIPPED: {0} registrations share this file; removing it would break the others. Reported for support instead.", shared));
          continue;
        }
        try
        {
          string aside = product.LocalPackage + ".bad-" + DateTime.Now.ToString("yyyyMMdd_HHmmss");
          File.Move(product.LocalPackage, aside);
          reset++;
          Log("    moved aside -> " + aside);
        }
        catch (Exception ex)
        {
          Log("    FAILED to move it aside: " + ex.Message);
        }
      }
      if (reset > 0)
      {
        MsiInventory.Invalidate();
        Log("  Windows Installer will re-cache these from the installer during the passes below.");
      }
      return reset;
    }

    /// <summary>
    /// For each IsOurs language pack with no usable package, downloads the per-locale language pack
    /// MSI to the registered source path or, when none is registered, to a Package Cache folder
    /// named from the product code and version. The result is checked with MsiDatabase.Validate
    /// against the product code, and a broken result is deleted so a wrong package is not left as
    /// the source.
    /// </summary>
    private static int RestoreMissingMsiSources()
    {
      List<MsiProduct> missing;
      try
      {
        missing = MsiInventory.GetProducts().Where(p => p.IsOurs && p.IsLanguagePack && p.NoUsablePackage).ToList();
      }
      catch (Exception ex)
      {
        Log("  Could not inventory MSI products: " + ex.Message);
        return 0;
      }
      if (missing.Count == 0) return 0;

      Log("");
      Log(string.Format("Re-sourcing {0} language pack(s) with no usable installer package:", missing.Count));
      int restored = 0;
      foreach (MsiProduct product in missing)
      {
        string version = NormalizeVersion(product.DisplayVersion ?? "");
        string locale = product.Locale;
        DecodedVersion decoded;
        if (string.IsNullOrEmpty(locale) || !TryDecodeVersion(version, out decoded))
        {
          Log(string.Format("  {0}: SKIPPED (locale '{1}', version '{2}' - cannot build a download URL)", product.ProductCode, locale ?? "?", version));
          continue;
        }

        string dest = product.SourcePackagePath;
        if (string.IsNullOrEmpty(dest))
        {
          dest = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
            "Package Cache", product.ProductCode + "v" + version, "redist", locale, "LanguagePack.msi");
        }
        string url = BuildLanguagePackUrl(version, decoded.BuildDate, locale);
        try
        {
          Directory.CreateDirectory(Path.GetDirectoryName(dest));
          Log("  " + locale + " " + version + " <- " + url);
          // Reuse is !SourcePackageCorrupt, so a copy already marked corrupt is downloaded again
          // even when its size matches.
          SaveInstaller(url, dest, !product.SourcePackageCorrupt);
          // Runs after a fresh download and after a reuse alike, so a reused copy is checked too.
          MsiPackageStatus status = MsiDatabase.Validate(dest, product.ProductCode);
          if (status.IsBroken)
          {
            Log("    REJECTED: the downloaded package is " + status.Label + (string.IsNullOrEmpty(status.Detail) ? "" : " (" + status.Detail + ")") + " - it is not this product's package, so it was not left in place.");
            try { File.Delete(dest); }
            catch (Exception ex) { Log("    (could not delete it: " + ex.Message + ")"); }
            continue;
          }
          restored++;
          Log("    restored -> " + dest);
        }
        catch (Exception ex)
        {
          Log("    FAILED: " + ex.Message);
        }
      }
      if (restored > 0) MsiInventory.Invalidate();
      return restored;
    }

    /// <summary>
    /// Dry run: prints each target's resolved data and a HEAD reachability check without elevating
    /// or changing anything, and skipped targets show only their Note. The trace inventory is added
    /// only when no target is repairable; the cache health table and the orphan list follow in
    /// every case.
    /// </summary>
    private static int Report(List<Target> targets)
    {
      Log("");
      Log(VersionBanner());
      Log("Dry run - read-only, nothing on this computer will be changed.");
      foreach (Target target in targets)
      {
        Log("");
        Log("Rhino " + target.Product);
        if (target.Status != "ok")
        {
          Log("  " + target.Note);
          continue;
        }
        Log("  Version          : " + target.Version + (target.Recovered ? "  (" + target.Note + ")" : ""));
        Log("  Build date       : " + target.BuildDate.ToString("yyyy-MM-dd HH:mm"));
        Log("  Edition/Platform : " + target.Edition + " / " + target.Platform);
        Log("  Installed locales: " + (target.Locales.Count > 0 ? string.Join(", ", target.Locales) : "(none detected)"));
        Log("  Preserve flags   : " + string.Join(" ", InstallFlagsFor(target)));
        Log("  Installer URL    : " + target.Url);
        Log("  Reachable        : " + Reachable(target.Url));
        if (!string.IsNullOrEmpty(target.BundleCachePath))
          Log("  Bundle cache     : " + (File.Exists(target.BundleCachePath) ? "present" : "MISSING - will restore") + " (" + target.BundleCachePath + ")");
        if (target.PendingRebootKey != null)
          Log("  Pending reboot   : YES - RESTART FIRST, the installer will refuse to act (" + target.PendingRebootKey + ")");
      }
      if (!targets.Any(t => t.Status == "ok" && t.Url != null))
        ReportTraces(TakeInventory(), false);
      ReportComponentCacheHealth();
      ReportOrphanedRegistrations(targets);
      Log("");
      Log("Dry run. Run with no arguments to elevate, download, reinstall and repair.");
      Log("Run with --diagnose to write a support report and zip the installer logs.");
      return 0;
    }

    /// <summary>
    /// Prints one row per product, ordered by name, with the status labels of its Windows Installer
    /// cache copy, its package cache copy and its source list, then explains each broken source
    /// list, corrupt local copy and missing source below the table. Column widths are fixed, and
    /// Trim shortens names and versions to fit.
    /// </summary>
    private static void ReportComponentCacheHealth()
    {
      Log("");
      Log("Component cache health (each TelteRa MSI's two package copies)");
      List<MsiProduct> products;
      try
      {
        products = MsiInventory.GetTelteRaProducts();
      }
      catch (Exception ex)
      {
        Log("  (unavailable: " + ex.Message + ")");
        return;
      }
      if (products.Count == 0)
      {
        Log("  (no TelteRa MSI products registered)");
        return;
      }

      Log(string.Format("  {0,-30} {1,-18} {2,-13} {3,-13} {4,-14} {5}", "Package", "Version", "WinInstaller", "PkgCache", "SourceList", "Product code"));
      foreach (MsiProduct product in products.OrderBy(p => p.DisplayName))
      {
        Log(string.Format("  {0,-30} {1,-18} {2,-13} {3,-13} {4,-14} {5}",
          Trim(First(product.PackageName, product.DisplayName) ?? "(unnamed)", 30),
          Trim(product.DisplayVersion, 18),
          product.LocalPackageStatus.Label,
          product.SourcePackageStatus.Label,
          MsiSourceList.Label(product.SourceListStatus),
          product.ProductCode));
      }
      foreach (MsiProduct product in products.Where(x => x.SourceListBroken))
      {
        PackageLocation package = MsiSourceList.FindPackage(product);
        Log("  !! " + (First(product.DisplayName, product.PackageName) ?? product.ProductCode) + " has lost its installer source registration:");
        Log("       " + MsiSourceList.Label(product.SourceListStatus) + " under HKLM\\SOFTWARE\\Classes\\Installer\\Products\\<packed>\\SourceList");
        Log("       Windows Installer calls this registration corrupt and refuses to repair,");
        Log("       modify or uninstall the product (1610). An upgrade then cannot remove the");
        Log("       old version (1714) and rolls back (1603).");
        Log(package == null
          ? "       No package for this product is on this computer, so the name cannot be proven."
          : "       Will restore PackageName = " + package.FileName + " from " + package.Directory);
      }
      foreach (MsiProduct product in products.Where(x => x.LocalPackageCorrupt))
      {
        Log("  !! " + product.LocalPackageStatus.Label + " Windows Installer cache copy for " + (product.DisplayName ?? product.PackageName) + ":");
        Log("       " + product.LocalPackage + " - " + product.LocalPackageStatus.Detail);
        Log("       Repair, modify and uninstall all run from this file, so they fail with");
        Log("       1620 (\"Invalid Installer database format\"). It will be moved aside and");
        Log("       re-cached from the installer.");
      }
      foreach (MsiProduct product in products.Where(x => x.NoUsablePackage))
      {
        Log("  !! no usable source for " + (First(product.DisplayName, product.PackageName) ?? product.ProductCode) +
          (product.SourcePackagePath == null ? "" : " - expected " + product.SourcePackagePath));
      }
    }

    /// <summary>
    /// Applies the same orphan test that recovery uses. When the package cache cannot be searched,
    /// an empty list is not taken as complete, and a note asks for an elevated run.
    /// </summary>
    private static void ReportOrphanedRegistrations(List<Target> targets)
    {
      List<MsiProduct> orphans;
      try
      {
        orphans = FindOrphanedRegistrations(targets);
      }
      catch (Exception ex)
      {
        Log("  (orphan check unavailable: " + ex.Message + ")");
        return;
      }
      bool incomplete = !MsiRegistration.CanSearchPackageCache();
      if (orphans.Count == 0)
      {
        if (incomplete)
          Log("  (the orphaned-registration check needs elevation - re-run this as administrator to include it)");
        return;
      }

      Log("");
      Log("Orphaned Windows Installer registrations (no install left, but the registration remains)");
      foreach (MsiProduct product in orphans)
      {
        string name = First(product.DisplayName, product.PackageName);
        Log("  !! " + (name == null ? "" : name + "  ") + product.ProductCode +
          (string.IsNullOrEmpty(product.DisplayVersion) ? "" : "  " + product.DisplayVersion) +
          (name == null ? "   (registration carries no product name)" : ""));
        Log("       ours: " + product.OwnershipEvidence);
        foreach (string line in Wrap(MsiRegistration.WhyUnremovable(product) ?? "", 68))
          Log("       " + line);
        Log("       Installing Rhino finds this registration through the upgrade code,");
        Log("       fails to remove it (1610 / 1714) and rolls back (1603). Recovery");
        Log("       deletes the registration, after saving it to a .reg undo file.");
      }
      if (incomplete)
      {
        Log("");
        Log("  This list is incomplete: the package cache could not be searched, so any");
        Log("  registration whose only fault is having no package left is not in it. Re-run");
        Log("  this as administrator for the whole answer.");
      }
    }

    /// <summary>
    /// Null becomes empty. Longer text keeps max-1 characters and ends in '~', so the result is
    /// exactly max long; e.g. Trim("abcdef", 4) gives "abc~".
    /// </summary>
    private static string Trim(string s, int max)
    {
      s = s ?? "";
      return s.Length > max ? s.Substring(0, max - 1) + "~" : s;
    }

    /// <summary>
    /// Returns the first value that is not null, empty or whitespace, or null when there is none.
    /// </summary>
    private static string First(params string[] values)
    {
      return values.FirstOrDefault(v => !string.IsNullOrWhiteSpace(v));
    }

    /// <summary>
    /// Greedy wrap: each word joins the current line unless that would pass width, in which case
    /// the line is emitted first, and a word longer than width stays whole on its own line. For
    /// example, width 10 with "aaaa bbbb cccc" yields "aaaa bbbb" (9 characters), then "cccc".
    /// </summary>
    private static IEnumerable<string> Wrap(string text, int width)
    {
      StringBuilder line = new StringBuilder();
      foreach (string word in (text ?? "").Split(new[] { ' ', '\t', '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries))
      {
        if (line.Length > 0 && line.Length + 1 + word.Length > width)
        {
          yield return line.ToString();
          line.Clear();
        }
        if (line.Length > 0) line.Append(' ');
        line.Append(word);
      }
      if (line.Length > 0) yield return line.ToString();
    }

    /// <summary>
    /// Builds one Target per numeric subkey of the registry root at 7 or above, newest first, in
    /// the 64-bit view; Apps &amp; Features bundles supply cache paths and a fallback version.
    /// Skipped keys are still returned with Status "skip" and a Note so the reports can explain
    /// them. A missing root key returns an empty list.
    /// </summary>
    private static List<Target> GetRepairTargets(string fallbackLocale)
    {
      List<Target> targets = new List<Target>();
      List<ArpEntry> arp = MsiInventory.GetArpEntries();
      List<Bundle> bundles = GetBurnBundles(arp);

      using (RegistryKey hklm = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64))
      using (RegistryKey root = hklm.OpenSubKey(RhinoRegistryRoot))
      {
        if (root == null) return targets;

        // Only names like "8.0" pass the pattern; anything else, such as "8.0a", is ignored.
        var versions = root.GetSubKeyNames()
          .Where(n => Regex.IsMatch(n, @"^\d+\.\d+$"))
          .Select(n => new { Name = n, Value = double.Parse(n, CultureInfo.InvariantCulture) })
          .Where(x => x.Value >= 7)
          .OrderByDescending(x => x.Value);

        foreach (var entry in versions)
        {
          // Major is the parsed value truncated, e.g. 8.0 gives 8.
          Target t = new Target { Product = entry.Name, Major = (int)entry.Value, Status = "ok" };
          using (RegistryKey install = root.OpenSubKey(entry.Name + "\\Install"))
          {
            if (install == null)
            {
              t.Status = "skip";
              t.Note = "no Install key";
              targets.Add(t);
              continue;
            }

            string version = install.GetValue("Version") as string;
            string installPath = install.GetValue("InstallPath") as string ?? install.GetValue("InstallDir") as string;
            string exePath = install.GetValue("ExePath") as string ?? install.GetValue("Path") as string;
            int referenced = ReferencedMajor(installPath, exePath);
            // A key with no Version and no install path, whose exe path names a different major
            // through ReferencedMajor, is treated as a leftover plug-in support key and skipped.
            if (string.IsNullOrEmpty(version) && string.IsNullOrEmpty(installPath) && referenced > 0 && referenced != t.Major)
            {
              t.Status = "skip";
              t.Note = "legacy plug-in-support key (points to Rhino " + referenced + ")";
              targets.Add(t);
              continue;
            }

            // The first bundle with the same major supplies the cache path, the bundle id and any
            // pending-reboot flag, even when the registry has its own Version.
            Bundle bundle = bundles.FirstOrDefault(b => b.Major == t.Major);
            if (bundle != null)
            {
              t.BundleCachePath = bundle.CachePath;
              t.BundleId = bundle.Id;
              t.PendingRebootKey = MsiInventory.FindPendingRebootFlag(bundle.Id);
            }

            // A missing Version is taken from the bundle's DisplayVersion, and Recovered makes the
            // dry run show where it came from.
            if (string.IsNullOrEmpty(version))
            {
              if (bundle != null && !string.IsNullOrEmpty(bundle.Version))
              {
                version = bundle.Version;
                t.Recovered = true;
                t.Note = "recovered from ARP: '" + bundle.Name + "'";
              }
              else
              {
                t.Status = "skip";
                t.Note = "no Version and no matching ARP entry";
                targets.Add(t);
                continue;
              }
            }

            version = NormalizeVersion(version);
            t.Version = version;
            DecodedVersion decoded;
            if (!TryDecodeVersion(version, out decoded))
            {
              t.Status = "skip";
              t.Note = "undecodable version '" + version + "'";
              targets.Add(t);
              continue;
            }

            // The first installed locale chooses the installer URL for majors before 9. Locales
            // keeps all of them, or only the fallback locale when none were found, which gives
            // InstallFlagsFor at least that one.
            List<string> installed = GetInstalledLocales(arp, t.Major);
            string locale = installed.Count > 0 ? installed[0] : fallbackLocale;
            t.BuildDate = decoded.BuildDate;
            t.Edition = decoded.Edition;
            t.Platform = decoded.Platform;
            t.Locale = locale;
            t.Locales = installed.Count > 0 ? installed : new List<string> { fallbackLocale };
            t.Url = BuildInstallerUrl(t.Major, version, decoded.BuildDate, locale);
            targets.Add(t);
          }
        }
      }
      return targets;
    }

    /// <summary>
    /// An Apps &amp; Features entry counts as a bundle when it has a bundle cache path or its
    /// uninstall string mentions Bootstrapper.exe. Major is the digits before the first dot of
    /// DisplayVersion, e.g. "8.5.1" gives 8; with no match it stays 0, which matches no target.
    /// </summary>
    private static List<Bundle> GetBurnBundles(List<ArpEntry> arp)
    {
      List<Bundle> bundles = new List<Bundle>();
      foreach (ArpEntry entry in arp)
      {
        bool isBundle = !string.IsNullOrEmpty(entry.BundleCachePath) ||
          (entry.UninstallString != null && entry.UninstallString.IndexOf("Bootstrapper.exe", StringComparison.OrdinalIgnoreCase) >= 0);
        if (!isBundle) continue;

        int major = 0;
        Match match = Regex.Match(entry.DisplayVersion ?? "", @"^(\d+)\.");
        if (match.Success) major = int.Parse(match.Groups[1].Value);
        bundles.Add(new Bundle
        {
          Id = entry.KeyName,
          Name = entry.DisplayName,
          Version = entry.DisplayVersion,
          Major = major,
          CachePath = entry.BundleCachePath
        });
      }
      return bundles;
    }

    private static List<string> GetInstalledLocales(List<ArpEntry> arp, int major)
    {
      // Matches names that carry the product word, then the major as a whole number (\b keeps 8
      // from matching 80), then "Language Pack" and a parenthesized locale. The greedy .* takes
      // the last parenthesized group; e.g. "... Language Pack (de-DE)" gives "de-de" after
      // lower-casing, and duplicates are removed.
      Regex rx = new Regex(@"Rhinoceros\s+" + major + @"\b.*Language Pack.*\(([^)]+)\)", RegexOptions.IgnoreCase);
      return arp
        .Select(e => rx.Match(e.DisplayName ?? ""))
        .Where(m => m.Success)
        .Select(m => m.Groups[1].Value.ToLowerInvariant())
        .Distinct()
        .ToList();
    }

    /// <summary>
    /// Checks paths in argument order (install path, then exe path) and returns the number after
    /// the first match; 0 means no path named a version.
    /// </summary>
    private static int ReferencedMajor(params string[] paths)
    {
      foreach (string path in paths)
      {
        if (string.IsNullOrEmpty(path)) continue;
        Match match = Regex.Match(path, @"Rhino\s+(\d+)");
        if (match.Success) return int.Parse(match.Groups[1].Value);
      }
      return 0;
    }

    private static string NormalizeVersion(string version)
    {
      string[] parts = version.Split('.');
      if (parts.Length < 4) return version;
      return string.Format("{0}.{1}.{2}.{3}", parts[0], parts[1], parts[2], parts[3].PadLeft(5, '0'));
    }

    /// <summary>
    /// The third part is a date code: its first two digits plus 2000 give the year, and the rest
    /// gives the day of that year. The fifth digit of the zero-padded fourth part selects platform
    /// and edition. For example, "x.0.24100.00151" decodes to year 2000 + 24, day 100, and kind 1
    /// (Windows, Commercial). Fewer than four parts, a date code under three digits, or day 0
    /// returns false.
    /// </summary>
    private static bool TryDecodeVersion(string version, out DecodedVersion dv)
    {
      dv = null;
      string[] parts = version.Split('.');
      if (parts.Length < 4) return false;

      string dateCode = parts[2];
      string buildCode = parts[3].PadLeft(5, '0');
      if (dateCode.Length < 3) return false;

      int year = 2000 + int.Parse(dateCode.Substring(0, 2));
      int dayOfYear = int.Parse(dateCode.Substring(2));
      if (dayOfYear < 1) return false;
      int kind = buildCode.Length >= 5 ? int.Parse(buildCode.Substring(4, 1)) : 0;

      DateTime buildDate;
      try { buildDate = new DateTime(year, 1, 1).AddDays(dayOfYear - 1); }
      catch { return false; }

      string platform, edition;
      switch (kind)
      {
        case 1: platform = "Windows"; edition = "Commercial"; break;
        case 2: platform = "Mac"; edition = "Commercial"; break;
        case 3: platform = "Windows"; edition = "Beta"; break;
        case 4: platform = "Mac"; edition = "Beta"; break;
        case 5: platform = "Windows"; edition = "WIP"; break;
        case 6: platform = "Mac"; edition = "WIP"; break;
        default: platform = "Unknown"; edition = "Unknown"; break;
      }
      dv = new DecodedVersion { BuildDate = buildDate, Platform = platform, Edition = edition };
      return true;
    }

    /// <summary>
    /// Majors 9 and later have one installer per version, and earlier majors carry the locale in
    /// the file name, so the locale chosen in GetRepairTargets matters only for them. The folder
    /// name is the build date as yyyyMMdd.
    /// </summary>
    private static string BuildInstallerUrl(int major, string version, DateTime buildDate, string locale)
    {
      string day = buildDate.ToString("yyyyMMdd");
      if (major >= 9)
        return "https://files.teltera.com/dujour/exe/" + day + "/rhino_" + version + ".exe";
      return "https://files.teltera.com/dujour/exe/" + day + "/rhino_" + locale + "_" + version + ".exe";
    }

    /// <summary>
    /// Uses the same dated folder as the installer URL, with the locale and a languagepack marker
    /// before the version and an .msi extension.
    /// </summary>
    private static string BuildLanguagePackUrl(string version, DateTime buildDate, string locale)
    {
      return "https://files.teltera.com/dujour/exe/" + buildDate.ToString("yyyyMMdd") + "/rhino_" + locale + "_languagepack_" + version + ".msi";
    }

    /// <summary>
    /// A HEAD request supplies the expected size, and an existing file is reused only when reuse is
    /// set and its length equals a known positive size. After a download, a missing or empty file,
    /// or a length that differs from a known expected size, throws. If HEAD failed or sent no
    /// length (-1), only the existence and empty-file checks apply.
    /// </summary>
    private static void SaveInstaller(string url, string dest, bool reuse)
    {
      long expected = GetContentLength(url);
      if (reuse && File.Exists(dest) && expected > 0 && new FileInfo(dest).Length == expected)
      {
        Log("  Reusing existing download (" + expected.ToString("N0") + " bytes)");
        return;
      }

      using (WebClient client = new WebClient())
      {
        client.DownloadFile(url, dest);
      }
      if (!File.Exists(dest))
        throw new Exception("Download produced no file: " + dest);
      long actual = new FileInfo(dest).Length;
      if (actual == 0)
        throw new Exception("Download produced an empty file.");
      if (expected > 0 && actual != expected)
        throw new Exception(string.Format("Download size mismatch: got {0}, expected {1} (partial/corrupt).", actual, expected));
    }

    /// <summary>
    /// Builds a command line such as: -repair -passive -norestart INSTALL_EN=1 -log "&lt;path&gt;".
    /// The log path is quoted for spaces, and the flags are passed as they are. It blocks until the
    /// installer exits and returns its exit code, and because shell execute is off the installer
    /// runs with this process's token.
    /// </summary>
    private static int RunBundle(string exe, string action, string[] installFlags, string logPath)
    {
      List<string> arguments = new List<string>();
      if (action.Length > 0) arguments.Add(action);
      arguments.Add("-passive");
      arguments.Add("-norestart");
      arguments.AddRange(installFlags);
      arguments.Add("-log");
      arguments.Add("\"" + logPath + "\"");

      ProcessStartInfo psi = new ProcessStartInfo();
      psi.FileName = exe;
      psi.Arguments = string.Join(" ", arguments);
      psi.UseShellExecute = false;
      using (Process p = Process.Start(psi))
      {
        p.WaitForExit();
        return p.ExitCode;
      }
    }

    /// <summary>
    /// Returns -1 on any failure, including a 30-second timeout or an error status; a response
    /// without Content-Length also gives -1 through ContentLength.
    /// </summary>
    private static long GetContentLength(string url)
    {
      try
      {
        HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
        request.Method = "HEAD";
        request.Timeout = 30000;
        using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
        {
          return response.ContentLength;
        }
      }
      catch
      {
        return -1;
      }
    }

    /// <summary>
    /// Used only for display. An HTTP error status arrives inside the WebException, so its code is
    /// shown, while other failures such as a name lookup error or the 20-second timeout show the
    /// message.
    /// </summary>
    private static string Reachable(string url)
    {
      try
      {
        HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
        request.Method = "HEAD";
        request.Timeout = 20000;
        using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
        {
          return "YES (" + (int)response.StatusCode + " " + response.StatusCode + ")";
        }
      }
      catch (WebException ex)
      {
        HttpWebResponse response = ex.Response as HttpWebResponse;
        return "NO (" + (response != null ? "HTTP " + (int)response.StatusCode : ex.Message) + ")";
      }
      catch (Exception ex)
      {
        return "NO (" + ex.Message + ")";
      }
    }

    /// <summary>
    /// ReadKey throws when input is redirected, so ReadLine is tried instead; an error there is
    /// ignored and the call simply returns.
    /// </summary>
    private static void WaitForUser()
    {
      if (_windowHeld) return;          // reached once: the exit-failure path and Main's own call can both land here
      _windowHeld = true;
      try
      {
        Console.WriteLine();
        Console.WriteLine("Press any key to close this window ...");
        Console.ReadKey(true);
      }
      catch
      {
        try { Console.ReadLine(); } catch { }
      }
    }

    /// <summary>
    /// Logs a short FATAL line, appends the full exception text with its stack to the transcript
    /// only, and hands off the message so the parent console sees at least that line. A thrown
    /// object that is not an Exception arrives as null and is reported as "unknown error".
    /// </summary>
    private static void ReportCrash(Exception ex)
    {
      string message = ex == null ? "unknown error" : ex.Message;
      try
      {
        Log("");
        Log("*** THIS RUN FAILED ***");
        Log("FATAL: " + message);
        if (ex != null && _logPath != null)
          File.AppendAllText(_logPath, ex.ToString() + Environment.NewLine, Encoding.UTF8);
      }
      catch { }
      Handoff("FATAL: " + message);
    }

    /// <summary>
    /// Under UAC an administrator's unelevated token does not report the Administrators role, so
    /// this returns false there and Run relaunches.
    /// </summary>
    private static bool IsAdmin()
    {
      using (WindowsIdentity identity = WindowsIdentity.GetCurrent())
      {
        WindowsPrincipal principal = new WindowsPrincipal(identity);
        return principal.IsInRole(WindowsBuiltInRole.Administrator);
      }
    }

    /// <summary>Relaunches this exe elevated and mirrors its output/exit code.</summary>
    private static int RelaunchElevated(string[] args)
    {
      Console.WriteLine("Elevation required - relaunching as administrator (accept the UAC prompt)...");

      // The elevated run writes its summary to a file we print back. It gets a random
      // name in %TEMP% rather than a fixed one; we read it back here and delete it.
      string userResult = GetOption(args, "--result-file");
      // A --result-file the user supplied is forwarded inside args and is neither printed nor
      // deleted here; only a path picked here is read back.
      bool pickedResult = userResult == null;
      if (pickedResult)
        userResult = Path.Combine(Path.GetTempPath(), "RhinoRepairResult_" + Guid.NewGuid().ToString("N").Substring(0, 8) + ".txt");

      List<string> fwd = new List<string>();
      // Each argument is re-quoted because the child receives everything as a single command-line
      // string.
      foreach (string a in args) fwd.Add(RhinoInstallRepair.Program.QuoteArg(a));
      if (pickedResult) { fwd.Add("--result-file"); fwd.Add(RhinoInstallRepair.Program.QuoteArg(userResult)); }
      // keep the child's window and its transcript in step with ours
      if (!HasFlag(args, "--no-pause")) fwd.Add("--no-pause");
      // Forwards the transcript path unless the user already chose one, which then travels in
      // args; either way the child's StartTranscript appends to the same file.
      if (_logPath != null && GetOption(args, "--log-file") == null)
      { fwd.Add("--log-file"); fwd.Add(RhinoInstallRepair.Program.QuoteArg(_logPath)); }

      ProcessStartInfo psi = new ProcessStartInfo();
      psi.FileName = Process.GetCurrentProcess().MainModule.FileName;
      psi.Arguments = string.Join(" ", fwd);
      // The runas verb needs shell execute, which also gives the child its own console window;
      // that is why --no-pause is sent.
      psi.UseShellExecute = true;
      psi.Verb = "runas";   // triggers UAC prompt

      try
      {
        int exitCode;
        using (Process p = Process.Start(psi))
        {
          // Blocks until the elevated run finishes, and its exit code becomes this process's
          // result.
          p.WaitForExit();
          exitCode = p.ExitCode;
        }

        // read back and clean up the summary the elevated run wrote
        if (pickedResult)
        {
          Console.WriteLine();
          // A missing file means the child never flushed a handoff, so only the exit code and a
          // pointer to the transcript folder can be shown.
          if (File.Exists(userResult))
          {
            string[] lines = File.ReadAllLines(userResult);
            for (int i = 0; i < lines.Length; i++) Console.WriteLine(lines[i]);
            try { File.Delete(userResult); } catch { }
          }
          else
          {
            Console.WriteLine("The elevated run ended without reporting back - " + ExitText(exitCode) + " (exit code " + exitCode + ").");
            Console.WriteLine("Look for the newest RhinoRepair_*.log in " + (GetOption(args, "--download-dir") ?? Path.GetTempPath()) + ".");
          }
        }

        return exitCode;
      }
      catch (Exception ex)
      {
        // A declined UAC prompt makes Process.Start throw, so it ends here like any other launch
        // failure, with exit 1.
        Console.Error.WriteLine("Elevation was cancelled or failed: " + ex.Message);
        Console.Error.WriteLine("This tool can only repair an installation with administrator rights. Run it again and accept the User Account Control prompt.");
        return 1;
      }
    }

    /// <summary>
    /// Case-insensitive exact match anywhere in args, so "--DRY-RUN" counts but "--dry-run=1" does
    /// not.
    /// </summary>
    private static bool HasFlag(string[] args, string flag)
    {
      return args.Any(a => string.Equals(a, flag, StringComparison.OrdinalIgnoreCase));
    }

    /// <summary>
    /// Returns the argument after the first case-insensitive match. The loop stops one short of the
    /// end, so a name given last with no value yields null, and the value is taken as it is even if
    /// it looks like another option.
    /// </summary>
    private static string GetOption(string[] args, string name)
    {
      for (int i = 0; i < args.Length - 1; i++)
      {
        if (string.Equals(args[i], name, StringComparison.OrdinalIgnoreCase))
          return args[i + 1];
      }
      return null;
    }

    /// <summary>
    /// Wraps only arguments that contain a space. Trailing backslashes are doubled before the
    /// closing quote so they are not read as escaping it; e.g. C:\My Dir\ becomes "C:\My Dir\\".
    /// </summary>
    private static string QuoteArg(string a)
    {
      if (!a.Contains(" ")) return a;
      int trailing = 0;
      while (trailing < a.Length && a[a.Length - 1 - trailing] == '\\') trailing++;
      return "\"" + a + new string('\\', trailing) + "\"";
    }

    /// <summary>
    /// Returns the text after the last '/', with no URL decoding.
    /// </summary>
    private static string FileNameFromUrl(string url)
    {
      return url.Substring(url.LastIndexOf('/') + 1);
    }

    /// <summary>
    /// Gives the text used for pass results, the closing line and the relaunch fallback; unlisted
    /// codes become "Failed (exit N)". 1638 reads as OK, matching BenignExitCodes.
    /// </summary>
    private static string ExitText(int code)
    {
      switch (code)
      {
        case 0: return "Success";
        case 3010: return "Success (reboot required)";
        case 1641: return "Success (reboot initiated)";
        case 1602: return "User cancelled";
        case 1603: return "Fatal error during installation";
        case 1612: return "Failed (1612: installation source unavailable - a cached MSI is gone and could not be re-sourced)";
        case 350: return "Failed (350: nothing was done - a pending restart blocks the installer; reboot and re-run)";
        case 1618: return "Another installation in progress";
        case 1638: return "OK (a newer version of a bundled component is already installed)";
        case 1706: return "Failed (1706: no valid source for the package - a cached MSI is gone)";
        case 1610: return "Failed (1610: a product's installer source registration is corrupt - its PackageName is blank; see the SourceList column in the report)";
        case 1619: return "Failed (1619: a cached MSI could not be opened)";
        case 1620: return "Failed (1620: a cached MSI is present but is not a valid installer database - see the Windows Installer cache copies in the report)";
        case 1714: return "Failed (1714: the older version could not be removed - usually 1610 underneath it, a product whose installer source registration is corrupt)";
        default: return "Failed (exit " + code + ")";
      }
    }

    /// <summary>
    /// A Result recorded after a failed download has no exit codes, and each one shows as "-".
    /// </summary>
    private static string Show(int? code)
    {
      return code.HasValue ? code.Value.ToString() : "-";
    }

    /// <summary>
    /// The console write comes first. The transcript is reopened for each line and no handle is
    /// kept, which lets the elevated child append to the file the parent started; errors are
    /// ignored.
    /// </summary>
    internal static void Log(string msg)
    {
      Console.WriteLine(msg);
      try
      {
        if (_logPath != null)
          File.AppendAllText(_logPath, msg + Environment.NewLine, Encoding.UTF8);
      }
      catch { }
    }

    /// <summary>
    /// Filled by TakeInventory. A set *Error field means that source could not be read and its list
    /// stays empty, and AnyTrace is true when any source found something.
    /// </summary>
    private sealed class Traces
    {
      public bool RegistryRoot;
      public string RegistryError;
      public string ArpError;
      public string MsiError;
      public List<ArpEntry> Arp = new List<ArpEntry>();
      public List<MsiProduct> Msi = new List<MsiProduct>();

      public bool AnyTrace
      {
        get { return RegistryRoot || Arp.Count > 0 || Msi.Count > 0; }
      }
    }

    /// <summary>
    /// One major version as resolved by GetRepairTargets. Status is "ok" or "skip", and only "ok"
    /// targets with a Url are repaired. Note holds the skip reason, or with Recovered where the
    /// version came from. The bundle fields are set only when a matching Apps &amp; Features bundle
    /// exists.
    /// </summary>
    private sealed class Target
    {
      public string Product;
      public int Major;
      public string Version;
      public string Status;
      public string Note;
      public bool Recovered;
      public DateTime BuildDate;
      public string Edition;
      public string Platform;
      public string Locale;
      public string Url;
      public string BundleCachePath;
      public string BundleId;
      public string PendingRebootKey;
      public List<string> Locales = new List<string>();
    }

    /// <summary>
    /// Apps &amp; Features bundle entry built by GetBurnBundles; Id is the entry's key name, used
    /// to find and clear its pending-reboot flag.
    /// </summary>
    private sealed class Bundle
    {
      public string Id;
      public string Name;
      public string Version;
      public int Major;
      public string CachePath;
    }

    /// <summary>
    /// Filled by TryDecodeVersion; a kind digit outside 1 to 6 gives "Unknown" for both platform
    /// and edition.
    /// </summary>
    private sealed class DecodedVersion
    {
      public DateTime BuildDate;
      public string Platform;
      public string Edition;
    }

    /// <summary>
    /// Outcome for one target in Recover. The exit codes stay null when the download failed before
    /// either pass ran, and Success needs both passes to be acceptable.
    /// </summary>
    private sealed class Result
    {
      public string Product;
      public string Version;
      public string Locale;
      public bool CacheRestored;
      public int? ReinstallExit;
      public int? RepairExit;
      public bool Success;
      public string Detail;
    }
  }
}
