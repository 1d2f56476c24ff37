using Rhino.Runtime.Code.Storage;

namespace RhinoCodeEditor.Controls;

/// <summary>
/// Represents a text box with added properties to allow validation of a url format and a url property.
/// </summary>
public abstract class ValidatedUrlBox : ValidatedTextBox
{
	#region Public properties

	/// <summary>
	/// Gets or sets the url that this instance will hold.
	/// </summary>
	public Uri Url
	{
		// Text that is not a valid absolute URI yields StorageExtensions.EmptyUri and never null.
		get => Uri.TryCreate(Text, UriKind.Absolute, out var uri) ? uri : StorageExtensions.EmptyUri;
		// Assigning null clears the text.
		set => Text = value?.ToString() ?? string.Empty;
	}

	#endregion
	
	#region Overridden methods

	/// <inheritdoc />
	public override void Validate()
	{
		// Empty text counts as valid, so the field is optional.
		if (string.IsNullOrEmpty(Text))
			return;
		// Only absolute URIs pass. A relative path such as "docs/a.py" is rejected.
		if (!Uri.TryCreate(Text, UriKind.Absolute, out _))
		{
			throw new Exception(Rhino.UI.Localization.LocalizeString("Invalid URL format", 44));
		}
	}

	#endregion
}
