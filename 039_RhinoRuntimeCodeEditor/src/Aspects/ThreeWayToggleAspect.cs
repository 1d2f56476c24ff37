/*
 * Offers a default, on or off choice as a choice list whose selected entry maps to a nullable
 * bool, with a single disabled entry while the toggle is disabled. Each change to a label, to the
 * default value or to Enabled rebuilds the entries and selects the first one. Set and Get
 * translate between bool? and the selected entry.
 */
using System.Linq;

namespace Rhino.Runtime.Code.Editor.Aspects
{
  /// <summary>
  /// An entry of the choice list. Its kind decides what Get returns, and Text is its label.
  /// </summary>
  public class ThreeWayToggleState
  {
    protected readonly Kind m_kind;
    public enum Kind { Default, On, Off, Disabled }
    public bool isDefault => m_kind == Kind.Default;
    public bool IsOn => m_kind == Kind.On;
    public bool IsOff => m_kind == Kind.Off;
    public bool IsDisabled => m_kind == Kind.Disabled;
    public string Text { get; }

    public ThreeWayToggleState(Kind kind, string text)
    {
      this.m_kind = kind;
      Text = text;
    }
  }

  public class ThreeWayToggleAspect : ChoiceListAspect<ThreeWayToggleState>
  {
    #region public API
    public bool? Default
    {
      get => m_defaultValue;
      set
      {
        // There is no equality check, so assigning even the same value rebuilds the entries and
        // resets the selection to Default.
        m_defaultValue = value;
        OnPropertyChanged();
        ResetState();
      }
    }
    public bool Enabled
    {
      get => m_enabled;
      set
      {
        if (m_enabled != value)
        {
          m_enabled = value;
          OnPropertyChanged();
          ResetState();
        }
      }
    }
    public string DefaultText
    {
      get => m_defaultText;
      protected set
      {
        // A null label is stored as an empty string.
        var txt = value ?? string.Empty;
        if (m_defaultText != txt)
        {
          m_defaultText = txt;
          OnPropertyChanged();
          ResetState();
        }
      }
    }
    public string OnText
    {
      get => m_onText;
      protected set
      {
        var txt = value ?? string.Empty;
        if (m_onText != txt)
        {
          m_onText = txt;
          OnPropertyChanged();
          ResetState();
        }
      }
    }
    public string OffText
    {
      get => m_offText;
      protected set
      {
        var txt = value ?? string.Empty;
        if (m_offText != txt)
        {
          m_offText = txt;
          OnPropertyChanged();
          ResetState();
        }
      }
    }
    public string DisabledText
    {
      get => m_disabledText;
      protected set
      {
        var txt = value ?? string.Empty;
        if (m_disabledText != txt)
        {
          m_disabledText = txt;
          OnPropertyChanged();
          ResetState();
        }
      }
    }
    #endregion
    #region protected members
    protected string m_defaultText = string.Empty;
    protected string m_onText = string.Empty;
    protected string m_offText = string.Empty;
    protected string m_disabledText = string.Empty;

    protected bool? m_defaultValue;
    protected bool m_enabled = true;
    #endregion

    public ThreeWayToggleAspect() : base(0)
    {
      // Starts enabled with the Default, On and Off entries, with Default selected.
      ResetEnabled();
    }
    public void Set(bool? currentValue)
    {
      // Ignored while disabled, since only the Disabled entry exists then. A null value selects
      // Default.
      if (m_enabled)
      {
        if (currentValue.HasValue)
          Current = currentValue.Value ?
            m_items.FirstOrDefault(i => i.IsOn) :
            m_items.FirstOrDefault(i => i.IsOff);
        else
          Current = m_items.FirstOrDefault(i => i.isDefault);
      }

    }
    public bool? Get()
    {
      // Default and Disabled both read as null.
      if (Current is ThreeWayToggleState state)
      {
        if (state.IsOn)
          return true;
        else if (state.IsOff)
          return false;
      }
      return null;
    }
    protected void ResetState()
    {
      // Rebuilding replaces the entries and sets CurrentIndex to 0, so any earlier selection is
      // lost.
      if (m_enabled)
        ResetEnabled();
      else
        ResetDisabled();
    }

    protected void ResetEnabled()
    {
      m_items.Reset(new[] {
          new ThreeWayToggleState(ThreeWayToggleState.Kind.Default,GetDefaultText()),
          new ThreeWayToggleState(ThreeWayToggleState.Kind.On,m_onText ),
          new ThreeWayToggleState(ThreeWayToggleState.Kind.Off,m_offText) });
      CurrentIndex = 0;
    }
    protected void ResetDisabled()
    {
      m_items.Reset(new[] { new ThreeWayToggleState(ThreeWayToggleState.Kind.Disabled, m_disabledText) });
      CurrentIndex = 0;
    }
    protected string GetDefaultText()
    {
      // With DefaultText "Auto", OnText "Yes" and Default true, this gives "Auto (Yes)"; with
      // Default null it stays "Auto".
      string defaultText = m_defaultText;
      if (Default.HasValue)
      {
        string d = Default.Value ? m_onText : m_offText;
        defaultText = m_defaultText + " (" + d + ")";
      }
      return defaultText;
    }
  }
}
