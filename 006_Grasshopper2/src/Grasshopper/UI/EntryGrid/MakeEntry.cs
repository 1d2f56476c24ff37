/*
 * Defines a row with a fixed, centered, read-only name and no item. Name parsing always fails, so
 * typed text could never change its data. The constructor flag becomes HasMeta and CanEditMeta.
 */
using Eto.Drawing;
using Eto.Forms;
using Grasshopper.Types.Assistant;
using Grasshopper.UI.Icon;
#nullable enable

namespace Grasshopper.UI.EntryGrid
{
    internal sealed class MakeEntry : GridEntry<string, bool>
    {
        /// <summary>
        /// The name begins as empty text with empty data, and passing null for the item matches
        /// HasItem being false.
        /// </summary>
        public MakeEntry(bool makePath) : base(new TextAndFailureAndData<string> (string.Empty, string.Empty, null), null)
            => HasMeta = makePath;

        public override bool HasMeta { get; }
        public override bool CanEditMeta => HasMeta;

        public override bool HasName => true;
        public override bool CanEditName => false;
        public override TextAlignment NameAlignment => TextAlignment.Center;

        public override bool HasItem => false;
        public override bool CanEditItem => false;

        protected override bool ParseName(string text, out string? name, out ParseFailure? failure)
        {
            name = null;
            failure = null;
            return false;
        }

        protected override bool ParseItem(string text, out bool item, out ParseFailure? failure)
        {
            item = false;
            failure = null;
            return false;
        }
    }
}
