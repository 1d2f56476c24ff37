using RhinoCodeEditor.Editor;
using RhinoCodeEditor.Editor.Commands;

using Rhino.Runtime.Code.Editor.Commands;
using RhinoCommand = Rhino.Runtime.Code.Editor.Commands.ICommand;

namespace RhinoCodeEditor.Components;

/// <summary>
/// Displays a prompt for entering a command in the <see cref="RCE"/> editor.
/// </summary>
class EditorCommandPrompt : Prompt
{
	/// <summary>
	/// Creates a new instance of the <see cref="EditorCommandPrompt"/> class.
	/// </summary>
	/// <param name="rce">The owner <see cref="RCE"/> instance.</param>
	public EditorCommandPrompt(RCE rce) : base(rce, rce.ActiveCommands.QueryActive<BaseCommand>()
		.Select(c => c.CreatePromptItem()).AsEnumerable<PromptItem>()
		.Concat(rce.GetModel().Commands.Where(c => c.Exposure == default(CommandExposure))
			.Select(c => new CommandPromptItem(c)).OrderBy(p => p.Title)))
	{
		// The list keeps the editor's active commands first, in query order, then only the model's
		// commands with default exposure, sorted by title. The sort covers only that second group.
		// Disabled entries are hidden, not shown in the list.
		m_itemList.HideDisabledItems = true;
	}

	/// <summary>
	/// Crates a new instance of the <see cref="EditorCommandPrompt"/> class.
	/// </summary>
	/// <param name="owner">The owner window.</param>
	/// <param name="commands">The editor command objects to display in the prompt's list.</param>
	public EditorCommandPrompt(Eto.Forms.Window owner, IEnumerable<BaseCommand> commands)
		: base(owner, commands.Select(c => c.CreatePromptItem()))
	{
		// Hides disabled entries, as the other constructors do, so every form of this prompt lists
		// the same kind of items.
		m_itemList.HideDisabledItems = true;
	}

	/// <summary>
	/// Crates a new instance of the <see cref="EditorCommandPrompt"/> class.
	/// </summary>
	/// <param name="owner">The owner window.</param>
	/// <param name="commands">The model's command objects to display in the prompt's list.</param>
	public EditorCommandPrompt(Eto.Forms.Window owner, IEnumerable<RhinoCommand> commands)
		: base(owner, commands.Select(c => new CommandPromptItem(c)))
	{
		// Disabled model commands stay out of the list here too.
		m_itemList.HideDisabledItems = true;
	}
}
