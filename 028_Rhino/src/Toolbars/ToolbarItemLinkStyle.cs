namespace Toolbars
{
  /// <summary>How a toolbar button opens the toolbar it is linked to.</summary>
  enum ToolbarItemLinkStyle
  {
    Unlinked,
    Normal,
    FloatToTop
  }
}
