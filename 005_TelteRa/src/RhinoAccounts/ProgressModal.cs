using Eto.Forms;

namespace TelteRa.RhinoAccounts
{
  /// <summary>
  /// The window shown while the browser login runs: a message, a button for when the browser did
  /// not open, the login address with a copy button (both hidden until asked for), and Cancel.
  /// </summary>
  class ProgressModal : Dialog
  {
    public Label MessageLabel { get; } = new Label();
    public Button BrowserDidntOpenButton { get; } = new Button { Text = Rhino.UI.Localization.LocalizeString("The browser did not open", 11), Visible = false };
    public TextBox URLLabel { get; } = new TextBox { ReadOnly = true, Visible = false };
    public Button CopyButton { get; } = new Button { Text = Rhino.UI.Localization.LocalizeString("Copy", 12), Visible = false };
    public Button CancelButton { get; } = new Button { Text = Rhino.UI.Localization.LocalizeString("Cancel", 3) };

    public ProgressModal(string title, bool cancellable)
    {
      Title = title;
      CancelButton.Visible = cancellable;
      CancelButton.Click += (sender, e) => Close();
      CopyButton.Click += (sender, e) => new Clipboard().Text = URLLabel.Text;
      AbortButton = CancelButton;

      Content = new StackLayout
      {
        Spacing = 10,
        Padding = 15,
        HorizontalContentAlignment = HorizontalAlignment.Stretch,
        Items = { MessageLabel, BrowserDidntOpenButton, new StackLayout { Orientation = Orientation.Horizontal, Spacing = 10, Items = { new StackLayoutItem(URLLabel, true), CopyButton } }, CancelButton }
      };
    }
  }
}
