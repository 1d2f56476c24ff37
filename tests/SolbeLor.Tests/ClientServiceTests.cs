using System;
using System.Globalization;
using SolbeLor;

namespace SolbeLor.Tests
{
  public class ClientServiceTests
  {
    // Without a BITS service (stubs/SharpBits.Base) no update.xml can be known, so the query answers
    // "no update" and the log tells why.
    [Fact]
    public void UpdateQueryAnswersNoUpdate()
    {
      using var service = new ClientService();
      service.Create("localhost");
      var caller = new CallerId { UserId = Guid.NewGuid(), UserName = "tester", ComputerName = "host" };
      var product = Guid.NewGuid();

      var status = service.GetUpdateStatus(caller, product, new Version(9, 3), Platform.Win64, Edition.Release, CultureInfo.GetCultureInfo("en-US"), StabilityLevel.Stable);

      Assert.Equal(product, status.ProductID);
      Assert.False(status.IsUpdateAvailable);
      Assert.Null(status.AvailableVersion);
      Assert.Contains(service.GetEventLogs(), l => l.LogLevel == LogLevel.Exception && l.UserId == caller.UserId && l.Message.Contains("Background Intelligent Transfer Service"));
    }
  }
}
