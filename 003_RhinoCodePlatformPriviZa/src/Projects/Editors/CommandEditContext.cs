/*
 * Provides the property editor for a project command: a table of controls for the exclude flag,
 * icon, name, help URL and command kind, filled from the command in the constructor. The name and
 * help URL boxes raise ResultChanged, and OnCommandEdited turns their results into the context's
 * Result before it signals the edit. ApplyEdits writes the control values back onto the command
 * and calls its OnEdited. It does so only when the name validates and the file extension is listed
 * for Rhino command registration. For other extensions the controls are disabled and only show the
 * current values.
 */
using Eto.Drawing;
using Eto.Forms;
using RhinoCodeEditor.Controls;
using RhinoCodePlatform.Projects;
using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Display;
using Rhino.Runtime.Code.Editing;
using Rhino.Runtime.Code.Storage;
using Rhino.UI;
using System;
using System.Linq;
using RhinoCodePlatform.Projects.UI;
using EtoCommand = Eto.Forms.Command;
#pragma warning disable EH3007

namespace RhinoCodePlatform.PriviZa.Projects.Editors;

/// <summary>
/// Base for the project editors. It keeps the project and the code, already cast to TCode, so
/// subclasses can read and write typed properties.
/// </summary>
internal abstract class BaseEditContext<TCode> : TemplateEditContext<Control>
    where TCode : PriviZaProjectCode

{
    protected readonly PriviZaProject m_project;
    protected readonly TCode m_code;

    public BaseEditContext(EditorIdentity id, PriviZaProject project, TCode code, EditorTheme theme) : base(
        id,
        project,
        code,
        theme)
    {
        m_project = project;
        m_code = code;
    }
}

internal sealed class CommandEditContext : BaseEditContext<PriviZaCommandEditable>
{
    private readonly TableLayout _layout;
    private readonly CheckBox _exclude;
    private readonly SVGSelector _svgSelector;
    private readonly NameBox _nameBox;
    private readonly DropDown _kindSelector;
    private readonly HelpUrlBox _helpUrlBox;
    /// <summary>
    /// True when the code's extension is not among the Rhino command registry extensions. It is set
    /// once in the constructor and makes ApplyEdits do nothing.
    /// </summary>
    private readonly bool _unsupported;

    public override Control GetWidget() => _layout;

    public override void ApplyEdits()
    {
        // Nothing is written if the name failed validation; a help URL failure on its own does not
        // stop the write.
        if (_nameBox.Result.Success && !_unsupported)
        {
            string name = _nameBox.Text;
            // If the selected key matches no case, for example when nothing is selected, the kind
            // falls back to Normal.
            PriviZaCommandKind kind = PriviZaCommandKind.Normal;
            switch (_kindSelector.SelectedKey)
            {
                case "normal":
                    kind = PriviZaCommandKind.Normal;
                    break;
                case "hidden":
                    kind = PriviZaCommandKind.Hidden;
                    break;
                case "transparent":
                    kind = PriviZaCommandKind.Transparent;
                    break;
                case "transparent&hidden":
                    kind = PriviZaCommandKind.TransparentAndHidden;
                    break;
            }
            // When ToUri gives null, the existing HelpURL is kept; a parsed URI is stored as both
            // members of the UriSet.
            Uri? helpUri = _helpUrlBox.Text.ToUri(null);
            if (helpUri is { })
                m_code.HelpURL = new UriSet(helpUri,helpUri);
            m_code.Title = name;
            m_code.Image = _svgSelector.Svgs;
            m_code.Kind = kind;
            // Exclusion counts only when the checkbox is enabled and checked; an indeterminate
            // (null) state counts as not excluded.
            m_code.IsExcluded = (_exclude.Enabled && _exclude.Checked == true);
            m_code.OnEdited();
        }
    }

    protected override void Dispose(bool disposing)
    {
        if (disposing)
        {
            _layout.Dispose();
        }
        base.Dispose(disposing);
    }
    
    private void OnExcludeChanged(object sender, EventArgs e) => SetExcludeState();
    /// <summary>
    /// A checked box disables the icon, name and kind controls; unchecked or indeterminate enables
    /// them. The help URL box is left as it is.
    /// </summary>
    private void SetExcludeState()
    {
        bool include = _exclude.Checked != true;
        _svgSelector.Enabled = include;
        _nameBox.Enabled = include;
        _kindSelector.Enabled = include;
    }

    /// <summary>
    /// A name error takes precedence over a help URL error: the first failing box's message becomes
    /// the context Result.
    /// </summary>
    private void OnCommandEdited(object sender, EventArgs args)
    {
        if (_nameBox.Result.Success)
        {
            if (_helpUrlBox.Result.Success)
            {
                Result = Result.Ok;
            }
            else
            {
                Result = Result.Fail(_helpUrlBox.Result.Message);
            }
        }
        else
        {
            Result = Result.Fail(_nameBox.Result.Message);
        }
        OnEdited();
    }

