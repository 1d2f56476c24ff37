/*
 * Shows the shared RhinoCode logger's messages in a terminal while Listening is on. Turning it on
 * writes the logger's text so far and then subscribes, so later messages append. Turning it off
 * unsubscribes and clears the terminal.
 */
using Eto.Drawing;
using RhinoCodeEditor.Themes;
using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Logging;
using Eto.Forms;

namespace RhinoCodeEditor.Controls
{
  internal sealed class LogsTerminal : Terminal, IThemeable
  {
    #region fields..

    private bool _listening = false;

    #endregion fields..

    #region constructors..

    public LogsTerminal() : base(0f)
    {
    }

    #endregion constructors..

    #region methods..

    public void CopyLogs()
    {
      base.CopyText();
    }

    public void ClearLogs()
    {
      base.ClearText();
    }

    public override void UpdateTheme()
    {
      // The background follows the theme's field colour.
      this.BackgroundColor = ThemeRegistry.ActiveTheme.FieldColor;
    }

    #endregion methods..

    #region event handlers..

    private void LogWritten(object? sender, LoggerWriteEventArgs e)
    {
      // InvokeAsync queues the write on the UI thread without waiting for it.
      Application.Instance.InvokeAsync(() => WriteLine(e.FormattedMessage));
    }

    #endregion event handlers..

    #region properties..

    public new Color BackgroundColor
    {
      get => base.BackgroundColor;
      set => base.BackgroundColor = value;
    }

    public new string Text => base.Text;

    public bool Listening
    {
      get => _listening;
      set
      {
        // Repeated assignments of the same value return early, so the handler is never subscribed
        // twice.
        if (value == _listening) return;

        if (value)
        {
          this.WriteLine(RhinoCode.Logger.Text);
          RhinoCode.Logger.MessageLogged += LogWritten;
        }
        else
        {
          RhinoCode.Logger.MessageLogged -= LogWritten;
          this.ClearText();
        }

        _listening = value;
      }
    }

    #endregion properties..
  }
}
