/*
 * Delays the search event of a padded text box until typing pauses, and can recolour itself to
 * flag an error. Each edit raises TextChangedNoDelay at once and restarts a timer. Only when the
 * timer elapses is the inherited TextChanged raised, on the UI thread.
 */
using Eto.Drawing;
using Eto.Forms;
using Rhino.UI;
using RhinoCodeEditor.Themes;
using System;
using System.Timers;

namespace RhinoCodeEditor.Controls
{
  internal class SearchBox : FlatTextBox_Padded
  {
    #region fields..

    private readonly System.Timers.Timer _triggerTimer;
    private Color _defaultTextColor, _errorTextColor = Colors.White;
    private Color _defaultBackgroundColor, _errorColor = Colors.Red;

    #endregion fields..

    #region methods..

    public SearchBox(double interval = 500) : base()
    {
      // The interval is in milliseconds. With the default of 500, typing three letters 200 ms
      // apart gives three immediate events and one TextChanged 500 ms after the last.
      _triggerTimer = new(interval);
      _triggerTimer.Elapsed += OnDelayedSearchElapsed;
      PlaceholderText = Localization.LocalizeString("Search", 646);
    }

    public override void UpdateTheme()
    {
      base.UpdateTheme();

      var theme = ThemeRegistry.ActiveTheme;
      _defaultTextColor = theme.ActiveTextColor;
      _errorTextColor = theme.MessageTextColor;
      _errorColor = theme.MessageErrorColor;
    }

    public void ShowError(bool error)
    {
      // The current colours are saved before switching and are restored only if they are still the
      // error colours, so repeated calls keep the first saved colours.
      if (error is true)
      {
        if (TextColor != _errorTextColor)
        {
          _defaultTextColor = TextColor;
          TextColor = _errorTextColor;
        }

        if (BackgroundColor != _errorColor)
        {
          _defaultBackgroundColor = BackgroundColor;
          BackgroundColor = _errorColor;
        }
      }
      else
      {
        if (TextColor == _errorTextColor)
          TextColor = _defaultTextColor;

        if (BackgroundColor == _errorColor)
          BackgroundColor = _defaultBackgroundColor;
      }
    }

    #endregion methods..

    #region event handlers..

    protected override void OnTextChanged(EventArgs e)
    {
      if (AllowTextChanged)
      {
        TextChangedNoDelay?.Invoke(this, e);
        _triggerTimer.Stop();
        _triggerTimer.Start();
      }
    }

    private void OnDelayedSearchElapsed(object? sender, ElapsedEventArgs e)
    {
      _triggerTimer.Stop();
      // The timer raises Elapsed on a thread-pool thread, so the event is marshalled to the UI
      // thread.
      Application.Instance.Invoke(() => base.OnTextChanged(new EventArgs()));
    }

    #endregion event handlers..

    #region properties..

    public event EventHandler TextChangedNoDelay;

    public bool AllowTextChanged { get; set; } = true;

    #endregion properties..
  }
}
