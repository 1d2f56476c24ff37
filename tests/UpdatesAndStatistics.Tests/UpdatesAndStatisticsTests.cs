using Rhino.PlugIns;
using Rhino.Runtime.Notifications;
using UpdatesAndStatistics;
using UpdatesAndStatistics.Updates;

public class UpdatesAndStatisticsTests
{
    [Fact]
    public void LoadsAtStartupAddsItsOptionsPageAndOffersNothingOffline()
    {
        Eto.Headless.Platform.Start();
        Assert.Equal(LoadReturnCode.Success, PlugIn.HostLoad(typeof(UpdatesAndStatisticsPlugin).Assembly, out var plugIn, out _));
        Assert.Equal(PlugInLoadTime.AtStartup, plugIn.LoadTime);

        var page = Assert.Single(plugIn.HostOptionsPages());
        Assert.Equal("Updates and Statistics", page.EnglishPageTitle);
        Assert.IsType<TelteRaUpdateOptionsPageControl>(page.PageControl);

        // The host allows no internet access, so at shutdown no update is looked for and none is offered.
        PlugIn.HostShutdown();
        Assert.Empty(NotificationCenter.Notifications);
    }
}
