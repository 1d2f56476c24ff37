/*
 * Describes one installed product for one caller and derives where its update files live.
 * UpdateUrl forms the server address of an update description file, DownloadDirectory and
 * LocalFilePath give a cache folder shared by every caller of the same product, and
 * GetUpdateStatus reads the download manager's state for that file and for the installer it names
 * to decide whether an installer is ready. HashKey supplies the keys for the cache folder and for
 * ProductCollection.
 */
using System;
using System.Globalization;
using System.IO;
using System.Runtime.Serialization;
using System.Text;
using System.Xml;
using System.Xml.Serialization;

namespace SolbeLor
{
    [DataContract]
    public class Product : ICloneable
    {
        public Product(
            Guid id,
            CallerId callerId,
            Platform platform,
            Edition edition,
            CultureInfo locale,
            Version installedVersion,
            StabilityLevel stabilityLevel)
        {
            ID = id;
            CallerId = callerId;
            Platform = platform;
            Edition = edition;
            Locale = locale;
            InstalledVersion = installedVersion;
            StabilityLevel = stabilityLevel;
        }

        [XmlAttribute] public Guid ID { get; set; }
        [XmlAttribute] public CallerId CallerId { get; set; }
        [XmlAttribute] public Platform Platform { get; set; }
        [XmlAttribute] public Edition Edition { get; set; }
        [XmlIgnore] public Version InstalledVersion { get; set; }

        /// <summary>
        /// XML serialization goes through this string form; a value that Version cannot parse
        /// throws, and a null InstalledVersion throws on read.
        /// </summary>
        [XmlAttribute("InstalledVersion")]
        public string InstalledVersionString
        {
            get => InstalledVersion.ToString();
            set => InstalledVersion = new Version(value);
        }

        [XmlAttribute] public StabilityLevel StabilityLevel { get; set; }
        [XmlAttribute] public CultureInfo Locale { get; set; }

        public ProductUpdateStatus GetUpdateStatus()
        {
            ProductUpdateStatus result = new ProductUpdateStatus();
            result.IsUpdateAvailable = false;
            result.ProductID = ID;

            // First we'll look for the intermediate file that tells us
            // which version is available
            DownloadState updateXmlState = Globals.DownloadManager.GetDownloadState(UpdateUrl, LocalFilePath);
            // With no download state for the description file, only ProductID is set and
            // IsUpdateAvailable stays false.
            if (null == updateXmlState)
                return result;

            // Load returns null for a missing or unreadable file, and deletes an unreadable one.
            ProductVersionDescription versionDescription = ProductVersionDescription.Load(updateXmlState.LocalPath);
            if (null == versionDescription)
                return result;

            result.LastCheckDate = updateXmlState.DownloadLastAttempted;
            result.LastCheckUri = new Uri(updateXmlState.RemoteUrl);
            result.DownloadingVersion = versionDescription.Version;

            string localPath = Path.Combine(DownloadDirectory, versionDescription.Version.ToString(),
                Path.GetFileName(versionDescription.DownloadUrl));
            DownloadState update = Globals.DownloadManager.GetDownloadState(versionDescription.DownloadUrl,
                localPath);

            if (null == update)
                return result;

            // A PercentComplete of 0.25 reports 25, so the status uses a 0 to 100 scale.
            result.DownloadPercentComplete = (double) update.PercentComplete * 100.0;
            result.IsUpdateDownloading = update.DownloadStatus == DownloadStatus.InTransit
                                         || update.DownloadStatus == DownloadStatus.WaitingToRetry;

            // Check errors
            result.LastCheckResult = update.DownloadStatus.ToString();
            string updatePath = Path.Combine(DownloadDirectory, versionDescription.Version.ToString(),
                Path.GetFileName(versionDescription.DownloadUrl));

            // Update the product update status if we have an update downloaded and it's a newer version or a rollback (New restart license install will look like a rollback for WIP)
            result.InstallerPath = updatePath;
            // Continues only for a newer version or a rollback: installed 7.1 against described
            // 7.2 continues, while installed 7.2 against 7.2 returns unless Rollback is set.
            // InstallerPath is set just before, so a returned status can carry a path with
            // IsUpdateAvailable false.
            if (!((InstalledVersion < versionDescription.Version) || versionDescription.Rollback))
                return result;

            string fullPathToDownload = Path.Combine(DownloadDirectory, versionDescription.Version.ToString(),
                Path.GetFileName(versionDescription.DownloadUrl));
            // The file must exist, and when the download was started with signature validation its
            // signature status must be Valid.
            if (File.Exists(fullPathToDownload) && (!update.ValidateDigitalSignature ||
                                                    update.DigitalSignatureStatus == DigitalSignatureStatus.Valid))
            {
                result.AvailableVersion = versionDescription.Version;
                result.InstallerPath = fullPathToDownload;
                result.IsUpdateAvailable = true;
            }

            return result;
        }
        
        /// <summary>
        /// Always true and the builder receives no text, so Register rejects no product.
        /// </summary>
        public bool IsValid(StringBuilder results)
        {
            // The client app should enforce this, so we don't need
            // to check it on the server side
            return true;
        }
        
        public string UpdateUrl
        {
            get
            {
                string language = this.Locale.Name;
                // The invariant culture has an empty Name, so it is sent as none.
                if (String.IsNullOrWhiteSpace(language))
                {
                    language = "none";
                }

                // Every part is lowercased, giving a path ending such as
                // /release/win64/en-us/stable/7.1; a Platform with several bits prints as a comma
                // list such as "win32, win64".
                return string.Format("{0}/api/v1/mcneelupdate/{1}/{2}/{3}/{4}/{5}/{6}",
                        Program.Settings.AppStoreHostname, ID, Edition, Platform, language, StabilityLevel, InstalledVersion).ToLowerInvariant();
            }
        }

        /// <summary>
        /// With includeCallerId false, callers who share product, platform, edition and locale get
        /// the same key; version and stability level are not part of it.
        /// </summary>
        public string HashKey(bool includeCallerId)
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(ID.ToString());
            if (includeCallerId)
            {
                sb.Append(CallerId.HashKey);
            }
            sb.Append(Platform.ToString());
            sb.Append(Edition.ToString());
            sb.Append(Locale.Name);
            return sb.ToString().ToLowerInvariant();
        }

        public string DownloadDirectory
        {
            get
            {
                // All versions for this product use this key
                string key = Globals.Hash(HashKey(false));
                return Path.Combine(Globals.DownloadManager.DownloadCacheRoot, key);
            }
        }
        public string LocalFilePath => Path.Combine(DownloadDirectory, "update.xml");

        public object Clone()
        {
            // CallerId is cloned so the copy does not share that object; the Locale and Version
            // references are passed to the copy as they are.
            return new Product(ID, CallerId.Clone() as CallerId, Platform, Edition, Locale, InstalledVersion, StabilityLevel);
        }

        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("ProductID: ").Append(ID).Append(", ");
            sb.Append("CallerID: ").Append(CallerId.ToString()).Append(", ");
            sb.Append("Platform: ").Append(Platform.ToString()).Append(", ");
            sb.Append("Locale: ").Append(Locale.Name).Append(", ");
            sb.Append("Installed Version: ").Append(InstalledVersion.ToString()).Append(", ");
            sb.Append("StabilityLevel: ").Append(StabilityLevel.ToString());

            return sb.ToString();
        }
    }

}
