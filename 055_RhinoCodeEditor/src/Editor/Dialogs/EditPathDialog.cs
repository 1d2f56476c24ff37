using Localize = Rhino.UI.Localization;

namespace RhinoCodeEditor.Editor.Dialogs;

/// <summary>
/// Represents a dialog for editing a path.
/// </summary>
sealed class EditPathDialog : BaseRCEDialog
{
    public EditPathDialog()
    {
        UpdateTitle(Localize.LocalizeString("Edit Path", 672));
        UpdateDescription(Localize.LocalizeString("Specify a relative or absolute path to add to the list of search paths", "Add folder to the list of search paths"));
        MinimumSize = new Size(500, 25);
        // Height is locked to 25 for the single row, and only the width can change between 500 and
        // 2048.
        FixedHeight = 25;
        MaximumSize = new Size(2048, 25);

        _pathLabel = new() { Text = Localize.LocalizeString("Path:", 673) };
        _pathBox = new() { PlaceholderText = Localize.LocalizeString("Path", 70) };
        _pathBox.TextChanged += OnTextChanged;
        _okButton = new() { Text = Localize.LocalizeString("OK", 0) };
        _okButton.Click += OnOkClicked;

        // Make space for title + banner
        var titleHeight = 65;
        var contentLayout = new TableLayout
        {
            Style = "dialogs.tableLayout",
            Padding = new Padding(Content.Padding.Left, titleHeight, Content.Padding.Right, Content.Padding.Bottom),
            Rows =
            {
                 new TableRow
                 {
                     Cells =
                     {
                         _pathLabel,
                         _pathBox,
                     }
                 },
                 new TableRow
                 {
                     Cells =
                     {
                         null,
                         _okButton
                     }
                 },
            }
        };

        // Verify a valid path was entered
        OnTextChanged(null, EventArgs.Empty);

        Content = contentLayout;
    }

    /// <summary>
    /// Gets the url created from the base url and the path entered in the dialog.
    /// </summary>
    public Uri? Uri { get; private set; }

    /// <summary>
    /// Submits the path and updates the url when validating current text box value.
    /// </summary>
    protected override void Submit()
    {
        var path = _pathBox.Text;
        // With empty text, Uri stays as it was (null for a new dialog), yet base.Submit still
        // runs.
        if (!string.IsNullOrEmpty(path))
        {
            // Converted to a directory form before resolving, so relative text resolves against
            // _baseUri as a folder.
            path = path.ToDirectoryPath();
            Uri = new Uri(_baseUri, path);
        }

        base.Submit();
    }

    #region Events

    private void OnTextChanged(object? sender, EventArgs e)
    {
        // Only enable confirmation button if text is entered
        _okButton.Enabled = !string.IsNullOrEmpty(_pathBox.Text);
    }

    private void OnOkClicked(object? sender, EventArgs e)
    {
       Submit();
    }

    #endregion

    #region Controls

    private readonly Label _pathLabel;
    private readonly TextBox _pathBox;
    private readonly Button _okButton;
    private readonly Uri _baseUri;

    #endregion
}
