using Eto.Drawing;

namespace RhinoCodeEditor.Components
{
  public partial class EditorTabs
  {
    protected abstract partial class Tab
    {
      /// <summary>
      /// Lays the tab out from its left edge: the tab padding, the icon, the title, the status marker and the close
      /// button, each followed by its own padding, then the tab padding; each part is centred in the tab height.
      /// </summary>
      protected TabLayout ReComputeLayout(TabDrawInfo tdi)
      {
        int height = tdi.Height;
        int x = m_tabPadding.Left;

        var icon = new Rectangle(x, (height - tdi.IconSize.Height) / 2, tdi.IconSize.Width, tdi.IconSize.Height);
        x = icon.Right + m_iconPadding.Right;

        var textSize = (Size)tdi.Font.MeasureString(Title ?? string.Empty);
        var title = new Rectangle(x, (height - textSize.Height) / 2, textSize.Width, textSize.Height);
        x = title.Right + m_textPadding.Right;

        var marker = new Rectangle(x, (height - m_markerSize.Height) / 2, m_markerSize.Width, m_markerSize.Height);
        x = marker.Right + m_markerPadding.Right;

        var close = new Rectangle(x, (height - tdi.IconSize.Height) / 2, tdi.IconSize.Width, tdi.IconSize.Height);
        x = close.Right + m_closePadding.Right + m_tabPadding.Right;

        return new TabLayout(new Rectangle(0, 0, x, height), icon, title, marker, close, tdi.Font.XHeight);
      }
    }
  }
}
