/*
 * Implements the WCF client contract as a thin layer over shared static state: Log,
 * Program.Settings, Program.m_service, Globals.DownloadManager and ProductCollection. Most
 * operations log the call, delegate, and catch any exception, logging it and returning null or
 * nothing instead of passing it to the client. DownloadFile has no such handler: it maps a URL to
 * a path under the download cache and lets errors propagate. GetUpdateStatus builds a Product from
 * the call arguments and asks it for its status without registering it.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

namespace SolbeLor
{
  public class ClientService : IClientService, IDisposable
  {
    public void Dispose()
    {
    }
    
    public void Create(string host)
    {
    }
    

    public string Echo(string message)
    {
      return message;
    }

    public void RegisterProduct(CallerId userId, Guid productID, Version installedVersion, Platform platform, Edition edition, CultureInfo locale, StabilityLevel stabilityLevel)
    {
      try
      {
        // Log.CallerId is static, so this tags the following log entries with this caller until
        // another call replaces it.
        Log.CallerId = userId;
        Log.Success("WCF Client Calling RegisterProduct (userID={0}; productID={1}; installedVersion={2}; platform={3}; edition={4}; locale={5}; stabilityLevel={6})", userId, productID, installedVersion, platform, edition, locale, stabilityLevel);
        Product p = new Product(productID, userId, platform, edition, locale, installedVersion, stabilityLevel);
        // Register stores a copy of the product and starts the service download loop.
        ProductCollection.Register(p);
      }
      catch (Exception e)
      {
        Log.Exception(e, "RegisterProduct Exception");
      }
    }

    public ProductUpdateStatus GetUpdateStatus(CallerId userId, Guid productID, Version installedVersion, Platform platform, Edition edition, System.Globalization.CultureInfo locale, StabilityLevel stabilityLevel)
    {
      try
      {
        Log.CallerId = userId;
        Log.Debug("WCF Client Calling GetUpdateStatus\r\n  userID: {0}\r\n  productID: {1}\r\n  installedVersion: {2}\r\n  platform: {3}\r\n  edition: {4}\r\n  locale: {5}\r\n  stabilityLevel: {6}", userId, productID, installedVersion, platform, edition, locale, stabilityLevel);
        Product product = new Product(productID, userId, platform, edition, locale, installedVersion, stabilityLevel);
        ProductUpdateStatus status = product.GetUpdateStatus();
        Log.Success("WCF GetUpdateStatus returning ({0})", status.ToString());
        return status;
      }
      catch (Exception e)
      {
        Log.Exception(e, "GetUpdateStatus Exception");
      }
      // Reached only after an exception was logged; the client then receives a null status.
      return null;
    }

    public string DownloadFile(string remoteUrl, TimeSpan cacheExpiration)
    {
      Uri remoteUri = new Uri(remoteUrl);
      List<string> localCompoments = new List<string>();
      localCompoments.Add(Globals.DownloadManager.DownloadCacheRoot);
      localCompoments.Add("Files");
      localCompoments.Add(remoteUri.Scheme);
      localCompoments.Add(remoteUri.Host);
      // Segment 0 is the root "/" and is skipped; each later segment loses its slash. For a URL
      // path /a/b.zip, Segments are "/", "a/", "b.zip", giving <cache
      // root>\Files\<scheme>\<host>\a\b.zip.
      for (int i = 1; i < remoteUri.Segments.Length; i++)
      {
        localCompoments.Add(remoteUri.Segments[i].Replace("/", ""));
      }
      var localPath = Path.Combine(localCompoments.ToArray());

      // The local copy must stay inside the files folder of the download cache
      string filesRoot = Path.GetFullPath(Path.Combine(Globals.DownloadManager.DownloadCacheRoot, "Files"))
        .TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
      // Resolving with GetFullPath and comparing against the root with a trailing separator
      // rejects segments that would climb out of the folder, and keeps a sibling folder such as
      // Files2 from passing the prefix test.
      if (!Path.GetFullPath(localPath).StartsWith(filesRoot, StringComparison.OrdinalIgnoreCase))
      {
        Log.Error("DownloadFile called with a URL that does not map into the download cache: " + remoteUrl);
        return null;
      }

      // Begin a download of the file at the specified URL
      DownloadState file = Globals.DownloadManager.BeginDownload(remoteUrl, localPath);
      // A null DownloadState is passed on to the client as a null path.
      if (null == file)
        return null;

      // See if our file is stale.  If so, cancel it and download it again
      if (file.IsStale(cacheExpiration))
      {
        // RetainPayload asks the manager to keep the existing local file; BeginDownload is then
        // called again for the same remote and local paths.
        Globals.DownloadManager.CancelDownload(remoteUrl, localPath, CancelDownloadOptions.RetainPayload);

        // Download the file a second time
        file = Globals.DownloadManager.BeginDownload(remoteUrl, localPath);
      }

      return file.LocalPath;
    }

    public void SetAppStoreHostname(string hostname)
    {
      try
      {
        Log.Debug("WCF Client Calling SetAppStoreHostname\r\n  hostname: {0}", hostname);
        // The Settings setter trims leading and trailing slashes and backslashes; a null hostname
        // throws inside the setter and is only logged.
        Program.Settings.AppStoreHostname = hostname;
      }
      catch (Exception e)
      {
        Log.Exception(e, "SetAppStoreHostname Exception");
      }
    }

    public void SetCacheExpirationTime(TimeSpan cacheExpirationTime)
    {
      try
      {
        Log.Debug("WCF Client Calling SetCacheExpirationTime\r\n  cacheExpirationTime: {0}", cacheExpirationTime);
        // The single value replaces all four per-stability expirations that
        // Settings.GetCacheExpiration chooses between.
        Program.Settings.CacheExpirationDaily = cacheExpirationTime;
        Program.Settings.CacheExpirationWeekly = cacheExpirationTime;
        Program.Settings.CacheExpirationReleaseCandidate = cacheExpirationTime;
        Program.Settings.CacheExpirationStable = cacheExpirationTime;
      }
      catch (Exception e)
      {
        Log.Exception(e, "SetCacheExpirationTime Exception");
      }
    }

    public void StartDownloadLoop()
    {
      try
      {
        Log.Debug("WCF Client Calling StartDownloadLoop");
        Program.m_service.StartDownloadLoop();
      }
      catch (Exception e)
      {
        Log.Exception(e, "StartDownloadLoop Exception");
      }
    }

    public Version GetServiceVersion()
    {
      try
      {
        Log.Debug("WCF Client Calling GetServiceVersion");
        // Taken from the service assembly's version and cached after the first read.
        return Program.TelteRaUpdateVersion;
      }
      catch (Exception e)
      {
        Log.Exception(e, "GetServiceVersion Exception");
      }
      return null;
    }

    public void UploadEventLog()
    {
      try
      {
        Log.Debug("WCF Client Calling UploadEventLog");
        Program.m_service.ExportAndUploadLogfile();
      }
      catch (Exception e)
      {
        Log.Exception(e, "UploadEventLog Exception");
      }
    }

    public void UploadAnalyticsLog(string logSource)
    {
      try
      {
        Log.Debug("WCF Client Calling UploadEventLog with logSource" + logSource);
        Program.m_service.ExportAndUploadAnalyticsLog(logSource);
      }
      catch (Exception e)
      {
        Log.Exception(e, "UploadAnalyticsLog Exception");
      }
    }

    public void ResetDownloadManager()
    {
      try
      {
        Log.Debug("WCF Client Calling ResetDownloadManager");
        Globals.DownloadManager.Reset();
      }
      catch (Exception e)
      {
        Log.Exception(e, "ResetDownloadManager Exception");
      }
    }

    public EventLogCollection GetEventLogs()
    {
      try
      {
        Log.Debug("WCF Client Calling GetEventLogs");
        // The client receives null if reading the logs throws.
        return Program.m_service.GetEventLogs();
      }
      catch (Exception e)
      {
        Log.Exception(e, "EventLogCollection Exception");
      }
      return null;
    }
  }
}
