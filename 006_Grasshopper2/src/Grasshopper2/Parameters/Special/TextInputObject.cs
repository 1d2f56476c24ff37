/*
 * Holds user-edited text and turns it into persistent string data for the solution. Changes to
 * Contents, OneEntryPerLine and Escaping all go through UpdatePersistentData. That method splits
 * the text into lines or keeps it as one block, keeps those raw strings, optionally decodes escape
 * sequences, and builds the persistent data tree. It then expires the object or asks the
 * document's solution for a delayed expire. The input panel toggles record an undo PropertyAction
 * before changing a property and then start a new solution. The reader constructor restores
 * settings before rebuilding the data, and Store writes them back under the keys that constructor
 * checks.
 */
using Grasshopper2.Data;
using Grasshopper2.Doc;
using Grasshopper2.Extensions;
using Grasshopper2.UI;
using Grasshopper2.UI.Icon;
using Grasshopper2.UI.InputPanel;
using Grasshopper2.UI.Toolbar;
using Grasshopper2.Undo;
using GrasshopperIO;
using System;
using Eto.Drawing;
using Grasshopper2.Eto.Drawing;
using Grasshopper2.Undo.Actions;

namespace Grasshopper2.Parameters.Special
{
  [IoId("00000000-c565-42c0-a45a-1d697b475f74")]
  [Author("ObleDor")]
  public sealed class TextInputObject : Parameter<string>, ISolutionPriority
  {
    /// <summary>
    /// Split strings before any escape decoding; Values exposes them, so they show the text as
    /// typed even when escaping is on.
    /// </summary>
    private string[] _values;
    /// <summary>
    /// Raw text exactly as entered; may be null, which the Contents getter reports as empty.
    /// </summary>
    private string _contents;
    private bool _oneEntryPerLine;
    /// <summary>
    /// A flag combination; each set flag enables one kind of decoding in UpdatePersistentData.
    /// </summary>
    private TextInputEscaping _escaping;

    /// <summary>
    /// Default object named "txt" with placeholder text, going through the two-argument
    /// constructor.
    /// </summary>
    public TextInputObject()
      : this("txt", "Your text here…")
    {
    }

    public TextInputObject(string userName, string content)
      : base(new Nomen("Text Input", "An input object for textual values.", "Params", "Input", 30, Rank.Important, null), Access.Item)
    {
      // Fields are set directly rather than through their setters, so persistent data is built
      // once, after all settings are in place.
      this.UserName = userName;
      _oneEntryPerLine = true;
      _escaping = TextInputEscaping.None;

      // Null content becomes empty, so splitting never receives null.
      _contents = content ?? string.Empty;
      UpdatePersistentData();
    }

    protected override IAttributes CreateAttributes()
    {
      return new TextInputAttributes(this);
    }

    /// <summary>
    /// Sections appear in this order: user name, line handling, then escaping.
    /// </summary>
    public override void AppendToInputPanel(InputPanel panel)
    {
      AppendUserNameInput(panel);
      AppendLineHandling(panel);
      AppendEscaping(panel);
    }

