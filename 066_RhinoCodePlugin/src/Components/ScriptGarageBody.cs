/*
 * Places a filter bar and the script canvas in a pixel layout, stacked when the control is narrow
 * and side by side when it is wide. The canvas takes its codes from the data context's Selected
 * property, and follows this control's IsVertical and Theme through one-way bindings. Each size
 * change resizes and moves both children, then raises IsVertical changed so the canvas binding
 * picks up the new orientation.
 */
using System;

using Eto.Drawing;
using Eto.Forms;

using Rhino.Runtime.Code.Editor.Aspects;
using RhinoCodeEditor.Components;
using RhinoCodePlugin.Aspects;

namespace RhinoCodePlugin.Components;

/// <summary>
/// Specialized tooling pane to display script items and search within them, among others.
/// </summary>
public class ScriptGarageBody : BasePixelLayout
{
  protected const int MIN_FILTERS_WIDTH = 100;

  /// <summary>
  /// Gets whether the layout is to position items vertically or not.
  /// </summary>
  public bool IsVertical
  {
    get
    {
      var size = Size;
      // A zero width or height counts as horizontal, which also avoids dividing by a zero height.
      if (size.Width == 0 || size.Height == 0)
      {
        return false;
      }
      // For example, 300x400 gives 0.75, which is vertical, while 800x300 gives about 2.67, which
      // is horizontal.
      return size.Width / (float)size.Height < 1.618f;
    }
  }

  protected ScriptGarageCanvas m_canvas = new ScriptGarageCanvas();
  protected ControlBoard m_filters = new ControlBoard()
  {
    DisplayPointerCursor = false,
    LeftTraysSpacing = RhinoCodeEditor.Themes.Theme.LayoutSpacing,
    LeftTraysPadding = RhinoCodeEditor.Themes.Theme.LayoutPadding,
    RightTraysSpacing = RhinoCodeEditor.Themes.Theme.LayoutSpacing,
    RightTraysPadding = RhinoCodeEditor.Themes.Theme.LayoutPadding,
    ProgressBarLocation = ControlBoardLocation.Top,
    ProgressBarHeight = 2,
    MessageBarLocation = ControlBoardLocation.Top,
    MessageBarHeight = 2,
  };

  /// <summary>
  /// Initializes a new <see cref="ScriptGarageBody"/> instance.
  /// </summary>
  public ScriptGarageBody()
  {
    // Selected is read from a ScriptGarageVM data context, which the hosting panel supplies.
    m_canvas.CodesBinding.BindDataContext<ScriptGarageVM>(g => g.Selected, DualBindingMode.OneWay);
    m_canvas.IsVerticalBinding.Bind(this, c => c.IsVertical, DualBindingMode.OneWay);
    m_canvas.ThemeBinding.Bind(this, c => c.Theme, DualBindingMode.OneWay);

    m_filters.ThemeBinding.Bind(this, c => c.Theme, DualBindingMode.OneWay);
    m_filters.Height = RhinoCodeEditor.Themes.Theme.HeaderHeight;
    // This is only the first placement: OnSizeChanged sets the real sizes once the control has a
    // size.
    Add(m_filters, 0, 0);
    Add(m_canvas, 0, m_filters.Height);
  }

  /// <inheritdoc/>
  protected override void OnSizeChanged(EventArgs e)
  {
    base.OnSizeChanged(e);

    // Don't relocate anything when our size is empty (invalid).
    if (Size == Size.Empty) { return; }

    // Now re-position everything according to the new orientation.
    if (IsVertical)
    {
      // In the vertical layout the filters run full width across the top with a bottom border, and
      // the canvas fills the rest of the height below them.
      m_filters.Height = RhinoCodeEditor.Themes.Theme.HeaderHeight;
      m_filters.Width = Size.Width;
      m_filters.BorderBottom = 1;
      m_filters.BorderRight = 0;
      m_canvas.Height = Size.Height - m_filters.Height;
      m_canvas.Width = Size.Width;
      Move(m_filters, 0, 0);
      Move(m_canvas, 0, m_filters.Height);
    }
    else
    {
      // In the horizontal layout the filters keep a fixed width on the left with a right border,
      // and the canvas is one header-high strip filling the remaining width.
      m_filters.Height = RhinoCodeEditor.Themes.Theme.HeaderHeight;
      m_filters.Width = MIN_FILTERS_WIDTH;
      m_filters.BorderBottom = 0;
      m_filters.BorderRight = 1;
      m_canvas.Height = RhinoCodeEditor.Themes.Theme.HeaderHeight;
      m_canvas.Width = Size.Width - m_filters.Width;
      Move(m_filters, 0, 0);
      Move(m_canvas, m_filters.Width, 0);
    }

    // Raised after the repositioning, so bound listeners see the orientation that matches the new
    // layout.
    OnPropertyChanged(nameof(IsVertical));
  }
}
