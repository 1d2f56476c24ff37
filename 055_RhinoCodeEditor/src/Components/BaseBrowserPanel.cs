/*
 * Abstract base for browser side panels. It gives the shared header the theme's height with only a
 * bottom border, reapplies the theme when asked to restyle, and sets or clears the panel tooltip
 * from a Uri.
 */
using Eto.Forms;
using Rhino.Runtime.Code.Storage;
using RhinoCodeEditor.Editor;
using RhinoCodeEditor.UI;
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace RhinoCodeEditor.Components
{
  internal abstract class BaseBrowserPanel : HeaderedPanel,
                                            IStyledControl,
                                            INotifyPropertyChanged
  {
    /// <summary>
    /// Starts at Theme; subclasses may switch it through the protected setter.
    /// </summary>
    public StyleScope StyleScope { get; protected set; } = StyleScope.Theme;

    public BaseBrowserPanel()
    {
      m_header.Height = Theme.HeaderHeight;
      m_header.BorderTop = 0;
      m_header.BorderBottom = 1;
    }

    public abstract bool HasContent { get; }
    protected abstract void ClearContents();

    public virtual void UpdateStyle(RCE rce)
    {
      UpdateTheme();
    }

    /// <summary>
    /// File URIs show as a local path, others as the unescaped absolute form; for example, %20 in a
    /// web address shows as a space.
    /// </summary>
    protected void SetTooltip(Uri uri)
    {
      // Allow for non-physical URLs, although this is unlikely to happen here.
      ToolTip = uri.IsAbsoluteUri && uri.IsFile ? uri.ToPath() : Uri.UnescapeDataString(uri.AbsoluteUri);
    }

    protected void ClearTooltip()
    {
      ToolTip = null;
    }
  }
}
