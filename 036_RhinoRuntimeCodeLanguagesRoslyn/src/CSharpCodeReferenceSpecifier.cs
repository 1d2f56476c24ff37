/*
 * Finds `load` directives in a script's leading lines and turns each named path into source code.
 * `Parse` walks the text line by line up to the base class's line limit. Each line written as
 * `#load "path"` or `// load "path"` is resolved relative to the script's own `Uri` through the
 * first matching storage site. The source codes from all matches are merged into a set, and a
 * result is returned only if at least one was found.
 */
using Rhino.Runtime.Code.Execution;
using Rhino.Runtime.Code.Storage;
using Rhino.Runtime.Code.Text;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace Rhino.Runtime.Code.Languages.Roslyn
{
    public class CSharpCodeReferenceSpecifier : CodeSpecifierByText<ReferenceSpecResult>
    {
        /// <summary>
        /// Case-insensitive, and the whole trimmed line must match. At least one space must follow
        /// `load`, and `path` runs from the first quote to the last.
        /// </summary>
        protected readonly Regex m_pathFinder
            = new Regex(@"^(\/\/|#)\s*load \s*""(?<path>.+)""$", RegexOptions.IgnoreCase);

        public CSharpCodeReferenceSpecifier() : base(ReferenceSpecResult.NotSpecified)
        {
        }

        protected override ReferenceSpecResult Parse(ICode code)
        {
            var text = code.Text;
            if (!string.IsNullOrWhiteSpace(text))
            {
                var paths = new HashSet<SourceCode>();
                int lineNumber = TextPosition.Start.LineNumber;

                foreach (string line in text.ToLinesLazy(true, false))
                {
                    // Scanning stops at the base class's `m_maxlines`, so `load` lines further
                    // down are ignored.
                    if (lineNumber >= m_maxlines) break;

                    Match match = m_pathFinder.Match(line.TrimEnd());
                    if (match != null && match.Success)
                    {
                        paths.UnionWith(GetSources(match.Groups["path"].Value, code.LanguageSpec, code.Uri));
                    }

                    ++lineNumber;
                }

                if (paths.Any())
                {
                    return new ReferenceSpecResult(true, paths, code);
                }
            }

            return ReferenceSpecResult.NotSpecified;
        }

        /// <summary>
        /// Any failure while resolving the `Uri` or querying the library is logged, and then
        /// nothing is yielded. A relative path is combined with `scriptPath` when one is given.
        /// </summary>
        static IEnumerable<SourceCode> GetSources(string path, LanguageSpec languageSpec, Uri scriptPath = null)
        {
            Storage.IStorageSiteLibrary lib = null;

            try
            {
                 var uri = path.ToUri(UriKind.RelativeOrAbsolute, null);

                // Let's find a path relative to the script file's directory
                if (uri != null)
                {
                    if (!uri.IsAbsoluteUri && scriptPath != null)
                    {
                        uri = new Uri(scriptPath, uri);
                    }
                    lib = RhinoCode.StorageSites.OfUri(uri).FirstOrDefault()?.Query(uri, languageSpec);
                }
            }
            catch(Exception exc)
            {
                RhinoCode.Logger.Error($"Failed getting compile sources from {path} | {exc}");
            }

            if (lib is null) yield break;

            foreach (var code in lib.GetCodes())
            {
                yield return new SourceCode(code);
            }
        }
    }
}
