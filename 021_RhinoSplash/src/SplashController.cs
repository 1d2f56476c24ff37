using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;

namespace RhinoSplash
{
  /// <summary>
  /// Joins the splash's parts: its data (SplashData), its command queue (CommandScheduler) and its one
  /// view, the Splash form. While the host starts, the form runs on a Windows Forms thread of its own,
  /// so that it keeps painting and answering clicks; every call that touches the form is passed to that
  /// thread.
  /// </summary>
  internal static class SplashController
  {
    static Splash g_view;

    public static SplashData Data => SplashData.Instance;

    public static CommandScheduler Commands => CommandScheduler.Instance;

    /// <summary>
    /// Set by the skin once the host has finished starting (its HideSplash); queued commands run from
    /// then on.
    /// </summary>
    public static bool RhinoIsInitialized { get; set; }

    /// <summary>
    /// True while a dialog opened from the splash is up: the splash then neither fades nor hides.
    /// </summary>
    public static bool ChildDialogVisible { get; set; }

    /// <summary>
    /// The view may fade away once the host has started and no dialog of the splash is up.
    /// </summary>
    public static bool IsOkToHideView => RhinoIsInitialized && !ChildDialogVisible;

    public static bool RecentFileExists => Data.RecentFiles.Count > 0;

    /// <summary>
    /// The view, while it is open (null before it is shown and after it is closed).
    /// </summary>
    public static Splash View => g_view;

    /// <summary>
    /// Creates the view and runs it on a new Windows Forms thread; returns once it is created.
    /// As help (ShowHelp), the form shows without a progress bar and never hides by itself.
    /// </summary>
    public static void ShowView(bool asHelp)
    {
      if (g_view != null)
      {
        // The view hidden after the start (its body disabled by a choice made on it) shows again as asked.
        ViewInvoke(new MethodInvoker(() => { g_view.EnableMainBodyPanel(); g_view.Show(); g_view.Activate(); }));
        return;
      }
      var created = new ManualResetEventSlim();
      var thread = new Thread(() =>
      {
        var view = new Splash { ShowingAsHelp = asHelp };
        view.InitializeView();
        g_view = view;
        view.Load += (s, e) => Data.BeginIsUpdateAvailable();
        view.FormClosed += (s, e) => Application.ExitThread();
        var handle = view.Handle; // the form's window exists before Run shows it, so calls can be passed to its thread
        created.Set();
        Application.Run(view);
      });
      thread.SetApartmentState(ApartmentState.STA);
      thread.IsBackground = true;
      thread.Start();
      created.Wait();
    }

    /// <summary>
    /// Runs the method on the view's thread and waits for it; nothing happens when there is no view.
    /// </summary>
    public static void ViewInvoke(Delegate method)
    {
      var view = g_view;
      if (view == null || view.IsDisposed)
        return;
      if (view.InvokeRequired)
        view.Invoke(method);
      else
        method.DynamicInvoke();
    }

    /// <summary>
    /// Hides the view (it can be shown again as help).
    /// </summary>
    public static void HideView()
    {
      ViewInvoke(new MethodInvoker(() => g_view?.Hide()));
    }

    /// <summary>
    /// Closes the view and ends its thread.
    /// </summary>
    public static void DestroyView()
    {
      var view = g_view;
      g_view = null;
      if (view == null || view.IsDisposed)
        return;
      view.FormIsClosing = true;
      if (view.InvokeRequired)
        view.BeginInvoke(new MethodInvoker(view.Close));
      else if (view.Visible)
        view.Close();
    }

    /// <summary>
    /// A command was queued: the user has chosen what to do, so the splash takes no more clicks.
    /// </summary>
    public static void DisableSplash()
    {
      g_view?.DisableMainBodyPanel();
    }

    public static void SetActiveTab(Tabs tab)
    {
      ViewInvoke(new MethodInvoker(() => g_view?.SetActiveTab(tab)));
    }

    public static void SetFileToOpen(string path)
    {
      g_view?.SetFileToOpen(path);
    }

    public static void ShowFileOpenDialog()
    {
      Commands.ShowOpenDialog();
    }

    /// <summary>
    /// The model the host was started with: the first argument of the program that names a .3dm file.
    /// </summary>
    public static string GetFileOnCommandLine()
    {
      return Environment.GetCommandLineArgs().Skip(1).FirstOrDefault(a =>
        string.Equals(Path.GetExtension(a), ".3dm", StringComparison.OrdinalIgnoreCase) && File.Exists(a));
    }

    public static bool IsFileOnCommandLine() => GetFileOnCommandLine() != null;
  }
}
