using System;
using System.Timers;

using Eto.Drawing;
using Eto.Forms;

using Rhino.Runtime.Code.Editor.Commands;

using RhinoCodeEditor.Extensions;
using RhinoCodeEditor.UI;

using Timer = System.Timers.Timer;

namespace RhinoCodeEditor.Components
{
	/// <summary>
	/// Reports typed text only after the delay passes with no further typing, and turns Enter,
	/// Shift+Enter, Up and Down into events.
	/// </summary>
	public class SearchBox : SafeTextBox
	{
		/// <summary>
		/// Delay in milliseconds, as used by System.Timers.Timer.
		/// </summary>
		public const int DEFAULT_DELAY = 100;
		protected readonly Timer m_triggerTimer;

		/// <summary>
		/// Raised when Shift+Enter is pressed.
		/// </summary>
		public event EventHandler PrevMatch;
		/// <summary>
		/// Raised when Enter is pressed.
		/// </summary>
		public event EventHandler NextMatch;

		/// <summary>
		/// Raised when the Up key is pressed.
		/// </summary>
		public event EventHandler PrevText;
		/// <summary>
		/// Raised when the Down key is pressed.
		/// </summary>
		public event EventHandler NextText;

		public SearchBox(double delay = DEFAULT_DELAY)
		{
			m_triggerTimer = new Timer(delay);
			m_triggerTimer.Elapsed += OnDelayedTextChange;
			InnerTextBox.KeyDown += OnTextKeyDown;
		}
		protected void OnTextKeyDown(object sender, KeyEventArgs e)
		{
			// Base handling runs first; if it marks the key handled, none of the search events
			// below are raised.
			base.OnKeyDown(e);

			if (e.Handled)
				return;

			switch (e.Key)
			{
				case Keys.Up:
					e.Handled = true;
					PrevText?.Invoke(this, new EventArgs());
					break;
				case Keys.Down:
					e.Handled = true;
					NextText?.Invoke(this, new EventArgs());
					break;
				case Keys.Enter:
				{
					e.Handled = true;

					// Shift selects the previous match; plain Enter, or Enter with other
					// modifiers, selects the next one.
					if (e.Modifiers.HasFlag(Keys.Shift))
					{
						PrevMatch?.Invoke(this, new EventArgs());
					}
					else
					{
						NextMatch?.Invoke(this, new EventArgs());
					}
					break;
				}
			}
		}
		/// <summary>
		/// Restarting the timer on every change debounces typing: with the 100 ms default,
		/// keystrokes 50 ms apart report once, 100 ms after the last one.
		/// </summary>
		protected override void OnTextChanged()
		{
			m_triggerTimer.Stop();
			m_triggerTimer.Start();
		}
		// handle the time's elapsed event
		private void OnDelayedTextChange(object sender, ElapsedEventArgs e)
		{
			// The timer would otherwise fire again every interval, so it is stopped after the
			// first report.
			m_triggerTimer?.Stop();

			// Elapsed runs on a thread-pool thread, so the base text-change notification is
			// marshalled to the UI thread.
			Eto.Forms.Application.Instance.Invoke(() => base.OnTextChanged());
		}
	}

	/// <summary>
	/// Places a <see cref="SearchBox"/> at the end of a <see cref="ControlBoard"/>.
	/// </summary>
	public class SearchBoxTray : ControlBoard
	{
		protected const int HIGHLIGHT_BORDER = 1;
		protected ICommand m_clearCmd = null;
		protected ICommand m_prevMatchCmd = null;
		protected ICommand m_nextMatchCmd = null;
		protected ICommand m_prevTermCmd = null;
		protected ICommand m_nextTermCmd = null;
		protected bool m_hasTerm = false;
		protected bool m_highlighted = false;
		protected Padding m_prevBoxPadding = Padding.Empty;
		protected Padding m_prevPadding = Padding.Empty;
		protected Color m_highlightBorder = Colors.Black;

		public SearchBox SearchBox { get; }

		public BindableBinding<SearchBoxTray, ICommand> ClearCommandBinding => new BindableBinding<SearchBoxTray, ICommand>(this, Binding.Property<ICommand>(nameof(ClearCommand)));
		/// <summary>
		/// Gets or sets the command to trigger when the user clicks the clear button.
		/// </summary>
		public ICommand ClearCommand
		{
			get => m_clearCmd;
			set
			{
				if (m_clearCmd == value)
					return;

				m_clearCmd = value;
				OnPropertyChanged(nameof(ClearCommand));
			}
		}

		public BindableBinding<SearchBoxTray, ICommand> PrevMatchCommandBinding => new BindableBinding<SearchBoxTray, ICommand>(this, Binding.Property<ICommand>(nameof(PrevMatchCommand)));
		/// <summary>
		/// Gets or sets the command to trigger when the user presses Shift+Enter in <see cref="SearchBox"/>.
		/// </summary>
		public ICommand PrevMatchCommand
		{
			get => m_prevMatchCmd;
			set
			{
				if (m_prevMatchCmd == value)
					return;

				m_prevMatchCmd = value;
				OnPropertyChanged(nameof(PrevMatchCommand));
			}
		}

