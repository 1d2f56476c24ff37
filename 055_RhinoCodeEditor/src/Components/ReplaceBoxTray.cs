using Rhino.Runtime.Code.Editor.Commands;

using Eto.Drawing;
using Eto.Forms;

using RhinoCodeEditor.Extensions;
using RhinoCodeEditor.UI;

namespace RhinoCodeEditor.Components
{
	/// <summary>
	/// Places a <see cref="ReplaceBox"/> at the end of a <see cref="ControlBoard"/>.
	/// </summary>
	public class ReplaceBoxTray : ControlBoard
	{
		protected ICommand m_replaceNextCmd = null;
		protected ICommand m_replaceAllCmd = null;
		public PaddedTextBox ReplaceBox { get; }

		public BindableBinding<ReplaceBoxTray, ICommand> ReplaceNextCommandBinding => new BindableBinding<ReplaceBoxTray, ICommand>(this, Binding.Property<ICommand>(nameof(ReplaceNextCommand)));
		public BindableBinding<ReplaceBoxTray, ICommand> ReplaceAllCommandBinding => new BindableBinding<ReplaceBoxTray, ICommand>(this, Binding.Property<ICommand>(nameof(ReplaceAllCommand)));

		/// <summary>
		/// Gets or sets the command to trigger when the user clicks the replace next button.
		/// </summary>
		public ICommand ReplaceNextCommand
		{
			get => m_replaceNextCmd;
			set
			{
				if (m_replaceNextCmd == value)
					return;

				m_replaceNextCmd = value;
				OnPropertyChanged(nameof(ReplaceNextCommand));
			}
		}
		/// <summary>
		/// Gets or sets the command to trigger when the user clicks the replace all button.
		/// </summary>
		public ICommand ReplaceAllCommand
		{
			get => m_replaceAllCmd;
			set
			{
				if (m_replaceAllCmd == value)
					return;

				m_replaceAllCmd = value;
				OnPropertyChanged(nameof(ReplaceAllCommand));
			}
		}

		public ReplaceBoxTray()
		{
			LeftTrayScaleWidth = true;
			LeftTraysSpacing = Ruler.Spacing;
			RightTraysSpacing = Ruler.Spacing;
			DisplayPointerCursor = false;

			Height = Ruler.HeaderHeight;

			ReplaceBox = new PaddedTextBox()
			{ 
				ShowBorder = false
			};

			// Search box margins need to align with other areas
			var padding = LeftTray.Padding;
			// Same right-hand padding as the search tray, so both rows line up.
			LeftTray.Padding = new Padding(padding.Left, padding.Top, padding.Right + Ruler.Padding, padding.Bottom);
			LeftTray.AddToTray(ReplaceBox, true);

			var replaceNextButton = new PushButton(true);

			// One-way bindings: the buttons follow command changes on this tray, but nothing flows
			// back.
			replaceNextButton.CommandBinding.Bind(this, c => c.ReplaceNextCommand, DualBindingMode.OneWay);
			replaceNextButton.ThemeBinding.Bind(this, t => t.Theme, DualBindingMode.OneWay);
			RightTray.AddToTray(replaceNextButton);

			var replaceAllButton = new PushButton(true);

			replaceAllButton.CommandBinding.Bind(this, c => c.ReplaceAllCommand, DualBindingMode.OneWay);
			replaceAllButton.ThemeBinding.Bind(this, t => t.Theme, DualBindingMode.OneWay);

			RightTray.AddToTray(replaceAllButton);
			RightTray.Padding = new Padding(0, 0, Ruler.Padding, 0);
		}
		protected override void OnThemeChanged()
		{
			base.OnThemeChanged();
			ReplaceBox.Font = Theme.FontMedium;
			// Both trays take the same colour, chosen from Enabled at the time the theme changes.
			RightTray.BackgroundColor = Enabled ? Theme.EntryFieldActiveColor : Theme.EntryFieldColor;
			LeftTray.BackgroundColor = RightTray.BackgroundColor;
		}
	}
}
