using System;
using System.IO;
using System.Text.Json;
using System.Threading;
#if WINDOWS
using System.Windows.Threading;
#endif
using Eto;
using Eto.Forms;
using Eto.Drawing;

using Rhino;
using Rhino.UI;
using Rhino.Runtime;

namespace RhinoGreet
{
public class RhinoGreetSkin : Skin
{
  #region m_view
  //-------------------------- Fields -----------------------------
  protected readonly bool m_hasBootSplash;
  //-----------------------Static Fields ------------------------
  static readonly RhinoGreetModel s_model = new RhinoGreetModel();
  #endregion

  #region methods
  //-------------------- Static Methods --------------------

  /// <summary>
  /// Must use Skin's OpenNewDocument
  /// </summary>
  public static RhinoDoc OpenDocumentFromTemplate(string templatePath)
  {
    // A null template path is passed on as an empty string.
    return OpenNewDocument(templatePath ?? string.Empty);
  }

  public RhinoGreetSkin() : base()
  {
    m_hasBootSplash = HasBootSplash;
    // The last state is restored before any window is shown, so the first view starts from it.
    RhinoGreetState.TryLoad(GetPluginDirectory(), s_model);
    RhinoApp.Closing += OnRhinoClosing;
  }

  protected override void ShowSplash()
  {
    // With a boot splash present, the welcome window waits until OnEndLoadAtStartPlugIns has
    // dismissed that splash.
    if (m_hasBootSplash) return;
    ShowGreetSafe();
  }
  protected override void HideSplash()
  {
    s_model.OnSkinHideSplash();
  }
  protected override void ShowHelp()
  {
    s_model.MarkRhinoReady();
    ShowGreetOnPage(GreetPage.Utility, UtilityMode.ChooseTemplate, about: true);
  }
  protected override void ShowChooseTemplate()
  {
    ShowGreetOnPage(GreetPage.Utility, UtilityMode.ChooseTemplate);
  }
  protected override void ShowChooseRecent()
  {
    ShowGreetOnPage(GreetPage.Utility, UtilityMode.ChooseRecents);
  }
  protected override void OnMainFrameWindowCreated()
  {
    s_model.OnSkinMainFrameWindowCreated();
  }
  protected override void OnLicenseCheckCompleted()
  {
    s_model.OnSkinLicenseCheckCompleted();
    // Opens the window after the license check only when a startup greeting was requested and none
    // is showing.
    if (!s_model.IsGreeting && s_model.IsStartupGreet) ShowGreetSafe();
  }
  protected override void OnBuiltInCommandsRegistered()
  {
    s_model.OnSkinBuiltInCommandsRegistered();
  }
  protected override void OnBeginLoadAtStartPlugIns(int expectedCount)
  {
    s_model.OnSkinBeginLoadAtStartPlugIns(expectedCount);
  }
  protected override void OnEndLoadAtStartPlugIns()
  {
    s_model.OnSkinEndLoadAtStartPlugIns();
    if (m_hasBootSplash)
    {
      DismissBootSplash();
      ShowGreetSafe();
    }
    s_model.PumpEventLoop();
  }
  protected override void OnBeginLoadPlugIn(string description)
  {
    // Plugins loaded after startup do not move the loading progress.
    if (s_model.IsRhinoReady) return;
    s_model.OnSkinBeginLoadPlugIn(description);
    if (m_hasBootSplash)
    {
      SetBootSplashProgress(s_model.LoadProgress);
      s_model.PumpEventLoop();
    }
  }
  protected override void OnEndLoadPlugIn()
  {
    s_model.OnSkinEndLoadPlugIn();
  }

  protected string GetPluginDirectory()
  {
    return Path.GetDirectoryName(SettingsDirectory);
  }

  #endregion

  #region events
  //----------------------- Events -------------------------
  void ShowGreetSafe()
  {
    // Once the application is ready, the in-process about view is used instead of a separate
    // thread.
    if (s_model.IsRhinoReady)
    {
      ShowHelp();
      return;
    }
    var settings = Settings;
    var shown = new ManualResetEventSlim();
    // When the welcome window opens before the application is ready, it runs on its own STA thread
    // with a separate Eto application, so it can pump events while the main thread is still
    // loading.
    var thread = new Thread(()=>
    {
      // Unhandled dispatcher errors on this thread are reported and marked handled, so a fault in
      // the welcome window does not end the load.
#if WINDOWS // the WPF dispatcher (WindowsBase) exists only in a net*-windows build with WPF
      Dispatcher.CurrentDispatcher.UnhandledException += (s, e) => { HostUtils.ExceptionReport("RhinoGreetSkin.ShowGreetSafe", e.Exception); e.Handled = true; };
#endif

      try
      {
        using (var app = new Application(Eto.Platform.Copy()))
        {
          try
          {
            s_model.BeginAsync(app, settings);
            // ShowGreet blocks in ShowModal until the window closes; the finally block then always
            // ends the startup event loop, even if showing failed (or a window was showing already).
            ShowGreet(GreetPage.Utility, default, false, startup: true, shown: shown.Set);
          }
          finally { shown.Set(); s_model.EndStartupEventLoop(app, settings); }
        }
      }
      catch (Exception ex) { HostUtils.ExceptionReport("RhinoGreetSkin.ShowGreetSafe", ex); }
    });
    thread.TrySetApartmentState(ApartmentState.STA);
    // As a background thread, it cannot keep the process alive once the application exits.
    thread.IsBackground = true;
    thread.Start();
    // Returns once the window is shown, so the host's next steps (the license check, HideSplash) find it.
    SpinWait.SpinUntil(() => shown.IsSet || !thread.IsAlive);
  }

  void ShowGreetOnPage(GreetPage page, UtilityMode? mode, bool about = false)
  {
    if (!s_model.IsGreeting) s_model.BeginAsync(null, Settings);
    ShowGreet(page, mode, setOwner: true, startup: false, about: about);
  }

  void OnRhinoClosing(object sender, EventArgs e)
  {
    // Unsubscribes first so the state is saved and the window closed only once.
    RhinoApp.Closing -= OnRhinoClosing;
    RhinoGreetState.TrySave(GetPluginDirectory(), s_model);
    s_model.CloseGreeting();
  }

  static void ShowGreet(GreetPage page, UtilityMode? mode, bool setOwner, bool startup, bool about = false, Action shown = null)
  {
    s_model.IsStartupGreet = startup;
    s_model.Page = page;
    // A null mode keeps the current mode.
    s_model.Mode = mode ?? s_model.Mode;
    s_model.IsAboutGreet = about;

    // The page, mode and flags above are set even when a window is already showing, so the open
    // window switches to the requested view instead of a second window opening.
    if (s_model.IsGreeting) return;

    var greet = new RhinoGreet()
    {
      DataContext = s_model,
      Owner = setOwner ? RhinoEtoApp.MainWindowForOwner : null
    };
    greet.Shown += (s, e) => { s_model.PumpEventLoop(); shown?.Invoke(); };
    greet.Closed += async (s, e) => greet.Dispose();
    s_model.BeginGreeting();
    greet.ShowModal();
  }
  //-------------------------------------------------------
  #endregion
}
}
