/*
 * Declares the download manager used through Globals.DownloadManager: downloads are looked up,
 * begun, retried or cancelled by their remote and local path pair, and the cache root is exposed.
 * CancelDownloadOptions chooses whether the local payload is deleted or kept.
 */
using System;

namespace SolbeLor
{
  public enum CancelDownloadOptions
  {
    DeletePayload = 0,
    RetainPayload = 1
  }
  interface IDownloadManager
  {
    DownloadState GetDownloadState(string remotePath, string localPath);

    DownloadState BeginDownload(string remotePath, string localPath, bool validateDigitalSignature = false);
    DownloadState BeginDownload(string remotePath, string localPath, int retryCount, TimeSpan retryInterval, bool validateDigitalSignature = false);
    DownloadState RetryDownload(string remotePath, string localPath);

    void CancelDownload(string remotePath, string localPath, CancelDownloadOptions options);

    void Reset();
    
    string DownloadCacheRoot { get; }
  }
}
