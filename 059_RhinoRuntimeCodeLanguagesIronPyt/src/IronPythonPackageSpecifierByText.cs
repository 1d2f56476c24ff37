/*
 * Parses package specifications from text for the IronPython 2 environment, adding wheel-file
 * support to the base text parser. A query text must be an existing wheel path or an
 * EnvironException is thrown. Line parsing runs the base parser first, then merges in any "#
 * wheel:" line.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

using Rhino.Runtime.Code.Environments;

namespace Rhino.Runtime.Code.Languages.IronPython2
{
    public class IronPythonPackageSpecifierByText : PythonPackageSpeciferByText
    {
        /// <summary>
        /// Matches a line such as "# wheel: libs/foo.whl", capturing "libs/foo.whl"; the path must
        /// end in .whl.
        /// </summary>
        private static readonly Regex s_requirementsParser = new Regex(@"^#\s*(wheel): (?<wheel>.+\.whl)");

        public static IEnumerable<PackageSpec> QueryPackageSpecs(string text)
        {
            // A missing file and a file that yields no wheel spec both end in the exception.
            if (File.Exists(text) && PythonWheelSpec.TryCreateFromPath(text, out var wheelSpec))
                yield return wheelSpec;
            else
                throw new EnvironException("Package spec must be a .whl file path");
        }

        protected override bool TryParsePackageSpec(int lineNumber, string line, out IEnumerable<PackageSpecEntry> packageSpecs)
        {
            bool hasValidParser = false;

            packageSpecs = Enumerable.Empty<PackageSpecEntry>();

            if (base.TryParsePackageSpec(lineNumber, line, out var basePackageSpecs))
            {
                hasValidParser = true;
                packageSpecs = basePackageSpecs;
            }

            # region wheel
            var wheelMatch = s_requirementsParser.Match(line);
            if (wheelMatch.Success)
            {
                // Copies the base results into a set, so a wheel entry joins them without
                // duplicates.
                var wheelPackageSpecs = new HashSet<PackageSpecEntry>(packageSpecs);
                var wheelText = wheelMatch.Groups["wheel"].Value;

                if (!string.IsNullOrWhiteSpace(wheelText.Trim())
                    && PythonWheelSpecEntry.TryCreateFromPath(lineNumber, wheelText, out var pythonWheelSpec))

                wheelPackageSpecs.Add(pythonWheelSpec);

                // The line counts as parsed once the pattern matches, even if no wheel entry could
                // be created.
                packageSpecs = wheelPackageSpecs;

                hasValidParser |= true;
            }
            # endregion

            return hasValidParser;
        }

        protected override IEnumerable<PackageSpecEntry> GetPackageSpecEntries(int lineNumber, IEnumerable<PackageSpec> packageSpecs)
        {
            // Only the first wheel spec becomes an entry.
            var wheelSpec = packageSpecs
                .OfType<PythonWheelSpec>()
                .FirstOrDefault();

            if (wheelSpec != null)
                yield return new PythonWheelSpecEntry(lineNumber, wheelSpec);

            // Only NuGet specs are passed on to the base implementation.
            foreach (var packageSpecEntry in base.GetPackageSpecEntries(lineNumber, packageSpecs.OfType<NuGetPackageSpec>()))
                yield return packageSpecEntry;
        }
    }
}
