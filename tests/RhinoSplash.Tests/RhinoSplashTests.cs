using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Rhino;
using Rhino.ApplicationSettings;
using Rhino.Runtime;
using RhinoSplash;

/// <summary>
/// Each test runs one job of the splash in a child process under Xvfb, as the host starts it: a
/// template folder and recent files of the test's own, the skin created from the part's assembly,
/// then the host's start-up calls. The child prints what the splash shows, one "key: value" a line.
/// </summary>
public class RhinoSplashTests
{
  static Dictionary<string, string> RunJob(string job)
  {
    var folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "RhinoSplash.Tests." + Guid.NewGuid().ToString("N"))).FullName;
    var templates = Directory.CreateDirectory(Path.Combine(folder, "Templates")).FullName;
    File.WriteAllText(Path.Combine(templates, "Small Objects - Millimeters.3dm"), "");
    File.WriteAllText(Path.Combine(templates, "Large Objects - Meters.3dm"), "");
    File.WriteAllText(Path.Combine(templates, "notes.txt"), "");
    File.WriteAllText(Path.Combine(folder, "bracket.3dm"), "");
    // A server number of its own, so that runs side by side do not race for the same display.
    var start = new ProcessStartInfo("xvfb-run", $"-a -n {new Random().Next(200, 30000)} mono \"{typeof(RhinoSplashTests).Assembly.Location}\" {job} \"{folder}\"")
    {
      UseShellExecute = false,
      RedirectStandardOutput = true,
      WorkingDirectory = folder,
    };
    start.EnvironmentVariables["HOME"] = folder; // the user's settings (Mono's registry) start empty
    start.EnvironmentVariables["http_proxy"] = "http://127.0.0.1:9"; // news and settings requests stay on this machine
    // Mono's Windows Forms under Xvfb now and then cannot open a display that is still starting, or fails while
    // it closes: such a run is tried again after a pause, as a busy machine can refuse displays for a while (a job
    // that breaks fails every time).
    for (int attempt = 1; ; attempt++)
    using (var process = Process.Start(start))
    {
      var output = process.StandardOutput.ReadToEnd();
      Assert.True(process.WaitForExit(120000));
      if (process.ExitCode != 0 && attempt < 3)
      {
        Thread.Sleep(2000);
        start.Arguments = $"-a -n {new Random().Next(200, 30000)} " + start.Arguments.Substring(start.Arguments.IndexOf(" mono ") + 1);
        continue;
      }
      Assert.True(process.ExitCode == 0, output);
      Directory.Delete(folder, true);
      var shown = new Dictionary<string, string>(); // a key printed again holds its last value
      foreach (var line in output.Split('\n').Select(l => l.TrimEnd('\r')).Where(l => l.Contains(": ")))
        shown[line.Substring(0, line.IndexOf(": "))] = line.Substring(line.IndexOf(": ") + 2);
      return shown;
    }
  }

  [Fact]
  public void HostStartShowsTheSplashWithTheTemplatesAndRecentFiles()
  {
    var shown = RunJob("show");
    Assert.Equal("True", shown["visible"]);
    Assert.Equal("Large Objects - Meters, Small Objects - Millimeters", shown["templates"]);
    Assert.Equal("bracket.3dm", shown["recent"]);
    Assert.Equal("ImportOBJ drawn", shown["status"]);
  }

  [Fact]
  public void LicensePanelShowsNotLicensed()
  {
    var shown = RunJob("license");
    Assert.Equal("License", shown["tab"]);
    Assert.Equal("License Expired", shown["license"]);
  }

  [Fact]
  public void ChosenTemplateBecomesTheDefaultAndTheSplashCloses()
  {
    var shown = RunJob("template");
    Assert.EndsWith(Path.Combine("Templates", "Small Objects - Millimeters.3dm"), shown["default"]);
    Assert.Equal("-_New \"" + shown["default"] + "\"", shown["script"]);
    Assert.Equal("False", shown["visible"]);
    Assert.Equal("True New True", shown["chooser"]);
  }

  [Fact]
  public void CloseButtonClosesTheSplash()
  {
    var shown = RunJob("close");
    Assert.Equal("True", shown["closed"]);
  }

  // ---- the child process ----

  static Splash g_view;

  static T OnView<T>(Func<T> read) => (T)g_view.Invoke(read);

  static void WaitFor(Func<bool> condition)
  {
    var clock = Stopwatch.StartNew();
    while (!condition() && clock.Elapsed < TimeSpan.FromSeconds(30))
      Thread.Sleep(50);
  }

  static T Field<T>(object owner, string name) => (T)owner.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).GetValue(owner);

  /// <summary>A click as Windows Forms raises it for the control: a link is pressed and released at the middle of its
  /// text (left-aligned, centred in the height), as the pointer clicks it.</summary>
  static void Click(Control control)
  {
    g_view.Invoke(new MethodInvoker(() =>
    {
      if (control is LinkLabel link)
      {
        var at = new MouseEventArgs(MouseButtons.Left, 1, link.Padding.Left + TextRenderer.MeasureText(link.Text, link.Font).Width / 2, link.Padding.Top + (link.ClientSize.Height - link.Padding.Vertical) / 2, 0);
        foreach (var name in new[] { "OnMouseDown", "OnMouseUp" })
          typeof(Control).GetMethod(name, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(link, new object[] { at });
      }
      else
        typeof(Control).GetMethod("OnClick", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(control, new object[] { EventArgs.Empty });
    }));
  }

  static void ClickTab(string name)
  {
    var tabs = Field<Control>(g_view, "m_TabPanel");
    Click(tabs.Controls[name]);
  }

  static int Main(string[] args)
  {
    var job = args[0];
    var folder = args[1];
    FileSettings.TemplateFolder = Path.Combine(folder, "Templates");
    FileSettings.HostAddRecentFile(Path.Combine(folder, "deleted.3dm"));
    FileSettings.HostAddRecentFile(Path.Combine(folder, "bracket.3dm"));
    var scripts = new List<string>();
    RhinoApp.ScriptRunner = (script, echo) => { scripts.Add(script); return true; };
    // The splash is the first window: Mono's Windows Forms passes every thread's posted calls to the
    // thread that made the first window, which must be the splash's, since only it runs a message loop.
    var skin = Skin.HostLoad(typeof(RhinoSplashSkin).Assembly);
    skin.HostShowSplash();
    g_view = SplashController.View;
    using (var mainWindow = new Form { Text = "Host main window" })
    {
      RhinoApp.HostMainWindowHandle = mainWindow.Handle;
      WaitFor(() => OnView(() => g_view.Visible));
      // The one-time notice on usage statistics opens over the splash once it has faded in: OK.
      WaitFor(() => Application.OpenForms.OfType<UsageStatsEnabledDialog>().Any());
      var notice = Application.OpenForms.OfType<UsageStatsEnabledDialog>().FirstOrDefault();
      notice?.Invoke(new MethodInvoker(() => ((Button)notice.AcceptButton).PerformClick()));
      Console.WriteLine("visible: " + OnView(() => g_view.Visible));
      if (job == "show")
      {
        // The status line names the plug-in that loads; its pixels show whether the text is drawn.
        skin.HostBeginLoadPlugIn("ImportOBJ");
        var status = Field<Label>(g_view, "m_splashProgressMsg");
        Console.WriteLine("status: " + OnView(() =>
        {
          using (var picture = new System.Drawing.Bitmap(status.Width, status.Height))
          {
            status.DrawToBitmap(picture, new System.Drawing.Rectangle(0, 0, status.Width, status.Height));
            var drawn = Enumerable.Range(0, status.Width * status.Height).Any(i => picture.GetPixel(i % status.Width, i / status.Width) != picture.GetPixel(0, 0));
            return status.Text + (drawn ? " drawn" : " not drawn");
          }
        }));
      }

      var licensePanel = Field<LicensePanel>(g_view, "m_LicensePanel");
      var tabPanel = Field<TabPanel>(g_view, "m_TabPanel");
      if (job == "license")
      {
        WaitFor(() => OnView(() => tabPanel.ActiveTab == Tabs.License && licensePanel.Title == "License Expired"));
        Console.WriteLine("tab: " + OnView(() => tabPanel.ActiveTab));
        Console.WriteLine("license: " + OnView(() => licensePanel.Title));
      }

      ClickTab("NewTab");
      var templateList = Field<TemplatePanel>(g_view, "m_TemplatePanel").TemplateList;
      WaitFor(() => OnView(() => templateList.Controls.Count >= 2));
      Console.WriteLine("templates: " + OnView(() => string.Join(", ", templateList.Controls.Cast<Control>().Select(c => c.Text).OrderBy(t => t))));
      ClickTab("RecentTab");
      var thumbnails = Field<ThumbnailView>(g_view, "m_ThumbnailView");
      Console.WriteLine("recent: " + OnView(() => string.Join(", ", Descendants(thumbnails).OfType<Thumbnail>().Select(t => Path.GetFileName(t.Filename)).Where(n => n.Length > 0))));

      if (job == "template")
      {
        // The host finishes starting, then the user picks a template on the New tab.
        skin.HostMainFrameWindowCreated();
        skin.HostLicenseCheckCompleted();
        skin.HostBuiltInCommandsRegistered();
        skin.HostBeginLoadAtStartPlugIns(0);
        skin.HostEndLoadAtStartPlugIns();
        skin.HostHideSplash();
        ClickTab("NewTab");
        Click(OnView(() => templateList.Controls.Cast<Control>().First(c => c.Text == "Small Objects - Millimeters")));
        Console.WriteLine("default: " + FileSettings.TemplateFile);
        Console.WriteLine("script: " + string.Join(" | ", scripts));
        Console.WriteLine("visible: " + OnView(() => g_view.Visible));
        // Asked again (the host's New with no template named), it shows its template chooser, which takes clicks again.
        skin.HostShowChooseTemplate();
        Console.WriteLine("chooser: " + OnView(() => $"{g_view.Visible} {tabPanel.ActiveTab} {Field<Panel>(g_view, "MainBodyPanel").Enabled}"));
      }
      if (job == "close")
      {
        g_view.Invoke(new MethodInvoker(() => Field<Button>(g_view, "m_btnClose").PerformClick()));
        WaitFor(() => g_view.IsDisposed);
        Console.WriteLine("closed: " + (g_view.IsDisposed && SplashController.View == null));
      }
    }
    return 0;
  }

  static IEnumerable<Control> Descendants(Control control)
  {
    foreach (Control child in control.Controls)
    {
      yield return child;
      foreach (var c in Descendants(child))
        yield return c;
    }
  }
}
