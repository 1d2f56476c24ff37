/*
 * Defines an item-only row whose centered, editable text parses into a Path, using an
 * IndexOverride of -1. It has no name, and name parsing always fails.
 */
using Eto.Forms;
using Grasshopper.Data;
using Grasshopper.Types.Assistant;
using Grasshopper.UI.Icon;
#nullable enable

namespace Grasshopper.UI.EntryGrid
{
    internal sealed class PathEntry : GridEntry<bool, Path>
    {
        /// <summary>
        /// null for the name matches HasName being false, so no name text is ever copied from it.
        /// </summary>
        public PathEntry(Path path) : base(null, new TextAndFailureAndData<Path>(path, path.ToString(), null)) { }

        public override bool HasName => false;
        public override bool CanEditName => false;

        public override bool HasItem => true;
        public override bool CanEditItem => true;
        public override TextAlignment ItemAlignment => TextAlignment.Center;

        public override int? IndexOverride => -1;

        protected override bool ParseName(string text, out bool name, out ParseFailure? failure)
        {
            name = false;
            failure = null;
            return false;
        }

        protected override bool ParseItem(string text, out Path? item, out ParseFailure? failure)
        {
            item = Path.TryParse(text, out failure);
            return item != null;
        }
    }
}
