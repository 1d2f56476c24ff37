/*
 * Shows a borderless popup over its owner window, in one of three modes chosen by constructor: a
 * filterable list from a pick-value selector, free text checked by a get-value selector, or a
 * grouped list of given prompt items. Key, mouse and focus handlers all lead into Process. Process
 * hides the form, runs the selection action, closes the form unless HideOnClose is set, and
 * completes the task returned by Yield. Show creates that task, so Yield has to be called after
 * Show and before the prompt finishes; losing focus ends the prompt without running any selection.
 */
using System.Text.RegularExpressions;

using Eto.Drawing;
using Eto.Forms;

using Rhino;
using Rhino.Runtime.Code;
using Rhino.UI;

using RhinoCodeEditor.Components;
using RhinoCodeEditor.Controls;
using RhinoCodeEditor.Models;
using RhinoCodeEditor.UI;

namespace RhinoCodeEditor.Dialogs;

internal class Prompt : BaseForm
{
	/// <summary>
	/// Combined with A to select all the input text in both key handlers.
	/// </summary>
	private static readonly Keys s_modifier = Keys.Application;

	protected readonly Drawable m_background;
	protected readonly TableLayout m_layout;
	protected readonly TextBox m_inputBox;
	protected readonly ControlList<PromptItem> m_itemList;
	protected readonly Label m_message;

	/// <summary>
	/// At most one selector is set, depending on the constructor; the item-list constructor leaves
	/// both null.
	/// </summary>
	protected readonly IPromptPickValueSelector? m_pickValueSelector;
	protected readonly IPromptGetValueSelector? m_getValueSelector;

	/// <summary>
	/// Created fresh by each Show call, then completed and cleared by Process.
	/// </summary>
	private TaskCompletionSource<bool>? _isProcessed;
	/// <summary>
	/// While true, any further Process call returns at once without running its action.
	/// </summary>
	private bool _isProcessing;

	// Colors
	private Eto.Drawing.Color _defaultBackground;
	private Eto.Drawing.Color _defaultMessageColor;
	private Eto.Drawing.Color _errorBackground;
	private Eto.Drawing.Color _errorMessageColor;

	public IEnumerable<PromptItem> Items => m_itemList.Items;

	public bool HideOnClose { get; set; }

	/// <summary>
	/// The getter returns lowercase text, which is the form used as the list filter; the setter
	/// maps null to empty.
	/// </summary>
	public string SearchTerm
	{
		get => m_inputBox.Text.ToLower();
		set => m_inputBox.Text = value ?? string.Empty;
	}

	public Task<bool> Yield() => _isProcessed!.Task;

	/// <summary>
	/// Builds the controls shared by all modes; each public constructor then assigns m_layout with
	/// its own rows.
	/// </summary>
	private Prompt(Window owner) : base(owner)
	{
		//-- Background box to shadow drop
		m_background = new Drawable
		{
			Padding = new(5, 5, 5, 10)
		};

		//-- Input
		m_inputBox = new TextBox
		{
			Size = new(-1, Theme.ItemHeight),
			AutoSelectMode = AutoSelectMode.Never,
			Font = SystemFonts.Default(14, FontDecoration.None)
		};

		//-- Items
		m_itemList = new ControlList<PromptItem>()
		{
			Size = new(-1, 300),
			BackgroundColor = Eto.Drawing.Colors.Transparent
		};

		//-- Message
		m_message = new Label()
		{
			TextAlignment = TextAlignment.Left,
			VerticalAlignment = VerticalAlignment.Center,
			Font = SystemFonts.Default(14, FontDecoration.None)
		};

		//-- Default colors
		_defaultBackground = SystemColors.ControlBackground;
		_defaultMessageColor = SystemColors.ControlText;
		_errorBackground = Eto.Drawing.Colors.Red;
		_errorMessageColor = SystemColors.ControlText;

		//-- Borderless style
		WindowStyle = WindowStyle.None;

		//-- Init location
		Resize(true);
	}

