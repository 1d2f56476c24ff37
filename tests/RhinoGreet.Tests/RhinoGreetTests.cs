/*
 * Checks the greet dialog that the host's start shows. The fixture makes a temporary folder with
 * templates, recent files and a config home, then starts headless Eto. It hooks a style that
 * captures each RhinoGreetDialog and sets Shown when it appears, then loads the skin and shows the
 * splash. The tests read the dialog's model, polling with WaitFor where the lists fill later.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading;
using Rhino.ApplicationSettings;
using Rhino.Runtime;
using RhinoGreet;
using RhinoGreetDialog = RhinoGreet.RhinoGreet;

/// <summary>
/// Plays the host's start: template folder and recent files set up, the skin created from the part's
/// assembly and its splash shown, on the headless Eto platform. The news feeds go to 127.0.0.1 (a proxy
/// that refuses), so nothing leaves the machine.
/// </summary>
public sealed class GreetFixture : IDisposable
{
  /// <summary>
  /// The Guid gives each fixture its own folder, and Dispose deletes it recursively.
  /// </summary>
  public readonly string Folder = Path.Combine(Path.GetTempPath(), "RhinoGreet.Tests." + Guid.NewGuid().ToString("N"));
  /// <summary>
  /// Set by the dialog's Shown handler; the constructor's wait can time out without throwing, so
  /// HostStartShowsTheGreetDialog asserts IsSet.
  /// </summary>
  public readonly ManualResetEventSlim Shown = new ManualResetEventSlim();
  internal RhinoGreetDialog Dialog;

  public GreetFixture()
  {
    HttpClient.DefaultProxy = new WebProxy("http://127.0.0.1:9");
    // Points the XDG configuration directory into the test folder, so settings the run reads or
    // writes start empty and stay there.
    Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(Folder, "config"));
    var templates = Directory.CreateDirectory(Path.Combine(Folder, "Templates")).FullName;
    File.WriteAllText(Path.Combine(templates, "Small Objects - Millimeters.3dm"), "");
    File.WriteAllText(Path.Combine(templates, "Large Objects - Meters.3dm"), "");
    // Two .3dm files and one .txt: the list test expects only the two template names, without
    // extension, in alphabetical order.
    File.WriteAllText(Path.Combine(templates, "readme.txt"), "");
    FileSettings.TemplateFolder = templates;
    File.WriteAllText(Path.Combine(Folder, "bracket.3dm"), "");
    // deleted.3dm is never created, so of the two recent files only bracket.3dm is expected in the
    // list.
    FileSettings.HostAddRecentFile(Path.Combine(Folder, "deleted.3dm"));
    FileSettings.HostAddRecentFile(Path.Combine(Folder, "bracket.3dm"));

    Eto.Headless.Platform.Start();
    // A null style applies to every RhinoGreetDialog as it is created, so the dialog is captured
    // and its Shown handler attached before it appears; it must be added before HostShowSplash.
    Eto.Style.Add<RhinoGreetDialog>(null, d =>
    {
      Dialog = d;
      d.Shown += (s, e) => Shown.Set();
    });
    Skin.HostLoad(typeof(RhinoGreetSkin).Assembly).HostShowSplash();
    // The wait's result is ignored; a timeout shows up as Shown not being set in
    // HostStartShowsTheGreetDialog.
    Shown.Wait(TimeSpan.FromSeconds(20));
  }

  internal RhinoGreetModel Model => (RhinoGreetModel)Dialog.DataContext;

  public void Dispose() => Directory.Delete(Folder, true);
}

public class RhinoGreetTests : IClassFixture<GreetFixture>
{
  readonly GreetFixture m_fixture;

  public RhinoGreetTests(GreetFixture fixture) => m_fixture = fixture;

  /// <summary>
  /// Polls every 20 ms for up to 20 s and returns without error on timeout, leaving failures to the
  /// asserts that follow.
  /// </summary>
  static void WaitFor(Func<bool> condition)
  {
    var clock = Stopwatch.StartNew();
    while (!condition() && clock.Elapsed < TimeSpan.FromSeconds(20))
      Thread.Sleep(20);
  }

  [Fact]
  public void HostStartShowsTheGreetDialog()
  {
    Assert.True(m_fixture.Shown.IsSet);
    Assert.True(m_fixture.Model.IsGreeting);
    Assert.True(m_fixture.Model.IsStartupGreet);
  }

  [Fact]
  public void GreetListsTheTemplateFolderAndTheRecentFilesThatExist()
  {
    var model = m_fixture.Model;
    // Waits until the model holds two templates and one recent file before their names are
    // compared.
    WaitFor(() => model.Templates.Count == 2 && model.Recents.Count == 1);
    Assert.Equal(new[] { "Large Objects - Meters", "Small Objects - Millimeters" }, model.Templates.Select(f => f.FileName));
    Assert.Equal(new[] { "bracket.3dm" }, model.Recents.Select(f => Path.GetFileName(f.Path)));
  }

  [Fact]
  public void LicenceBadgeShowsTheExpiredState()
  {
    var status = m_fixture.Model.Legacy.LicenseStatus;
    Assert.Equal(RhinoGreetModel.LegacyModel.LicenseBadge.Expired, status.Badge);
    Assert.Equal(ExpireWarning.LastCall, status.Severity);
    Assert.Equal("License Expired", status.Title);
    Assert.True(status.ShowBuyLicense && status.ShowEnterLicense);
  }
}
