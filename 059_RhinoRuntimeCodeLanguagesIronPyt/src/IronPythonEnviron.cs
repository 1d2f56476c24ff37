using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;

using Rhino.Runtime.Code.Environments;
using Rhino.Runtime.Code.Storage;
using Rhino.Runtime.Code.Languages.IronPython2.Exceptions;

namespace Rhino.Runtime.Code.Languages.IronPython2
{
    /// <summary>
    /// IronPython environment class with a Wheel-based installer.
    /// </summary>
    public class IronPythonEnviron : Environ<IronPythonPackage, IronPythonEnvironConnection>
    {
        /// <summary>
        /// Parses the id of the <see cref="IronPythonEnviron"/> instance based on the directory spec.
        /// </summary>
        /// <param name="directory">The directory of the environ from which to parse the id from</param>
        /// <returns>The parsed id</returns>
        public static string ParseId(string directory)
        {
            // Path.GetFileName returns only the last path segment, so a directory given with a
            // trailing separator yields an empty folder name and an empty id.
            var folder = Path.GetFileName(directory);
            // Only the last dash is cut, so "my-env-x1" gives "my-env" and "default-x1" gives
            // "default". A folder with no dash keeps its whole name as the id.
            var lastDash = folder.LastIndexOf('-');
            return folder.Substring(0, lastDash < 0 ? folder.Length : lastDash);
        }

        /// <summary>
        /// Gets an empty <see cref="IronPythonEnviron"/>.
        /// </summary>
        public static IronPythonEnviron None { get; }
            = new IronPythonEnviron();

        /// <summary>
        /// Search paths
        /// </summary>
        protected readonly List<string> m_paths = new List<string>();
        /// <summary>
        /// Location of the environ
        /// </summary>
        protected readonly string m_location;
        /// <summary>
        /// State of the package site
        /// </summary>
        protected PackageSiteState m_state;

        /// <summary>
        /// Package cache
        /// </summary>
        protected IronPythonPackage[] m_packageCache = Array.Empty<IronPythonPackage>();

        /// <summary>
        /// Initializes an empty instance of <see cref="IronPythonEnviron"/>.
        /// </summary>
        private IronPythonEnviron()
        {
            // This instance has no location and stays NotDeployed, so EnsureReady throws for every
            // add or remove and QueryPackages yields nothing.
            Id = "<none>";
            m_location = string.Empty;
            m_state = PackageSiteState.NotDeployed;
        }

        /// <summary>
        /// Initializes an instance of <see cref="IronPythonEnviron"/> with the id and environs instance where the environ 
        /// is going to be created.
        /// </summary>
        /// <param name="id">Environ id</param>
        /// <param name="environs">Environs collection that represents the parent of the environ</param>
        public IronPythonEnviron(string id, IronPythonEnvirons environs)
        {
            Id = id;

            // create unique folder name
            string localPath = Path.Combine(environs.Location, Guid.NewGuid().ToString());
            // The folder is named id + "-" + unique suffix, so ParseId can recover the id by
            // cutting at the last dash. This holds even for ids that contain dashes, as long as
            // the suffix itself has none.
            m_location = Path.Combine(environs.Location, id + "-" + RhinoCode.Stage.CreateUniqueId(localPath));
            // The directory must exist before InitEnviron, which enumerates it for installed
            // packages.
            m_location.EnsureDirectory();

            // set ready state and init search paths
            InitEnviron();
        }

        /// <summary>
        /// Initializes an instance of <see cref="IronPythonEnviron"/> with the id and location of the environ.
        /// </summary>
        /// <param name="id">Environ id</param>
        /// <param name="directory">Full path to the environ location</param>
        public IronPythonEnviron(string id, string directory)
        {
            Id = id;
            m_location = directory;
            m_location.EnsureDirectory();

            // set ready state and init search paths
            InitEnviron();
        }

        /// <summary>
        /// Initializes an instance of <see cref="IronPythonEnviron"/> with the location of the environ.
        /// </summary>
        /// <param name="directory">Full path to the environ location</param>
        public IronPythonEnviron(string directory)
        {
            // The id comes from the folder name rather than a caller, so this is the form used
            // when reloading environments found on disk.
            Id = ParseId(directory);
            m_location= directory;
            m_location.EnsureDirectory();

            // set ready state and init search paths
            InitEnviron();
        }

