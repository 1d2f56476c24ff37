/*
 * Shows a borderless window over its owner that asks the user to pick an item or type a value. A
 * pick-value selector or a plain item sequence gives a filterable list driven by keys and mouse; a
 * get-value selector gives a text box that is validated after each edit. Show creates a fresh
 * completion source that Yield returns. Enter, Escape, a list click or lost focus leads to
 * Process, which hides the window, runs the chosen action, closes it unless HideOnClose is set,
 * and completes that source. The m_isProcessing and m_disposed flags make Process return at once
 * when it is already running or the form is disposed.
 */
using System.Linq.Expressions;
using Eto.Drawing;
using Eto.Forms;
using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Serialization;
using RhinoCodeEditor.UI;

namespace RhinoCodeEditor.Components;

public class Prompt : BaseForm
{
    protected readonly Drawable m_background;
    protected readonly TableLayout m_layout;
    protected readonly TextBox m_inputBox;
    protected readonly PromptScrollable<PromptItem> m_itemList;
    protected readonly Label m_message;

    protected readonly IPromptPickValueSelector? m_pickValueSelector;
    protected readonly IPromptGetValueSelector? m_getValueSelector;

    /// <summary>
    /// Created by Show and completed then cleared by Process, so Yield must be called after Show
    /// and before processing ends, since the field is null outside that span.
    /// </summary>
    protected TaskCompletionSource<bool>? m_isProcessed;
    /// <summary>
    /// Set only while Process runs, so any nested call to Process, such as one from a focus-loss
    /// event while the window hides or closes, returns at once.
    /// </summary>
    protected bool m_isProcessing;
    protected bool m_disposed;

    /// <summary>
    /// These hold system colours until the first theme change replaces them, and value validation
    /// swaps between the default pair and the error pair.
    /// </summary>
    protected Color m_defaultBackground;
    protected Color m_defaultMessageColor;
    protected Color m_errorBackground;
    protected Color m_errorMessageColor;

    public IEnumerable<PromptItem> Items => m_itemList.Items;
    public bool HideOnClose { get; set; }
    public string SearchTerm
    {
        // The getter lowercases the text so list filtering works on lowercase terms, and the
        // setter turns null into an empty string.
        get => m_inputBox.Text.ToLower();
        set => m_inputBox.Text = value ?? string.Empty;
    }

    public Task<bool> Yield() => m_isProcessed!.Task;

    protected Prompt(Window owner) : base(owner)
    {
        m_background = new Drawable
        {
            Padding = new Padding(5, 5, 5, 10)
        };

        // The width of -1 leaves the width to the layout, and the height matches one list item.
        m_inputBox = new TextBox
        {
            Size = new Size(-1, Theme.ItemHeight),
            AutoSelectMode = AutoSelectMode.Always
        };

        m_itemList = new PromptScrollable<PromptItem>
        {
            Size = new Size(-1, 300),
            BackgroundColor = Colors.Transparent
        };

        m_message = new Label
        {
            TextAlignment = TextAlignment.Left,
            VerticalAlignment = VerticalAlignment.Top
        };

        m_defaultBackground = SystemColors.ControlBackground;
        m_defaultMessageColor = SystemColors.ControlText;
        m_errorBackground = Colors.Red;
        m_errorMessageColor = SystemColors.ControlText;

        WindowStyle = WindowStyle.None;

        // At construction, the minimum size and the client size are both set to half the owner's
        // width.
        Resize(true);
    }

    public Prompt(Window owner, IPromptPickValueSelector selector) : this(owner)
    {
        m_pickValueSelector = selector;

        m_inputBox.KeyDown += OnPromptInputKeyDown;
        m_inputBox.TextChanged += OnPromptInputTextChanged;
        m_message.Text = m_pickValueSelector.Prompt;
        m_itemList.MouseDown += OnPromptItemListMouseDown;

        // Selector items are added in the order given, with no group headers.
        m_itemList.Items.AddRange(selector.GetValueItems());

        m_layout = new TableLayout
        {
            BackgroundColor = Colors.Transparent,
            Spacing = new Size(0, 10),
            Rows =
            {
                new TableRow
                {
                    Cells = { new TableCell { ScaleWidth = true, Control = m_inputBox } }
                },
                new TableRow
                {
                    Cells = { new TableCell { ScaleWidth = true, Control = m_message } }
                },
                new TableRow
                {
                    ScaleHeight = true,
                    Cells = { new TableCell { ScaleWidth = true, Control = m_itemList } }
                }
            }
        };

        Padding = new Padding(5, 5, 5, 10);
        Content = m_layout;
    }

