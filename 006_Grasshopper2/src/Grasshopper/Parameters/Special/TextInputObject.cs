/*
 * Holds a block of text as the persistent data of a string parameter, and rebuilds that data
 * whenever the text or either of two flags changes. With multi-entry on, the text is split into
 * one item per line; otherwise it stays a single item. With unescaping on, each item is decoded by
 * C#-style escape rules before it is stored. The input panel offers two push buttons that record
 * an undo action, set their flag and start a new solution. Reading and writing persist both flags
 * and the text under fixed keys.
 */
using System;
using Grasshopper.Data;
using Grasshopper.Doc;
using Grasshopper.Extensions;
using Grasshopper.Graphics;
using Grasshopper.Parameters.Domains;
using Grasshopper.Parameters.Hints;
using Grasshopper.Serialization;
using Grasshopper.Types;
using Grasshopper.Types.Domains;
using Grasshopper.UI;
using Grasshopper.UI.Artisan;
using Grasshopper.UI.Canvas;
using Grasshopper.UI.Inactive;
using Grasshopper.UI.InputPanel;
using Grasshopper.UI.Localization;
using Grasshopper.UI.Primitives;
using Grasshopper.UI.Skinning;
using Grasshopper.UI.Toolbar;
using Grasshopper.Undo;
using Grasshopper.Undo.Actions;
using GrasshopperIO;
using Icon = Grasshopper.UI.Icon;
using Point = Eto.Drawing.Point;

namespace Grasshopper.Parameters.Special
{
  [IoId("00000000-c565-42c0-a45a-1d697b475f74")]
  public sealed class TextInputObject : Parameter<string>, ISolutionPriority
  {
    #region Fields 
    private string[] _values;
    private string _contents;
    private bool _multi;
    private bool _unescape;
    #endregion

    #region Constructor

    public TextInputObject()
      : this("txt", "Your text here…")
    {
    }

    public TextInputObject(string userName, string content)
      : base(new Nomen("Text Input", "An input object for textual values.", "Params", "Input", 0, Rank.Important), Access.Item)
    {
      // The flags and text are written to the fields, not through the property setters, so the
      // persistent data is built only once, by the call below.
      UserName = userName;
      _multi = true;
      _unescape = false;
      _contents = content ?? string.Empty;
      UpdatePersistentData();
    }

    protected override IAttributes CreateAttributes()
    {
      return new TextInputAttributes(this);
    }

    public override void AppendToInputPanel(InputPanel panel)
    {
      AppendUserNameInput(panel);

      using (panel.BeginCategory("Text"))
      {
        var multiToolbarButtonName = new Nomen(string.Empty, string.Empty, "Multi", "Multi");
        var multiToolbarSpacer0 = new Spacer(multiToolbarButtonName, 0, 0);
        var multiEntryButton = new PushOption(Icon.StandardIcons.PreviewIcon(), multiToolbarButtonName
            .WithName("MultiEntry")
            .WithInfo("When enabled, each line becomes a separate data entry."),
          MultiEntry, state =>
          {
            // When the button reports the state the object already has, no undo record is added
            // and no solution is started.
            if (MultiEntry == state) return;
            // The undo action is built and recorded before the assignment, while MultiEntry still
            // holds the old state.
            Document?.Undo.Do(("Toggle", "MultiEntry"), new PropertyAction(this, nameof(MultiEntry), Effects.ExpireSolution));
            MultiEntry = state;
            Document?.Solution.Start();
          });
        var multiToolbarSpacer1 = new Spacer(multiToolbarButtonName, 0, 0);

        var multiToolbarSpacer2 = new Spacer(Nomen.Empty, 10, 10);

        var escapingToolbarButtonName = new Nomen(string.Empty, string.Empty, "Escaping", "Escaping");
        var escapingToolbarSpacer0 = new Spacer(escapingToolbarButtonName, 0, 0);
        var escapingButton = new PushOption(Icon.StandardIcons.PreviewIcon(), escapingToolbarButtonName
            .WithName("Escaping")
            .WithInfo("When enabled, certain special characters preceded by a '\\' are handled using C-style escaping rules."),
          UnEscape, state =>
          {
            if (UnEscape == state) return;
            // This mirrors the MultiEntry handler: undo first, then the flag change, then a new
            // solution.
            Document?.Undo.Do(("Toggle", "Escape"), new PropertyAction(this, nameof(UnEscape), Effects.ExpireSolution));
            UnEscape = state;
            Document?.Solution.Start();
          });
        var escapingToolbarSpacer1 = new Spacer(escapingToolbarButtonName, 0, 0);

        multiEntryButton.SetSizeLimits(50, 1000);
        escapingButton.SetSizeLimits(50, 1000);

        // The spacers sharing a button's Nomen flank that button, and the 10-wide empty spacer
        // separates the two groups.
        panel.AddBar(true, multiToolbarSpacer0, multiEntryButton, multiToolbarSpacer1, multiToolbarSpacer2, escapingToolbarSpacer0, escapingButton, escapingToolbarSpacer1);
      }
    }
    #endregion

    #region Methods 

    private void UpdatePersistentData()
    {
      // Values captures these strings before the unescape step, so with escaping on it still holds
      // the raw text of each entry.
      var source = MultiEntry ? Contents.SplitLines() : new[] { Contents };
      _values = source;
      if (UnEscape) source = source.Convert(s => s.DecodeCSharpEscaping());

      // Without a document the parameter is expired at once; inside one, the expiry is handed to
      // the solution's delayed expire.
      PersistentData = Garden.TreeFromList(source);
      if (Document is null) Expire();
      else Document.Solution.DelayedExpire(this);
    }

    #endregion

    #region Properties 

    /// <summary>
    /// Every constructor rebuilds _values, so the empty fallback only matters if this is read
    /// before that happens.
    /// </summary>
    public string[] Values => _values ?? new string[0];

    public string Contents
    {
      get => _contents ?? string.Empty;
      set
      {
        // The reference check and the ordinal check both return early on identical text, so the
        // data is not rebuilt and nothing expires.
        if (ReferenceEquals(value, _contents)) return;
        if (string.Equals(value, _contents, StringComparison.Ordinal)) return;
        _contents = value;
        UpdatePersistentData();
      }
    }

    public bool MultiEntry
    {
      get => _multi;
      internal set
      {
        if (value == _multi) return;
        _multi = value;
        UpdatePersistentData();
      }
    }

    public bool UnEscape
    {
      get => _unescape;
      internal set
      {
        if (_unescape == value) return;
        _unescape = value;
        UpdatePersistentData();
      }
    }

    #endregion

    #region Reading and Writing 

    /// <summary>
    /// A stored null text is read through the Contents getter as an empty string when the data is
    /// rebuilt.
    /// </summary>
    public TextInputObject(IReader reader)
      : base(reader)
    {
      _multi = reader.Boolean("MultiEntry");
      _unescape = reader.Boolean("UnEscape");
      _contents = reader.String("Contents");
      UpdatePersistentData();
    }

    /// <summary>
    /// The key names here must match the ones read in the reader constructor.
    /// </summary>
    public override void Store(IWriter writer)
    {
      base.Store(writer);
      writer.Boolean("MultiEntry", MultiEntry);
      writer.Boolean("UnEscape", UnEscape);
      writer.String("Contents", Contents);
    }

    #endregion
  }
}
