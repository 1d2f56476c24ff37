// Compile-only stand-in for Eto.Mac (Eto's macOS platform): Eto.Mac.Forms.DialogHandler, the handler of Eto's
// Dialog. Showing a dialog needs AppKit.
using System.Threading.Tasks;
using Eto.Forms;

namespace Eto.Mac.Forms
{
  public class DialogHandler : MacWindow<EtoWindow, Dialog, Dialog.ICallback>, Dialog.IHandler
  {
    public virtual void ShowModal() => throw MacOnly.Error;

    public virtual bool RestartModal(Action action) => throw MacOnly.Error;

    DialogDisplayMode Dialog.IHandler.DisplayMode { get => throw MacOnly.Error; set => throw MacOnly.Error; }
    Button Dialog.IHandler.DefaultButton { get => throw MacOnly.Error; set => throw MacOnly.Error; }
    Button Dialog.IHandler.AbortButton { get => throw MacOnly.Error; set => throw MacOnly.Error; }
    /// <summary>
    /// This throws at the call rather than returning a faulted Task, whereas Eto.Mac shows the
    /// dialog.
    /// </summary>
    Task Dialog.IHandler.ShowModalAsync() => throw MacOnly.Error;
    void Dialog.IHandler.InsertDialogButton(bool positive, int index, Button item) => throw MacOnly.Error;
    void Dialog.IHandler.RemoveDialogButton(bool positive, int index, Button item) => throw MacOnly.Error;
  }
}
