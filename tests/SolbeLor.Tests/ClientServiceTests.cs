using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using SolbeLor;

namespace SolbeLor.Tests
{
  public class ClientServiceTests
  {
    static readonly CultureInfo English = CultureInfo.GetCultureInfo("en-US");

    // Polls until the condition holds; every service call also sweeps the transfer jobs.
    static T WaitFor<T>(Func<T> get, Func<T, bool> done, int seconds = 40)
    {
      var end = DateTime.Now.AddSeconds(seconds);
      var value = get();
      while (!done(value) && DateTime.Now < end)
      {
        Thread.Sleep(100);
        value = get();
      }
      return value;
    }

    // The update server is on this machine (SetAppStoreHostname): the registered product's update.xml
    // names a newer version, whose installer is then downloaded into the product's cache folder. It
    // has no signature that can be trusted here, so it is not offered.
    [Fact]
    public void UpdateStatusComesFromTheServerAndTheInstallerLandsOnDisk()
    {
      using var server = new LocalServer();
      using var service = new ClientService();
      service.Create("localhost");
      service.SetAppStoreHostname(server.Url);
      var caller = new CallerId { UserId = Guid.NewGuid(), UserName = "tester", ComputerName = "host" };
      var id = Guid.NewGuid();
      var installed = new Version(9, 3);
      var product = new Product(id, caller, Platform.Win64, Edition.Release, English, installed, StabilityLevel.Stable);
      var description = Path.GetTempFileName();
      new ProductVersionDescription { ProductId = id, Version = new Version(9, 4), DownloadUrl = server.Url + "files/setup-9.4.msi" }.Save(description);
      server.Files[$"/api/v1/mcneelupdate/{id}/release/win64/en-us/stable/9.3"] = File.ReadAllBytes(description);
      server.Add("/files/setup-9.4.msi", "installer bytes");
      try
      {
        service.RegisterProduct(caller, id, installed, Platform.Win64, Edition.Release, English, StabilityLevel.Stable);
        ProductUpdateStatus Status() => service.GetUpdateStatus(caller, id, installed, Platform.Win64, Edition.Release, English, StabilityLevel.Stable);

        var status = WaitFor(Status, s => s.DownloadingVersion != null);
        Assert.Equal(new Version(9, 4), status.DownloadingVersion);
        Assert.Equal(new Uri(product.UpdateUrl), status.LastCheckUri);

        // The download loop asks for the installer on its next pass.
        var installer = Path.Combine(product.DownloadDirectory, "9.4", "setup-9.4.msi");
        status = WaitFor(Status, s => s.LastCheckResult == DownloadStatus.DigitalSignatureNotValid.ToString());
        Assert.Equal("installer bytes", File.ReadAllText(installer));
        Assert.False(status.IsUpdateAvailable);
        Assert.Null(status.AvailableVersion);
      }
      finally
      {
        File.Delete(description);
        if (Directory.Exists(product.DownloadDirectory))
          Directory.Delete(product.DownloadDirectory, true);
      }
    }

    // A file asked for by URL is fetched into the download cache; one the server does not have is
    // logged as not found.
    [Fact]
    public void DownloadFileFetchesIntoTheCacheAndReportsAMissingFile()
    {
      using var server = new LocalServer();
      using var service = new ClientService();
      var name = Guid.NewGuid().ToString("N");
      server.Add($"/files/{name}.txt", "hello");
      string path = null, missing = null;
      try
      {
        path = WaitFor(() => service.DownloadFile(server.Url + $"files/{name}.txt", TimeSpan.FromDays(1)), File.Exists);
        Assert.Equal("hello", File.ReadAllText(path));

        var url = server.Url + $"files/{name}-missing.txt";
        missing = service.DownloadFile(url, TimeSpan.FromDays(1));
        var logs = WaitFor(() => { service.DownloadFile(url, TimeSpan.FromDays(1)); return service.GetEventLogs(); },
                           l => l.Any(line => line.Message.StartsWith("File not found") && line.Message.Contains(url)));
        Assert.Contains(logs, line => line.LogLevel == LogLevel.Warning && line.Message.Contains("HTTP status 404"));
        Assert.False(File.Exists(missing));
      }
      finally
      {
        foreach (var file in new[] { path, missing }.Where(f => f != null))
        {
          File.Delete(file);
          File.Delete(file + ".job");
        }
      }
    }
  }
}