	public Prompt(Window owner, IPromptPickValueSelector selector) : this(owner)
	{
		m_pickValueSelector = selector;

		//-- Input handling
		m_inputBox.KeyDown += OnPromptInputKeyDown;
		m_inputBox.TextChanged += OnPromptInputTextChanged;

		//-- Message
		m_message.Text = m_pickValueSelector.Prompt;

		//-- Items handling
		m_itemList.MouseDown += OnPromptItemListMouseDown;
		// Selector items are added in their given order, with no group headers.
		m_itemList.Items.AddRange(selector.GetValueItems());

		//-- Layout
		m_layout = new TableLayout()
		{
			BackgroundColor = Eto.Drawing.Colors.Transparent,
			Spacing = new(0, 10),
			Rows =
			{
				new TableRow
				{
					Cells =
					{
						new TableCell
						{
							ScaleWidth = true,
							Control = (Control) m_inputBox
						}
					}
				},
				new TableRow
				{
					Cells =
					{
						new TableCell
						{
							ScaleWidth = true,
							Control = (Control) m_message
						}
					}
				},
				new TableRow
				{
					ScaleHeight = true,
					Cells =
					{
						new TableCell
						{
							ScaleWidth = true,
							Control = (Control) m_itemList
						}
					}
				}
			}
		};

		Padding = new(5, 5, 5, 10);
		Content = m_layout;
	}

	public Prompt(Window owner, IPromptGetValueSelector selector) : this(owner)
	{
		m_getValueSelector = selector;

		//-- Input handling
		m_inputBox.KeyDown += OnPromptValueKeyDown;
		m_inputBox.TextChanged += OnPromptValueTextChanged;

		//-- Message
		m_message.Text = m_getValueSelector.Prompt;

		//-- Layout
		m_layout = new TableLayout()
		{
			BackgroundColor = Eto.Drawing.Colors.Transparent,
			Spacing = new(0, 10),
			Rows =
			{
				new TableRow
				{
					Cells =
					{
						new TableCell
						{
							ScaleWidth = true,
							Control = (Control) m_inputBox
						}
					}
				},
				new TableRow
				{
					Cells =
					{
						new TableCell
						{
							ScaleWidth = true,
							Control = (Control) m_message
						}
					}
				}
			}
		};

		Padding = new(5, 5, 5, 10);
		Content = m_layout;
	}

	public Prompt(Window owner, IEnumerable<PromptItem> items) : this(owner)
	{
		//-- Input handling
		m_inputBox.KeyDown += OnPromptInputKeyDown;
		m_inputBox.TextChanged += OnPromptInputTextChanged;

		//-- Items handling
		m_itemList.MouseDown += OnPromptItemListMouseDown;
		// GroupBy keeps the order in which groups first appear. For example, items in groups
		// "Edit", "", "Edit" give an Edit header, both Edit items, then the ungrouped item with no
		// header.
		foreach (var (key, value) in items
			.GroupBy(i => i.Group, t => t)
			.Select(g => (g.Key, g.Select(t => t))))
		{
			if (!string.IsNullOrWhiteSpace(key))
			{
				m_itemList.Items.Add(new PromptGroupItem(key));
			}

			m_itemList.Items.AddRange(value);
		}

		//-- Layout
		m_layout = new TableLayout()
		{
			BackgroundColor = Eto.Drawing.Colors.Transparent,
			Spacing = new(0, 10),
			Rows =
			{
				new TableRow
				{
					Cells =
					{
						new TableCell
						{
							ScaleWidth = true,
							Control = (Control) m_inputBox
						}
					}
				},
				new TableRow
				{
					ScaleHeight = true,
					Cells =
					{
						new TableCell
						{
							ScaleWidth = true,
							Control = (Control) m_itemList
						}
					}
				}
			}
		};

		Padding = new(5, 5, 5, 10);
		Content = m_layout;
	}

	public virtual void Show()
	{
		_isProcessed = new();
		// Only this overload clears _isProcessing; Show(string) leaves it unchanged.
		_isProcessing = false;
		Resize();
		SearchTerm = string.Empty;
		base.Show();
	}

	public void Show(string searchTerm)
	{
		_isProcessed = new();
		Resize();
		// Setting the text raises TextChanged, which refilters the list in list modes or
		// revalidates the value in get-value mode.
		SearchTerm = searchTerm?.ToLower() ?? string.Empty;
		base.Show();
	}

	public override void UpdateTheme()
	{
		base.UpdateTheme();

		// Get theme
		var theme = ThemeRegistry.ActiveTheme;

		//-- Colors
		_defaultBackground = theme.PromptFieldColor;
		_defaultMessageColor = theme.ActiveTextColor;
		_errorBackground = theme.MessageErrorColor;
		_errorMessageColor = theme.MessageTextColor;

		m_inputBox.BackgroundColor = theme.PromptInputColor;
		m_message.TextColor = theme.ActiveTextColor;

		foreach (var item in m_itemList.Items)
		{
			item.UpdateTheme();
		}

		// The background returns to the default colour even if an error colour was being shown.
		BackgroundColor = _defaultBackground;
	}

	protected override void OnLostFocus(EventArgs e)
	{
		// Focus loss closes the prompt without running the selected item.
		ProcessSelect();
	}

