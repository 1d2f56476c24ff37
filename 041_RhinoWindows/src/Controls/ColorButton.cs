/*
 * A WPF control that shows a color swatch and lets the user change it through a color dialog, a
 * screen eye dropper, or HTML color text copied to and pasted from the clipboard. Color is the
 * master dependency property. Its change callback copies the channels into Red, Green, Blue and
 * Alpha, pushes the previous color onto an undo stack, and raises a bubbling ColorChanged routed
 * event. A change to any single channel rebuilds Color from that channel. OnApplyTemplate looks up
 * the named template parts and wires their click and mouse handlers, and the routed Undo command
 * pops the stack to restore earlier colors.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using RhinoWindows.WindowsLocalization;
using RhinoWindows.Forms;

using Eto.Wpf;
using Rhino.Display;

namespace RhinoWindows.Controls
{
	/// <summary>
	/// These attributes declare the element names a control template is expected to use;
	/// OnApplyTemplate looks up the rectangle, the button and the four menu items by these names.
	/// </summary>
	[TemplatePart(Name = PART_Grid, Type = typeof(Grid))]
	[TemplatePart(Name = PART_Rectangle, Type = typeof(Rectangle))]
	[TemplatePart(Name = PART_Label, Type = typeof(Label))]
	[TemplatePart(Name = PART_Button, Type = typeof(Button))]
	[TemplatePart(Name = Part_ContextMenu, Type = typeof(ContextMenu))]
	[TemplatePart(Name = PART_ColorPickerMenuItem, Type = typeof(MenuItem))]
	[TemplatePart(Name = PART_EyeDropperMenuItem, Type = typeof(MenuItem))]
	[TemplatePart(Name = PART_CopyMenuItem, Type = typeof(MenuItem))]
	[TemplatePart(Name = PART_PasteMenuItem, Type = typeof(MenuItem))]
	public class ColorButton : Control
	{
		#region Part names, defaults, properties and RoutedEvents

		// Template part names
		internal const string PART_Grid = "PART_Grid";
		internal const string PART_Rectangle = "PART_Rectangle";
		internal const string PART_Label = "PART_Label";
		internal const string PART_Button = "PART_Button";
		internal const string Part_ContextMenu = "Part_ContextMenu";
		internal const string PART_ColorPickerMenuItem = "PART_ColorPickerMenuItem";
		internal const string PART_EyeDropperMenuItem = "PART_EyeDropperMenuItem";
		internal const string PART_CopyMenuItem = "PART_CopyMenuItem";
		internal const string PART_PasteMenuItem = "PART_PasteMenuItem";

		// Default values
		internal static readonly Color DefaultColor = SystemColors.ControlColor;
		internal static readonly Color DefaultTextColor = SystemColors.ControlTextColor;

		// Dependency properties and routed events
		public static DependencyProperty ColorProperty;
		public static readonly RoutedEvent ColorChangedEvent;
		public static DependencyProperty TextColorProperty;
		public static readonly RoutedEvent TextColorChangedEvent;
		public static DependencyProperty BorderColorProperty;
		public static readonly RoutedEvent BorderColorChangedEvent;
		public static DependencyProperty TextProperty;
		public static readonly RoutedEvent TextChangedEvent;
		public static DependencyProperty IncludeAlphaProperty;
		public static readonly RoutedEvent IncludeAlphaChangedEvent;
		/// <summary>
		/// The four channel properties mirror the bytes of Color and take their defaults from
		/// DefaultColor, so they agree with it before any change.
		/// </summary>
		public static DependencyProperty RedProperty;
		public static DependencyProperty GreenProperty;
		public static DependencyProperty BlueProperty;
		public static DependencyProperty AlphaProperty;
		#endregion Part names, defaults, properties and RoutedEvents

		#region private variables
		/// <summary>
		/// These hold template parts cached by OnApplyTemplate; the matching private property
		/// setters attach the event handlers when each part is stored.
		/// </summary>
		Button _button;
		MenuItem _colorPickerMenuItem;
		MenuItem _eyeDropperPickerMenuItem;
		MenuItem _copyMenuItem;
		MenuItem _pasteMenuItem;
		Rectangle _rectangle;
		/// <summary>
		/// This is set by a left press on the rectangle and cleared when the matching left release
		/// opens the color dialog, so a release without a press on the rectangle opens nothing.
		/// </summary>
		bool _mouse_down = false;
		#endregion
		static ColorButton()
		{
			ColorProperty = DependencyProperty.Register("Color", typeof(Color), typeof(ColorButton),
				new FrameworkPropertyMetadata(DefaultColor, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
				new PropertyChangedCallback(OnColorChanged)));
			ColorChangedEvent = EventManager.RegisterRoutedEvent("ColorChanged", RoutingStrategy.Bubble,
				typeof(RoutedPropertyChangedEventHandler<Color>), typeof(ColorButton));

			TextColorProperty = DependencyProperty.Register("TextColor", typeof(Color), typeof(ColorButton),
				new FrameworkPropertyMetadata(DefaultTextColor, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
				new PropertyChangedCallback(OnTextColorChanged)));
			TextColorChangedEvent = EventManager.RegisterRoutedEvent("TextColorChanged", RoutingStrategy.Bubble,
				typeof(RoutedPropertyChangedEventHandler<Color>), typeof(ColorButton));

			BorderColorProperty = DependencyProperty.Register("BorderColor", typeof(Color), typeof(ColorButton),
				new FrameworkPropertyMetadata(SystemColors.ControlDarkDarkColor, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
				new PropertyChangedCallback(OnBorderColorChanged)));
			BorderColorChangedEvent = EventManager.RegisterRoutedEvent("BorderColorChanged", RoutingStrategy.Bubble,
				typeof(RoutedPropertyChangedEventHandler<Color>), typeof(ColorButton));

			TextProperty = DependencyProperty.Register("Text", typeof(string), typeof(ColorButton),
				new FrameworkPropertyMetadata(string.Empty, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
				new PropertyChangedCallback(OnTextChanged)));
			TextChangedEvent = EventManager.RegisterRoutedEvent("TextChanged", RoutingStrategy.Bubble,
				typeof(RoutedPropertyChangedEventHandler<string>), typeof(ColorButton));

			IncludeAlphaProperty = DependencyProperty.Register("IncludeAlpha", typeof(bool), typeof(ColorButton),
				new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
				new PropertyChangedCallback(OnIncludeAlphaChanged)));
			IncludeAlphaChangedEvent = EventManager.RegisterRoutedEvent("IncludeAlphaChanged", RoutingStrategy.Bubble,
				typeof(RoutedPropertyChangedEventHandler<bool>), typeof(ColorButton));

			RedProperty = DependencyProperty.Register("Red", typeof(byte), typeof(ColorButton),
				new FrameworkPropertyMetadata(DefaultColor.R, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
				new PropertyChangedCallback(OnColorRGBAChanged)));
			GreenProperty = DependencyProperty.Register("Green", typeof(byte), typeof(ColorButton),
				 new FrameworkPropertyMetadata(DefaultColor.G, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
				 new PropertyChangedCallback(OnColorRGBAChanged)));
			BlueProperty = DependencyProperty.Register("Blue", typeof(byte), typeof(ColorButton),
				 new FrameworkPropertyMetadata(DefaultColor.B, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
				 new PropertyChangedCallback(OnColorRGBAChanged)));
			AlphaProperty = DependencyProperty.Register("Alpha", typeof(byte), typeof(ColorButton),
				 new FrameworkPropertyMetadata(DefaultColor.A, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
				 new PropertyChangedCallback(OnColorRGBAChanged)));

			// Overriding the default style key makes WPF look up the style, and so the template
			// with the named parts, keyed by the ColorButton type instead of by Control.
			DefaultStyleKeyProperty.OverrideMetadata(typeof(ColorButton),
				new FrameworkPropertyMetadata(typeof(ColorButton)));
		}

		/// <summary>
		/// The constructor binds the Undo command to this instance and fixes the control height at
		/// 16 device-independent units.
		/// </summary>
		public ColorButton()
		{   
			// Implement undo command
			// The undo command is fixed to the button
			SetUpCommands();

			// Fix the size of the control
			this.Height = 16;
		}


		/// <summary>
		/// This stack holds the colors replaced by Color changes, with the most recent on top;
		/// OnColorChanged pushes the old value on every change, including changes from the channel
		/// properties and from Undo itself.
		/// </summary>
		Stack<Color> _previousColorStack = new Stack<Color>();
		private void SetUpCommands()
		{
			// The binding handles ApplicationCommands.Undo whenever that command is routed to this
			// control or bubbles up from an element inside it.
			CommandBinding binding = new CommandBinding(ApplicationCommands.Undo,
				UndoCommandExecuted, UndoCommandCanExecute);
			CommandBindings.Add(binding);

			_previousColorStack.Clear();
		}
		private void UndoCommandCanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			// The command is disabled while there is nothing to restore, so the command route
			// never reaches Undo with an empty stack.
			e.CanExecute = _previousColorStack.Count > 0;
		}
		private void UndoCommandExecuted(object sender, ExecutedRoutedEventArgs e)
		{
			Undo();
		}
		/// <summary>
		/// Setting Color re-enters OnColorChanged, which pushes the color being replaced, so the
		/// second Pop discards that entry; without it, repeated undos would swap between the same
		/// two colors. Example: with the stack holding [red] and blue shown, the first Pop sets red
		/// and pushes blue, and the second Pop removes blue, leaving an empty stack.
		/// </summary>
		public void Undo()
		{
			// Undo is public and can be called without going through the command, so the empty
			// stack is checked here as well.
			if (_previousColorStack.Count < 1)
				return;
			Color = _previousColorStack.Pop();
			_previousColorStack.Pop();
		}
		/// <summary>
		/// The current color displayed on the button
		/// </summary>
		public Color Color
		{
			get { return (Color)GetValue(ColorProperty); }
			set { SetValue(ColorProperty, value); }
		}
		private static void OnColorChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
		{
			// WPF calls this only when the new color differs from the old one. Setting the
			// channels below re-enters OnColorRGBAChanged, but each channel already matches the
			// stored new Color, so the rebuilt color equals it and no nested Color change follows.
			ColorButton ctl = (ColorButton)sender;
			Color oldColor = (Color)e.OldValue;
			Color newColor = (Color)e.NewValue;

			// Keep the RGBA properties in synch with the Color property value changes
			ctl.Red = newColor.R;
			ctl.Green = newColor.G;
			ctl.Blue = newColor.B;
			ctl.Alpha = newColor.A;

			// Because the channel updates cause no nested Color change, exactly one entry is
			// pushed for each Color change.
			ctl._previousColorStack.Push(oldColor);

			ctl.OnColorChanged(oldColor, newColor);
		}
		/// <summary>
		/// This event is raised after the Color property value has been changed
		/// </summary>
		public event RoutedPropertyChangedEventHandler<Color> ColorChanged
		{
			add { AddHandler(ColorChangedEvent, value); }
			remove { RemoveHandler(ColorChangedEvent, value); }
		}
		/// <summary>
		/// This builds arguments holding both values and raises ColorChanged from this control,
		/// from where it bubbles up to ancestors.
		/// </summary>
		private void OnColorChanged(Color oldValue, Color newValue)
		{
			RoutedPropertyChangedEventArgs<Color> arg = new RoutedPropertyChangedEventArgs<Color>(oldValue, newValue);
			arg.RoutedEvent = ColorChangedEvent;
			RaiseEvent(arg);
		}

		/// <summary>
		/// The adornment text color
		/// </summary>
		public Color TextColor
		{
			get { return (Color)GetValue(TextColorProperty); }
			set { SetValue(TextColorProperty, value); }
		}
		/// <summary>
		/// Like the Border, Text and IncludeAlpha callbacks, it casts the sender back and forwards
		/// to an instance method that raises the matching routed event, changing no other state.
		/// </summary>
		private static void OnTextColorChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
		{
			ColorButton ctl = (ColorButton)sender;
			Color oldColor = (Color)e.OldValue;
			Color newColor = (Color)e.NewValue;

			ctl.OnTextColorChanged(oldColor, newColor);
		}
		/// <summary>
		/// This picks black or white text for a background by weighting the linear scRGB channels
		/// with standard luminance weights and comparing the sum with 0.4; alpha is ignored.
		/// Example: pure green gives 0.7152, which returns black, while pure red gives 0.2126 and
		/// gray 128,128,128 gives about 0.216, both of which return white.
		/// </summary>
		public static Color ForegroundColorFromBackground(Color color)
		{
			double lum = 0.2126 * color.ScR + 0.7152 * color.ScG + 0.0722 * color.ScB;
			if (lum > 0.4)
				return Colors.Black;
			return Colors.White;
		}
		/// <summary>
		/// This event is raised after the TextColor property value has been changed
		/// </summary>
		public event RoutedPropertyChangedEventHandler<Color> TextColorChanged
		{
			add { AddHandler(TextColorChangedEvent, value); }
			remove { RemoveHandler(TextColorChangedEvent, value); }
		}
		private void OnTextColorChanged(Color oldValue, Color newValue)
		{
			RoutedPropertyChangedEventArgs<Color> arg = new RoutedPropertyChangedEventArgs<Color>(oldValue, newValue);
			arg.RoutedEvent = TextColorChangedEvent;
			RaiseEvent(arg);
		}


		/// <summary>
		/// The button border color
		/// </summary>
		public Color BorderColor
		{
			get { return (Color)GetValue(BorderColorProperty); }
			set { SetValue(BorderColorProperty, value); }
		}
		private static void OnBorderColorChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
		{
			ColorButton ctl = (ColorButton)sender;
			Color oldColor = (Color)e.OldValue;
			Color newColor = (Color)e.NewValue;

			ctl.OnBorderColorChanged(oldColor, newColor);
		}
		/// <summary>
		/// This event is raised after the BorderColor property value has been changed
		/// </summary>
		public event RoutedPropertyChangedEventHandler<Color> BorderColorChanged
		{
			add { AddHandler(BorderColorChangedEvent, value); }
			remove { RemoveHandler(BorderColorChangedEvent, value); }
		}
		private void OnBorderColorChanged(Color oldValue, Color newValue)
		{
			RoutedPropertyChangedEventArgs<Color> arg = new RoutedPropertyChangedEventArgs<Color>(oldValue, newValue);
			arg.RoutedEvent = BorderColorChangedEvent;
			RaiseEvent(arg);
		}


		/// <summary>
		/// The adornment text
		/// </summary>
		public string Text
		{
			get { return (string)GetValue(TextProperty); }
			set { SetValue(TextProperty, value); }
		}
		private static void OnTextChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
		{
			ColorButton ctl = (ColorButton)sender;
			string oldValue = (string)e.OldValue;
			string newValue = (string)e.NewValue;

			ctl.OnTextChanged(oldValue, newValue);
		}
		/// <summary>
		/// This event is raised after the Text property value has been changed
		/// </summary>
		public event RoutedPropertyChangedEventHandler<string> TextChanged
		{
			add { AddHandler(TextChangedEvent, value); }
			remove { RemoveHandler(TextChangedEvent, value); }
		}
		private void OnTextChanged(string oldValue, string newValue)
		{
			RoutedPropertyChangedEventArgs<string> arg = new RoutedPropertyChangedEventArgs<string>(oldValue, newValue);
			arg.RoutedEvent = TextChangedEvent;
			RaiseEvent(arg);
		}

		/// <summary>
		/// Whether or not this should support the alpha channel
		/// </summary>
		public bool IncludeAlpha
		{
			get { return (bool)GetValue(IncludeAlphaProperty); }
			set { SetValue(IncludeAlphaProperty, value); }
		}
		private static void OnIncludeAlphaChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
		{
			ColorButton ctl = (ColorButton)sender;
			bool oldValue = (bool)e.OldValue;
			bool newValue = (bool)e.NewValue;

			ctl.OnIncludeAlphaChanged(oldValue, newValue);
		}
		/// <summary>
		/// This event is raised after the IncludeAlpha property value has been changed
		/// </summary>
		public event RoutedPropertyChangedEventHandler<bool> IncludeAlphaChanged
		{
			add { AddHandler(IncludeAlphaChangedEvent, value); }
			remove { RemoveHandler(IncludeAlphaChangedEvent, value); }
		}
		private void OnIncludeAlphaChanged(bool oldValue, bool newValue)
		{
			RoutedPropertyChangedEventArgs<bool> arg = new RoutedPropertyChangedEventArgs<bool>(oldValue, newValue)
			{ RoutedEvent = IncludeAlphaChangedEvent };
			RaiseEvent(arg);
		}


		/// <summary>
		/// The red value for the current color
		/// </summary>
		public byte Red
		{
			get { return (byte)GetValue(RedProperty); }
			set { SetValue(RedProperty, value); }
		}
		/// <summary>
		/// The green value for the current color
		/// </summary>
		public byte Green
		{
			get { return (byte)GetValue(GreenProperty); }
			set { SetValue(GreenProperty, value); }
		}
		/// <summary>
		/// The blue value for the current color
		/// </summary>
		public byte Blue
		{
			get { return (byte)GetValue(BlueProperty); }
			set { SetValue(BlueProperty, value); }
		}
		/// <summary>
		/// The alpha (transparency) value for the current color
		/// </summary>
		public byte Alpha
		{
			get { return (byte)GetValue(AlphaProperty); }
			set { SetValue(AlphaProperty, value); }
		}
		#region Parts

		/// <summary>
		/// Each assignment attaches a Click handler that opens the button's own ContextMenu, so a
		/// left click shows the menu as well.
		/// </summary>
		private Button Button
		{
			get { return _button; }
			set
			{
				_button = value;
				if (_button is null)
				{
					return;
				}
				_button.Click += (sender, e) => { ShowContextMenu(sender); };
			}
		}
		private MenuItem ColorPickerMenuItem
		{
			get { return _colorPickerMenuItem; }
			set
			{
				_colorPickerMenuItem = value;
				if (_colorPickerMenuItem is null)
				{
					return;
				}
				_colorPickerMenuItem.Click += (sender, e) => { ShowColorDialog(sender); };
				_colorPickerMenuItem.Header = Rhino.UI.Localization.LocalizeString("Color Picker...", 1);
			}
		}
		private MenuItem EyeDropperMenuItem
		{
			get { return _eyeDropperPickerMenuItem; }
			set
			{
				_eyeDropperPickerMenuItem = value;
				if (_eyeDropperPickerMenuItem is null)
				{
					return;
				}
				_eyeDropperPickerMenuItem.Header = Rhino.UI.Localization.LocalizeString("Eye Dropper", 2);
				// Each click starts a new eye dropper seeded with the current color. Every
				// ColorChanged it raises is copied into Color, which updates the channels and
				// pushes an undo entry through the Color callback.
				_eyeDropperPickerMenuItem.Click += (sender, e) =>
				{
					var eyeDropper = new GetColorFromScreen() { Color = Color };
					eyeDropper.ColorChanged += (a, c) =>
					{
						Color = eyeDropper.Color;
					};
					eyeDropper.GetColor();
				};
			}
		}

		private MenuItem CopyMenuItem
		{
			get { return _copyMenuItem; }
			set
			{
				_copyMenuItem = value;
				if (_copyMenuItem is null)
				{
					return;
				}
				_copyMenuItem.Header = Rhino.UI.Localization.LocalizeString("Copy", 3);
				_copyMenuItem.Click += (sender, e) =>
				{
					// The WPF color is converted to a System.Drawing color so ColorTranslator can
					// format it; for example R=255, G=128, B=0 becomes "#FF8000".
					Clipboard.SetText(System.Drawing.ColorTranslator.ToHtml(System.Drawing.Color.FromArgb(Color.A, Color.R, Color.G, Color.B)));
				};
			}
		}
		private MenuItem PasteMenuItem
		{
			get { return _copyMenuItem; }
			set
			{
				_pasteMenuItem = value;
				if (_pasteMenuItem is null)
				{
					return;
				}
				_pasteMenuItem.Header = Rhino.UI.Localization.LocalizeString("Paste", 4);
				_pasteMenuItem.Click += (sender, e) =>
				{
					// Empty or whitespace clipboard text is ignored, and text that FromHtml cannot
					// parse throws an exception that is swallowed, so both cases leave Color
					// unchanged. Text that parses, such as "#FF8000", replaces Color through its
					// normal callback.
					var text = Clipboard.GetText();
					if (String.IsNullOrWhiteSpace(text) == false)
					{
						try
						{
							var c = System.Drawing.ColorTranslator.FromHtml(text);
							Color = Color.FromArgb(c.A, c.R, c.G, c.B);
						}
						catch (Exception)
						{
						}
					}
				};
			}
		}
		private Rectangle Rectangle
		{
			get { return _rectangle; }
			set
			{
				_rectangle = value;
				if (_rectangle is null)
				{
					return;
				}
				// A click is simulated to make sure that a right click does not also throw a color box. 
				// Originally was just a mouse up that was causing issues
				_rectangle.MouseUp += (sender, e) =>
				{
					// Only the left button counts, so presses and releases of other buttons
					// neither arm nor fire the dialog.
					if (e.ChangedButton != MouseButton.Left)
						return;

					if (_mouse_down)
					{
						ShowColorDialog(sender);
						_mouse_down = false;
					}
				};
				_rectangle.MouseDown += (sender, e) =>
				{
					if (e.ChangedButton != MouseButton.Left)
						return;
					_mouse_down = true;
				};
			}
		}
		#endregion
		private static void OnColorRGBAChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
		{
			// A channel change rebuilds Color from the current Color, replacing only the changed
			// channel in a local copy of the struct. Example: for #FF102030, setting Green to 0x80
			// gives #FF108030, which then passes through OnColorChanged and the undo stack. When
			// the channel already matches Color, as happens inside OnColorChanged, the assignment
			// leaves Color unchanged.
			ColorButton colorButton = sender as ColorButton;
			if (colorButton is null)
				return;

			Color color = colorButton.Color;

			if (e.Property == RedProperty)
				color.R = (byte)e.NewValue;

			else if (e.Property == GreenProperty)
				color.G = (byte)e.NewValue;

			else if (e.Property == BlueProperty)
				color.B = (byte)e.NewValue;

			else if (e.Property == AlphaProperty)
				color.A = (byte)e.NewValue;

			colorButton.Color = color;
		}

		public override void OnApplyTemplate()
		{
			// Assigning each looked-up part through its private property is what attaches that
			// part's handlers; a part missing from the template comes back null and its setter
			// returns early.
			base.OnApplyTemplate();

			// Get the named components in the control template
			Rectangle = GetTemplateChild(PART_Rectangle) as Rectangle;
			Button = GetTemplateChild(PART_Button) as Button;
			ColorPickerMenuItem = GetTemplateChild(PART_ColorPickerMenuItem) as MenuItem;
			EyeDropperMenuItem = GetTemplateChild(PART_EyeDropperMenuItem) as MenuItem;
			CopyMenuItem = GetTemplateChild(PART_CopyMenuItem) as MenuItem;
			PasteMenuItem = GetTemplateChild(PART_PasteMenuItem) as MenuItem;

			// The button's context menu is then localized with the key returned by ParentKeyString
			// for this control.
			string parentKey = this.ParentKeyString();
			Button.ContextMenu.Localize(parentKey, this);
		}

		protected void ShowContextMenu(object sender)
		{
			// The sender's own ContextMenu is opened and anchored to the sender; a sender that is
			// not a FrameworkElement, or that has no menu, is ignored.
			var fe = sender as FrameworkElement;
			if (fe is null)
			{
				return;
			}

			var menu = fe.ContextMenu;
			if (menu is null)
			{
				return;
			}

			menu.PlacementTarget = fe;
			menu.IsOpen = true;
		}

		/// <summary>
		/// Opens the color picker.
		/// </summary>
		/// <param name="sender">The sender.</param>
		protected void ShowColorDialog(object sender)
		{
			// show the color picker
			var c = this.Color;
			// The owner is this control as a Win32 window when ObjectAsIWin32Window returns one,
			// and otherwise RhinoWinApp.MainWindow.
			System.Windows.Forms.IWin32Window owner = WindowsInterop.ObjectAsIWin32Window(this);
			if (owner is null)
			{
				owner = RhinoWinApp.MainWindow;
			}
			// The WPF color passes through Eto and System.Drawing to reach the Color4f that the
			// Rhino dialog takes, and the result comes back by the reverse path.
			var col = new Color4f(Rhino.UI.EtoExtensions.ToSystemDrawing(c.ToEto()));

			// A false result returns without touching Color, and IncludeAlpha is passed straight
			// to the dialog.
			if (!Rhino.UI.Dialogs.ShowColorDialog(owner, ref col, IncludeAlpha))
			{
				return;
			}
			// Assigning Color goes through OnColorChanged, so the replaced color is pushed onto
			// the undo stack and ColorChanged is raised.
			this.Color = Rhino.UI.EtoExtensions.ToEto(col).ToWpf();
		}
	}
}
