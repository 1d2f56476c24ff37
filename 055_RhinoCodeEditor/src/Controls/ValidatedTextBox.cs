using Eto.Drawing;
using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Editing;
using RhinoCodeEditor.Themes;

namespace RhinoCodeEditor.Controls;

/// <summary>
/// Represents a text box with added properties to allow validation of user input.
/// </summary>
public abstract class ValidatedTextBox : BaseTextBox, IValidatedContext
{
	#region Public Methods

	/// <summary>
	/// Validate the input
	/// </summary>
	public abstract void Validate();

	#endregion
	
	#region Events

	/// <summary>
	/// Occurs when the value is being changed.
	/// </summary>
	public event ValidatedContextHandler Edited;
	
	#endregion
	
	#region Private Fields

	/// <summary>
	/// Colours saved when the error mark is applied and restored when it is cleared.
	/// </summary>
	Color _defaultTextColor;
	Color _defaultBackgroundColor;

	#endregion
	
	#region Protected Methods
	
	/// <inheritdoc />
	protected override void OnShown(EventArgs e)
	{
		base.OnShown(e);
		UpdateErrorMark();
	}

	/// <inheritdoc />
	protected override void OnTextChanged(EventArgs e)
	{
		// Validation runs before the base handler and the Edited event, so subscribers read the
		// updated Result.
		ValidateInput();
		base.OnTextChanged(e);
		OnEdited();
	}
	
	/// <summary>
	/// Validates the input and updates the error state of the text box.
	/// </summary>
	/// <remarks>This method calls the validation logic and updates the <see
	/// cref="ValidatedTextBox.Result"/> property based on whether the validation succeeds or fails. If validation
	/// fails, the exception message is captured in the result. Additionally,  the visual error indicator
	/// is updated to reflect the current state.</remarks>
	protected void ValidateInput()
	{
		// Validate reports failure by throwing. The message is captured in Result rather than
		// rethrown.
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

	/// <inheritdoc />
	protected virtual void OnEdited()
	{
		Edited?.Invoke(this);
	}
	
	/// <inheritdoc />
	public override void UpdateTheme()
	{
		base.UpdateTheme();
		var theme = ThemeRegistry.ActiveTheme;
		_defaultTextColor = theme.ActiveTextColor;
		_errorTextColor = theme.MessageTextColor;
		_errorColor = theme.MessageErrorColor;
	}
	
	Color _errorTextColor = Colors.White;
	Color _errorColor = Colors.Red;

	/// <summary>
	/// Updates the visual indication of an error state based on the current validation result.
	/// </summary>
	/// <remarks>If the validation result indicates success, the error indicator is cleared and text  and background colors
	/// are restored to their default values. If the result indicates  failure, the error indicator is displayed with
	/// the appropriate error text and  background colors.</remarks>
	void UpdateErrorMark()
	{
		if (Result.Success)
		{
			// Uses colour comparison instead of a flag. Each colour is restored only if it still
			// shows the error value, so a colour changed elsewhere in the meantime is kept.
			if (TextColor == _errorTextColor)
				TextColor = _defaultTextColor;
			if (BackgroundColor == _errorColor)
				BackgroundColor = _defaultBackgroundColor;
		}
		else
		{
			if (TextColor != _errorTextColor)
			{
				// Saves the current colour only when it is not already the error colour, so a
				// repeated failure does not save the error colour as the default.
				_defaultTextColor = TextColor;
				TextColor = _errorTextColor;
			}
			if (BackgroundColor != _errorColor)
			{
				_defaultBackgroundColor = BackgroundColor;
				BackgroundColor = _errorColor;
			}
		}
	}
	#endregion

	#region Properties

	/// <inheritdoc />
	public Result Result { get; protected set; } = Result.Ok;

	#endregion
}
