using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using Rhino.PlugIns;
using Rhino.Runtime.Notifications;
using UpdatesAndStatistics;
using UpdatesAndStatistics.Updates;

public class UpdatesAndStatisticsTests
{
    [Fact]
    public void LoadsAtStartupAddsItsOptionsPageAndOffersNothingAtShutdown()
    {
        Eto.Headless.Platform.Start();
        Assert.Equal(LoadReturnCode.Success, PlugIn.HostLoad(typeof(UpdatesAndStatisticsPlugin).Assembly, out var plugIn, out _));
        Assert.Equal(PlugInLoadTime.AtStartup, plugIn.LoadTime);

        var page = Assert.Single(plugIn.HostOptionsPages());
        Assert.Equal("Updates and Statistics", page.EnglishPageTitle);
        Assert.IsType<TelteRaUpdateOptionsPageControl>(page.PageControl);

        // At shutdown the update query reads the Windows registry, which is not on this machine: the host
        // reports the failure and no update is offered.
        PlugIn.HostShutdown();
        Assert.Empty(NotificationCenter.Notifications);
    }

    [Fact]
    public void OptionsShowsItsPageUnderTheNet48Host()
    {
        // The host example's net48 build under Mono and Xvfb, as a user starts it: there the page's settings are in
        // Mono's registry (in the user's folder, here the test's), so the page opens and shows its status picture.
        var host = typeof(UpdatesAndStatisticsTests).Assembly.GetCustomAttributes<AssemblyMetadataAttribute>().Single(a => a.Key == "Net48Host").Value;
        var folder = Directory.CreateTempSubdirectory().FullName;
        var start = new ProcessStartInfo("xvfb-run", $"-a -n {Random.Shared.Next(200, 30000)} mono \"{host}\" Options Exit")
        {
            UseShellExecute = false,
            RedirectStandardOutput = true,
            WorkingDirectory = folder,
        };
        start.Environment["HOME"] = folder;
        using var process = Process.Start(start)!;
        var output = process.StandardOutput.ReadToEnd();
        Assert.True(process.WaitForExit(120000));
        Assert.Contains("Options page: Updates and Statistics\nOptions: Success", output);
        Assert.DoesNotContain("did not load", output); // an assembly of the folder that holds no plug-in (RhinoWindows: WPF) is passed over
    }
}
