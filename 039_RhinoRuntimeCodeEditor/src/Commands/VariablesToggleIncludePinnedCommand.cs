/*
 * Toggles whether the variables list shows pinned variables only. The mode mirrors
 * IncludePinnedOnly, and the toggle is usable only when inspection is possible and something is
 * pinned.
 */
using System;
using Rhino.Runtime.Code.Editor.Models;
using Rhino.Runtime.Code.Editor.Aspects;

namespace Rhino.Runtime.Code.Editor.Commands
{
	public abstract class VariablesToggleIncludePinnedCommand<TEditor> : EditorToggleCommand<TEditor> where TEditor : IEditor
	{
		/// <summary>
		/// The mode starts off until the model reports the setting.
		/// </summary>
		protected VariablesToggleIncludePinnedCommand() : base(false)
		{
		}

		public override void Bind(TEditor editor)
		{
			base.Bind(editor);
			Bind(OnModelChanged, editor.Variables, nameof(IVariablesAspect.IncludePinnedOnly));
			Bind(OnModelChanged, editor.Variables, nameof(IVariablesAspect.HasPinned));
			Bind(OnModelChanged, editor.Variables, nameof(IDebugAspect<IScopeItem>.CanInspect));
		}

		public override System.Threading.Tasks.Task Switch(bool mode, System.Threading.CancellationToken _)
		{
			try
			{
				// The new mode is written straight to the aspect, and the displayed Mode is
				// updated back from it through the IncludePinnedOnly binding.
				m_editor.Variables.IncludePinnedOnly = mode;
			}
			catch (Exception e)
			{
				RhinoCode.Logger.Error($"Error toggling pinned only | {e}");
				m_editor.Messages.Push(new Message(m_msgId, GetErrorMessage(), MessageKind.Error));
			}

			return System.Threading.Tasks.Task.CompletedTask;
		}

		protected virtual void OnModelChanged()
		{
			Mode = m_editor.Variables.IncludePinnedOnly;
			CanExecute = m_editor.Variables.CanInspect && m_editor.Variables.HasPinned;
		}
	}
}