    /// <summary>
    /// Appends line handling controls
    /// </summary>
    private void AppendLineHandling(InputPanel panel)
    {
      using (panel.BeginCategory("Text"))
      {
        var lineSelectionBar = new Bar
        {
          ElementHeight = 48
        };
        lineSelectionBar.Style = lineSelectionBar.Style.WithCategories();

        var perLineIcon = AbstractIcon.FromName("TextInputPerLine");
        var unifiedIcon = AbstractIcon.FromName("TextInputUnified");

        // The callback acts only when this toggle turns on; switching modes is done by pressing
        // the other toggle of the pair.
        lineSelectionBar.AddRadioToggle(perLineIcon,
          "Line Handling.Lines.One Value Per Line//Each line becomes its own value.",
          OneEntryPerLine,
          arg =>
          {
            if (arg)
            {
              // Already in per-line mode: no undo record and no new solution.
              if (OneEntryPerLine)
              {
                return;
              }
              // The action is created while OneEntryPerLine still holds its old value; the
              // assignment comes after.
              Document?.Undo.Do(("Toggle", "Multi Entry"),
                new PropertyAction(this, nameof(OneEntryPerLine),
                  Effects.ExpireSolution, true)
              );
              // The setter rebuilds persistent data; Start then runs a solution with the new
              // values.
              OneEntryPerLine = true;
              Document?.Solution.Start();
            }
          }).OnColour = OpenColor.Cyan2;

        lineSelectionBar.AddRadioToggle(unifiedIcon,
          "Line Handling.Lines.Unified Text Block//All lines remain together as a single text block.",
          !OneEntryPerLine,
          arg =>
          {
            if (arg)
            {
              // Already unified: nothing to record or recompute.
              if (!OneEntryPerLine)
              {
                return;
              }
              Document?.Undo.Do(("Toggle", "Multi Entry"),
                new PropertyAction(this, nameof(OneEntryPerLine),
                  Effects.ExpireSolution, true)
              );
              // Going to a single block makes UpdatePersistentData wrap the whole text in a
              // one-element array.
              OneEntryPerLine = false;
              Document?.Solution.Start();
            }
          }).OnColour = OpenColor.Yellow3;
        panel.Add(new BarControl(lineSelectionBar));
      }
    }

    private void AppendEscaping(InputPanel panel)
    {
      using (panel.BeginCategory("Text"))
      {
        var escapeArrow = AbstractIcon.FromName("EscapeArrows");
        var escapePilcrow = AbstractIcon.FromName("EscapePilcrows");
        var escapeEllipsis = AbstractIcon.FromName("EscapeEllipses");
        var slashTabs = AbstractIcon.FromName("SlashTabs");
        var slashBreaks = AbstractIcon.FromName("SlashBreaks");
        var codePoints = AbstractIcon.FromName("CodePoints");

        var escapeBar = new Bar();
        escapeBar.Style = escapeBar.Style.WithCategories();

        // Each escaping toggle sets or clears only its own flag and keeps the others. For example,
        // with Arrows|CodePoints set, turning arrows off leaves CodePoints.
        escapeBar.AddRadioToggle(escapeArrow,
          "Escaping.Escaping1.Escape Arrows//Replace hypens and larger/smaller than operators with proper arrow symbols.",
          Escaping.HasFlag(TextInputEscaping.Arrows),
          arg =>
          {
            var value = Escaping;
            if (arg)
            {
              value |= TextInputEscaping.Arrows;
            }
            else
            {
              value &= ~TextInputEscaping.Arrows;
            }
            // An unchanged flag set adds no undo entry and starts no solution.
            if (value != Escaping)
            {
              Document?.Undo.Do(("Toggle", "Arrow Escaping"),
                new PropertyAction(this, nameof(Escaping),
                  Effects.ExpireSolution, true)
              );
              Escaping = value;
              Document?.Solution.Start();
            }
          }).OnColour = OpenColor.Yellow9;

        escapeBar.AddRadioToggle(escapePilcrow,
          "Escaping.Escaping2.Escape Pilcrows//Replace pilcrow characters with OS-specific line breaks.",
          Escaping.HasFlag(TextInputEscaping.Pilcrows),
          arg =>
          {
            var value = Escaping;
            if (arg)
            {
              value |= TextInputEscaping.Pilcrows;
            }
            else
            {
              value &= ~TextInputEscaping.Pilcrows;
            }
            if (value != Escaping)
            {
              Document?.Undo.Do(("Toggle", "Pilcrow Escaping"),
                new PropertyAction(this, nameof(Escaping),
                  Effects.ExpireSolution, true)
              );
              Escaping = value;
              Document?.Solution.Start();
            }
          }).OnColour = OpenColor.Yellow8;

        escapeBar.AddRadioToggle(escapeEllipsis,
          "Escaping.Escaping3.Escape Ellipses//Replace triple consecutive dots with ellipses.",
          Escaping.HasFlag(TextInputEscaping.Ellipses),
          arg =>
          {
            var value = Escaping;
            if (arg)
            {
              value |= TextInputEscaping.Ellipses;
            }
            else
            {
              value &= ~TextInputEscaping.Ellipses;
            }
            if (value != Escaping)
            {
              Document?.Undo.Do(("Toggle", "Ellipses Escaping"),
                new PropertyAction(this, nameof(Escaping),
                  Effects.ExpireSolution, true)
              );
              Escaping = value;
              Document?.Solution.Start();
            }
          }).OnColour = OpenColor.Yellow7;

        escapeBar.AddRadioToggle(slashTabs,
          "Escaping.Escaping4.Escape Tabs//Replace backslash+t pairs with tabs.",
          Escaping.HasFlag(TextInputEscaping.SlashTabs),
          arg =>
          {
            var value = Escaping;
            if (arg)
            {
              value |= TextInputEscaping.SlashTabs;
            }
            else
            {
              value &= ~TextInputEscaping.SlashTabs;
            }
            if (value != Escaping)
            {
              Document?.Undo.Do(("Toggle", "Tab Escaping"),
                new PropertyAction(this, nameof(Escaping),
                  Effects.ExpireSolution, true)
              );
              Escaping = value;
              Document?.Solution.Start();
            }
          }).OnColour = OpenColor.Lime7;

        escapeBar.AddRadioToggle(slashBreaks,
          "Escaping.Escaping5.Escape Breaks//Replace backslash+n and backslash+r pairs with line breaks.",
          Escaping.HasFlag(TextInputEscaping.SlashBreaks),
          arg =>
          {
            var value = Escaping;
            if (arg)
            {
              value |= TextInputEscaping.SlashBreaks;
            }
            else
            {
              value &= ~TextInputEscaping.SlashBreaks;
            }
            if (value != Escaping)
            {
              Document?.Undo.Do(("Toggle", "Break Escaping"),
                new PropertyAction(this, nameof(Escaping),
                  Effects.ExpireSolution, true)
              );
              Escaping = value;
              Document?.Solution.Start();
            }
          }).OnColour = OpenColor.Lime6;

        escapeBar.AddRadioToggle(codePoints,
          "Escaping.Escaping6.Escape Codepoints//Replace backslash+u+XXXX runs with unicode characters.",
          Escaping.HasFlag(TextInputEscaping.CodePoints),
          arg =>
          {
            var value = Escaping;
            if (arg)
            {
              value |= TextInputEscaping.CodePoints;
            }
            else
            {
              value &= ~TextInputEscaping.CodePoints;
            }
            if (value != Escaping)
            {
              Document?.Undo.Do(("Toggle", "Codepoint Escaping"),
                new PropertyAction(this, nameof(Escaping),
                  Effects.ExpireSolution, true)
              );
              Escaping = value;
              Document?.Solution.Start();
            }
          }).OnColour = OpenColor.Lime5;

        panel.Add(new BarControl(escapeBar));
      }
    }

