/*
 * Holds one IPear value in an entry grid and lets the user edit it as text, pick it with the type
 * assistant, or change its metadata. The constructor turns the pear into an EntryField whose text
 * is the pear's stored user text, a preset name or the assistant's formatting. Three assistants
 * are kept: a required fallback, an initial one found from the starting pear's type, and a current
 * one chosen by the last parse; `Assistant` uses the first that is not null. ParseItem tries null
 * text, then presets, then the current, initial and fallback assistants in that order. It updates
 * `_currentAssistant` as it goes, so the next edit tries the assistant that last matched first.
 */
using System;
using Grasshopper2.Data;
using Grasshopper2.Data.Meta;
using Grasshopper2.Parameters;
using Grasshopper2.Parsing;
using Grasshopper2.Types.Assistant;
using Grasshopper2.UI.ErrorFeedback;

namespace Grasshopper2.UI.EntryGrid
{
  internal sealed class DataEntry : GridEntry<bool, IPear>
  {
    #region state

    /// <summary>
    /// Always non-null; it is the last resort both in `Assistant` and in ParseItem.
    /// </summary>
    readonly ITypeAssistant _fallbackAssistant;
    /// <summary>
    /// Either null or a different instance from `_fallbackAssistant`, so ParseItem never runs the
    /// same assistant twice.
    /// </summary>
    readonly ITypeAssistant _initialAssistant;
    /// <summary>
    /// Set by ParseItem after a fallback parse yields a more specific type, and cleared whenever a
    /// parse fails with it or the text means null.
    /// </summary>
    ITypeAssistant _currentAssistant;  // The user can change this, after all
    internal bool IncludeUserText { get; private set; }

    #endregion


    #region (con/de)structors

    public DataEntry(ITypeAssistant assistant, IPresets presets, IPear pear) : base(null, PearToField(assistant, presets, pear))
    {
      this.Presets = presets;
      this.IncludeUserText = false;

      _fallbackAssistant = assistant ?? throw new ArgumentNullException(nameof(assistant));
      if (pear is not null)
      {
        _initialAssistant = Types.Assistant.TypeAssistantServer.FindByType(pear.Type);
      }
      if (ReferenceEquals(_initialAssistant, _fallbackAssistant))
      {
        _initialAssistant = null;  // So this sprout doesn't get forced to keep the buffer assistant
      }
    }

    /// <summary>
    /// The display text is worked out before the UserText metadata is stripped, so typed text still
    /// shows while the stored value no longer carries it. The field is only mutable when the
    /// assistant supports round-tripping, so assistants that cannot parse text give a read-only
    /// field.
    /// </summary>
    static EntryField<IPear> PearToField(ITypeAssistant assistant, IPresets presets, IPear pear)
    {
      string text = PearToText(assistant, presets, pear);

      bool roundTrip = assistant.ZupportsRoundTripping;
      pear = pear.WithoutTransientMetaData(TransientMetaData.UserText);

      return new EntryField<IPear>(roundTrip, DefaultPlaceholder, global::Eto.Forms.TextAlignment.Left, text, Result<IPear>.Succeed(pear, text));
    }

    const string DefaultPlaceholder = "null";  // What is displayed when there is no value

    /// <summary>
    /// Stored user text wins outright; otherwise the assistant's text is used unless a preset holds
    /// the same item, in which case the preset's name replaces it. For example, a preset named
    /// "Half" holding 0.5 shows "Half" for the value 0.5.
    /// </summary>
    static string PearToText(ITypeAssistant assistant, IPresets presets, IPear pear)
    {
      if (pear is not null && pear.Meta.HasUserText(out string userText)) return userText;

      string text = assistant.ToStringWithFallback(pear);
      if (presets is not null && presets.Count > 0)
      {
        text = presets.FindByValue(pear?.Item)?.Name ?? text;
      }
      return text;
    }

    #endregion


    #region properties

    public override bool HasPick => true;
    public override bool CanPick => this.Assistant.ZupportsPick;

    public override bool HasMeta => true;
    /// <summary>
    /// Matches the MetaData setter, which does nothing when there is no current value.
    /// </summary>
    public override bool CanEditMeta => this.ItemT?.CurrentState?.Value is not null;

    public ITypeAssistant Assistant => _currentAssistant
                                    ?? _initialAssistant
                                    ?? _fallbackAssistant;

    public IPresets Presets { get; }

    #endregion


    #region methods

    public override void RunPick()
    {
      var assistant = this.Assistant;

      if (assistant?.ZupportsPick is not true) return;

      if (assistant.Pick(this.ItemT?.CurrentState?.Value, out var pear))
      {
        string text = PearToText(this.Assistant, this.Presets, pear);
        // The pick is stored as a successful result, so it also becomes the field's last valid
        // state.
        this.ItemT?.UpdateState(
          text,
          Result<IPear>.Succeed(pear, text)
        );

        this.OnModified();
      }
    }

