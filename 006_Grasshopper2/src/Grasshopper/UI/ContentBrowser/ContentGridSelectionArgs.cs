/*
 * Carries a grid selection; a null array becomes an empty one, so Selection is never null.
 */
using System;
namespace Grasshopper.UI.ContentBrowser
{
    public sealed class ContentGridSelectionArgs : EventArgs
    {
        public ContentGridSelectionArgs(Content[] selection)
        {
            Selection = selection ?? new Content[0];
        }

        public Content[] Selection { get; }
    }
}
