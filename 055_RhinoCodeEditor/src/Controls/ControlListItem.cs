/*
 * Forms the base for a list entry with a title, an optional image and a selection highlight, and
 * raises PropertyChanged from each setter. A selectable item marks itself focused while the
 * pointer is over it and raises Selected on a mouse press. Focused is stored only as the
 * background colour, which is compared against a half-transparent system highlight.
 */
using Eto.Drawing;
using Eto.Forms;
using RhinoCodeEditor.Components;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace RhinoCodeEditor.Controls
{
  internal abstract class ControlListItem : BasePanel, INotifyPropertyChanged
  {
    #region fields..

    private Color _selectedBackground;
    protected string m_title;
    protected Image m_image;
    protected Panel m_imageContainer = new Panel();

    #endregion fields..

    #region methods..

    public ControlListItem() : base()
    {
      // Selectable still holds its initial true here, because derived constructors run after this
      // one.
      if (Selectable)
      {
        var highlight = new Color(SystemColors.Highlight);
        // Halves the alpha, so an opaque highlight at 1.0 becomes 0.5.
        highlight.A *= 0.5f;
        _selectedBackground = highlight;
      }
    }

    /// <summary>
    /// A null title never passes. The title is lowercased before the test, and an empty filter
    /// matches any non-null title.
    /// </summary>
    public virtual bool Passes(string filter) => Title?.ToLower().Contains(filter) ?? false;

    protected virtual void OnSelected() => Selected?.Invoke(this);

    #endregion methods..

    #region event handlers..

    protected override void OnMouseDown(MouseEventArgs e)
    {
      if (Selectable) OnSelected();
      base.OnMouseDown(e);
    }

    protected override void OnMouseEnter(MouseEventArgs e)
    {
      if (Selectable)
      {
        // Hover changes only this item's highlight; an owning list's selected index is not
        // updated.
        Focused = true;
        Cursor = Eto.Forms.Cursors.Pointer;
      }
      base.OnMouseEnter(e);
    }

    protected override void OnMouseLeave(MouseEventArgs e)
    {
      if (Selectable)
      {
        Focused = false;
        Cursor = Eto.Forms.Cursors.Default;
      }
      base.OnMouseLeave(e);
    }

    #endregion event handlers..

    #region INotifyPropertyChanged methods..

    public event PropertyChangedEventHandler PropertyChanged;

    /// <summary>
    /// CallerMemberName fills in the name of the calling property setter.
    /// </summary>
    private void OnPropertyChanged([CallerMemberName] string memberName = null)
    {
      PropertyChanged?.Invoke(this, new(memberName));
    }

    #endregion INotifyPropertyChanged methods..

    #region properties..

    public event ControlListItemSelected Selected;

    public string Title
    {
      get => m_title;
      set
      {
        m_title = value;
        OnPropertyChanged();
      }
    }

    public Image Image
    {
      get => m_image;
      set
      {
        m_image = value;
        // The container is resized to the image; a null image leaves the container as it was.
        if (m_image is not null)
        {
          m_imageContainer.Content = m_image;
          m_imageContainer.Width = m_image.Width;
          m_imageContainer.Height = m_image.Height;
        }
        OnPropertyChanged();
      }
    }

    public bool Selectable { get; protected set; } = true;

    public override string ToolTip
    {
      get => base.ToolTip;
      set
      {
        base.ToolTip = value;
        OnPropertyChanged();
      }
    }

    public override bool Enabled
    {
      get => base.Enabled;
      set
      {
        base.Enabled = value;
        OnPropertyChanged();
      }
    }

    public bool Focused
    {
      // Reads back from the background, so any other code that sets that colour to the highlight
      // also reads as focused.
      get => BackgroundColor == _selectedBackground;
      set
      {
        BackgroundColor = value ? _selectedBackground : Colors.Transparent;
        OnPropertyChanged();
      }
    }

    #endregion properties..
  }

  internal delegate void ControlListItemSelected(ControlListItem item);
}