		public BindableBinding<SearchBoxTray, ICommand> NextMatchCommandBinding => new BindableBinding<SearchBoxTray, ICommand>(this, Binding.Property<ICommand>(nameof(NextMatchCommand)));
		/// <summary>
		/// Gets or sets the command to trigger when the user presses Enter in <see cref="SearchBox"/>.
		/// </summary>
		public ICommand NextMatchCommand
		{
			get => m_nextMatchCmd;
			set
			{
				if (m_nextMatchCmd == value)
					return;

				m_nextMatchCmd = value;
				OnPropertyChanged(nameof(NextMatchCommand));
			}
		}

		public BindableBinding<SearchBoxTray, ICommand> PrevTermCommandBinding => new BindableBinding<SearchBoxTray, ICommand>(this, Binding.Property<ICommand>(nameof(PreviousTermCommand)));
		/// <summary>
		/// Gets or sets the command to trigger when the user presses Up in <see cref="SearchBox"/>.
		/// </summary>
		public ICommand PreviousTermCommand
		{
			get => m_prevTermCmd;
			set
			{
				if (m_prevTermCmd == value)
					return;

				m_prevTermCmd = value;
				OnPropertyChanged(nameof(PreviousTermCommand));
			}
		}

		public BindableBinding<SearchBoxTray, ICommand> NextTermCommandBinding => new BindableBinding<SearchBoxTray, ICommand>(this, Binding.Property<ICommand>(nameof(NextTermCommand)));
		/// <summary>
		/// Gets or sets the command to trigger when the user presses Down in <see cref="SearchBox"/>.
		/// </summary>
		public ICommand NextTermCommand
		{
			get => m_nextTermCmd;
			set
			{
				if (m_nextTermCmd == value)
					return;

				m_nextTermCmd = value;
				OnPropertyChanged(nameof(NextTermCommand));
			}
		}

		public BindableBinding<SearchBoxTray, bool> HasSearchTermBinding => new BindableBinding<SearchBoxTray, bool>(this, Binding.Property<bool>(nameof(HasSearchTerm)));
		/// <summary>
		/// Gets or sets whether <see cref="SearchBox"/> holds a search term.
		/// </summary>
		public bool HasSearchTerm
		{
			get => m_hasTerm;
			set
			{
				if (m_hasTerm == value)
					return;

				m_hasTerm = value;
				OnPropertyChanged(nameof(HasSearchTerm));
				Invalidate();
			}
		}

		public SearchBoxTray(double delay = SearchBox.DEFAULT_DELAY)
		{
			LeftTrayScaleWidth = true;
			LeftTraysSpacing = Ruler.Spacing;
			RightTraysSpacing = Ruler.Spacing;
			DisplayPointerCursor = false;

			Height = Ruler.HeaderHeight;

			// The tray's own background and border frame the box, so the box draws no border of
			// its own.
			SearchBox = new SearchBox(delay)
			{
				ShowBorder = false
			};

			// Search box margins need to align with other areas
			var padding = LeftTray.Padding;
			// Adds Ruler.Padding on the right so the text ends where the other rows end.
			LeftTray.Padding = new Padding(padding.Left, padding.Top, padding.Right + Ruler.Padding, padding.Bottom);
			LeftTray.AddToTray(SearchBox, true);

			// The commands are read when the key is pressed, so commands assigned later still take
			// effect; a null command does nothing.
			SearchBox.PrevMatch += (s, e) => { m_prevMatchCmd?.Execute(); };
			SearchBox.NextMatch += (s, e) => { m_nextMatchCmd?.Execute(); };

			SearchBox.PrevText += (s, e) => { m_prevTermCmd?.Execute(); };
			SearchBox.NextText += (s, e) => { m_nextTermCmd?.Execute(); };

			SearchBox.ThemeBinding.Bind(this, c => c.Theme, DualBindingMode.OneWay);

			var clearButton = new PushButton(true);

			clearButton.CommandBinding.Bind(this, c => c.ClearCommand, DualBindingMode.OneWay);
			// The clear button shows only while HasSearchTerm is true.
			clearButton.VisibleBinding.Bind(this, c => c.HasSearchTerm, DualBindingMode.OneWay);
			clearButton.ThemeBinding.Bind(this, t => t.Theme, DualBindingMode.OneWay);

			RightTray.AddToTray(clearButton);

			RightTray.Padding = new Padding(0, 0, Ruler.Padding, 0);

			// Update clear button visibility
			HasSearchTermBinding
				.Convert<string>(null, t => !string.IsNullOrEmpty(t))
				.Bind(SearchBox, b => b.Text, DualBindingMode.OneWay);
		}
		protected override void OnThemeChanged()
		{
			base.OnThemeChanged();
			SearchBox.Font = Theme.FontMedium;
			// Both trays share one colour so the box and its buttons read as a single field; the
			// colour is chosen from Enabled only when the theme changes.
			RightTray.BackgroundColor = Enabled ? Theme.EntryFieldActiveColor : Theme.EntryFieldColor;
			LeftTray.BackgroundColor = RightTray.BackgroundColor;
		}
	}
}
