// Stand-in for the host SDK: Rhino.Display.DisplayPipelineAttributes, the settings of a drawing pass.
// There is no screen: the fade, dither and hatch effects are kept and draw nothing.
using System.Drawing;

namespace Rhino.Display
{
  public class DisplayPipelineAttributes
  {
    Color m_fade_color;
    float m_fade_opacity;
    float m_dither_opacity;
    float m_hatch_thickness;
    float m_hatch_spacing;

    public void SetColorFadeEffect(Color color, float opacity)
    {
      m_fade_color = color;
      m_fade_opacity = opacity;
    }

    public void SetColorFadeEffect(ref Color color, ref float opacity) => SetColorFadeEffect(color, opacity);

    public void SetDitherTransparencyEffect(float opacity) => m_dither_opacity = opacity;

    public void SetDitherTransparencyEffect(ref float opacity) => SetDitherTransparencyEffect(opacity);

    public void SetDiagonalHatchEffect(float thickness, float spacing)
    {
      m_hatch_thickness = thickness;
      m_hatch_spacing = spacing;
    }
  }
}
