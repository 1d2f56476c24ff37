using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Rhino.Runtime.Code.Editor.Models;

namespace Rhino.Runtime.Code.Editor.Aspects
{
  /// <summary>
  /// Holds a value that is only replaced when TryCheck accepts the input. Rejected input leaves the
  /// old value in place, and Status reports the message on top of the stack.
  /// </summary>
  public abstract class BaseSafeInput<T> : Aspect
  {
    protected T m_value;
    protected readonly Guid m_msgId = Guid.NewGuid();

    protected abstract T GetDefault();
    protected abstract bool TryCheck(T input, out T corrected);

    public MessageStack Messages { get; protected set; } = new MessageStack();
    public IMessageTipAspect Tip { get; protected set; }
    /// <summary>
    /// Only the top message counts. An empty stack or a non-error top message means Ok.
    /// </summary>
    public Result Status => Messages.TryPeek(out var msg)
      ? msg.IsError
        ? Result.Fail(msg.Text)
        : Result.Ok
      : Result.Ok;
    
    protected BaseSafeInput(IMessageTipAspect tip)
    {
      // GetDefault is abstract and is called here before any derived constructor has run, so
      // overrides must not rely on derived fields.
      m_value = GetDefault();
      Tip = tip;
      // Keeps the tip's message list in step with Messages whenever that property is raised.
      this.Bind(
        (MessageStack ms) => Tip.Messages = ms,
        this,
        nameof(Messages));
    }

    protected BaseSafeInput(T value, IMessageTipAspect tip)
    {
      m_value = value;
      Tip = tip;
      this.Bind(
        (MessageStack ms) => Tip.Messages = ms,
        this,
        nameof(Messages));
    }
    
    protected T GetValue()
    {
      var value = m_value;
      return value ?? GetDefault();
    }

    protected void SetValue(T value)
    {
      // A null input falls back to the default before it is checked.
      var input = value ?? GetDefault();
      if (TryCheck(input, out var corrected))
      {
        // The corrected value is stored, not the raw input, so TryCheck may normalise what the
        // caller gave.
        SetValueNoCheck(corrected);
      }

      // Raised even when the check fails, so a new error message becomes visible without any value
      // change.
      OnStatusChanged();
    }
    
    /// <summary>
    /// Bypasses TryCheck. ResetValue relies on this, and the default may itself be invalid.
    /// </summary>
    protected void SetValueNoCheck(T value)
    {
      m_value = value;
      OnValueChanged();
    }

    protected void ResetValue()
    {
      SetValueNoCheck(GetDefault());
    }

    protected virtual void OnStatusChanged()
    {
      OnPropertyChanged(nameof(Status));
    }
    
    protected virtual void OnValueChanged() { }
  }
  
  /// <summary>
  /// Represents a wrapped value object that helps programmatically ensure type-safed
  /// data in an application that is capable of observing changes.
  /// </summary>
  /// <typeparam name="T">The value type.</typeparam>
  public abstract class SafeInput<T>
    : BaseSafeInput<T>,
      ISafeInput<T>
  {
    #region constructors
    
    protected SafeInput(IMessageTipAspect tip)
      : base(tip)
    {
    }

    protected SafeInput(T value, IMessageTipAspect tip)
      : base(value, tip)
    {
    }

    #endregion
    
    /// <summary>
    /// The safe value.
    /// </summary>
    public T Value
    {
      get => GetValue();
      set => SetValue(value);
    }

    protected override void OnValueChanged()
    {
      OnPropertyChanged(nameof(Value));
    }
  }

  /// <summary>
  /// Represents a wrapped value object that helps programmatically ensure type-safed
  /// data in an application that is capable of observing changes, plus represents
  /// that value as a string.
  /// </summary>
  /// <typeparam name="T">The value type.</typeparam>
  public abstract class SafeInputStr<T>
    : BaseSafeInput<T>,
      ISafeInputStr<T>
  {
    #region constructors
    
    protected SafeInputStr(IMessageTipAspect tip)
      : base(tip)
    {
    } 

    protected SafeInputStr(T value, IMessageTipAspect tip)
      : base(value, tip)
    {
    }

    #endregion

    #region value
    
    protected abstract string GetValueStr(T value);
    public T Value
    {
      get => GetValue();
      set => SetValue(value);
    }
    
    #endregion
    
    #region value string
    /// <summary>
    /// Parses and validates text. On failure it must leave corrected unused, because the setter
    /// only stores it on success.
    /// </summary>
    protected abstract bool TryCheck(string inputStr, out T corrected);
    public string ValueStr
    {
      get
      {
        // note it is feasible for the default to be an erroneous value.
        var value = m_value ?? GetDefault();
        return GetValueStr(value);
      }
      set
      {
        // Null text is checked as the empty string.
        var input = value ?? string.Empty;
        if (TryCheck(input, out var corrected))
        {
          // Writes the field directly and does not call SetValueNoCheck, so OnValueChanged is
          // raised once here.
          m_value = corrected;
          OnValueChanged();
        }

        OnStatusChanged();
      }
    }
    #endregion
    
    protected override void OnValueChanged()
    {
      base.OnValueChanged();
      // Both the string and the typed views change together, so both are raised.
      OnPropertyChanged(nameof(ValueStr));
      OnPropertyChanged(nameof(Value));
    }
  }
}
