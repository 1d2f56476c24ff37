/*
 * Shows one row of a prompt list, with an optional image beside a title label, and PromptGroupItem
 * is a header row that cannot be selected. Each setter turns a null string into an empty one and
 * raises a change only when the value really differs. The label text is bound to Title, and its
 * color is recomputed whenever Enabled changes. While Selectable is on, hovering sets Focused,
 * which paints a half-transparent highlight, and a mouse press raises Selected. A theme change
 * resets the fonts, the cached text colors and the image container size.
 */
using Eto.Forms;
using Eto.Drawing;
using System.Threading.Tasks;
using System.Linq.Expressions;
using RhinoCodeEditor.UI;

namespace RhinoCodeEditor.Components;

public delegate void PromptItemSelected(PromptItem item);

public class PromptItem : BasePanel
{
	protected readonly Panel m_imageContainer;
	protected readonly Label m_titleLabel;

    protected TableLayout m_layout;
    
	protected string m_group;
    protected string m_title;

	protected bool m_focused;
	protected bool m_selectable = true;

	protected Image m_image;

    protected Color m_textColor;
	protected Color m_disabledTextColor;
	protected Color m_focusedBackgroundColor;

    public event PromptItemSelected Selected;

	public string Group
	{
		get => m_group;
		set
		{
			// An empty string stands in for null, so the comparison and the bound label never see
			// null.
			var newValue = value ?? string.Empty;
			if (m_group != newValue)
			{
				m_group = newValue;
				OnPropertyChanged();
			}
		}
	}

    public string Title
	{
		get => m_title;
		set
		{
			var newValue = value ?? string.Empty;
			if (m_title != newValue)
			{
				m_title = newValue;
				OnPropertyChanged();
			}
		}
	}

	public override string ToolTip
	{
		get => base.ToolTip;
		set
		{
			var newValue = value ?? string.Empty;
			if (base.ToolTip != newValue)
			{
				base.ToolTip = newValue;
				OnPropertyChanged();
			}
		}
	}

	public override bool Enabled
	{
		get => base.Enabled;
		set { if (base.Enabled != value) { base.Enabled = value; OnPropertyChanged(); } }
	}

	public Image Image
	{
		get => m_image;
		set
		{
			if (m_image == value)
				return;

			m_image = value;
			// Only a non-null image is placed, and the container takes the image's own size, which
			// overrides the icon size from OnThemeChanged until the next theme change.
			if (m_image != null)
			{
				m_imageContainer.Content = m_image;
				m_imageContainer.Width = m_image.Width;
				m_imageContainer.Height = m_image.Height;
			}

			OnPropertyChanged();
		}
	}

	public bool Focused
	{
		get => m_focused;
		set
		{
			if (m_focused != value)
			{
				m_focused = value;
				// Losing focus resets the background to transparent, not to any earlier color.
				BackgroundColor = m_focused ? m_focusedBackgroundColor : Colors.Transparent;
				OnPropertyChanged();
			}
		}
	}

	public bool Selectable
	{
		get => m_selectable;
		set { if (m_selectable != value) { m_selectable = value; OnPropertyChanged(); } }
	}

	public PromptItem()
	{
        m_imageContainer = new Panel();
        m_titleLabel = new Label 
        { 
            TextAlignment = TextAlignment.Left,
            VerticalAlignment = VerticalAlignment.Center,
        };

        m_titleLabel.TextBinding.Bind(this, i => i.Title);
        // The delegate binding stores nothing; it just calls UpdateLabelColor each time Enabled
        // changes.
        m_titleLabel.Bind(
            Binding.Delegate<Label, bool>(null, (l, e) => UpdateLabelColor()),
            Binding.Property(this, i => i.Enabled),
            DualBindingMode.OneWay);

        m_layout = new TableLayout
		{
			Spacing = new Size(Theme.LayoutSpacing, 0),
			Padding = new Padding(Theme.LayoutPadding, 5),
			Rows =
			{
				new TableRow
				{
					Cells = { m_imageContainer, m_titleLabel }
				}
			}
		};

		// The current minimum width is kept, and only the height is raised to the theme's item
		// height.
		MinimumSize = new Size(MinimumSize.Width, Theme.ItemHeight);
        Content = m_layout;

		// Selectable is still at its initial true here, even for group items that switch it off
		// later, so the highlight is always computed; for example a highlight alpha of 1.0 gives
		// 0.5.
		if (Selectable)
			m_focusedBackgroundColor = new Color(SystemColors.Highlight) { A = SystemColors.Highlight.A * 0.5f };
    }

