/*
 * Turns a plugin requirement into a package offer, and an offer into a restore report. Offer runs
 * local checks first, then server queries, and ends in either an obtainable or a blocked
 * PackageOffer. Restore takes an offer from Offer as its input. It downloads and installs the
 * chosen version through YakBridge, loads the plugin files on the UI thread, and then judges
 * success by whether the requirement is now satisfied. Both methods share one lazily created
 * package client, guarded by a lock.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using Eto.Forms;

using Grasshopper2.Diagnostics;

namespace Grasshopper2.Framework
{
    /// <summary>
    /// Finds, downloads, installs and loads the packages that supply
    /// plugins a document requires.
    /// </summary>
    public static class PackageRestore
    {
        /// <summary>
        /// Passed to the client factory when the shared client is first created.
        /// </summary>
        const string Product = "grasshopper2_package_restore";

        /// <summary>
        /// Reports whether the package bridge can be used at all; Offer and Restore do not consult
        /// it themselves.
        /// </summary>
        public static bool Available => YakBridge.Available;

        /// <summary>
        /// Guards the one-time creation of the shared client.
        /// </summary>
        private static readonly object _clientLock = new object();
        private static object _client;
        /// <summary>
        /// Kept separate from _client so that a null client is cached as well, and creation is not
        /// retried on later calls.
        /// </summary>
        private static bool _clientSought;

        /// <summary>
        /// Shared for the process, created on first use.
        /// </summary>
        private static object Client
        {
            get
            {
                lock (_clientLock)
                {
                    // Only the first caller creates the client; later callers get the stored
                    // value, even when it is null.
                    if (!_clientSought)
                    {
                        _clientSought = true;
                        _client = YakBridge.CreateClient(Product);
                    }
                    return _client;
                }
            }
        }

        /// <summary>
        /// Names the package that would supply the requirement's plugin, and
        /// says so when it cannot be done at all. Asks the server; loads
        /// nothing and downloads nothing.
        /// </summary>
        public static async Task<PackageOffer> Offer(PluginRequirement requirement)
        {
            if (requirement == null)
                throw new ArgumentNullException(nameof(requirement));
            // Local checks come first, so core plugins and installed but outdated plugins are
            // refused without contacting any server.
            if (requirement.Core)
                return PackageOffer.Blocked(requirement, "This plugin ships with Grasshopper and cannot be downloaded. The installation is damaged.");
            if (requirement.IsOutdated)
                return PackageOffer.Blocked(requirement,
                    "Version " + requirement.InstalledVersion + " is installed, but this file uses " +
                    Prose.PluralPhrasing(requirement.UnresolvedCount, "no object types it lacks.", "one object type it does not provide.", "{0} object types it does not provide.") +
                    " Changing version needs the package manager and a restart of Rhino.");

            // A null client means no package source could be set up, so nothing can be queried.
            object client = Client;
            if (client == null)
                return PackageOffer.Blocked(requirement, "No package sources are configured, so nothing can be downloaded.");

            try
            {
                // The server is asked which package provides the plugin id. When it has no answer,
                // the requirement's own name is tried as the package name.
                string package = await YakBridge.FindPackageName(client, requirement.Id).ConfigureAwait(false);
                if (string.IsNullOrWhiteSpace(package))
                    package = requirement.Name;
                if (string.IsNullOrWhiteSpace(package))
                    return PackageOffer.Blocked(requirement, "No package provides this plugin.");

                // The package is installed yet the requirement is still unmet, so downloading it
                // again cannot help. The offer is blocked but keeps the package name for display.
                if (YakBridge.IsInstalled(package))
                    return PackageOffer.Blocked(requirement, "'" + package + "' is already installed but did not load. Restart Rhino, or check the package manager for a build matching this runtime.", package);

                // PickVersion gets the version the requirement names. Without a newest version in
                // its answer there is nothing to download.
                YakVersionDetails details = await YakBridge.PickVersion(client, package, requirement.Version).ConfigureAwait(false);
                if (details == null || string.IsNullOrWhiteSpace(details.Latest))
                    return PackageOffer.Blocked(requirement, "This plugin is not available from the Package Manager.", package);

                // The icon is fetched for the newest version, whichever version Restore later
                // downloads.
                byte[] icon = await YakBridge.DownloadIcon(client, package, details.Latest).ConfigureAwait(false);
                return PackageOffer.Obtainable(requirement, package, details, icon);
            }
            catch (Exception ex)
            {
                // Any exception from the server steps is logged and turned into a blocked offer,
                // so callers get no exception from these steps.
                Logger.Add(ex, "PackageRestore.Offer(" + requirement.Name + ")");
                return PackageOffer.Blocked(requirement, "The package server could not be reached.");
            }
        }

        /// <summary>
        /// Downloads, installs and loads whatever <see cref="Offer"/> found.
        /// When <paramref name="fleeting"/> is true, the version carrying the
        /// required ids is asked for and the loaded plugins are registered as
        /// fleeting. <paramref name="log"/> receives the progress lines.
        /// </summary>
        public static async Task<RestoreReport> Restore(PackageOffer offer, bool fleeting, IProgress<string> log = null)
        {
            if (offer == null)
                throw new ArgumentNullException(nameof(offer));
            PluginRequirement requirement = offer.Requirement;
            // A requirement that is already met is reported as restored, and nothing is
            // downloaded.
            if (requirement.IsSatisfied)
                return new RestoreReport(requirement, RestoreOutcome.Restored, offer.PackageName, null);
            // A blocked offer passes its obstacle through as the report detail.
            if (!offer.IsAvailable)
                return new RestoreReport(requirement, RestoreOutcome.NotFound, offer.PackageName, offer.Obstacle);

            object client = Client;
            if (client == null)
                return new RestoreReport(requirement, RestoreOutcome.Unavailable, offer.PackageName, null);

            // Act does the work. The result is logged here, together with its detail when there is
            // one.
            RestoreReport report = await Act(client, offer, fleeting, log).ConfigureAwait(false);
            if (string.IsNullOrWhiteSpace(report.Detail))
                Logger.Add(Level.Info, $"Package restore: {report}");
            else
                Logger.Add(Level.Info, $"Package restore: {report} ({report.Detail})");
            return report;
        }

        private static async Task<RestoreReport> Act(object client, PackageOffer offer, bool fleeting, IProgress<string> log)
        {
            PluginRequirement requirement = offer.Requirement;
            string package = offer.PackageName;
            // Fleeting restores prefer the version carrying the required ids and fall back to the
            // newest; non-fleeting restores always take the newest.
            string number = offer.VersionFor(fleeting);
            log?.Report("Downloading " + package + " " + number + "…");
            // A blank folder path from the download counts as a failed download.
            string folder = await YakBridge.Download(client, package, number).ConfigureAwait(false);
            if (string.IsNullOrWhiteSpace(folder))
                return new RestoreReport(requirement, RestoreOutcome.DownloadFailed, package, null);
            log?.Report("Installing " + package + " " + number + "…");
            // Install receives the fleeting flag and returns the folder the package was extracted
            // to; a blank value means the install failed.
            string extracted = YakBridge.Install(client, folder, package, fleeting);
            if (string.IsNullOrWhiteSpace(extracted))
                return new RestoreReport(requirement, RestoreOutcome.InstallFailed, package, null);
            // The requirement's own id is registered before loading. Each id that actually loads
            // is registered afterwards, all against the same package and folder.
            if (fleeting)
            {
                FleetingPlugins.Register(requirement.Id, package, extracted);
            }
            log?.Report("Loading " + package + " " + number + "…");
            // A load failure does not end the method here, because the requirement check below
            // decides the outcome.
            string failure = LoadOnUiThread(extracted, out Guid[] loaded);
            if (fleeting)
            {
                foreach (Guid id in loaded)
                    FleetingPlugins.Register(id, package, extracted);
            }

            // Success is judged only by the requirement being satisfied, whatever the load
            // reported.
            if (requirement.IsSatisfied)
                return new RestoreReport(requirement, RestoreOutcome.Restored, package, null);
            // When no file reported a failure, the detail explains why the requirement is still
            // unmet. Either its plugin id never appeared, and the ids that did load are listed, or
            // some object types remain unresolved. If neither applies, the detail stays null.
            if (failure == null)
            {
                if (!requirement.IsLoaded)
                    failure = "No loaded plugin reports the id " + requirement.Id + ". " +
                        "Loaded from this package: " + (loaded.Length == 0 ? "nothing" : string.Join(", ", loaded)) + ".";
                else if (requirement.UnresolvedCount > 0)
                    failure = Prose.PluralPhrasing(requirement.UnresolvedCount, null,
                                  "One object type still does not resolve: ",
                                  "{0} object types still do not resolve: ")
                              + string.Join(", ", requirement.Unresolved);
            }
            // Every requirement still unmet at this point ends here as LoadFailed.
            return new RestoreReport(requirement, RestoreOutcome.LoadFailed, package, failure);
        }

        /// <summary>
        /// Loads every plugin file in the folder on the UI thread, and
        /// reports the ids of the loaded plugins and the first failure.
        /// </summary>
        private static string LoadOnUiThread(string folder, out Guid[] loaded)
        {
            string failure = null;
            var ids = new List<Guid>();
            // A local function, so the same steps can run inline or be marshalled to the UI
            // thread; it writes into the captured failure and ids.
            void load()
            {
                foreach (string path in YakBridge.PluginFiles(folder))
                {
                    string variant = PluginVariants.Resolve(path);
                    // Files the plugin server declines to scope are skipped and do not count as
                    // failures.
                    if (!PluginServer.ScopePlugin(variant))
                        continue;
                    if (!PluginServer.LoadPlugin(variant, out FailureInfo info))
                    {
                        // Only the first failure reason is kept, and the remaining files are still
                        // loaded.
                        failure = failure ?? info?.Reason;
                        continue;
                    }
                    Plugin plugin = PluginServer.State.FindPlugin(variant);
                    // A plugin that cannot be found or has an empty id stays loaded but is not
                    // reported.
                    if (plugin != null && plugin.Id != Guid.Empty)
                        ids.Add(plugin.Id);
                }
            }
            Application app = Application.Instance;
            // With no Eto application, or when already on its UI thread, the load runs inline.
            // Otherwise Invoke blocks until the load finishes, so the captured results are
            // complete when they are read below.
            if (app == null || app.IsUIThread)
                load();
            else
                app.Invoke(load);
            loaded = ids.ToArray();
            return failure;
        }
    }
}
