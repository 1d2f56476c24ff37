using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

using Rhino.Runtime.Code.Environments;
using Rhino.Runtime.Code.Storage;

namespace Rhino.Runtime.Code.Languages.IronPython2
{
    /// <summary>
    /// IronPython environment collection implementation.
    /// </summary>
    public class IronPythonEnvirons : Environs<IronPythonEnviron, IronPythonPackageSpec, IronPythonPackage, IronPythonEnvironConnection>
    {
        /// <summary>
        /// Gets an empty <see cref="IronPythonEnvirons"/>.
        /// </summary>
        public static IronPythonEnvirons None { get; }
            = new IronPythonEnvirons();

        /// <summary>
        /// Runtime the environs belongs to
        /// </summary>
        protected readonly IronPythonRuntime m_runtime;
        /// <summary>
        /// Identity of this package site
        /// </summary>
        public override EnvironsIdentity Id { get; } = new EnvironsIdentity("Wheels (*.whl)", "rhinocode.builtin.wheel");

        /// <summary>
        /// Initializes an empty instance of the class.
        /// </summary>
        private IronPythonEnvirons()
        {
            // The empty collection has no runtime, so EnsureReady throws and environments can
            // never be created through it.
            Location = string.Empty;
            SitePackages = IronPythonEnviron.None;
            Shared = IronPythonEnviron.None;
        }

        /// <summary>
        /// Initializes an instance of the <see cref="IronPythonEnvirons"/> with the runtime.
        /// </summary>
        /// <param name="runtime">The language runtime the environs belongs to</param>
        public IronPythonEnvirons(IronPythonRuntime runtime)
        {
            m_runtime = runtime;

            // create env root
            Location = Path.Combine(m_runtime.RuntimeDirectory, "site-envs");
            // The root must exist before the folder scan below, or Directory.GetDirectories would
            // throw.
            Location.EnsureDirectory();

            // site packages environ
            var lib_path = Path.Combine(runtime.RuntimeDirectory, "Lib");
            // site-packages lives under Lib, outside Location, so the folder scan below never
            // loads it a second time.
            SitePackages = CreateEnviron("site-packages", Path.Combine(lib_path, "site-packages"));
            m_envs.Add(SitePackages);

            // registered environs (excluding site packages)
            foreach (var envpath in Directory.GetDirectories(Location))
            {
                // Each subfolder's id is parsed from its name, so a folder "default-x1" becomes
                // the shared environment.
                var env = new IronPythonEnviron(envpath);
                // The comparison is case-sensitive and the last matching folder wins if several
                // parse to "default".
                if (env.Id == "default")
                    Shared = env;
                m_envs.Add(env);
            }

            // make sure we have default shared env
            if (Shared is null)
            {
                // Creating the shared environment makes a new suffixed folder under Location,
                // which is found by the scan on the next load.
                Shared = new IronPythonEnviron("default", this);
                m_envs.Add(Shared);
            }
        }

        /// <summary>
        /// Location of the environs, where environments are going to be created.
        /// </summary>
        public string Location { get; }

        /// <summary>
        /// Gets the shared environment, gets overridden to include IronPython envs.
        /// </summary>
        public override IronPythonEnviron Shared { get; }

        /// <summary>
        /// Gets site packages environment backed by IronPython default Lib/site_packages.
        /// </summary>
        public IronPythonEnviron SitePackages { get; }

        /// <summary>
        /// Current environ collection
        /// </summary>
        protected readonly HashSet<IronPythonEnviron> m_envs = new HashSet<IronPythonEnviron>();

        /// <summary>
        /// Returns collection of available environments.
        /// </summary>
        /// <returns>Collection of available environments.</returns>
        public override IEnumerable<IronPythonEnviron> QueryEnvirons()
        {
            foreach (var e in m_envs)
            {
                // site-packages is tracked for identity lookups but kept out of the listed
                // environments.
                if (e.Equals(SitePackages))
                    continue;
                yield return e;
            }
        }

        /// <summary>
        /// Query an environ based on its unique identity.
        /// </summary>
        /// <param name="environId">Environ identity</param>
        /// <returns>An <see cref="IEnviron"/> instance or null if not found</returns>
        public override IronPythonEnviron OfIdentity(string environId)
        {
            // Lookup is case-sensitive and can return site-packages, while the create methods
            // reject ids case-insensitively.
            return m_envs.FirstOrDefault(e => e.Id == environId);
        }

        /// <summary>
        /// Creates and initializes a new package environment.
        /// The caller is responsible for checking the existence of an environment with the same caller first.
        /// </summary>
        /// <param name="id">Unique designator of the environment</param>
        /// <returns><see cref="IronPythonEnviron"/> instance, if the environment was successfully created.</returns>
        /// <exception cref="EnvironException">If environment exists with the same id</exception>
        public override IronPythonEnviron CreateEnviron(string id)
        {
            // make sure the environ doesn't exist
            if (m_envs.Any(e => e.Id.Equals(id, StringComparison.OrdinalIgnoreCase)))
                throw new EnvironException($"Environment \"{id}\" already exists");

            // make sure package system is fully initialized
            EnsureReady();

            // seed new environment folder
            var newenv = new IronPythonEnviron(id, this);
            // Registration happens only after the folder has been created by the constructor, so a
            // failed creation leaves the collection unchanged.
            m_envs.Add(newenv);

            // return an instance 
            return newenv;
        }

