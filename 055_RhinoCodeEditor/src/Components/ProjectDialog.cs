/*
 * Base for resizable project dialogs, sharing a project identity box. Values flow one way from an
 * IMainPublisher data context into the dialog's properties, then on to the box.
 */
using Eto.Forms;
using RhinoCodeEditor.Aspects;

namespace RhinoCodeEditor.Components;

public abstract class ProjectDialog : EditorDialog
{
	protected readonly ProjectIdentityBox m_identity;
	protected ProjectDialog(Window owner) : base(owner)
	{
		Resizable = true;
		m_identity = new ProjectIdentityBox(owner);
		
		// The box follows this dialog's values; edits in the box don't flow back.
		m_identity.ShowTipDotsBinding.Bind(this, c => c.ShowTipDots, DualBindingMode.OneWay);
		
		// Subscribe our forms to the information publisher card.
		m_identity.CardBinding.Bind(this, c => c.Card, DualBindingMode.OneWay);
		m_identity.ThemeBinding.Bind(this, c => c.Theme, DualBindingMode.OneWay);
		
		CardBinding.BindDataContext<IMainPublisher>(m => m.TipCard, DualBindingMode.OneWay);
		MessagesBinding.BindDataContext<IMainPublisher>(m => m.Messages, DualBindingMode.OneWay);
		ShowTipDotsTipBinding.BindDataContext<IMainPublisher>(m => m.ShowTipDotsButtonTip, DualBindingMode.OneWay);
		// Uses the default binding mode, unlike the one-way bindings above.
		ShowTipDotsBinding.BindDataContext<IMainPublisher>(m => m.ShowTipDots);
	}

	/// <summary>
	/// Null when the data context is absent or not an IMainPublisher.
	/// </summary>
	protected IMainPublisher? GetModel() => DataContext as IMainPublisher;
}
