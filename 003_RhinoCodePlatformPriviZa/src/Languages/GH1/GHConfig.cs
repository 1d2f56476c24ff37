namespace RhinoCodePlatform.PriviZa.Languages.GH1;

/// <summary>
/// The identity names of the older editor's script converters.
/// </summary>
internal static class GHConfig
{
  /// <summary>The source the converters of the older editor's scripts are registered under.</summary>
  public const string NameSpace = "teltera.converter.gh1";
}
