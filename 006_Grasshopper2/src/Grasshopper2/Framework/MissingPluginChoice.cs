namespace Grasshopper2.Framework
{
  /// <summary>
  /// The actions offered by the missing plugin dialog.
  /// </summary>
  internal enum MissingPluginChoice
  {
    Temporary,
    Permanent,
    Open,
    Cancel
  }
}
