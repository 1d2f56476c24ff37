/*
 * Toggle command for whether help shows types only. After binding, its mode follows IsTypesOnly
 * and it is enabled only while HasLibraries is true, refreshed whenever either property changes.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Rhino.Runtime.Code.Editor.Models;
using Rhino.Runtime.Code.Editor.Aspects;

namespace Rhino.Runtime.Code.Editor.Commands;

/// <summary>
/// Command to toggle <see cref="IHelpAspect.IsTypesOnly"/>.
/// </summary>
public abstract class HelpToggleTypesOnlyCommand<TEditor> : EditorToggleCommand<TEditor>
	where TEditor: IEditor
{
	protected HelpToggleTypesOnlyCommand()
		: base(false)
	{
	}

	public override void Bind(TEditor editor)
	{
		base.Bind(editor);
		Bind(OnModelChanged, editor.Help, nameof(IHelpAspect.HasLibraries));
		Bind(OnModelChanged, editor.Help, nameof(IHelpAspect.IsTypesOnly));
	}

	public override Task Switch(bool mode, CancellationToken token)
	{
		// If setting the flag fails, the error is logged and pushed as an editor message instead
		// of being thrown, so the returned task always completes.
		try {
			m_editor.Help.IsTypesOnly = mode;
		}
		catch (Exception ex) {
			RhinoCode.Logger.Error($"Error toggling types-only | {ex}");
			m_editor.Messages.Push(new(m_msgId, GetErrorMessage(), MessageKind.Error));
		}
		return Task.CompletedTask;
	}

	protected virtual void OnModelChanged()
	{
		Mode = m_editor.Help.IsTypesOnly;
		CanExecute = m_editor.Help.HasLibraries;
	}
}
