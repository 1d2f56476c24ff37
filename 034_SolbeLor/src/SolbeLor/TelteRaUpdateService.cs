using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace SolbeLor
{
  /// <summary>
  /// The update service's work: the download loop for the registered products and the log uploads.
  /// </summary>
  class TelteRaUpdateService
  {
    readonly object m_lock = new object();
    bool m_downloading;
    readonly IUploadManager m_uploadManager = new BitsUploadManager();

    /// <summary>
    /// Starts the loop on the thread pool unless it runs already. Each pass asks for every unique
    /// product's update.xml and, once that names a newer version (or a rollback), for its
    /// installer; passes repeat while a download is in transit.
    /// </summary>
    public void StartDownloadLoop()
    {
      lock (m_lock)
      {
        if (m_downloading)
          return;
        m_downloading = true;
      }

      Task.Run(() =>
      {
        try
        {
          while (DownloadPass())
            Thread.Sleep(Program.Settings.MinimumActiveDownloadInterval);
        }
        catch (Exception e)
        {
          Log.Exception(e, "Download loop failed");
        }
        finally
        {
          lock (m_lock)
            m_downloading = false;
        }
      });
    }

    /// <summary>
    /// Returns true while a download is still in transit.
    /// </summary>
    bool DownloadPass()
    {
      bool active = false;
      var manager = Globals.DownloadManager;
      foreach (var product in ProductCollection.UniqueProducts)
      {
        var xml = Download(manager, product.UpdateUrl, product.LocalFilePath, false);
        if (xml == null)
          continue;
        if (xml.IsStale(Program.Settings.GetCacheExpiration(product.StabilityLevel)))
        {
          // The next pass starts a fresh download of the stale file.
          manager.CancelDownload(xml.RemoteUrl, xml.LocalPath, CancelDownloadOptions.DeletePayload);
          active = true;
          continue;
        }
        if (xml.DownloadStatus != DownloadStatus.Downloaded)
        {
          active |= xml.DownloadStatus == DownloadStatus.InTransit;
          continue;
        }

        var description = ProductVersionDescription.Load(xml.LocalPath);
        if (description == null || !(product.InstalledVersion < description.Version || description.Rollback))
          continue;

        var installerPath = Path.Combine(product.DownloadDirectory, description.Version.ToString(), Path.GetFileName(description.DownloadUrl));
        var installer = Download(manager, description.DownloadUrl, installerPath, true);
        active |= installer?.DownloadStatus == DownloadStatus.InTransit;
      }
      return active;
    }

    /// <summary>
    /// Begins the download, or retries it once its retry interval has passed.
    /// </summary>
    static DownloadState Download(IDownloadManager manager, string remoteUrl, string localPath, bool validateDigitalSignature)
    {
      var state = manager.BeginDownload(remoteUrl, localPath, 3, Program.Settings.DownloadRetryInterval, validateDigitalSignature);
      if (state != null && state.DownloadStatus == DownloadStatus.WaitingToRetry && DateTime.Now - state.DownloadLastAttempted > state.RetryInterval)
        state = manager.RetryDownload(remoteUrl, localPath);
      return state;
    }

    /// <summary>
    /// Writes the event log lines to a file in the temp folder and uploads it.
    /// </summary>
    public void ExportAndUploadLogfile()
    {
      var path = Path.Combine(Path.GetTempPath(), "TelteRaUpdate-log-" + Guid.NewGuid() + ".txt");
      File.WriteAllLines(path, Log.Lines.Select(l => string.Format("{0:u}\t{1}\t{2}\t{3}", l.UtcDate, l.LogLevel, l.UserId, l.Message)));
      m_uploadManager.UploadLogfile(path);
    }

    /// <summary>
    /// Uploads the analytics log file at logSource; a missing file is logged and skipped.
    /// </summary>
    public void ExportAndUploadAnalyticsLog(string logSource)
    {
      if (!File.Exists(logSource))
      {
        Log.Warning("Analytics log '{0}' not found", logSource);
        return;
      }
      m_uploadManager.UploadLogfile(logSource);
    }

    public EventLogCollection GetEventLogs() => Log.Lines;
  }
}