        /// <summary>
        /// Deletes the provided <see cref="IEnviron"/> from this <see cref="Environs{EnvirnosT}"/> collection.
        /// </summary>
        /// <param name="environ">The environ instance to delete</param>
        /// <returns>True on success, otherwise false</returns>
        public override bool DeleteEnviron(IronPythonEnviron environ)
        {
            // Any failure is logged and reported as false instead of thrown.
            try
            {
                // delete the folder
                if (Directory.Exists(environ.Location))
                    Directory.Delete(environ.Location, true);

                // remove from this collection
                var item = m_envs.First(e => e.Equals(environ));
                if (item is not null)
                    return m_envs.Remove(item);
            }
            catch (Exception e)
            {
                RhinoCode.Logger.Error($"Error deleting environ {environ} | {e.Message}");
            }

            return false;
        }

        /// <summary>
        /// Creates and initializes a new package environment at a given directory spec  for local environment package support.
        /// </summary>
        /// <param name="id">Unique designator of the environment</param>
        /// <param name="location">The root location of the environment</param>
        /// <returns><see cref="IronPythonEnviron"/> instance, if the environment was successfully created.</returns>
        /// <exception cref="EnvironException">If environment exists with the same id or package system failed to initialize</exception>
        public IronPythonEnviron CreateEnviron(string id, string location)
        {
            // make sure the environ doesn't exist
            if (m_envs.Any(e => e.Id.Equals(id, StringComparison.OrdinalIgnoreCase)))
                throw new EnvironException($"Environment with name \"{id}\" already exists");

            // make sure package system is fully initialized
            EnsureReady();

            // seed new environment folder
            var newenv = new IronPythonEnviron(id, location);
            // Unlike the other overload, the folder name here is used as given, so ParseId on it
            // later may give a different id.
            m_envs.Add(newenv);

            // return an instance 
            return newenv;
        }

        /// <summary>
        /// Parses a <see cref="PackageSpec"/> from a given directive and generates its corresponding 
        /// <see cref="PackageSpecDirective"/> object.
        /// </summary>
        /// <param name="directiveText">Package spec text</param>
        /// <returns>Corresponding spec directive</returns>
        public override IEnumerable<PackageSpecDirective> GetDirectives(string directiveText)
        {
            var wheelspec = new IronPythonPackageSpec(directiveText);
            // A directive always yields exactly one wheel spec, whatever the text contains.
            yield return CreateDirectiveOfFamily(wheelspec, directiveText);
        }

        /// <summary>
        ///Generates a collection of <see cref="PackageSpecDirective"/> from collection of <see cref="PackageSpec"/>.
        /// </summary>
        /// <param name="pkgInfos">Collection of <see cref="IPackageInfo"/> to generate directives from</param>
        /// <returns>Corresponding spec directives</returns>
        public override IEnumerable<PackageSpecDirective> GetDirectives(IEnumerable<IPackageInfo> pkgInfos)
        {
            // Only infos carrying a path can become wheel specs. All others are dropped silently.
            return GetDirectives(pkgInfos.OfType<IPackageByPathInfo>().Select(pi => new IronPythonPackageSpec(pi.Location)));
        }

        /// <summary>
        ///Generates a collection of <see cref="PackageSpecDirective"/> from collection of <see cref="PackageSpec"/>.
        /// </summary>
        /// <param name="pkgSpecs">Collection of <see cref="PackageSpec"/> to generate directives from</param>
        /// <returns>Corresponding spec directives</returns>
        public override IEnumerable<PackageSpecDirective> GetDirectives(IEnumerable<PackageSpec> pkgSpecs)
        {
            return base.GetDirectivesFromPackagePathSpecs(pkgSpecs);
        }

        /// <summary>
        /// Connects to this environ and returns a disposable connection.
        /// </summary>
        /// <param name="context">The connection context including logger, cancellation token and package supplier</param>
        /// <returns>The environ connection</returns>
        public override IronPythonEnvironConnection Connect(ConnectionContext context)
        {
            // just connect to the shared
            return new IronPythonEnvironConnection(Shared, context);
        }

        /// <summary>
        /// Ensures the environment is ready for performing package installation/removal, or throws exception.
        /// </summary>
        protected void EnsureReady()
        {
            // Only instances built with a runtime pass this check.
            if(m_runtime is null)
                throw new EnvironException("IronPython package manager is not initialized, possibly due to runtime initialization error.");
        }
    }
}
