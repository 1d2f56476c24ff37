// Compile-only stand-in for Eto.Mac (Eto's macOS platform): Eto.Mac.Drawing.IconHandler, the handler of an
// Eto Icon over an NSImage.
using System.Collections.Generic;
using AppKit;
using Eto.Drawing;

namespace Eto.Mac.Drawing
{
  public class IconHandler : WidgetHandler<NSImage, Icon>, Icon.IHandler
  {
    public IconHandler(NSImage image)
    {
      Control = image;
    }

    IEnumerable<IconFrame> Icon.IHandler.Frames { get => throw MacOnly.Error; }
    void Icon.IHandler.Create(global::System.IO.Stream stream) => throw MacOnly.Error;
    void Icon.IHandler.Create(string fileName) => throw MacOnly.Error;
    void Icon.IHandler.Create(IEnumerable<IconFrame> frames) => throw MacOnly.Error;
    Size Image.IHandler.Size { get => throw MacOnly.Error; }
  }
}
