/*
 * Builds a grouped settings panel of six option rows (two font pickers and four three-way toggles)
 * and points each row at its own aspect of a shared options model. The box passes its Card,
 * ShowTipDots and Theme values one way down to the rows, so restyling the box restyles its
 * children. When the box's data context changes, each row receives the matching aspect from the
 * model, or every row is cleared if the context is not a TModel.
 */
using Eto.Forms;
using Rhino.Runtime.Code.Editor.Aspects;
using RhinoCodeEditor.Aspects;
using RhinoCodeEditor.UI;
using System;
using System.Linq.Expressions;

namespace RhinoCodeEditor.Components;

public class SharedOptionsBox<TModel> : EditorGroupBox
	where TModel : class, IEditorGeneralOptions
{
	protected readonly Toggle2Font m_sourceFont;
	protected readonly Toggle2Font m_termFont;
	protected readonly Toggle3 m_showVarsOnDebug;
	protected readonly Toggle3 m_showConsoleIcons;
	protected readonly Toggle3 m_showTipDots;

	protected readonly Toggle3 m_zenMode;

	public SharedOptionsBox() : base()
	{
		m_sourceFont = new Toggle2Font();
		m_sourceFont.CardBinding.Bind(this, c => c.Card);
		m_sourceFont.ShowTipDotsBinding.Bind(this, c => c.ShowTipDots);
		m_sourceFont.ThemeBinding.Bind(this, c => c.Theme);

		m_termFont = new Toggle2Font();
		m_termFont.CardBinding.Bind(this, c => c.Card);
		m_termFont.ShowTipDotsBinding.Bind(this, c => c.ShowTipDots);
		m_termFont.ThemeBinding.Bind(this, c => c.Theme);

		m_showVarsOnDebug = new Toggle3();
		m_showVarsOnDebug.CardBinding.Bind(this, c => c.Card);
		m_showVarsOnDebug.ShowTipDotsBinding.Bind(this, c => c.ShowTipDots);
		m_showVarsOnDebug.ThemeBinding.Bind(this, c => c.Theme);

		m_showConsoleIcons = new Toggle3();
		m_showConsoleIcons.CardBinding.Bind(this, c => c.Card);
		m_showConsoleIcons.ShowTipDotsBinding.Bind(this, c => c.ShowTipDots);
		m_showConsoleIcons.ThemeBinding.Bind(this, c => c.Theme);

		// Unlike the other rows, the tip-dots toggle is not bound to the box's ShowTipDots value.
		m_showTipDots = new Toggle3();
		m_showTipDots.CardBinding.Bind(this, c => c.Card);
		m_showTipDots.ThemeBinding.Bind(this, c => c.Theme);

		m_zenMode = new Toggle3();
		m_zenMode.CardBinding.Bind(this, c => c.Card);
		m_zenMode.ShowTipDotsBinding.Bind(this, c => c.ShowTipDots);
		m_zenMode.ThemeBinding.Bind(this, c => c.Theme);

		// The header text comes from the model itself, while each row reads from the aspect handed
		// to it in OnDataContextChanged.
		TextBinding.BindDataContext((TModel m) => m.SharedOptionsHeader);

		Content = new TableLayout()
		{
			Style = "dialogs.tableContent",
			Rows =
			{
				m_sourceFont,
				m_termFont,
				m_showVarsOnDebug,
				m_showConsoleIcons,
				m_showTipDots,
				m_zenMode
			}
		};
	}

	protected TModel GetModel() => DataContext as TModel;

	protected override void OnDataContextChanged(EventArgs e)
	{
		// The base call runs first, then each row is rebound. Any context that is not a TModel,
		// including null, detaches all six rows.
		base.OnDataContextChanged(e);

		if (DataContext is TModel model)
		{
			m_sourceFont.DataContext = model.FontAspect;
			m_termFont.DataContext = model.TerminalFontAspect;
			m_showVarsOnDebug.DataContext = model.ShowVariablesOnDebugAspect;
			m_showConsoleIcons.DataContext = model.ConsoleIconsAspect;
			m_showTipDots.DataContext = model.ShowTipDotsAspect;
			m_zenMode.DataContext = model.ZenModeAspect;
		}
		else
		{
			m_sourceFont.DataContext = null;
			m_termFont.DataContext = null;
			m_showVarsOnDebug.DataContext = null;
			m_showConsoleIcons.DataContext = null;
			m_showTipDots.DataContext = null;
			m_zenMode.DataContext = null;
		}
	}
}
