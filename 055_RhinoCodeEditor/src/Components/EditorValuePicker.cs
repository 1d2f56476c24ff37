using Rhino.Runtime.Code.Editor.Commands;

namespace RhinoCodeEditor.Components;

/// <summary>
/// Displays a prompt for picking values.
/// </summary>
/// <typeparam name="TSelector">A type that derives from <see cref="IPromptPickValueSelector"/>.</typeparam>
public class EditorValuePickerPrompt<TSelector> : Prompt where TSelector : IPromptPickValueSelector
{
	/// <summary>
	///  Creats a new instance of the <see cref="EditorValuePickerPrompt{T}"/> class.
	/// </summary>
	/// <param name="owner">The owner window.</param>
	/// <param name="selector">A <see cref="IPromptPickValueSelector"/> type objects.</param>
	public EditorValuePickerPrompt(Eto.Forms.Window owner, TSelector selector)
		: base(owner, selector) { }
}

/// <summary>
/// Displays a <see cref="Prompt"/> for getting a value.
/// </summary>
/// <typeparam name="TSelector">A type that derives from <see cref="IPromptGetValueSelector"/>.</typeparam>
public class EditorValuePrompt<TSelector> : Prompt where TSelector : IPromptGetValueSelector
{
	/// <summary>
	/// Creates a new instance of the <see cref="EditorValuePrompt{T}"/> class. 
	/// </summary>
	/// <param name="owner">The owner window.</param>
	/// <param name="selector">A <see cref="IPromptGetValueSelector"/> type object.</param>
	public EditorValuePrompt(Eto.Forms.Window owner, TSelector selector)
		: base(owner, selector) { }
}