	private void OnPromptInputKeyDown(object? sender, KeyEventArgs e)
	{
		switch (e.Key)
		{
			// Select item
			case Keys.Enter:
				{
					e.Handled = true;
					// Enter runs the selected item, while Escape below closes without running
					// anything.
					ProcessSelect(true);
					break;
				}

			// Close dialog
			case Keys.Escape:
				{
					e.Handled = true;
					ProcessSelect();
					break;
				}

			// Move downwards
			case Keys.Down:
				{
					e.Handled = true;
					m_itemList.SelectNext();
					break;
				}

			// Move upwards
			case Keys.Up:
				{
					e.Handled = true;
					m_itemList.SelectPrevious();
					break;
				}

			// Select all text
			case Keys.A:
				{
					if (e.Modifiers.HasFlag(s_modifier))
					{
						e.Handled = true;
						m_inputBox.SelectAll();
					}

					break;
				}

			default:
				// Keys this handler does not handle go to the form's own key handling.
				base.OnKeyDown(e);
				break;
		}
	}

	private void OnPromptInputTextChanged(object? sender, EventArgs e)
	{
		m_itemList.Filter = SearchTerm;
		// After each filter change, the selection goes back to the first entry.
		m_itemList.SelectedIndex = 0;
	}

	private void OnPromptValueKeyDown(object? sender, KeyEventArgs e)
	{
		switch (e.Key)
		{
			// Select item
			case Keys.Enter:
				{
					e.Handled = true;
					ProcessValueSelect(true);
					break;
				}

			// Close dialog
			case Keys.Escape:
				{
					e.Handled = true;
					ProcessValueSelect();
					break;
				}

			// Select all text
			case Keys.A:
				{
					if (e.Modifiers.HasFlag(s_modifier))
					{
						e.Handled = true;
						m_inputBox.SelectAll();
					}

					break;
				}

			default:
				base.OnKeyDown(e);
				break;
		}
	}

	private void OnPromptValueTextChanged(object? sender, EventArgs e)
	{
		// Validation runs on every edit, but empty or whitespace text shows the normal prompt even
		// when CanSelect fails.
		var result = m_getValueSelector!.CanSelect(m_inputBox.Text ?? string.Empty);

		if (string.IsNullOrWhiteSpace(m_inputBox.Text) || result.Success)
		{
			m_message.Text = m_getValueSelector.Prompt;
			m_message.TextColor = _defaultMessageColor;
			BackgroundColor = _defaultBackground;
		}
		else
		{
			m_message.Text = result.Message;
			m_message.TextColor = _errorMessageColor;
			BackgroundColor = _errorBackground;
		}

		m_background.Invalidate();
	}

	private void OnPromptItemListMouseDown(object? sender, MouseEventArgs e)
	{
		ProcessSelect();
	}

	private void Resize(bool init = false)
	{
		if (init)
		{
			// Width is half the owner's width, and a height of -1 leaves the height to the layout.
			MinimumSize = new(Owner.Width / 2, -1);
			ClientSize = MinimumSize;
		}
		else
		{
			ClientSize = new(Owner.Width / 2, -1);
		}

		Resizable = false;

		// Centres the form horizontally, 100 pixels below the owner's top edge; for example, an
		// owner 1200 wide at X 100 gives a 600-wide prompt at X 400.
		Location = new(Owner.Size.Width / 4 + Owner.Location.X, Owner.Location.Y + 100);
	}

	/// <summary>
	/// Only Enter passes true; Escape only closes without calling the selector.
	/// </summary>
	private void ProcessValueSelect(bool runSelected = false) => Process(() =>
	{
		if (runSelected)
		{
			m_getValueSelector!.Select(m_inputBox.Text);
		}
	});

	/// <summary>
	/// SelectedItem can be null, for example when the filter leaves nothing selected, in which case
	/// nothing runs.
	/// </summary>
	private void ProcessSelect(bool runSelected = false) => Process(() =>
	{
		if (runSelected)
		{
			m_itemList.SelectedItem?.Select();
		}
	});

	/// <summary>
	/// Hides the form, runs the action, then closes and completes the task. The task result is true
	/// whether an item ran or the prompt was cancelled.
	/// </summary>
	private void Process(Action action)
	{
		if (_isProcessing)
		{
			return;
		}

		_isProcessing = true;
		Visible = false;

		action.Invoke();

		if (!HideOnClose)
		{
			Close();
		}

		// The null check covers a Process call after the task was already completed and cleared.
		_isProcessed?.SetResult(true);
		_isProcessed = null;
		_isProcessing = false;
	}
}
