using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using Rhino.Runtime.Code.Editor.Models;
using Rhino.Runtime.Code.Serialization;

namespace Rhino.Runtime.Code.Editor.Aspects
{
  /// <summary>
  /// Provides an abstract aspect that defines a single toggle state aspect.
  /// </summary>
  /// <typeparam name="T">
  /// The type of item being managed.
  /// </typeparam>
  /// <typeparam name="S">
  /// The type of item selection.
  /// </typeparam>
  public abstract class ToggleAspect<T, S>
    : SelectIndexListAspect<ListAspectList<S>, S, S>,
      IToggleAspect<T>
  {
    #region Properties

    /// <inheritdoc />
    public T Default
    {
      get { return m_defaultValue; }
      set
      {
        // The default is stored even when equal to the current one; states are rebuilt each time
        // because the default text shows the default value.
        m_defaultValue = value;
        OnPropertyChanged(nameof(Default));
        ResetStates();
      }
    }

    /// <inheritdoc />
    public T ValueOrDefault
    {
      get { return GetOrDefault(); }
      set { SetOrDefault(value); }
    }

    /// <inheritdoc />
    public T Value
    {
      get { return Get(); }
      set { Set(value); }
    }

    /// <inheritdoc />
    public int ValueIndex
    {
      get { return m_selected; }
      set
      {
        if (m_selected != value)
        {
          // SetSelected is expected to raise OnSelectedIndexChanged, which sends the ValueIndex
          // and toggled notifications.
          SetSelected(value);
        }
      }
    }

    /// <inheritdoc />
    public bool Enabled
    {
      get => m_enabled;
      set
      {
        if (m_enabled != value)
        {
          m_enabled = value;
          OnPropertyChanged(nameof(Enabled));
          // Enabling or disabling swaps the whole item list between the enabled and disabled sets.
          ResetStates();
        }
      }
    }

    /// <inheritdoc />
    public string DefaultText
    {
      get => m_defaultText;
      protected set
      {
        var text = value ?? string.Empty;
        if (m_defaultText == text)
          return;

        m_defaultText = text;
        OnPropertyChanged(nameof(DefaultText));
        ResetStates();
      }
    }

    /// <inheritdoc />
    public string DisabledText
    {
      get => m_disabledText;
      protected set
      {
        var text = value ?? string.Empty;
        if (m_disabledText == text)
          return;

        m_disabledText = text;
        OnPropertyChanged(nameof(DisabledText));
        ResetStates();
      }
    }

    #endregion

    #region Data
    protected T m_applied;

    protected T m_defaultValue;

    protected bool m_enabled = true;

    protected string m_defaultText
      = string.Empty;
    protected string m_disabledText
      = string.Empty;
    #endregion

    #region Construction

    /// <summary>
    /// Initializes a new instance of the <see cref="ToggleAspect{T,S}"/> class.
    /// </summary>
    [DataConstructor]
    public ToggleAspect()
      : base(new ListAspectList<S>(), 0)
    {
      // The item list starts in the enabled layout, since m_enabled begins true.
      SetEnabledStates();
    }

    #endregion

    #region Methods

    /// <summary>
    /// Gets the current value or default value if disabled.
    /// </summary>
    /// <returns>
    /// The current value of the aspect.
    /// </returns>
    protected T GetOrDefault()
    {
      // Get returns null when disabled or on the default item, so either case falls back to the
      // stored default.
      var value = Get();
      if (value == null)
        return m_defaultValue;

      return value;
    }

    /// <summary>
    /// Gets the current value of the aspect if enabled or the default value
    /// if not.
    /// </summary>
    /// <returns>
    /// The current value of the aspect.
    /// </returns>
    protected abstract T Get();

    /// <summary>
    /// Sets the current value of the aspect or the default value if
    /// disabled.
    /// </summary>
    /// <param name="value">
    /// The value to set.
    /// </param>
    protected abstract void SetOrDefault(T value);

    /// <summary>
    /// Sets the current value ot the aspect if enabled.
    /// </summary>
    /// <param name="value">
    /// The value to set.
    /// </param>
    protected abstract void Set(T value);

    /// <summary>
    /// Sets the current value of the aspect to its default value.
    /// </summary>
    protected abstract void SetDefault();

    /// <summary>
    /// Called in the enabled state to set items.
    /// </summary>
    protected abstract void SetEnabledStates();

    /// <summary>
    /// Called in the disabled state to set items.
    /// </summary>
    protected abstract void SetDisabledState();

    /// <inheritdoc />
    public void Apply()
    {
      // Takes a snapshot of the current value; Skip restores it later.
      m_applied = Get();
    }

    /// <inheritdoc />
    public void Reset()
    {
      SetDefault();
      OnToggled();
    }

    /// <inheritdoc />
    public void Skip()
    {
      Set(m_applied);
    }

    /// <inheritdoc />
    protected override void OnSelectedIndexChanged()
    {
      OnPropertyChanged(nameof(ValueIndex));
      OnToggled();
    }

    /// <summary>
    /// Resets the toggle item states.
    /// </summary>
    protected void ResetStates()
    {
      if (m_enabled)
        SetEnabledStates();
      else
        SetDisabledState();

      // Rebuilding the items can change what Get returns, so value listeners are told even when
      // the index is unchanged.
      OnToggled();
    }

    /// <summary>
    /// Raises the toggled events.
    /// </summary>
    protected void OnToggled()
    {
      OnPropertyChanged(nameof(ValueOrDefault));
      OnPropertyChanged(nameof(Value));
    }

    #endregion
  }