    public Prompt(Window owner, IPromptGetValueSelector selector) : this(owner)
    {
        m_getValueSelector = selector;

        m_inputBox.KeyDown += OnPromptValueKeyDown;
        m_inputBox.TextChanged += OnPromptValueTextChanged;
        m_message.Text = m_getValueSelector.Prompt;

        // Value mode has no list, so the list mouse handler is not attached here.
        m_layout = new TableLayout
        {
            BackgroundColor = Colors.Transparent,
            Spacing = new Size(0, 10),
            Rows =
            {
                new TableRow
                {
                    Cells = { new TableCell { ScaleWidth = true, Control = m_inputBox } }
                },
                new TableRow
                {
                    Cells = { new TableCell { ScaleWidth = true, Control = m_message } }
                }
            }
        };

        Padding = new Padding(5, 5, 5, 10);
        Content = m_layout;
    }

    public Prompt(Window owner, IEnumerable<PromptItem> items) : this(owner)
    {
        m_inputBox.KeyDown += OnPromptInputKeyDown;
        m_inputBox.TextChanged += OnPromptInputTextChanged;
        m_itemList.MouseDown += OnPromptItemListMouseDown;

        // GroupBy keeps the order in which each key first appears. For example, items A1 (group
        // "A"), X (no group) and A2 (group "A") become: header A, A1, A2, then X. X gets no header
        // because its key is blank.
        var itemGroups = items.GroupBy(i => i.Group).Select(g =>
            (g.Key, g.Select(t => t)));

        foreach (var (key, group) in itemGroups)
        {
            if (!string.IsNullOrWhiteSpace(key))
                m_itemList.Items.Add(new PromptGroupItem(key));

            m_itemList.Items.AddRange(group);
        }

        m_layout = new TableLayout
        {
            BackgroundColor = Colors.Transparent,
            Spacing = new Size(0, 10),
            Rows =
            {
                new TableRow
                {
                    Cells = { new TableCell { ScaleWidth = true, Control = m_inputBox } }
                },
                new TableRow
                {
                    ScaleHeight = true,
                    Cells = { new TableCell { ScaleWidth = true, Control = m_itemList } }
                }
            }
        };

        Padding = new Padding(5, 5, 5, 10);
        Content = m_layout;
    }

    public virtual void Show()
    {
        // Each Show starts a new completion source and clears the processing flag, so a prompt
        // kept through HideOnClose can be awaited again.
        m_isProcessed = new TaskCompletionSource<bool>();
        m_isProcessing = false;

        Resize();
        SearchTerm = string.Empty;

        base.Show();
    }

    public void Show(string searchTerm)
    {
        m_isProcessed = new TaskCompletionSource<bool>();

        Resize();
        // Null becomes an empty search, which shows every item.
        SearchTerm = searchTerm?.ToLower() ?? string.Empty;

        base.Show();
    }

    protected override void OnThemeChanged()
    {
        base.OnThemeChanged();

        m_defaultBackground = Theme.PromptFieldColor;
        m_defaultMessageColor = Theme.ActiveTextColor;
        m_errorBackground = Theme.MessageErrorColor;
        m_errorMessageColor = Theme.MessageTextColor;

        m_inputBox.BackgroundColor = Theme.PromptInputColor;
        m_inputBox.Font = Theme.FontPrimary;

        m_message.TextColor = Theme.ActiveTextColor;
        m_message.Font = Theme.FontPrimary;

        // Group headers and items alike take the new theme.
        foreach (var item in m_itemList.Items)
            item.Theme = Theme;

        BackgroundColor = m_defaultBackground;
    }

    protected override void OnLostFocus(EventArgs e)
    {
        if (m_disposed)
            return;

        // Losing focus dismisses the prompt the same way Escape does, without running the selected
        // item.
        ProcessSelect();
    }

