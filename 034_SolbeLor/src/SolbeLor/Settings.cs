/*
 * Holds tunable service settings with their defaults: the app store host, cache expiration per
 * stability level, retry and active download intervals, and the log upload interval.
 * GetCacheExpiration picks the expiration for a given stability level.
 */
using System;

namespace SolbeLor
{
  class Settings
  {
    private string m_hostname;

    public Settings()
    {
      // Set defaults
      AppStoreHostname = "http://store.example";
      CacheExpirationDaily = TimeSpan.FromHours(1);
      CacheExpirationWeekly = TimeSpan.FromDays(1);
      CacheExpirationReleaseCandidate = TimeSpan.FromDays(1);
      CacheExpirationStable = TimeSpan.FromDays(7);
      DownloadRetryInterval = TimeSpan.FromHours(2);
      MinimumActiveDownloadInterval = TimeSpan.FromSeconds(10);
      MaximumActiveDownloadInterval = TimeSpan.FromMinutes(10);
      LogUploadInterval = TimeSpan.FromHours(1);
    }

    public string AppStoreHostname
    {
      get { return m_hostname; }
      // Strips leading and trailing slashes and backslashes, so "host/" is stored as "host" and
      // UpdateUrl adds exactly one separator; a null value throws.
      set { m_hostname = value.Trim("/\\".ToCharArray()); }
    }

    public TimeSpan GetCacheExpiration(StabilityLevel stabilityLevel)
    {
      TimeSpan result = Program.Settings.CacheExpirationStable;
      // Trunk and Daily share the daily value and Unknown falls to stable; with the defaults Daily
      // gives 1 hour, Weekly 1 day and Stable 7 days.
      switch (stabilityLevel)
      {
        case StabilityLevel.Trunk:
        case StabilityLevel.Daily:
          result = Program.Settings.CacheExpirationDaily;
          break;
        case StabilityLevel.Weekly:
          result = Program.Settings.CacheExpirationWeekly;
          break;
        case StabilityLevel.ReleaseCandidate:
          result = Program.Settings.CacheExpirationReleaseCandidate;
          break;
        case StabilityLevel.Stable:
        default:
          result = Program.Settings.CacheExpirationStable;
          break;
      }
      return result;
    }

    public TimeSpan CacheExpirationDaily { get; set; }
    public TimeSpan CacheExpirationWeekly { get; set; }
    public TimeSpan CacheExpirationReleaseCandidate { get; set; }
    public TimeSpan CacheExpirationStable { get; set; }
    public TimeSpan DownloadRetryInterval { get; set; }
    public TimeSpan MinimumActiveDownloadInterval { get; set; }
    public TimeSpan MaximumActiveDownloadInterval { get; set; }
    public TimeSpan LogUploadInterval { get; set; }
  }
}
