// Stand-in for the host SDK: Rhino.Runtime.Notifications.Notification, a message the host shows to the
// user. Shown modally, it writes its text and takes the answer (its confirm or cancel button title)
// from the host example's input.
using System;
using Rhino.Input;

namespace Rhino.Runtime.Notifications
{
  public class Notification
  {
    public string Title { get; set; }
    public string Message { get; set; }
    public string ConfirmButtonTitle { get; set; }
    public string CancelButtonTitle { get; set; }
    public Action<ButtonType> ButtonClicked { get; set; }

    public void ShowModal()
    {
      RhinoApp.WriteLine($"{Title}: {Message}");
      var answer = HostInput.Next($"{ConfirmButtonTitle}/{CancelButtonTitle}");
      var confirmed = answer != null && string.Equals(answer.Trim(), ConfirmButtonTitle, StringComparison.OrdinalIgnoreCase);
      ButtonClicked?.Invoke(confirmed ? ButtonType.Confirm : ButtonType.Cancel);
    }

    /// <summary>The stand-in shows no window, so there is nothing to hide.</summary>
    public void HideModal() { }
  }
}