    /// <summary>
    /// The cast throws InvalidCastException if code is not a PriviZaCommandEditable.
    /// </summary>
    public CommandEditContext(EditorIdentity id, PriviZaProject project, PriviZaProjectCode code, EditorTheme theme)
        : base(id, project, (PriviZaCommandEditable) code, theme)
    {
        _nameBox = new NameBox(project, code) { Dock = DockStyle.Fill };
        _helpUrlBox = new HelpUrlBox {PlaceholderText = Localization.LocalizeString("Enter help URL", 2 ), Dock = DockStyle.Fill};
        _kindSelector = new DropDown { Dock = DockStyle.Fill };
        // These keys link the dropdown to both switches, here and in ApplyEdits, so all three must
        // use the same strings.
        _kindSelector.Items.Add(m_code.KindName(PriviZaCommandKind.Normal), "normal");
        _kindSelector.Items.Add(m_code.KindName(PriviZaCommandKind.Hidden), "hidden");
        _kindSelector.Items.Add(m_code.KindName(PriviZaCommandKind.Transparent), "transparent");
        _kindSelector.Items.Add(m_code.KindName(PriviZaCommandKind.TransparentAndHidden), "transparent&hidden");
        // Preselects the key for the current kind; a kind not listed leaves the dropdown with no
        // selection.
        switch (m_code.Kind)
        {
            case PriviZaCommandKind.Normal:
                _kindSelector.SelectedKey = "normal";
                break;
            case PriviZaCommandKind.Hidden:
                _kindSelector.SelectedKey = "hidden";
                break;
            case PriviZaCommandKind.Transparent:
                _kindSelector.SelectedKey = "transparent";
                break;
            case PriviZaCommandKind.TransparentAndHidden:
                _kindSelector.SelectedKey = "transparent&hidden";
                break;
        }
        // Rows stack from top to bottom. Each TableCell(null, true) takes up the spare width so
        // the label stays at the left, and the trailing null row takes up the remaining height.
        _layout = new TableLayout
        {
            Padding = Padding.Empty,
            Spacing = new Size(2, 2),
            Rows =
            {
                new TableRow(new ExcludePanel(m_code, out _exclude), new TableCell(null, true)),
                new TableRow(new BoldLabel {Text = Localization.LocalizeString("Icon", 109) + ":" }, new TableCell(null, true)),
                new SVGSelector( out _svgSelector) { Height = 200, ForegroundColor = Theme.Theme.ForegroundColor },
                new TableRow(new BoldLabel{ Text = Localization.LocalizeString("Name", 108) + ":" },new TableCell(null, true)),
                new TableRow(_nameBox),
                new TableRow(new BoldLabel {Text = Localization.LocalizeString("Help URL", 110) + ":"},new TableCell(null, true)),
                new TableRow(_helpUrlBox),
                new TableRow(new BoldLabel {Text = Localization.LocalizeString("Command Kind", 111) + ":"},new TableCell(null, true)),
                new TableRow(_kindSelector),
                null
            }
        };
        // For an unsupported extension the editor is read-only: its inputs are disabled, the title
        // and any online help URL are displayed, and ApplyEdits does nothing.
        _unsupported = !CodeFileExtensions.RhinoCommandRegistryExtensions.Contains(code.Extension);
        if (_unsupported)
        {
            _nameBox.Enabled = _helpUrlBox.Enabled = _kindSelector.Enabled =  _svgSelector.Enabled = false;
            _nameBox.Text = code.Title;
            if (m_code.HelpURL is {} uriset && uriset.Online is not null)
                _helpUrlBox.Text = uriset.Online.ToString();
        }
        // These handlers are subscribed after the initial values have been set.
        _nameBox.ResultChanged += OnCommandEdited;
        _helpUrlBox.ResultChanged += OnCommandEdited;
        _svgSelector.Svgs = m_code.Image;
        if (m_code.IsExcluded)
        {
            _exclude.Checked = true;
        }
        else
        {
            _exclude.Checked = false;
        }
    }

    private sealed class NameBox : ValidatedTextBox
    {
        /// <summary>
        /// Holds the titles of every other code in the project. The current code is skipped by Id,
        /// so keeping its own title is not a duplicate.
        /// </summary>
        private readonly string[] _invalids = Array.Empty<string>();
        public NameBox(PriviZaProject project, PriviZaProjectCode code)
        {
            Text = code.Title;
            ToolTip = Localization.LocalizeString("Enter Rhino command name", 13);
            _invalids = project.GetCodes().Where(c => c.Id != code.Id).Select(c => c.Title).ToArray();
        }

        /// <summary>
        /// Failure is reported by throwing. The checks run in order: empty text, then the rules in
        /// PriviZaCommand.ValidateCommandName, then an exact, case-sensitive match against the
        /// other titles.
        /// </summary>
        public override void Validate()
        {
            if (string.IsNullOrEmpty(Text))
                throw new Exception(Localization.LocalizeString("Command name is required", 3));
            PriviZaCommand.ValidateCommandName(Text);
            if (_invalids.Contains(Text))
                throw new Exception(Localization.LocalizeString("Command with same name already exists", 14));
        }
    }

    private sealed class HelpUrlBox : ValidatedUrlBox
    {
        public HelpUrlBox()
        {
        }
    }
}
