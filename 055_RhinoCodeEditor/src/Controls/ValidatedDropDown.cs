using Eto.Drawing;
using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Editing;
using RhinoCodeEditor.Themes;

namespace RhinoCodeEditor.Controls;

/// <summary>
/// Represents a drop down list with added properties to allow validation of user input.
/// </summary>
public abstract class ValidatedDropDown : BaseDropDown, IValidatedContext
{
	#region Private Fields
	
	/// <summary>
	/// Colours to restore once the error mark is cleared. They are captured from the live control
	/// when an error is first shown, and reset from the theme on each theme update.
	/// </summary>
	Color _defaultTextColor;
	Color _defaultBackgroundColor;
	/// <summary>
	/// True while the error colours are applied. It keeps the saved defaults from being overwritten
	/// by the error colours when a failure repeats.
	/// </summary>
	bool errored;

	#endregion

	#region Properties

	/// <summary>
	/// Gets the validation result.
	/// </summary>
	public Result Result { get; protected set; } = Result.Ok;

	#endregion

	#region Constructors

	/// <summary>
	/// Initializes a new instance of the <see cref="ValidatedDropDown"/> class.
	/// </summary>
	public ValidatedDropDown()
	{
		// Named style that the platform handlers apply to every validated drop down in the
		// dialogs.
		Style = "dialogs.dropDown";
	}

	#endregion

	#region IThemed

	/// <inheritdoc />
	public override void UpdateTheme()
	{
		base.UpdateTheme();
		// Re-reads the error colours from the active theme so that a later failure uses the
		// current palette. The default text colour is reset here as well.
		var theme = ThemeRegistry.ActiveTheme;
		_defaultTextColor = theme.ActiveTextColor;
		_errorTextColor = theme.MessageTextColor;
		_errorColor = theme.MessageErrorColor;
	}
	
	#endregion
	
	#region Methods

	/// <summary>
	/// Validate the input
	/// </summary>
	protected abstract void Validate();

	Color _errorTextColor = Colors.White;

	Color _errorColor = Colors.Red;

	/// <inheritdoc />
	protected virtual void OnEdited()
	{
		Edited?.Invoke(this);
	}

	/// <inheritdoc />
	protected override void OnShown(EventArgs e)
	{
		base.OnShown(e);
		// Shows the mark for any Result set before the control was displayed.
		UpdateErrorMark();
	}

	/// <inheritdoc />
	protected override void OnSelectedIndexChanged(EventArgs e)
	{
		// Validation runs before the base handler and the Edited event, so listeners already see
		// the updated Result.
		ValidateInput();
		base.OnSelectedIndexChanged(e);
		Edited?.Invoke(this);
	}

	/// <summary>
	/// Validates the input and updates the error state of the drop-down.
	/// </summary>
	/// <remarks>This method calls the validation logic and updates the <see
	/// cref="ValidatedDropDown.Result"/> property based  on whether the validation succeeds or fails. If validation
	/// fails, the exception message is captured in the result. Additionally,  the visual error indicator
	/// is updated to reflect the current state.</remarks>
	protected void ValidateInput()
	{
		// Validate reports failure by throwing. The exception message becomes the Result, and no
		// exception reaches the caller.
		try
		{
			Validate();
			Result = Result.Ok;
			UpdateErrorMark();
		}
		catch (Exception ex)
		{
			Result = Result.Fail(ex.Message);
			UpdateErrorMark();
		}
	}

	/// <summary>
	/// Updates the visual indication of an error state based on the current validation result.
	/// </summary>
	/// <remarks>If the validation result indicates success, the error indicator is cleared and text      and background colors
	/// are restored to their default values. If the result indicates      failure, the error indicator is displayed with
	/// the appropriate error text and      background colors.</remarks>
	void UpdateErrorMark()
	{
		if (Result.Success)
		{
			// Nothing to restore if the error colours were never applied.
			if (!errored)
				return;
			TextColor = _defaultTextColor;
			BackgroundColor = _defaultBackgroundColor;
			errored = false;
		}
		else
		{
			if (errored)
				return;
			// Saves the current colours before they are replaced, so that success can put them
			// back.
			_defaultTextColor = TextColor;
			_defaultBackgroundColor = BackgroundColor;
			TextColor = _errorTextColor;
			BackgroundColor = _errorColor;
			errored = true;
		}
	}

	#endregion

	#region Events

	/// <inheritdoc />
	public event ValidatedContextHandler Edited;

	#endregion
}
