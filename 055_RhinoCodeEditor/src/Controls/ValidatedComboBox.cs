/*
 * Combo box that re-validates on every text or selection change and marks failures in red. A
 * subclass's Validate rejects input by throwing; the exception message becomes a failed Result.
 * Edited is raised after the base change events.
 */
using Eto.Drawing;
using Eto.Forms;
using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Editing;
using System;

namespace RhinoCodeEditor.Controls;

public abstract class ValidatedComboBox : BaseComboBox, IValidatedContext
{
    private Color _defaultTextColor;
    private Color _defaultBackgroundColor;

    public Result Result { get; protected set; } = Result.Ok;

    public ValidatedComboBox()
    {
        // The DropDown's TextColor can be used to keep track
        // of the default text color, unlike the ComboBox's
        _defaultTextColor = TextColor;
        Style = "dialogs.dropDown";
    }

    protected abstract void Validate();

    public event ValidatedContextHandler? Edited;

    protected override void OnShown(EventArgs e)
    {
        base.OnShown(e);
        // Applies the mark for the current Result once the control is shown.
        UpdateErrorMark();
    }

    protected override void OnTextChanged(EventArgs e)
    {
        ValidateInput();
        base.OnTextChanged(e);
        OnEdited();
    }

    protected override void OnSelectedIndexChanged(EventArgs e)
    {
        ValidateInput();
        base.OnSelectedIndexChanged(e);
        OnEdited();
    }

    protected virtual void OnEdited() => Edited?.Invoke(this);

    protected void ValidateInput()
    {
        try
        {
            Validate();

            Result = Result.Ok;
            UpdateErrorMark();
        }
        catch (Exception e)
        {
            Result = Result.Fail(e.Message);
            UpdateErrorMark();
        }
    }

    /// <summary>
    /// On failure the current background is saved once before it turns red, so repeated failures
    /// never store red as the default; on success the saved background returns only if the box is
    /// still red.
    /// </summary>
    void UpdateErrorMark()
    {
        if (Result.Success)
        {
            TextColor = _defaultTextColor;
            if (BackgroundColor != Colors.Red) return;
            BackgroundColor = _defaultBackgroundColor;
        }
        else
        {
            TextColor = Colors.White;
            if (BackgroundColor == Colors.Red) return;

            _defaultBackgroundColor = BackgroundColor;
            BackgroundColor = Colors.Red;
        }
    }
}
