/*
 * Four colour formats for the picker, numbered 0 to 3 in declaration order.
 */
using System.Runtime.CompilerServices;
using Eto.Drawing;
using Grasshopper.Types.Colour;
using Grasshopper.Expressions;
namespace Grasshopper.UI.ColourPicker
{
  public enum ColourPickerFormat
  {
    ModelCoordinates,
    RgbByte,
    Hexadecimal,
    Linguistic
  }
}
