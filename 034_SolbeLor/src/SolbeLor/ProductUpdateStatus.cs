/*
 * Carries the result of an update check back to the client as a data contract: whether an
 * installer is ready, which version is downloading and how far, the installer path and details of
 * the last check. ToString lists every field as Name='value' pairs for logging.
 */
using System;
using System.Runtime.Serialization;
using System.Text;

namespace SolbeLor
{
  [DataContract]
  public class ProductUpdateStatus
  {
    [DataMember]
    public Guid ProductID { get; set; }

    [DataMember]
    public DateTime LastCheckDate { get; set; }

    [DataMember]
    public string LastCheckResult { get; set; }

    [DataMember]
    public Uri LastCheckUri { get; set; }

    [DataMember]
    public bool IsUpdateAvailable { get; set; }

    [DataMember]
    public Version AvailableVersion { get; set; }

    [DataMember]
    public bool IsUpdateDownloading { get; set; }

    [DataMember]
    public Version DownloadingVersion { get; set; }

    /// <summary>
    /// On a 0 to 100 scale, since Product.GetUpdateStatus multiplies the manager's PercentComplete
    /// by 100.
    /// </summary>
    [DataMember]
    public double DownloadPercentComplete { get; set; }

    /// <summary>
    /// May hold a path even when IsUpdateAvailable is false.
    /// </summary>
    [DataMember]
    public string InstallerPath { get; set; }

    public override string ToString()
    {
      var sb = new StringBuilder();
      LogToStringBuilder(sb, "ProductID", ProductID);
      LogToStringBuilder(sb, "IsUpdateAvailable", IsUpdateAvailable);
      LogToStringBuilder(sb, "AvailableVersion", AvailableVersion);
      LogToStringBuilder(sb, "InstallerPath", InstallerPath);
      LogToStringBuilder(sb, "LastCheckDate", LastCheckDate);
      LogToStringBuilder(sb, "LastCheckResult", LastCheckResult);
      LogToStringBuilder(sb, "LastCheckUri", LastCheckUri);
      LogToStringBuilder(sb, "IsUpdateDownloading", IsUpdateDownloading);
      LogToStringBuilder(sb, "DownloadingVersion", DownloadingVersion);
      LogToStringBuilder(sb, "DownloadPercentComplete", DownloadPercentComplete);

      return sb.ToString();
    }

    /// <summary>
    /// Null values print as (null); every pair ends with ", ", the last one included.
    /// </summary>
    static void LogToStringBuilder(StringBuilder sb, string Title, object value)
    {
      sb.Append(Title).Append("='");
      if (value == null)
        sb.Append("(null)");
      else sb.Append(value.ToString());
      sb.Append("', ");
    }
  }
}
