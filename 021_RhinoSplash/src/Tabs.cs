namespace RhinoSplash
{
  /// <summary>
  /// The tabs of the splash's TabPanel. OpenTab is a button, never the active tab.
  /// </summary>
  public enum Tabs
  {
    NoActiveTab,
    New,
    Recent,
    OpenTab,
    License
  }
}
