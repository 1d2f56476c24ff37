/// <summary>
/// Keeps one shared internal constant holding a library name string.
/// </summary>
internal static class Import
{
    internal const string lib = "IgesCoreLib";
}
