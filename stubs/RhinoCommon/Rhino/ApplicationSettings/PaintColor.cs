// Stand-in for the host SDK: Rhino.ApplicationSettings.PaintColor, the named colours of the host's controls.
namespace Rhino.ApplicationSettings
{
  public enum PaintColor
  {
    NormalStart = 0,
    NormalBorder = 2,
    PressedStart = 6,
    PressedEnd = 7,
    PressedBorder = 8,
    TextEnabled = 9,
    TextDisabled = 10,
    MouseOverControlStart = 11,
    MouseOverControlEnd = 12,
    MouseOverControlBorder = 13,
    PanelBackground = 16,
    EditBoxBackground = 19
  }
}
