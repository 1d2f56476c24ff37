// Stand-in for the host SDK: Rhino.Display.PointStyle, the marker points are drawn with.
namespace Rhino.Display
{
  public enum PointStyle
  {
    Simple = 0,
    ControlPoint = 1,
    ActivePoint = 2,
    X = 3,
    RoundSimple = 4,
    RoundControlPoint = 5,
    RoundActivePoint = 6,
    Square = 7,
    Triangle = 8,
    Heart = 9,
    Chevron = 10,
    Clover = 11,
    Tag = 12,
    Asterisk = 13,
    Pin = 14,
    ArrowTail = 15,
    ArrowTip = 16,
    Circle = 17,
    AsteriskPoint = 18,
    Hidden = 19,
    Default = Simple
  }
}
