/*
 * Input panel element that gives a desired width and an Eto control.
 */
using Eto.Forms;
using System.Runtime.CompilerServices;

namespace Grasshopper.UI.InputPanel
{
  public interface IInputElement
  {
    int DesiredWidth { get; }
    Control ToEtoControl();
  }
}
