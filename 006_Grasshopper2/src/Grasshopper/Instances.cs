using System;
using System.ComponentModel;
using System.Reflection;
using System.Threading.Tasks;
using Eto.Drawing;
using Grasshopper.Expressions;

namespace Grasshopper
{
    public static class Instances
    {
        public static Task<bool> LoadExpressionFramework()
        {
            // Runs on a worker thread; the result is true only if parsing and evaluation both
            // succeed and give the expected value.
            return Task.Run((Func<bool>) LoadExpressionFrameworkInternal);
        }
        private static bool LoadExpressionFrameworkInternal()
        {
            var exp = Expression.TryCreate("2*x + sin(x-1)");
            if (exp == null) return false; // Failed.

            // With x = 1: 2*1 + sin(0) = 2, which is the value checked below.
            var ret = exp.EvaluateSafe(Resolver.Empty.Append("x", 1));
            if (ret == null) return false; // Failed.

            // Any non-double result, even one that equals 2, counts as failure.
            if (ret is double a)
                return a.Equals(2d);
            return false;
        }

        /// <summary>
        /// Creates or retrieves a bitmap of the grasshopper banner image.
        /// </summary>
        public static Bitmap GrasshopperBannerImage => _bannerFunc?.Invoke();
        private static Func<Bitmap> _bannerFunc;

        /// <summary>
        /// Only the first non-null factory is kept; later assignments are ignored.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public static Func<Bitmap> InstantiateBannerImage { set => _bannerFunc = _bannerFunc ?? value; }

        /// <summary>
        /// Gets the file version of the Grasshopper assembly being run.
        /// </summary>
        public static Version FileVersion
        {
            // Throws if the assembly has no file version attribute or its string does not parse as
            // a Version.
            get { return new Version(typeof(Instances).Assembly.GetCustomAttribute<AssemblyFileVersionAttribute>().Version); }
        }

        /// <summary>
        /// Gets the date when this version of Grasshopper is thought to have been built.
        /// This is just an estimate.
        /// </summary>
        public static DateTime BuildDate
        {
            get
            {
                Version buildVersion = FileVersion;
                // Build and revision are taken as days since 2000-01-01 and two-second intervals
                // since midnight, e.g. build 100 and revision 1800 give 10 April 2000 at 01:00.
                DateTime buildDate = new DateTime(2000, 1, 1);
                buildDate = buildDate.AddDays(buildVersion.Build);       //days since Jan 1 2000
                buildDate = buildDate.AddSeconds(buildVersion.Revision * 2);    //seconds since midnight (rev is in 2 second intervals)
                return buildDate;
            }
        }
    }
}
