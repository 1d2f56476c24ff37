/*
 * Plain mutable holder pairing a rectangle with optional text fields; nothing here validates or
 * computes them.
 */
namespace StaticDocumentation;

internal sealed class PreviewHotspot
{
    public double Left;
    public double Top;
    public double Width;
    public double Height;
    /// <summary>
    /// Each text field stays null until a caller assigns it.
    /// </summary>
    public string? Name;
    public string? Info;
    public string? TypeName;
    public string? Role;
    public string? Access;
    public string? Requirement;
}
