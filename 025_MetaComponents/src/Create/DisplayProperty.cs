/*
 * Lists the display attributes that can be set on geometry. Each member carries a UI name and a
 * tooltip description, and the members are numbered in spaced-out ranges.
 */
namespace MetaComponents.Create
{
  internal enum DisplayProperty
  {
    [Grasshopper2.UI.UiName("Display.Colour")]
    [Grasshopper2.UI.UiInfo("Set the colour of curves, points, dots and other non-shaded geometry.")]
    Colour = 0,
    /// <summary>
    /// Curve attributes use the 10s. Because every member has an explicit value, adding a member
    /// elsewhere leaves these numbers unchanged.
    /// </summary>
    [Grasshopper2.UI.UiName("Display.Stroke")]
    [Grasshopper2.UI.UiInfo("Set the width of curves.")]
    Stroke = 10,
    [Grasshopper2.UI.UiName("Display.Dashes")]
    [Grasshopper2.UI.UiInfo("Set the dash pattern to use for curves.")]
    Dashes = 11,
    /// <summary>
    /// Point-symbol attributes use the 20s.
    /// </summary>
    [Grasshopper2.UI.UiName("Display.Symbol")]
    [Grasshopper2.UI.UiInfo("Set the symbol to use for drawing points.")]
    Symbol = 20,
    [Grasshopper2.UI.UiName("Display.Size")]
    [Grasshopper2.UI.UiInfo("Set the size of point symbols.")]
    Size = 21,
    [Grasshopper2.UI.UiName("Display.SymbolAngle")]
    [Grasshopper2.UI.UiInfo("Set the rotation angle for point symbols.")]
    Angle = 22,
    /// <summary>
    /// Attributes for shaded surfaces and meshes start at 100.
    /// </summary>
    [Grasshopper2.UI.UiName("Display.Diffuse")]
    [Grasshopper2.UI.UiInfo("Set the fundamental colour of shaded surfaces and meshes.")]
    Diffuse = 100,
    [Grasshopper2.UI.UiName("Display.Glow")]
    [Grasshopper2.UI.UiInfo("Set the glow or emission colour of shaded surfaces and meshes.")]
    Glow = 101,
  }
}
