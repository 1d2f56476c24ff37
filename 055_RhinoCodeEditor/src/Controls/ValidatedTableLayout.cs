using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Editing;
using RhinoCodeEditor.Components;

namespace RhinoCodeEditor.Controls;

/// <summary>
/// Represents a templated table layout with added properties to allow validation of user input.
/// </summary>
public abstract class ValidatedTableLayout : BaseTableLayout, IValidatedContext
{
	#region Methods

	/// <summary>
	/// Validate the input
	/// </summary>
	public abstract void Validate();

	/// <inheritdoc />
	protected virtual void OnEdited()
	{
		// Unlike the drop down and text box, this layout never calls Validate or sets Result
		// itself. Subclasses must do both before raising Edited.
		Edited?.Invoke(this);
	}

	#endregion

	#region Properties

	/// <inheritdoc />
	public Result Result { get; protected set; } = Result.Ok;

	#endregion

	#region Events

	/// <inheritdoc />
	public event ValidatedContextHandler Edited;

	#endregion
}
