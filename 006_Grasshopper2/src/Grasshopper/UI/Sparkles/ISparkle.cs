/*
 * Sparkle that reports whether it is sparkling and draws to graphics.
 */
using Eto.Drawing;
using Grasshopper.UI.Flex;

namespace Grasshopper.UI.Sparkles
{
  public interface ISparkle
  {
    bool Sparkling { get; }
    void Draw(ControlGraphics graphics);
  }
}
