using System;
using System.IO;
using SolbeLor;

namespace SolbeLor.Tests
{
  public class DownloadSignatureTests
  {
    // A downloaded installer whose saved state says its signature was found valid is checked again on
    // each state query: the file in the cache now is what would be offered. No signature can be trusted
    // here, so the file is reported not valid.
    [Fact]
    public void ADownloadRecordedValidIsCheckedAgain()
    {
      var folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "SolbeLor.Tests." + Guid.NewGuid())).FullName;
      var path = Path.Combine(folder, "setup-9.4.msi");
      var url = "http://localhost/files/setup-9.4.msi";
      try
      {
        var recorded = new BitsDownloadManager.BitsDownloadState(url, path)
        {
          DownloadStatus = DownloadStatus.Downloaded,
          ValidateDigitalSignature = true,
          DigitalSignatureStatus = DigitalSignatureStatus.Valid,
        };
        recorded.Save();
        File.WriteAllText(path, "installer bytes");

        var state = BitsDownloadManager.Instance.GetDownloadState(url, path);

        Assert.Equal(DigitalSignatureStatus.NotValid, state.DigitalSignatureStatus);
        Assert.Equal(DownloadStatus.DigitalSignatureNotValid, state.DownloadStatus);
      }
      finally
      {
        Directory.Delete(folder, true);
      }
    }
  }
}