    /// <summary>
    /// Only read and written by the reader constructor and Store here; it is not part of the data.
    /// </summary>
    internal float VerticalScroll { get; set; }

    private void UpdatePersistentData()
    {
      // Rebuilds _values and PersistentData from Contents, OneEntryPerLine and Escaping, then
      // schedules expiry.
      string[] values;
      if (OneEntryPerLine)
      {
        // Each line of the text becomes its own value.
        values = Contents.SplitLines();
      }
      else
      {
        // The whole text, line breaks included, becomes one value.
        values = new[] { Contents };
      }

      // Stored before decoding, so _values keeps the undecoded strings.
      _values = values;
      // With no flags set, decoding is skipped and the persistent values equal _values.
      if (Escaping != TextInputEscaping.None)
      {
        // Each flag is passed as its own boolean; with only SlashTabs set, every argument is false
        // except the fourth.
        values = values.Convert(s => s.DecodeEscapedCharacters(
          Escaping.HasFlag(TextInputEscaping.Arrows),
          Escaping.HasFlag(TextInputEscaping.Ellipses),
          Escaping.HasFlag(TextInputEscaping.Pilcrows),
          Escaping.HasFlag(TextInputEscaping.SlashTabs),
          Escaping.HasFlag(TextInputEscaping.SlashBreaks),
          Escaping.HasFlag(TextInputEscaping.CodePoints)));
      }
      
      // The data tree is built from the decoded strings, one entry per value.
      PersistentData = Garden.TreeFromList(values);
      // Without a document there is no solution to schedule, so the object expires right away.
      if (Document is null)
      {
        Expire();
        return;
      }
      // Inside a document, expiry goes through the solution rather than happening immediately.
      Document.Solution.DelayedExpire(this);
    }

