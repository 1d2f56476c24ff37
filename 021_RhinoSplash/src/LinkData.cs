namespace RhinoSplash
{
  /// <summary>
  /// One item of a news or tips feed: its title, its address and its tool tip.
  /// </summary>
  internal class LinkData
  {
    public string Label { get; set; }
    public string Url { get; set; }
    public string ToolTip { get; set; }
  }
}
