/*
 * Maps a message kind to its color in the given theme. Any kind outside the four listed gets
 * Transparent.
 */
using Eto.Drawing;

namespace RhinoCodeEditor.Controls
{
  internal static class ControlBoardMessageKindExtensions
  {
    public static Color GetKindColor(this ControlBoardMessageKind kind, Themes.Theme theme)
    {
      return kind switch
      {
        ControlBoardMessageKind.Ok => theme.MessageOkColor,
        ControlBoardMessageKind.Error => theme.MessageErrorColor,
        ControlBoardMessageKind.Warning => theme.MessageWarningColor,
        ControlBoardMessageKind.Information => theme.MessageInfoColor,
        _ => Colors.Transparent,
      };
    }
  }
}