    public override MetaData MetaData
    {
      get => this.ItemT?.CurrentState?.Value?.Meta;
      set
      {
        var currentState = this.ItemT?.CurrentState;
        var currentValue = currentState?.Value;
        if (currentValue is null) return;

        // The typed text is kept as it is; only the current value's metadata is swapped.
        this.ItemT.UpdateState(
          this.ItemT.Text,
          currentState.WithValue(currentValue.WithMeta(value))
        );
      }
    }

    /// <summary>
    /// Looks the preset up by its name and returns the preset's value, not its name.
    /// </summary>
    bool ParsePreset(string text, out object instance)
    {
      var preset = this.Presets?[text];
      if (preset is not null)
      {
        instance = preset.Value;
        return true;
      }
      else
      {
        instance = null;
        return false;
      }
    }

    /// <summary>
    /// The bool name part of this entry never parses from text; it always fails with empty message
    /// and text.
    /// </summary>
    protected override Result<bool> ParseName(string text)
    {
      return Result<bool>.Fail(string.Empty, string.Empty);
    }

    protected override Result<IPear> ParseItem(string text)
    {
      // Reset on every parse and set again only when an assistant parse succeeds; null and preset
      // results leave it false.
      this.IncludeUserText = false;

      var current = this.ItemT.LastValidState?.Value;
      // Metadata of the last valid value, minus its reference id, is carried onto every newly
      // parsed value.
      var metaWithoutId = current?.Meta.WithoutReferenceId(retainUnderAlternate: true);

      // Gives the same failure shape for a missing or non-round-tripping assistant, and passes the
      // previous item as a guide so the assistant can parse relative to it.
      Result<IPear> ParseViaAssistant(ITypeAssistant assistant)
      {
        if (assistant is null)
        {
          return Result<IPear>.Fail("No assistant available for parsing.", text);
        }

        if (assistant.ZupportsRoundTripping is false)
        {
          return Result<IPear>.Fail("Type assistant not set up for parsing text.", text);
        }

        IPear guide = null;
        if (current?.Item is not null)
        {
          guide = Garden.IPear(current.Item, metaWithoutId);
        }

        var result = assistant.Parse(null, text, guide);
        if (result.Success)
        {
          this.IncludeUserText = true;
          return result.WithValue(Garden.IPear(result.Value, metaWithoutId));
        }
        else
        {
          // Re-wraps the failure with the original text and the error span the assistant reported.
          return Result<IPear>.Fail(result.Error, text, result.Start, result.After);
        }
      }

      // When the text is empty, it's a request to convert stored data into null (so the displayed text should be "null")
      if (string.IsNullOrEmpty(text) || Interpret.Null(Fragments.Create(text)).Success)
      {
        // Dropping the current assistant makes the next parse start again from the initial one.
        _currentAssistant = null;
        return Result<IPear>.Succeed(null, text);
      }

      // Try parsing the preset first
      if (this.ParsePreset(text, out var instance))
      {
        // A preset name beats any assistant, even one that could also read the text.
        return Result<IPear>.Succeed(Garden.IPear(instance, metaWithoutId), text);
      }

      // Try `CurrentAssistant`
      var parseResult = ParseViaAssistant(_currentAssistant);
      if (parseResult.Success)
      {
        return parseResult;
      }
      // The current assistant could not read this text, so it stops taking priority.
      _currentAssistant = null;

      // Try `InitialAssistant`
      var parseInitialResult = ParseViaAssistant(_initialAssistant);
      if (parseInitialResult.Success)
      {
        return parseInitialResult;
      }

      // Try `FallbackAssistant`
      var parseFallbackResult = ParseViaAssistant(_fallbackAssistant);
      if (parseFallbackResult.Success)
      {
        // Only a non-string value picks a new current assistant. A value of type X makes the
        // assistant registered for X current, unless that is the fallback or initial assistant,
        // which are tried anyway.
        if (parseFallbackResult.Value is null)
        {
          _currentAssistant = null;  // `GenericAssistant` doesn't help here
        }
        else if (parseFallbackResult.Value.Item is string)
        {
          _currentAssistant = null;  // `GenericAssistant` handles `string`
        }
        else
        {
          // Search for a more specific assistant based on the parsed value
          _currentAssistant = TypeAssistantServer.FindByType(parseFallbackResult.Value.Type);

          if (ReferenceEquals(_currentAssistant, _fallbackAssistant) || ReferenceEquals(_currentAssistant, _initialAssistant))
          {
            _currentAssistant = null;
          }
        }
        return parseFallbackResult;
      }

      // When all assistants fail, the reported error comes from the initial assistant if there is
      // one, else from the fallback; the current assistant's error is discarded.
      return _initialAssistant is not null ? parseInitialResult : parseFallbackResult;
    }

    #endregion
  }
}
