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
}