        /// <summary>
        /// Identity of the environ.
        /// </summary>
        public override string Id { get; }

        /// <summary>
        /// Location of the environ, where packages will be installed to.
        /// </summary>
        public override string Location => m_location;

        /// <summary>
        /// Raised when packages are added to this environ.
        /// </summary>
        public override event EnvironEventHandler<PackagesEventArgs> PackagesAdded;

        /// <summary>
        /// Raised when packages are removed from this environ.
        /// </summary>
        public override event EnvironEventHandler<PackagesEventArgs> PackagesRemoved;

        /// <summary>
        /// State of the package site.
        /// </summary>
        public override PackageSiteState SiteState => m_state;

        /// <summary>
        /// Checks if package exists.
        /// </summary>
        /// <param name="pkgSpec"><see cref="PackageSpec"/> of the package to check</param>
        /// <returns>Whether or not package exists in this environ</returns>
        public override bool Contains(PackageSpec pkgSpec)
        {
            // This reads the cache only, so it reflects the disk as of the last UpdatePackageCache
            // and not files changed outside this class.
            return m_packageCache.Any(p => pkgSpec.Matches(p));
        }

        /// <summary>
        /// Queries and returns <see cref="IronPythonPackage"/> for given spec.
        /// </summary>
        /// <param name="pkgSpec">Package spec to use for querying</param>
        /// <returns>Matched <see cref="IronPythonPackage"/> or null</returns>
        public override IronPythonPackage QueryPackage(PackageSpec pkgSpec)
        {
            // Returns the first match, or null when the cache holds none.
            return m_packageCache.FirstOrDefault(p => pkgSpec.Matches(p));
        }

        /// <summary>
        /// Returns a iterator to iterate currently installed packages in this environ.
        /// </summary>
        /// <returns>Iterator to iterate currently installed packages</returns>
        public override IEnumerable<IronPythonPackage> QueryPackages()
        {
            // A site that is not Ready reports no packages, which leaves the cache empty as well.
            if (m_state != PackageSiteState.Ready)
                yield break;

            foreach (var pathitem in Directory.EnumerateDirectories(Location, "*.dist-info"))
            {
                var folder = Path.GetFileName(pathitem);
                // For example, "requests-2.31.0.dist-info" splits into ["requests", "2.31.0"]. A
                // folder with a dash in its name part splits into more than two pieces and is
                // skipped.
                var id_ver = folder.Replace(".dist-info", string.Empty).Split('-');
                if (id_ver.Length != 2)
                    continue;
                yield return new IronPythonPackage(id_ver[0], id_ver[1]);
            }
        }

        /// <summary>
        /// Installs a collection of packages.
        /// </summary>
        /// <param name="pkgSpecs">Collection of package specs to install</param>
        /// <returns>Collection of installed <see cref="IronPythonPackage"/></returns>
        public override IEnumerable<IronPythonPackage> AddPackages(IEnumerable<PackageSpec> pkgSpecs)
        {
            return AddPackages(pkgSpecs, null);
        }

        /// <summary>
        /// Installs a packages.
        /// </summary>
        /// <param name="pkgSpecs">Collection of package specs to install</param>
        /// <param name="progress">Progress reporting interface</param>
        /// <returns>Collection of installed <see cref="IronPythonPackage"/></returns>
        public override IEnumerable<IronPythonPackage> AddPackages(IEnumerable<PackageSpec> pkgSpecs, IProgress<ProgressReport> progress)
        {
            // The HashSet collapses duplicate results. AddPackage can return null, so the set may
            // hold one null entry.
            var installed = new HashSet<IronPythonPackage>();
            foreach (var pkgSpec in pkgSpecs)
            {
                installed.Add(AddPackage(pkgSpec, progress));
            }
            return installed;
        }

