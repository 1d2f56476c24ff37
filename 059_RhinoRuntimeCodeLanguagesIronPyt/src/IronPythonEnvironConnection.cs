using System.Collections.Generic;
using System.Linq;
using System.Threading;

using Rhino.Runtime.Code.Environments;

namespace Rhino.Runtime.Code.Languages.IronPython2
{
    /// <summary>
    /// Connection class to communicate with <see cref="IronPythonEnviron"/> package manager.
    /// </summary>
    public class IronPythonEnvironConnection : EnvironConnection<IronPythonEnviron>
    {
        /// <summary>
        /// Default search limit for queried packages.
        /// </summary>
        protected static readonly int s_defaultLimit = 25;

        /// <summary>
        /// Flag for instance having been disposed.
        /// </summary>
        protected bool m_disposed;

        /// <summary>
        /// Initializes a connection to the provided environ instance and a context.
        /// </summary>
        /// <param name="environ">Target <see cref="IronPythonEnviron"/> instance.</param>
        /// <param name="context">The connection context including logger, cancellation token and package supplier</param>
        public IronPythonEnvironConnection(IronPythonEnviron environ, ConnectionContext context) : 
            base(environ, context)
        {
        }

        /// <summary>
        /// Queries local packages, without filtering the desired result.
        /// </summary>
        /// <param name="token">Cancellation token for querying packages</param>
        /// <returns>Collection of packages</returns>
        public override IEnumerable<IPackageInfo> QueryLocal(CancellationToken token)
        {
            // This connection has no package source, so every query returns an empty sequence
            // regardless of the specs or token.
            return Enumerable.Empty<IPackageInfo>();
        }

        /// <summary>
        /// Queries local packages based on given spec.
        /// </summary>
        /// <param name="specs">Package specs to filter the result on</param>
        /// <param name="token">Cancellation token for querying packages</param>
        /// <returns>Collection of packages</returns>
        public override IEnumerable<IPackageInfo> QueryLocal(IEnumerable<PackageSpec> specs, CancellationToken token)
        {
            return Enumerable.Empty<IPackageInfo>();
        }

        /// <summary>
        /// Queries package information from this package site.
        /// </summary>
        /// <param name="specs">Specs to query the packages for</param>
        /// <param name="options">Options to use for querying</param>
        /// <param name="token">Cancellation token to interrupt or timeout package query operation</param>
        /// <returns>list of local packages in a site or empty list if package is not found</returns>
        public override IEnumerable<IPackageInfo> Query(IEnumerable<PackageSpec> specs, EnvironQueryOptions options, CancellationToken token)
        {
            return Enumerable.Empty<IPackageInfo>();
        }

        /// <summary>
        /// Disposes the IronPython connection
        /// </summary>
        /// <param name="disposing">Dispose managed resources</param>
        protected override void Dispose(bool disposing)
        {
            // The flag is set only on an explicit Dispose, not on a finalizer pass. The base class
            // dispose runs in both cases.
            if (disposing)
            {
                m_disposed = true;
            }
            base.Dispose(disposing);
        }
    }
}
