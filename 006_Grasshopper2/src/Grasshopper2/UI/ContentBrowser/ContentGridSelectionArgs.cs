/*
 * Carries a grid selection to event handlers, turning a null selection into an empty array.
 */
using System;

namespace Grasshopper2.UI.ContentBrowser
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
