/*
 * Builds Eto fonts from the system font kinds. Each named helper forwards its own SystemFont
 * value, along with the optional size and decoration, to Get. Get constructs the Font and returns
 * it wrapped by TextRendering.WithResolutionIndependentText, so every font from this class passes
 * through that one call.
 */
using Eto.Drawing;

namespace Grasshopper2.Eto.Drawing
{
  public static class OsFonts
  {
    /// <summary>
    /// The size stays nullable all the way into the Font constructor, so leaving it out lets that
    /// constructor choose the size for the given system font.
    /// </summary>
    public static Font Get(SystemFont which, float? size = null, FontDecoration decoration = FontDecoration.None)
    {
      return TextRendering.WithResolutionIndependentText(new Font(which, size, decoration));
    }

    #region Fluent implementations

    /// <summary>
    /// The helpers below differ only in the SystemFont they pass, so any change to how fonts are
    /// built belongs in Get alone.
    /// </summary>
    public static Font Default(float? size = null, FontDecoration decoration = FontDecoration.None)
    {
      return Get(SystemFont.Default, size, decoration);
    }

    public static Font Bold(float? size = null, FontDecoration decoration = FontDecoration.None)
    {
      return Get(SystemFont.Bold, size, decoration);
    }

    public static Font Label(float? size = null, FontDecoration decoration = FontDecoration.None)
    {
      return Get(SystemFont.Label, size, decoration);
    }

    public static Font TitleBar(float? size = null, FontDecoration decoration = FontDecoration.None)
    {
      return Get(SystemFont.TitleBar, size, decoration);
    }

    public static Font ToolTip(float? size = null, FontDecoration decoration = FontDecoration.None)
    {
      return Get(SystemFont.ToolTip, size, decoration);
    }

    public static Font MenuBar(float? size = null, FontDecoration decoration = FontDecoration.None)
    {
      return Get(SystemFont.MenuBar, size, decoration);
    }

    public static Font Menu(float? size = null, FontDecoration decoration = FontDecoration.None)
    {
      return Get(SystemFont.Menu, size, decoration);
    }

    public static Font Message(float? size = null, FontDecoration decoration = FontDecoration.None)
    {
      return Get(SystemFont.Message, size, decoration);
    }

    public static Font Palette(float? size = null, FontDecoration decoration = FontDecoration.None)
    {
      return Get(SystemFont.Palette, size, decoration);
    }

    public static Font StatusBar(float? size = null, FontDecoration decoration = FontDecoration.None)
    {
      return Get(SystemFont.StatusBar, size, decoration);
    }

    public static Font User(float? size = null, FontDecoration decoration = FontDecoration.None)
    {
      return Get(SystemFont.User, size, decoration);
    }

    #endregion
  }
}
