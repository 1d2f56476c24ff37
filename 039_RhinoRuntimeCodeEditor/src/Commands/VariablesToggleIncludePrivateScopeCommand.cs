/*
 * Toggles whether the variables list includes private access members. The toggle is usable
 * whenever variables can be inspected.
 */
using System;
using Rhino.Runtime.Code.Editor.Models;
using Rhino.Runtime.Code.Editor.Aspects;

namespace Rhino.Runtime.Code.Editor.Commands
{
	public abstract class VariablesToggleIncludePrivateScopeCommand<TEditor> : EditorToggleCommand<TEditor> where TEditor : IEditor
	{
		protected VariablesToggleIncludePrivateScopeCommand() : base(false)
		{
		}

		public override void Bind(TEditor editor)
		{
			base.Bind(editor);
			Bind(OnModelChanged, editor.Variables, nameof(IVariablesAspect.IncludePrivateAccess));
			// Mode and availability are recomputed when either the setting or inspectability
			// changes.
			Bind(OnModelChanged, editor.Variables, nameof(IDebugAspect<IScopeItem>.CanInspect));
		}

		public override System.Threading.Tasks.Task Switch(bool mode, System.Threading.CancellationToken _)
		{
			try
			{
				// The requested mode is written directly, and Mode then follows the aspect's
				// reported value through the binding.
				m_editor.Variables.IncludePrivateAccess = mode;
			}
			catch (Exception e)
			{
				RhinoCode.Logger.Error($"Error toggling private variables | {e}");
				m_editor.Messages.Push(new Message(m_msgId, GetErrorMessage(), MessageKind.Error));
			}

			return System.Threading.Tasks.Task.CompletedTask;
		}

		protected virtual void OnModelChanged()
		{
			Mode = m_editor.Variables.IncludePrivateAccess;
			// Availability here needs only inspectability, not pinned variables or items.
			CanExecute = m_editor.Variables.CanInspect;
		}
	}
}