    public string[] Values
    {
      // Never returns null; before the first rebuild it gives an empty array.
      get { return _values ?? new string[0]; }
    }

    public string Contents
    {
      get { return _contents ?? string.Empty; }
      set
      {
        // Identical reference: nothing to do.
        if (ReferenceEquals(value, _contents))
          return;
        // Ordinal comparison, so text that differs only in case or culture still triggers a
        // rebuild. A null value passes both checks unless _contents is already null, and then
        // reads back as empty.
        if (string.Equals(value, _contents, StringComparison.Ordinal))
          return;

        _contents = value;
        UpdatePersistentData();
      }
    }

    /// <summary>
    /// Chooses between one value per line and a single value holding the whole text.
    /// </summary>
    public bool OneEntryPerLine
    {
      get { return _oneEntryPerLine; }
      // Only code in the same assembly can change this; setting the current value does nothing.
      internal set
      {
        if (value == _oneEntryPerLine)
          return;

        _oneEntryPerLine = value;
        UpdatePersistentData();
      }
    }

    public TextInputEscaping Escaping
    {
      get { return _escaping; }
      set
      {
        // Persistent data is rebuilt only when the flag set actually changes.
        if (_escaping != value)
        {
          _escaping = value;
          UpdatePersistentData();
        }
      }
    }

    public TextInputObject(IReader reader)
      : base(reader)
    {
      // MultiEntry is checked before OneEntryPerLine; if neither key exists, one entry per line is
      // the default.
      if (reader.HasItem("MultiEntry"))
      {
        _oneEntryPerLine = reader.Boolean("MultiEntry");
      }
      else if (reader.HasItem("OneEntryPerLine"))
      {
        _oneEntryPerLine = reader.Boolean("OneEntryPerLine");
      }
      else
      {
        _oneEntryPerLine = true;
      }

      // A boolean UnEscape maps true to SlashTabs|SlashBreaks|CodePoints and false to None. These
      // assignments go through the setter, which may rebuild data while _contents is still null
      // and Contents reads empty.
      if (reader.HasItem("UnEscape"))
      {
        if (reader.Boolean("UnEscape"))
          Escaping = TextInputEscaping.SlashTabs | TextInputEscaping.SlashBreaks | TextInputEscaping.CodePoints;
        else
          Escaping = TextInputEscaping.None;
      }
      else if (reader.HasItem("Escaping"))
      {
        // The stored integer is cast straight to the flags type.
        Escaping = (TextInputEscaping)reader.Integer32("Escaping");
      }
      else
      {
        Escaping = TextInputEscaping.None;
      }
      
      // Assigned to the field, bypassing the setter; the rebuild happens at the end of the
      // constructor.
      _contents = reader.String("Contents");

      // Zero unless the reader holds a VerticalScroll item.
      VerticalScroll = 0;
      if (reader.HasItem("VerticalScroll"))
        VerticalScroll = reader.Number32("VerticalScroll");

      // Builds _values and PersistentData from the restored text and settings.
      UpdatePersistentData();
    }

    /// <summary>
    /// Writes OneEntryPerLine and Escaping but never MultiEntry or UnEscape, so reading this output
    /// back uses the OneEntryPerLine and Escaping branches.
    /// </summary>
    public override void Store(IWriter writer)
    {
      base.Store(writer);

      writer.Number32("VerticalScroll", VerticalScroll);
      writer.Boolean("OneEntryPerLine", OneEntryPerLine);
      // The flags are written as their integer value, which the reader constructor casts back.
      writer.Integer32("Escaping", (int)Escaping);
      
      writer.String("Contents", Contents);
    }
  }
}
