namespace Rhino.Toolbars.IO.Legacy
{
    /// <summary>
    /// An icon of the icon register: an SVG icon or a bitmap strip entry, known by its Id.
    /// </summary>
    internal interface ILegacyToolbarIcon : ILegacyGuid
    {
    }
}
