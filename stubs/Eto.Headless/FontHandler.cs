// Stand-in for a platform's font handler: keeps family, size and style, and answers plausible metrics
// (an em of 4/3 px per point, each character 0.55 em wide, lines 1.2 em high) since nothing is measured.
using System;
using System.Linq;
using System.Reflection;
using Eto.Drawing;

namespace Eto.Headless
{
  public class FontHandler : Handler
  {
    const float SystemFontSize = 9f;

    float Em => (Values.TryGetValue("Size", out var size) ? (float)size : SystemFontSize) * 4f / 3f;

    protected override object Call(string name, MethodInfo method, object[] args)
    {
      switch (name)
      {
        case "Create":
          if (args[0] is FontFamily family)
          {
            Create(family, (float)args[1], (FontStyle)args[2], (FontDecoration)args[3]);
          }
          else if (args[0] is SystemFont systemFont)
          {
            var style = systemFont == SystemFont.Bold || systemFont == SystemFont.TitleBar ? FontStyle.Bold : FontStyle.None;
            Create(new FontFamily(FontFamilies.SansFamilyName), (float?)args[1] ?? SystemFontSize, style, (FontDecoration)args[2]);
          }
          else if (args[0] is FontTypeface typeface)
          {
            Values["Typeface"] = typeface;
            Create(typeface.Family, (float)args[1], typeface.FontStyle, (FontDecoration)args[2]);
          }
          return null;
        case "MeasureString":
          return Measure(Em, (string)args[0]);
        case "get_Ascent":
        case "get_Baseline":
          return Em * 0.9f;
        case "get_Descent":
          return Em * 0.3f;
        case "get_LineHeight":
          return Em * 1.2f;
        case "get_XHeight":
          return Em * 0.5f;
      }
      return base.Call(name, method, args);
    }

    void Create(FontFamily family, float size, FontStyle style, FontDecoration decoration)
    {
      Values["Family"] = family;
      Values["FamilyName"] = family?.Name;
      Values["Size"] = size;
      Values["FontStyle"] = style;
      Values["FontDecoration"] = decoration;
    }

    static SizeF Measure(float em, string text)
    {
      var lines = (text ?? "").Split('\n');
      // Every character, tabs included, counts as 0.55 em whatever the family or style, so bold
      // and monospace text measure the same; a platform measures the actual glyphs.
      return new SizeF(lines.Max(line => line.TrimEnd('\r').Length) * em * 0.55f, lines.Length * em * 1.2f);
    }
  }
}
