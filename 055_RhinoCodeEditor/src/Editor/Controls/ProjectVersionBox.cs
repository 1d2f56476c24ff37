/*
 * Edits a project version through major, minor and optional patch boxes plus a pre-release check
 * box. It shows the resulting build version in a label and writes the version into the project on
 * UpdateProject. Each text change re-parses the fields: CreateVersion throws a localized message
 * on bad input, ValidateInput turns that into Result and the label text, and UpdateErrorMark
 * recolors the three boxes to match. Theme colors are loaded in UpdateStyle. The default colors
 * are recaptured from the boxes whenever error colors are applied, so they can be restored later.
 */
using Eto.Drawing;
using Eto.Forms;

using RhinoCodeEditor.Controls;
using RhinoCodeEditor.UI;

using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Projects;

namespace RhinoCodeEditor.Editor.Controls;

internal sealed class ProjectVersionBox : ValidatedTableLayout, IStyledControl
{
    #region Fields

    private readonly IProject _project;
    /// <summary>
    /// These are the colors restored when input becomes valid again; UpdateErrorMark overwrites
    /// them with the boxes' current colors just before painting errors.
    /// </summary>
    private Color _defaultTextColor;
    private Color _defaultBackgroundColor;
    private Color _errorTextColor;
    private Color _errorColor;

    private readonly VersionBox _major;
    private readonly VersionBox _minor;
    private readonly VersionBox _patch;
    private readonly CheckBox _preRelease;
    private readonly Label _buildVersion;

    #endregion

    #region IStyledControl

    StyleScope IStyledControl.StyleScope { get; }

    void IStyledControl.UpdateStyle(RCE rce)
    {
        base.UpdateTheme();

        var theme = ThemeRegistry.ActiveTheme;
        _defaultTextColor = theme.ActiveTextColor;
        _errorTextColor = theme.MessageTextColor;
        _errorColor = theme.MessageErrorColor;

        _major.TextColor = _defaultTextColor;
        _minor.TextColor = _defaultTextColor;
        _patch.TextColor = _defaultTextColor;
    }

    #endregion

    protected override void OnShown(EventArgs e)
    {
        base.OnShown(e);

        // Applies the current Result on show, so a version that is already invalid is marked
        // immediately.
        UpdateErrorMark();
    }

    private void OnTextChanged(object sender, EventArgs e)
    {
        // Validation runs before OnEdited, so listeners see the Result for the new text.
        ValidateInput();
        OnEdited();
    }

    private void ValidateInput()
    {
        try
        {
            // Any exception from parsing, including the localized format messages, becomes a
            // failed Result carrying its message, with a placeholder shown in the label.
            _buildVersion.Text = CreateBuildVersion().ToString();
            Result = Result.Ok;
            UpdateErrorMark();
        }
        catch (Exception ex)
        {
            _buildVersion.Text = "???";
            Result = Result.Fail(ex.Message);
            UpdateErrorMark();
        }
    }

    private void UpdateErrorMark()
    {
        if (Result.Success)
        {
            // Only the major box is checked, because the three boxes are recolored together
            // wherever their colors change here.
            if (_major.TextColor == _errorTextColor)
            {
                _major.TextColor = _defaultTextColor;
                _minor.TextColor = _defaultTextColor;
                _patch.TextColor = _defaultTextColor;
            }

            if (_major.BackgroundColor == _errorColor)
            {
                _major.BackgroundColor = _defaultBackgroundColor;
                _minor.BackgroundColor = _defaultBackgroundColor;
                _patch.BackgroundColor = _defaultBackgroundColor;
            }
        }
        else
        {
            // The guard keeps a repeated failure from saving the error color as the default, which
            // would turn the later restore into a no-op.
            if (_major.TextColor != _errorTextColor)
            {
                _defaultTextColor = _major.TextColor;
                _major.TextColor = _errorTextColor;
                _minor.TextColor = _errorTextColor;
                _patch.TextColor = _errorTextColor;
            }

            if (_major.BackgroundColor != _errorColor)
            {
                _defaultBackgroundColor = _major.BackgroundColor;
                _major.BackgroundColor = _errorColor;
                _minor.BackgroundColor = _errorColor;
                _patch.BackgroundColor = _errorColor;
            }
        }
    }

    public void UpdateProject()
    {
        // Fails with the same exception as CreateVersion when the fields are invalid, and nothing
        // is written in that case.
        _project.Identity.Version = CreateVersion();
    }

    private ProjectVersion CreateBuildVersion()
    {
        return CreateVersion().BuildVersion;
    }

    private ProjectVersion CreateVersion()
    {
        // Major and minor must be present and must parse as Int32; patch may be empty.
        if (String.IsNullOrEmpty(_major.Text) || String.IsNullOrEmpty(_minor.Text))
        {
            throw new Exception(Localization.LocalizeString("Major and Minor are required", 519));
        }

        if (!Int32.TryParse(_major.Text, out var major))
        {
            throw new Exception(Localization.LocalizeString("Bad Major format", 397));
        }

        if (!Int32.TryParse(_minor.Text, out var minor))
        {
            throw new Exception(Localization.LocalizeString("Bad Minor format", 398));
        }

        // Int32.MaxValue marks "no patch" when the patch box is empty. A negative patch, or one
        // equal to Int32.MaxValue, parses but also counts as no patch. Example: major 1, minor 2,
        // an empty patch box and pre-release checked give ProjectVersion(1, 2, "beta").
        var patch = Int32.MaxValue;
        if (!String.IsNullOrEmpty(_patch.Text) && !Int32.TryParse(_patch.Text, out patch))
        {
            throw new Exception(Localization.LocalizeString("Bad Patch format", 399));
        }

        bool hasPatch = patch < Int32.MaxValue && patch >= 0;
        bool isBeta = _preRelease.Checked ?? false;

        ProjectVersion version;
        if (hasPatch && isBeta)
        {
            version = new ProjectVersion(major, minor, patch, "beta");
        }
        else if (hasPatch)
        {
            version = new ProjectVersion(major, minor, patch);
        }
        else if (isBeta)
        {
            version = new ProjectVersion(major, minor, "beta");
        }
        else
        {
            version = new ProjectVersion(major, minor);
        }

        return version;
    }

    private class VersionBox : BaseTextBox
    {
        public VersionBox()
        {
            Width = 50;
        }
    }
}
