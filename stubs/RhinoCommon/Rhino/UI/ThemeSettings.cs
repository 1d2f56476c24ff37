// Stand-in for the host SDK: Rhino.UI.ThemeSettings, the colours of the host's user interface theme.
// The stand-in has one light theme that never changes.
using System;
using Eto.Drawing;

namespace Rhino.UI
{
  public static class ThemeSettings
  {
    public sealed class ElementColors
    {
      internal ElementColors(Color background, Color border, Color text)
      {
        Background = background;
        Border = border;
        Text = text;
      }

      public Color Background { get; }
      public Color Border { get; }
      public Color Text { get; }
    }

    public sealed class StateColors
    {
      internal StateColors(ElementColors enabled, ElementColors enabledHover, ElementColors disabled)
      {
        Enabled = enabled;
        EnabledHover = enabledHover;
        Disabled = disabled;
      }

      public ElementColors Enabled { get; }
      public ElementColors EnabledHover { get; }
      public ElementColors Disabled { get; }
    }

    public sealed class TextColors
    {
      internal TextColors() { }

      public Color Enabled { get; } = Colors.Black;
      public Color Disabled { get; } = Color.FromRgb(0x8c8c8c);
      public Color Secondary { get; } = Color.FromRgb(0x5a5a5a);
    }

    public sealed class ContentColors
    {
      internal ContentColors() { }

      static StateColors States(Color background, Color border) => new StateColors(
        new ElementColors(background, border, Colors.Black),
        new ElementColors(background, Color.FromRgb(0x3d7eff), Colors.Black),
        new ElementColors(Color.FromRgb(0xf0f0f0), border, Color.FromRgb(0x8c8c8c)));

      public Color Background { get; } = Colors.White;
      public Color Divider { get; } = Color.FromRgb(0xd0d0d0);
      public Color Highlight { get; } = Color.FromRgb(0x3d7eff);
      public TextColors Text { get; } = new TextColors();
      public StateColors Entry { get; } = States(Colors.White, Color.FromRgb(0xb4b4b4));
      public StateColors Link { get; } = new StateColors(
        new ElementColors(Colors.Transparent, Colors.Transparent, Color.FromRgb(0x1a5fd0)),
        new ElementColors(Colors.Transparent, Colors.Transparent, Color.FromRgb(0x1a5fd0)),
        new ElementColors(Colors.Transparent, Colors.Transparent, Color.FromRgb(0x8c8c8c)));
      public StateColors List { get; } = States(Colors.White, Color.FromRgb(0xd0d0d0));
    }

    public static ContentColors Content { get; } = new ContentColors();

    public static PersistentSettings Settings { get; } = new PersistentSettings();

    /// <summary>
    /// Nothing in this stub raises ThemeChanged, unlike the host, which raises it when the theme
    /// changes.
    /// </summary>
    public static event EventHandler ThemeChanged;
  }
}
