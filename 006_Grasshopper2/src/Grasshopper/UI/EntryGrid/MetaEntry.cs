/*
 * Defines an editable key-value row whose name parses into a MetaName and whose item parses into a
 * MetaValue. A value's type supplies the row's icon and tooltip message.
 */
using Eto.Forms;
using Grasshopper.Data.Meta;
using Grasshopper.Types.Assistant;
using Grasshopper.UI.Icon;
using System;
#nullable enable

namespace Grasshopper.UI.EntryGrid
{
    internal sealed class MetaEntry : GridEntry<MetaName, MetaValue>
    {
        public MetaEntry(MetaName key, MetaValue val) : 
            base(new TextAndFailureAndData<MetaName>(key, key.ToString(), null ), new TextAndFailureAndData<MetaValue>(val, val.ToString(), null)) { }

        public override bool HasName => true;
        public override bool CanEditName => true;
        public override string NamePlaceholder => "no name";

        public override bool HasItem => true;
        public override bool CanEditItem => true;
        public override string ItemPlaceholder => "null";

        protected override bool ParseName(string text, out MetaName? name, out ParseFailure? failure)
        {
            name = MetaName.TryParse(text, out failure);
            return name != null;
        }

        protected override bool ParseItem(string text, out MetaValue? item, out ParseFailure? failure)
        {
            // The current value's data is passed to MetaValue.Parse, so parsing depends on the
            // value being edited; a result of type None is treated as a parse failure with a fixed
            // message.
            item = MetaValue.Parse(text, CurrentItem!.Data);
            if (item.Type == MetaType.None)
            {
                failure = "Meta value could not be parsed.";
                return false;
            }
            failure = null;
            return true;
        }

        /// <summary>
        /// The icon and message follow the last successfully parsed value, because a failed parse
        /// keeps the old data while storing the new text.
        /// </summary>
        public override IIcon Icon => CurrentItem!.Data.Type.AsIcon();
        public override string IconTitle => "Datum Type";
        public override string IconMessage => CurrentItem.Data.Type.AssociatedMessage(CurrentItem.Text);
    }
}
