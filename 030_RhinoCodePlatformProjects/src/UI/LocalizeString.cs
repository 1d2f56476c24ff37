namespace RhinoCodePlatform.Projects.UI
{
  /// <summary>
  /// Action to localize a string.
  /// </summary>
  /// <param name="english">String in English.</param>
  /// <param name="contextId">Context of the string.</param>
  /// <returns>Localized string.</returns>
  public delegate string LocalizeString(string english, int contextId);
}