    protected void OnPromptInputKeyDown(object? sender, KeyEventArgs e)
    {
        switch (e.Key)
        {
            case Keys.Enter:
                e.Handled = true;
                // Only Enter runs the selected item; Escape only dismisses.
                ProcessSelect(true);
                break;
            case Keys.Escape:
                e.Handled = true;
                ProcessSelect();
                break;
            case Keys.Down:
                e.Handled = true;
                // The arrows move the list selection while typing focus stays in the input box.
                m_itemList.SelectNext();
                break;
            case Keys.Up:
                e.Handled = true;
                m_itemList.SelectPrevious();
                break;
            case Keys.A:
                // A selects all of the text only with Extensions.Modifier held; without it the key
                // is left unhandled, so the letter is typed as usual.
                if (e.Modifiers.HasFlag(Extensions.Modifier))
                {
                    e.Handled = true;
                    m_inputBox.SelectAll();
                }

                break;
            default:
                base.OnKeyDown(e);
                break;
        }
    }

    protected void OnPromptInputTextChanged(object? sender, EventArgs e)
    {
        m_itemList.Filter = SearchTerm;
        // Index 0 resolves to the first visible, selectable item at or after the start, or to -1
        // when there is none. For example, if item 0 is filtered out and item 2 passes, the
        // selection lands on item 2.
        m_itemList.SelectedIndex = 0;
    }

    protected void OnPromptValueKeyDown(object? sender, KeyEventArgs e)
    {
        switch (e.Key)
        {
            case Keys.Enter:
                e.Handled = true;
                ProcessValueSelect(true);
                break;
            case Keys.Escape:
                e.Handled = true;
                ProcessValueSelect();
                break;
            case Keys.A:
                if (e.Modifiers.HasFlag(Extensions.Modifier))
                {
                    e.Handled = true;
                    m_inputBox.SelectAll();
                }

                break;
            default:
                base.OnKeyDown(e);
                break;
        }
    }

    protected void OnPromptValueTextChanged(object? sender, EventArgs e)
    {
        // Blank text counts as fine, so the normal prompt shows until the user types something
        // that CanSelect rejects, and then that result's message and the error colours take its
        // place.
        var result = m_getValueSelector!.CanSelect(m_inputBox.Text ?? string.Empty);
        if (string.IsNullOrWhiteSpace(m_inputBox.Text) || result.Success)
        {
            m_message.Text = m_getValueSelector.Prompt;
            m_message.TextColor = m_defaultMessageColor;
            BackgroundColor = m_defaultBackground;
        }
        else
        {
            m_message.Text = result.Message;
            m_message.TextColor = m_errorMessageColor;
            BackgroundColor = m_errorBackground;
        }
        m_background.Invalidate();
    }

    protected void OnPromptItemListMouseDown(object? sender, MouseEventArgs e)
    {
        e.Handled = true;
        // Any mouse press on the list is consumed and dismisses the prompt without calling Select
        // on the highlighted item.
        ProcessSelect();
    }

    /// <summary>
    /// The width is half the owner's, and the window is centred horizontally 100 pixels below the
    /// owner's top. For example, an owner 1200 wide at x = 100 gives a width of 600 at x = 400.
    /// </summary>
    protected void Resize(bool init = false)
    {
        if (init)
        {
            MinimumSize = new Size(Owner.Width / 2, -1);
            ClientSize = MinimumSize;
        }
        else
            ClientSize = new Size(Owner.Width / 2, -1);

        Resizable = false;
        Location = new Point((Owner.Size.Width / 4) + Owner.Location.X, Owner.Location.Y + 100);
    }

    protected void ProcessValueSelect(bool runSelected = false)
    {
        Process(() =>
        {
            // Select gets the typed text only when Enter was pressed.
            if (runSelected)
                m_getValueSelector!.Select(m_inputBox.Text);
        });
    }

    protected void ProcessSelect(bool runSelected = false)
    {
        Process(() =>
        {
            if (runSelected)
            {
                var selected = m_itemList.SelectedItem;
                // With nothing selected (index -1), SelectedItem is null, so Enter just closes the
                // prompt.
                selected?.Select();
            }
        });
    }

    protected void Process(Action action)
    {
        if (m_isProcessing || m_disposed)
            return;

        m_isProcessing = true;

        // Hiding before the action runs keeps the prompt off screen while the selection executes.
        Visible = false;

        action();

        // With HideOnClose set, the window stays alive hidden so Show can reuse it.
        if (!HideOnClose)
            Close();

        m_isProcessed?.SetResult(true);
        // Clearing the source after its result is set keeps a later Process from completing it a
        // second time.
        m_isProcessed = null;

        m_isProcessing = false;
    }

    protected override void Dispose(bool disposing)
    {
        // The flag makes later focus-loss events and Process calls do nothing once the form is
        // disposed.
        if (disposing)
            m_disposed = true;

        base.Dispose(disposing);
    }
}
