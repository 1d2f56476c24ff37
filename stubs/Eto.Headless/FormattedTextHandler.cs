// Stand-in for a platform's formatted text handler: keeps text, font and bounds, and measures with the
// font's plausible metrics, wrapping at MaximumSize.Width when wrapping is on.
using System;
using System.Reflection;
using Eto.Drawing;

namespace Eto.Headless
{
  public class FormattedTextHandler : Handler
  {
    protected override object Call(string name, MethodInfo method, object[] args)
    {
      if (name != "Measure")
        return base.Call(name, method, args);
      var self = (FormattedText)Values["Widget"];
      var font = self.Font ?? SystemFonts.Default();
      var size = font.MeasureString(self.Text);
      var width = self.MaximumSize.Width;
      if (self.Wrap == FormattedTextWrapMode.None || width <= 0 || size.Width <= width)
        return size;
      var lines = size.Height / font.LineHeight + (float)Math.Floor(size.Width / width);
      return new SizeF(width, lines * font.LineHeight);
    }
  }
}