        /// <summary>
        /// Uninstalls a collection of packages.
        /// </summary>
        /// <param name="pkgSpecs">Collection of package specs to uninstall</param>
        /// <returns>Collection of installed <see cref="IronPythonPackage"/></returns>
        public override IEnumerable<IronPythonPackage> RemovePackages(IEnumerable<PackageSpec> pkgSpecs)
        {
            return RemovePackages(pkgSpecs, null);
        }

        /// <summary>
        /// Uninstalls a collection of packages.
        /// </summary>
        /// <param name="pkgSpecs">Collection of package specs to uninstall</param>
        /// <param name="progress">Progress reporting interface</param>
        /// <returns>Collection of uninstalled <see cref="IronPythonPackage"/></returns>
        public override IEnumerable<IronPythonPackage> RemovePackages(IEnumerable<PackageSpec> pkgSpecs, IProgress<ProgressReport> progress)
        {
            var uninstalled = new HashSet<IronPythonPackage>();
            foreach (var pkgSpec in pkgSpecs)
            {
                uninstalled.Add(RemovePackage(pkgSpec, progress));
            }
            return uninstalled;
        }

        /// <summary>
        /// Installs the package for specified spec.
        /// </summary>
        /// <param name="pkgSpec">Spec of package to install</param>
        /// <param name="progress">Progress reporting interface</param>
        /// <returns>Installed package</returns>
        public IronPythonPackage AddPackage(PackageSpec pkgSpec, IProgress<ProgressReport> progress)
        {
            EnsureReady();

            // Only wheel specs carry a file location. Any other spec type is rejected before
            // anything touches the disk.
            if (!(pkgSpec is IronPythonPackageSpec pkgSpecWheel))
                throw new PackageIsNotWheelException(pkgSpec);

            // start progress
            progress?.Report(new ProgressReport(0, $"Installing {pkgSpecWheel}"));

            // Extraction must come before the cache refresh, because QueryPackage below reads only
            // the cache.
            AddWheelPackage(pkgSpecWheel.Location);

            // update cache
            UpdatePackageCache();

            // find package
            var package = QueryPackage(pkgSpec);
            // If the wheel's dist-info name does not match the spec, package is null here, yet the
            // event still fires and null is returned.
            PackagesAdded?.Invoke(this, new PackagesEventArgs(package));
            return package;
        }

        /// <summary>
        /// Uninstalls the package for specified spec.
        /// </summary>
        /// <param name="pkgSpec">Spec of package to uninstall</param>
        /// <param name="progress">Progress reporting interface</param>
        /// <returns>Uninstalled package</returns>
        public IronPythonPackage RemovePackage(PackageSpec pkgSpec, IProgress<ProgressReport> progress)
        {
            EnsureReady();

            // find package
            var pkg = QueryPackage(pkgSpec);
            if (pkg is null)
                throw new EnvironException($"Package is not installed: {pkgSpec}");

            // figure out the paths
            var pkgpath = Path.Combine(Location, pkg.Id);
            // Only the folder named after the package id and its dist-info folder are removed. Any
            // other top-level entries the wheel extracted stay behind.
            var metapath = Path.Combine(Location, $"{pkg.Id}-{pkg.Version}.dist-info");

            // start progress
            progress?.Report(new ProgressReport(0, $"Uninstalling {pkgSpec}"));

            // The existence checks let a partly removed package be cleaned up without a missing
            // folder throwing.
            if (Directory.Exists(pkgpath))
                Directory.Delete(pkgpath, true);
            if (Directory.Exists(metapath))
                Directory.Delete(metapath, true);

            // update cache
            UpdatePackageCache();
            // The cache is refreshed before the event, so handlers querying this environ already
            // see the package gone.
            PackagesRemoved?.Invoke(this, new PackagesEventArgs(pkg));
            return pkg;
        }

        /// <summary>
        /// Returns a collection of <see cref="PackageSpec"/> object that represent a dependency
        /// resolution vector for the given <see cref="PackageSpec"/>. The package should be accessible
        /// or an exception will be thrown.
        /// </summary>
        /// <param name="pkgSpec"><see cref="PackageSpec"/> to get dependencies for</param>
        /// <returns>List of <see cref="PackageSpec"/> representing the dependency solution</returns>
        /// <exception cref="EnvironException">If package is not found.</exception>
        public override IEnumerable<PackageSpec> GetPackageDependencies(PackageSpec pkgSpec)
        {
            return Enumerable.Empty<PackageSpec>();
        }