    public void Select()
	{
		OnSelected();
	}

    /// <summary>
    /// The title is lowercased but the filter is used as given, so "py" matches "Python" while "Py"
    /// does not; a title that was never set gives false.
    /// </summary>
    public virtual bool Passes(string filter)
    {
        return (Title?.ToLower().Contains(filter) ?? false);
    }

    protected override void OnThemeChanged()
	{
		base.OnThemeChanged();

		m_textColor = Theme.ActiveTextColor;
		m_disabledTextColor = Theme.TextColor;

		m_titleLabel.Font = Theme.FontPrimary;

		var iconSize = Theme.GetIconSize(IconSize.Compact);
		m_imageContainer.Width = iconSize.Width;
		m_imageContainer.Height = iconSize.Height;

		UpdateLabelColor();
	}

	/// <summary>
	/// Returns a completed task so overrides can do asynchronous work.
	/// </summary>
	protected virtual Task OnSelected()
	{
		Selected?.Invoke(this);
		return Task.CompletedTask;
	}

    protected override void OnMouseDown(MouseEventArgs e)
    {
		// Items that cannot be selected ignore the press, but the base handler still runs.
		if (Selectable) OnSelected();
        base.OnMouseDown(e);
    }

    protected override void OnMouseEnter(MouseEventArgs e)
	{
		if (Selectable)
		{
			Focused = true;
			Cursor = Cursors.Pointer;
		}

		base.OnMouseEnter(e);
	}

	protected override void OnMouseLeave(MouseEventArgs e)
	{
		if (Selectable)
		{
			Focused = false;
			Cursor = Cursors.Default;
		}

		base.OnMouseLeave(e);
	}

	protected void UpdateLabelColor()
	{
		// Uses the colors cached by OnThemeChanged, so it shows default colors until the first
		// theme change.
		m_titleLabel.TextColor = Enabled ? m_textColor : m_disabledTextColor;
	}
}

public class PromptGroupItem : PromptItem
{
    public PromptGroupItem(string header) : base()
    {
        m_titleLabel.Text = header;
        m_titleLabel.TextAlignment = TextAlignment.Center;

		// Set after the base constructor, so hover and click do nothing for headers.
		Selectable = false;

        MinimumSize = new Size(MinimumSize.Width, Theme.ItemGroupHeight);
        // The label replaces the whole layout, so a header shows no image.
        Content = m_titleLabel;
    }

    /// <summary>
    /// Headers pass every filter, so they stay visible while items are filtered.
    /// </summary>
    public override bool Passes(string filter) => true;

    protected override void OnThemeChanged()
    {
        base.OnThemeChanged();

        // Runs after the base so these values replace its font and color, but a later Enabled
        // change calls UpdateLabelColor and sets the text color again.
        m_titleLabel.TextColor = Theme.PromptInputGroupTextColor;
        m_titleLabel.BackgroundColor = Theme.PromptInputGroupColor;
        m_titleLabel.Font = Theme.FontMedium;
    }

    protected override void OnSizeChanged(EventArgs e)
    {
        base.OnSizeChanged(e);
        // The label fills the whole row so its group background covers it.
        m_titleLabel.Size = Size;
    }
}
