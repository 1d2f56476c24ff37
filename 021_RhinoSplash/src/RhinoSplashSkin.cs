using System;
using System.IO;
using Rhino;
using Rhino.Runtime;

namespace RhinoSplash
{
  /// <summary>
  /// The splash as the host starts it: the host creates this skin before it starts, then calls its
  /// members as start-up goes on. The splash shows at once, takes the license state when the check is
  /// done, and once the host has started, runs what the user chose on it (CommandScheduler) and fades
  /// away. Help (the About box) and the template and recent-file choosers show the same form.
  /// </summary>
  public class RhinoSplashSkin : Skin
  {
    const string SPLASH_SETTINGS_OVERRIDE_KEY = "Rhino.Splash.SettingsOverride";
    const string SPLASH_CARD_VISIBILITY_OVERRIDE_KEY = "Rhino.Splash.ShowCards";

    static RhinoSplashSkin g_skin;

    public RhinoSplashSkin()
    {
      g_skin = this;
    }

    protected override void ShowSplash()
    {
      SplashController.ShowView(false);
    }

    protected override void OnLicenseCheckCompleted()
    {
      SplashController.View?.RefreshLicenseDetailsPaneAsync();
    }

    protected override void OnBeginLoadPlugIn(string description)
    {
      SplashController.View?.SetStatusText(description);
    }

    /// <summary>
    /// The host has started and its main window shows: queued commands run now, and the splash
    /// fades away by itself.
    /// </summary>
    protected override void HideSplash()
    {
      SplashController.RhinoIsInitialized = true;
      SplashController.View?.RhinoLoadComplete();
      SplashController.Commands.ExecuteCommandQueue();
    }

    protected override void ShowHelp()
    {
      SplashController.ShowView(true);
    }

    protected override void ShowChooseTemplate()
    {
      SplashController.ShowView(true);
      SplashController.SetActiveTab(Tabs.New);
    }

    protected override void ShowChooseRecent()
    {
      SplashController.ShowView(true);
      SplashController.SetActiveTab(Tabs.Recent);
    }

    /// <summary>
    /// Whether the splash shows the vendor's cards (news, tips, marketing image): on unless the
    /// skin's settings turn them off.
    /// </summary>
    public static bool GetSplashCardVisibility()
    {
      return g_skin == null || g_skin.Settings.GetBool(SPLASH_CARD_VISIBILITY_OVERRIDE_KEY, true);
    }

    /// <summary>
    /// A local splash settings file named in the skin's settings, used instead of the vendor's.
    /// </summary>
    public static bool TryGetSettingsFile(out string settingsFile)
    {
      settingsFile = null;
      if (g_skin == null)
        return false;
      var file = g_skin.Settings.GetString(SPLASH_SETTINGS_OVERRIDE_KEY, null);
      if (string.IsNullOrWhiteSpace(file) || !File.Exists(file))
        return false;
      settingsFile = file;
      return true;
    }
  }
}