        /// <summary>
        /// Returns an absolute path to the components of a package for a certain framework and target.
        /// </summary>
        /// <param name="pkgSpec">Package spec to query the assemblies</param>
        /// <param name="framework">Framework to load assemblies for</param>
        /// <param name="architecture">Processor architecture to load assemblies for</param>
        /// <returns>a sequence of absolute paths from an environ</returns>
        public override IEnumerable<string> GetPackageLibraries(PackageSpec pkgSpec, TargetFramework framework, TargetArchitecture architecture)
        {
            return Enumerable.Empty<string>();
        }

        /// <summary>
        /// Lists all files of a package if for a given spec.
        /// </summary>
        /// <param name="pkgSpec">Spec of the package to query files for</param>
        /// <returns>Collection of file paths</returns>
        public override IEnumerable<string> GetPackageFiles(PackageSpec pkgSpec)
        {
            return Enumerable.Empty<string>();
        }

        /// <summary>
        /// Lists all files of a package in a directory based on given spec.
        /// </summary>
        /// <param name="pkgSpec">Spec of the package to query files for</param>
        /// <param name="path">Relative path of the package to query files from</param>
        /// <returns>Collection of file paths</returns>
        public override IEnumerable<string> GetPackageFiles(PackageSpec pkgSpec, string path)
        {
            return Enumerable.Empty<string>();
        }

        /// <summary>
        /// Connects to this environ and returns a disposable connection.
        /// </summary>
        /// <param name="context">The connection context including logger, cancellation token and package supplier</param>
        /// <returns>The environ connection</returns>
        public override IronPythonEnvironConnection Connect(ConnectionContext context)
        {
            return new IronPythonEnvironConnection(this, context);
        }

        /// <summary>
        /// Gets search paths for this environment.
        /// </summary>
        /// <returns>A unique collection of paths for the environment working directory.</returns>
        public virtual IEnumerable<string> GetSearchPaths()
        {
            // Reversing puts later-added paths first, and Distinct keeps the first occurrence of
            // each. A path added again therefore takes its latest position.
            return Enumerable.Reverse(m_paths).Distinct();
        }

        /// <summary>
        /// Installs a single IronPython wheel package and ensures the pkgSpec
        /// exists in the environment upon success.
        /// </summary>
        /// <param name="wheelPath">The wheel package to install</param>
        protected virtual void AddWheelPackage(string wheelPath)
        {
            try
            {
                using var archive = ZipFile.OpenRead(wheelPath);
                // The .NET Framework ExtractToDirectory does not overwrite, so installing over
                // existing files throws. Files already written before the failure remain in
                // Location.
                archive.ExtractToDirectory(Location);
            }
            catch (Exception e)
            {
                RhinoCode.Logger.Error($"wheel install error | {e}");
                // Every extraction failure, including a missing or invalid archive, reaches the
                // caller as EnvironException with the original as inner exception.
                throw new EnvironException($"Error extracting wheel from {wheelPath} to {Location}", e);
            }
        }

        /// <summary>
        /// Makes sure this environ has correct sys paths setup, and sets its state to ready.
        /// </summary>
        protected virtual void InitEnviron()
        {
            // The environ location is always the first search path added. Subclasses extending
            // this should keep the cache scan after their path setup.
            m_paths.Add(Location);
            m_state = PackageSiteState.Ready;
            UpdatePackageCache();
        }

        /// <summary>
        /// Query and updates the package cache to avoid consecutive scans of the disk efficiently.
        /// </summary>
        protected virtual void UpdatePackageCache()
        {
            // Materialising the scan here lets Contains and QueryPackage avoid hitting the disk on
            // every call.
            m_packageCache = QueryPackages().ToArray();
        }

        /// <summary>
        /// Ensures the environment is ready for performing package installation/removal, or throws exception.
        /// </summary>
        protected void EnsureReady()
        {
            if (m_state != PackageSiteState.Ready)
                throw new EnvironException("IronPython environment is not initialized, " +
                    "possibly due to runtime initialization error.");
        }
    }
}