  /// <summary>
  /// Provides an abstract aspect that defines a two-state toggle.
  /// </summary>
  /// <typeparam name="T">
  /// The type of item being managed.
  /// </typeparam>
  public abstract class Toggle2WayAspect<T>
    : ToggleAspect<T, ToggleAspectState<Toggle2Kind>>, IToggle2WayAspect<T>
  {
    #region Properties

    /// <inheritdoc />
    public ITipAspect Tip
    {
      get => m_tip;
      protected set
      {
        if (m_tip == value)
          return;

        m_tip = value;
        OnPropertyChanged(nameof(Tip));
      }
    }

    /// <inheritdoc />
    public string Title
    {
      get => m_title;
      protected set
      {
        var text = value ?? string.Empty;
        if (m_title == text)
          return;

        m_title = text;
        OnPropertyChanged(nameof(Title));
      }
    }

    /// <inheritdoc />
    public string CustomText
    {
      get => m_customText;
      protected set
      {
        var text = value ?? string.Empty;
        if (m_customText == text)
          return;

        m_customText = text;
        OnPropertyChanged(nameof(CustomText));
        ResetStates();
      }
    }

    #endregion

    #region Data
    protected ITipAspect m_tip
      = TipAspect.Empty;

    protected string m_title
      = string.Empty;

    protected T m_customValue;

    protected string m_customText
      = string.Empty;
    #endregion

    #region Construction

    /// <summary>
    /// Initializes a new instance of the <see cref="Toggle2WayAspect{T}"/>
    /// class.
    /// </summary>
    [DataConstructor]
    protected Toggle2WayAspect() { }

    /// <summary>
    /// Initializes a new instance of the <see cref="Toggle2WayAspect{T}"/>
    /// class.
    /// </summary>
    /// <param name="tip">
    /// The tip aspect associated with the selector.
    /// </param>
    protected Toggle2WayAspect(ITipAspect tip)
    {
      m_tip = tip;
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="Toggle2WayAspect{T}"/>
    /// class.
    /// </summary>
    /// <param name="title">
    /// The title/label for the toggle.
    /// </param>
    /// <param name="tip">
    /// The tip aspect associated with the toggle.
    /// </param>
    protected Toggle2WayAspect(string title, ITipAspect tip)
    {
      m_title = title;
      m_tip = tip;
    }

    #endregion

    #region Methods

    /// <inheritdoc />
    protected override T Get()
    {
      if (m_enabled && TryGetSelectedValue(out var selected))
      {
        // Only the Custom item carries a value; Default and Disabled both read as default(T).
        if (Toggle2Kind.Custom == selected.Kind)
          return m_customValue;
      }

      return default;
    }

    /// <inheritdoc />
    protected override void SetOrDefault(T value)
    {
      if (m_enabled)
      {
        // Reference types use identity, so an equal but separate instance still counts as a custom
        // value; value types are compared by value.
        if (typeof(T).IsValueType
          ? object.Equals(value, m_defaultValue)
          : ReferenceEquals(value, m_defaultValue))
        {
          m_customValue = default;
          SetSelectedFromValue(
            m_items.FirstOrDefault(i => i.Kind == Toggle2Kind.Default));
        }
        else
        {
          m_customValue = value;
          SetSelectedFromValue(
            m_items.FirstOrDefault(i => i.Kind == Toggle2Kind.Custom));
        }

        OnToggled();
      }
    }

    /// <inheritdoc />
    protected override void Set(T value)
    {
      if (m_enabled)
      {
        m_customValue = value;
        SetSelectedFromValue(
          m_items.FirstOrDefault(i => i.Kind == Toggle2Kind.Custom));
        OnToggled();
      }
    }

    /// <inheritdoc />
    protected override void SetDefault()
    {
      m_customValue = default;
      SetSelectedFromValue(
        m_items.FirstOrDefault(i => i.Kind == Toggle2Kind.Default));
    }

    /// <inheritdoc />
    protected override void SetEnabledStates()
    {
      var defaultText = m_defaultText;
      var defaultValue = m_defaultValue;
      // The default text gets its value in parentheses, for example "Default" with value 4 shown
      // as "Default (4)".
      if (defaultValue != null)
      {
        var valueText = GetValueText(defaultValue);
        defaultText += $" ({valueText})";
      }

      // Item order is fixed: index 0 is Default and index 1 is Custom, and the kept m_selected
      // index depends on this.
      m_items.ReplaceAny(new[]
      {
        // original value dictated by code
        new ToggleAspectState<Toggle2Kind>(Toggle2Kind.Default,
          defaultText),
        // new value dictated by user with settings/commands
        new ToggleAspectState<Toggle2Kind>(Toggle2Kind.Custom, m_customText)
      });

      // Reselects the previous index so the choice survives the rebuilt item list.
      SetSelected(m_selected);
    }

    /// <summary>
    /// Gets a string representation of the value for display purposes.
    /// </summary>
    /// <param name="value">
    /// The value to get display text for.
    /// </param>
    /// <returns>
    /// A <see cref="string"/> that represents the <paramref name="value"/>
    /// to the user.
    /// </returns>
    protected abstract string GetValueText(T value);

    /// <inheritdoc />
    protected override void SetDisabledState()
    {
      m_items.ReplaceAny(new[]
      {
        new ToggleAspectState<Toggle2Kind>(Toggle2Kind.Disabled, m_disabledText)
      });

      // The disabled list has a single entry, so index 0 is the only valid choice.
      SetSelected(0);
    }

    #endregion
  }

  /// <summary>
  /// Provides an aspect that has a three state toggle.
  /// </summary>
  public abstract class Toggle3WayAspect
    : ToggleAspect<bool?, ToggleAspectState<Toggle3Kind>>, IToggle3WayAspect
  {
    #region Properties

    /// <inheritdoc />
    public ITipAspect Tip
    {
      get => m_tip;
      protected set
      {
        if (m_tip == value)
          return;

        m_tip = value;
        OnPropertyChanged(nameof(Tip));
      }
    }

    /// <inheritdoc />
    public string Title
    {
      get => m_title;
      protected set
      {
        var text = value ?? string.Empty;
        if (m_title == text)
          return;

        m_title = text;
        OnPropertyChanged(nameof(Title));
      }
    }

    /// <inheritdoc />
    public string YesText
    {
      get => m_yesText;
      protected set
      {
        var text = value ?? string.Empty;
        if (m_yesText == text)
          return;

        m_yesText = text;
        OnPropertyChanged(nameof(YesText));
        ResetStates();
      }
    }

    /// <inheritdoc />
    public string NoText
    {
      get => m_noText;
      protected set
      {
        var text = value ?? string.Empty;
        if (m_noText == text)
          return;

        m_noText = text;
        OnPropertyChanged(nameof(NoText));
        ResetStates();
      }
    }

    #endregion

    #region Data
    protected ITipAspect m_tip
      = TipAspect.Empty;

    protected string m_title
      = string.Empty;

    protected string m_yesText
      = string.Empty;

    protected string m_noText
      = string.Empty;
    #endregion

    #region Construction

    /// <summary>
    /// Initializes a new instance of the <see cref="Toggle3WayAspect"/> class.
    /// </summary>
    [DataConstructor]
    protected Toggle3WayAspect() { }

    /// <summary>
    /// Initializes a new instance of the <see cref="Toggle3WayAspect"/> class.
    /// </summary>
    /// <param name="tip">
    /// The tip aspect associated with the selector.
    /// </param>
    protected Toggle3WayAspect(ITipAspect tip)
    {
      m_tip = tip;
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="Toggle3WayAspect"/> class.
    /// </summary>
    /// <param name="title">
    /// The title/label for the toggle.
    /// </param>
    /// <param name="tip">
    /// The tip aspect associated with the toggle.
    /// </param>
    protected Toggle3WayAspect(string title, ITipAspect tip)
    {
      m_title = title;
      m_tip = tip;
    }

    #endregion

    #region Methods

    /// <inheritdoc />
    protected override bool? Get()
    {
      if (m_enabled && TryGetSelectedValue(out var selected))
      {
        switch (selected.Kind)
        {
          case Toggle3Kind.Yes:
            return true;
          case Toggle3Kind.No:
            return false;
        }
      }

      return default;
    }

    /// <inheritdoc />
    protected override void SetOrDefault(bool? value)
    {
      if (m_enabled)
      {
        // Null or a value equal to the default selects Default, so passing the default value never
        // pins an explicit Yes or No.
        if (m_defaultValue == value || !value.HasValue)
        {
          SetSelectedFromValue(
            m_items.FirstOrDefault(i => i.Kind == Toggle3Kind.Default));
        }
        else
        {
          var item = value.Value
            ? m_items.FirstOrDefault(i => i.Kind == Toggle3Kind.Yes)
            : m_items.FirstOrDefault(i => i.Kind == Toggle3Kind.No);
          SetSelectedFromValue(item);
        }

        OnToggled();
      }
    }

    /// <inheritdoc />
    protected override void Set(bool? value)
    {
      if (m_enabled)
      {
        if (value.HasValue)
        {
          var item = value.Value
            ? m_items.FirstOrDefault(i => i.Kind == Toggle3Kind.Yes)
            : m_items.FirstOrDefault(i => i.Kind == Toggle3Kind.No);
          SetSelectedFromValue(item);
        }
        else
        {
          SetSelectedFromValue(
            m_items.FirstOrDefault(i => i.Kind == Toggle3Kind.Default));
        }

        OnToggled();
      }
    }

    /// <inheritdoc />
    protected override void SetDefault()
    {
      SetSelectedFromValue(
        m_items.FirstOrDefault(i => i.Kind == Toggle3Kind.Default));
    }

    /// <inheritdoc />
    protected override void SetEnabledStates()
    {
      var isInverted = IsInverted();
      var defaultText = m_defaultText;
      if (m_defaultValue != null)
      {
        // When inverted, the yes/no label in the default text is flipped; for example a default of
        // true then shows the No text.
        var value = (bool)m_defaultValue;
        if (isInverted)
          value = !value;

        var valueText = value ? m_yesText : m_noText;
        defaultText += $" ({valueText})";
      }

      // The order is Default, then the item with the Yes text, then the one with the No text;
      // inverting swaps only the kinds behind the two labels.
      m_items.ReplaceAny(new[]
      {
        // original value dictated by code
        new ToggleAspectState<Toggle3Kind>(Toggle3Kind.Default,
          defaultText),
        // new value dictated by user with settings/commands
        new ToggleAspectState<Toggle3Kind>(isInverted
          ? Toggle3Kind.No
          : Toggle3Kind.Yes, m_yesText),
        new ToggleAspectState<Toggle3Kind>(isInverted
          ? Toggle3Kind.Yes
          : Toggle3Kind.No, m_noText)
      });

      SetSelected(m_selected);
    }

    /// <inheritdoc />
    protected override void SetDisabledState()
    {
      m_items.ReplaceAny(new[]
      {
        new ToggleAspectState<Toggle3Kind>(Toggle3Kind.Disabled,
          m_disabledText)
      });
      SetSelected(0);
    }

    /// <summary>
    /// Determines if the yes/no values are displayed inverted.
    /// </summary>
    /// <returns>
    /// True if inverted, false if not.
    /// </returns>
    protected virtual bool IsInverted() => false;

    /// <inheritdoc />
    public override void Read(IReader reader)
    {
      // Only a readable bool is applied; otherwise the current selection is left as it is.
      using (var prim = reader.ToPrimitive<bool>())
      {
        if (prim.TryRead(out bool value))
          Value = value;
      }
    }

    /// <inheritdoc />
    public override void Write(IWriter writer)
    {
      var value = Get();
      // Nothing is written for Default or Disabled, so reading it back leaves the default in
      // place.
      if (!value.HasValue)
        return;

      using (var prim = writer.ToPrimitive<bool>())
        prim.Write((bool)value);
    }

    #endregion
  }

  /// <summary>
  /// Provides a toggle state.
  /// </summary>
  /// <typeparam name="K">
  /// The type of toggle kind stored.
  /// </typeparam>
  public class ToggleAspectState<K> : Binder
    where K : struct
  {
    #region Properties

    /// <summary>
    /// Gets the kind of toggle represented.
    /// </summary>
    public K Kind
    {
      get => m_kind;
      protected set
      {
        // Equals is used because K is a generic struct, for which == is not defined.
        if (m_kind.Equals(value))
          return;

        m_kind = value;
        OnPropertyChanged(nameof(Kind));
      }
    }

    /// <summary>
    /// Gets the text associated with the state.
    /// </summary>
    public string Text
    {
      get => m_text;
      protected set
      {
        var text = value ?? string.Empty;
        if (m_text == text)
          return;

        m_text = text;
        OnPropertyChanged(nameof(Text));
      }
    }

    #endregion

    #region Data
    protected K m_kind;

    protected string m_text = string.Empty;
    #endregion

    #region Construction

    /// <summary>
    /// Initializes a new instance of the
    /// <see cref="ToggleAspectState{T}"/> class.
    /// </summary>
    /// <param name="kind">
    /// The kind of toggle state.
    /// </param>
    /// <param name="text">
    /// The text for the state.
    /// </param>
    public ToggleAspectState(K kind, string text)
    {
      Kind = kind;
      Text = text;
    }

    #endregion
  }
}
