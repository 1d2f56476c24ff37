/*
 * Renders one labelled option row with a tip dot and a drop-down whose choices come from the
 * three-way toggle aspect set as its data context. The aspect's Enabled value enables the row, and
 * its ValueIndex follows the selected entry in both directions.
 */
using Eto.Drawing;
using Eto.Forms;
using Rhino.Runtime.Code.Editor.Aspects;
using RhinoCodeEditor.Aspects;
using RhinoCodeEditor.UI;
using System;
using System.Linq.Expressions;

namespace RhinoCodeEditor.Components;

public class Toggle3 : BaseOptionField
{
	protected readonly DropDown m_values;

	public Toggle3()
	{
		m_values = new DropDown()
		{
			Width = 200
		};

		var dot = new TipDot();
		var lbl = new Label() { Style = "dialogs.leftLabel" };

		Rows.Add(new TableRow(new TableCell(new StackLayout()
		{
			Style = "dialogs.horizStackLayout",
			Items =
			{
				lbl,
				dot
			}
		})
		{ ScaleWidth = true }, m_values));

		dot.CardBinding.Bind(this, c => c.Card);
		dot.TipBinding.BindDataContext((IToggle3WayAspect m) => m.Tip);
		// The dot shows only when Enabled and ShowTipDots are both true. This binding reacts to a
		// change in the aspect's Enabled, and the next one reacts to a change in the row's
		// ShowTipDots.
		dot.VisibleBinding
			.Convert<bool>(null, v => v && ShowTipDots)
			.BindDataContext((IToggle3WayAspect m) => m.Enabled);
		dot.VisibleBinding
			.Convert<bool>(null, v => v && (GetModel()?.Enabled ?? false))
			.Bind(this, c => c.ShowTipDots);
		dot.ThemeBinding.Bind(this, c => c.Theme);

		lbl.TextBinding.BindDataContext((IToggle3WayAspect m) => m.Title);

		m_values.BindDataContext(c => c.Enabled, (IToggle3WayAspect m) => m.Enabled);
		m_values.SelectedIndexBinding.BindDataContext((IToggle3WayAspect m) => m.ValueIndex, DualBindingMode.TwoWay);
		m_values.ItemTextBinding = Binding.Delegate((ToggleAspectState<Toggle3Kind> m) => m.Text);

		this.EnabledBinding.BindDataContext((IToggle3WayAspect m) => m.Enabled);
	}


	protected IToggle3WayAspect GetModel() => DataContext as IToggle3WayAspect;

	protected override void OnDataContextChanged(EventArgs e)
	{
		// The item list is replaced before the base call so the drop-down already holds the
		// aspect's entries when the base call refreshes bindings such as the selected index.
		if (DataContext is IToggle3WayAspect aspect)
		{
			m_values.DataStore = aspect.CastEnumerableOfObject();
		}
		else
		{
			m_values.DataStore = null;
		}

		base.OnDataContextChanged(e);
	}
}
