/*
 * Modal Eto dialog that asks for a proxy user name and password. The prompt names the proxy URI,
 * Login stays disabled until both fields hold text, and the Remember box tells the caller whether
 * to save the pair. Proxy reads Username, Password and RememberCredentials after the dialog
 * closes.
 */
using System;
using Eto.Forms;
using Eto.Drawing;

namespace TelteRa.Network
{
  /// <summary>
  /// The bool result is true only from Login; Cancel, Escape through AbortButton, or closing the
  /// window gives false.
  /// </summary>
  class ProxyDialog : Dialog<bool>
  {
    public Button OkButton { get; }
    public Button CancelButton { get; }

    public TextBox Username { get; }
    public PasswordBox Password { get; }
    public CheckBox RememberCredentials { get; }

    public ProxyDialog(Uri proxyUri)
    {
      OkButton = new Button { Text = Rhino.UI.Localization.LocalizeString("Login", 2) };
      // Kept disabled until _TextChanged sees both fields filled, so Login never returns an empty
      // user name or password.
      OkButton.Enabled = false;
      CancelButton = new Button { Text = Rhino.UI.Localization.LocalizeString("Cancel", 3) };

      Username = new TextBox();
      Password = new PasswordBox();
      RememberCredentials = new CheckBox { Text = Rhino.UI.Localization.LocalizeString("Remember credentials.", 4), ThreeState = false };

      Title = Rhino.UI.Localization.LocalizeString("Proxy Authentication Required", 5);
      Username.Height = 20;
      // The password box takes the text box height so the two rows line up.
      Password.Height = Username.Height;
      Username.TextChanged += _TextChanged;
      Password.TextChanged += _TextChanged;

      OkButton.Click += (object sender, EventArgs e) => { Close(true); };
      CancelButton.Click += (object sender, EventArgs e) => { Close(false); };

      DefaultButton = OkButton;
      AbortButton = CancelButton;

      // Null items act as expanding spacers: the outer one pushes the buttons to the bottom and
      // the inner one pushes them right. The null cell keeps the checkbox in the field column.
      Content = new StackLayout
      {
        Orientation = Orientation.Vertical,
        HorizontalContentAlignment = HorizontalAlignment.Stretch,
        Spacing = 10,
        Padding = 15,
        Items =
        {

          string.Format(Rhino.UI.Localization.LocalizeString("The proxy {0} requires a username and password.", 6), proxyUri.ToString()),
          new TableLayout
          {
            Spacing = new Size(10, 10),
            Padding = new Padding(0, 10),
            Rows =
            {
              new TableRow(
                new TableCell{Control = new Label{Text = Rhino.UI.Localization.LocalizeString("Username", 7), TextAlignment = TextAlignment.Right}},
                new TableCell(Username, true)
              ),
              new TableRow(
                new TableCell{ Control = new Label{Text = Rhino.UI.Localization.LocalizeString("Password", 8), TextAlignment = TextAlignment.Right}},
                new TableCell(Password, true)
              ),
              new TableRow(
                null,
                new TableCell(RememberCredentials)
              )
            }
          },
          null,
          new StackLayout
          {
            Orientation = Orientation.Horizontal,
            Spacing = 10,
            Items = { null, OkButton, CancelButton }
          }
        }
      };
    }

    /// <summary>
    /// Runs on every edit of either field; whitespace counts as text.
    /// </summary>
    private void _TextChanged(object sender, EventArgs e)
    {
      OkButton.Enabled = !string.IsNullOrEmpty(Password.Text) && !string.IsNullOrEmpty(Username.Text);
    }
  }
}
