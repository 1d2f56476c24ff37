/*
 * Orders library paths by the name taken from each path's URI, using culture-sensitive string
 * comparison. A null path counts as an empty name and sorts first.
 */
using System.Collections.Generic;
using Rhino.Runtime.Code.Languages;
using Rhino.Runtime.Code.Storage;

namespace Rhino.Runtime.Code.Editor.Models
{
    public class LibraryPathComparer : IComparer<ILibraryPath>
    {
        public int Compare(ILibraryPath x, ILibraryPath y)
        {
            var xName = x?.Uri.GetName() ?? string.Empty;
            var yName = y?.Uri.GetName() ?? string.Empty;
            return xName.CompareTo(yName);
        }
    }
}
