/*
 * Declares the WCF service contract that ClientService implements; every method marked
 * OperationContract is callable by clients, and CallerId, ProductUpdateStatus and
 * EventLogCollection travel through WCF serialization.
 */
using System;
using System.Globalization;
using System.ServiceModel;

namespace SolbeLor
{
  [ServiceContract]
  public interface IClientService
  {
    [OperationContract]
    string Echo(string message);

    [OperationContract]
    void RegisterProduct(CallerId userId, Guid productID, Version installedVersion, Platform platform, Edition edition, CultureInfo LocaleID, StabilityLevel stabilityLevel);

    [OperationContract]
    ProductUpdateStatus GetUpdateStatus(CallerId userId, Guid ProductID, Version installedVersion, Platform platform, Edition edition, CultureInfo LocaleID, StabilityLevel stabilityLevel);

    /// <summary>
    /// Returns the local cache path of the downloaded file, or null when the URL maps outside the
    /// cache or no download could begin.
    /// </summary>
    [OperationContract]
    string DownloadFile(string remoteUrl, TimeSpan cacheExpiration);
	
	  [OperationContract]
    void SetAppStoreHostname(string hostname);

    [OperationContract]
    void SetCacheExpirationTime(TimeSpan expiredFileAge);

    [OperationContract]
    void StartDownloadLoop();

    [OperationContract]
    Version GetServiceVersion();

    [OperationContract]
    void ResetDownloadManager();

    [OperationContract]
    void UploadEventLog();

    [OperationContract]
    void UploadAnalyticsLog(string logSource);

    [OperationContract]
    EventLogCollection GetEventLogs();
  }
}
