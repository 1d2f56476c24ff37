/*
 * Defines keep checks for library paths and code items, split into included and excluded; the base
 * keeps everything, and PathSkipFilter drops included paths whose name matches a regex.
 */
using System.Text.RegularExpressions;

using Rhino.Runtime.Code.Storage;

namespace Rhino.Runtime.Code.Editor.Models
{
    public abstract class LibraryAspectFilter
    {
        public virtual bool KeepIncluded(ILibraryPath path) { return true; }
        public virtual bool KeepExcluded(ILibraryPath path) { return true; }

        public virtual bool KeepIncluded(ICode code) { return true; }
        public virtual bool KeepExcluded(ICode code) { return true; }
    }

    public class PathSkipFilter : LibraryAspectFilter
    {
        protected readonly Regex m_regex;

        public PathSkipFilter(Regex regex)
        {
            m_regex = regex;
        }

        public override bool KeepIncluded(ILibraryPath path)
        {
            // A regex match on the name from path.Uri.GetName() means the path is not kept.
            return !m_regex.IsMatch(path.Uri.GetName());
        }
    }
}
