/*
 * Shows the plugins a file needs but lacks, looks each one up on the package server, and closes
 * with true to open the file or false to leave it closed. _missing, _rows and _offers are filled
 * in the same index order, and an _offers slot stays null until its lookup returns. After the
 * dialog is shown, OnShown runs the lookups one by one on the thread pool and publishes each
 * result to its row. Each result also goes through Revise, which keeps both install actions
 * disabled until every slot is filled. Choosing an install action runs InstallAll, which restores
 * the available packages in order and then closes. Closing sets _abandoned, which every async loop
 * and posted callback checks before it touches the UI.
 */
using System;
using System.Collections.Generic;
using Eto.Drawing;
using Eto.Forms;
using Grasshopper2.Extensions;
using OpenColor = Grasshopper2.Eto.Drawing.OpenColor;

namespace Grasshopper2.Framework
{
  /// <summary>
  /// Lists the plugins a file requires which are not installed, and offers to
  /// install them from the package server before the file is opened.
  /// </summary>
  sealed class MissingPluginDialog : Dialog<bool>
  {
    readonly PluginRequirement[] _missing;
    readonly MissingPluginRow[] _rows;
    readonly PackageOffer[] _offers;
    readonly Label _heading;
    readonly Label _shortfall;
    readonly Label _detail;
    readonly UI.ChoiceRegions _actions;
    readonly Scrollable _scroll;
    readonly StackLayout _stack;

    /// <summary>
    /// The bare file name for the heading, or "This file" when no path was given.
    /// </summary>
    readonly string _subject;
    /// <summary>
    /// Set when a restore starts and never cleared, because InstallAll ends by closing the dialog;
    /// while set, Escape is ignored and ShowDetail leaves the progress text alone.
    /// </summary>
    bool _busy;

    /// <summary>
    /// How far the frame recedes from the dialog. Kept deliberately faint so the
    /// rows remain the subject; see <see cref="ColourExtensionMethods.MoveTo"/>.
    /// </summary>
    const float RecessFactor = .07f;

    const string Waiting = "Querying package server…";

    public MissingPluginDialog(string file, PluginRequirement[] missing)
    {
      // A null list is treated as empty, so Settled is true at once, Obtainable is 0, and both
      // install actions end up disabled with the "None of the plugins" detail.
      _missing = missing ?? Array.Empty<PluginRequirement>();
      _offers = new PackageOffer[_missing.Length];

      Title = "Missing Plugins";
      Padding = new Padding(12);
      Resizable = true;
      MinimumSize = new Size(540, 380);
      Size = new Size(720, 460);

      // GetFileName drops the directory, so a path ending in "\models\bridge.gh" is shown as
      // "bridge.gh".
      _subject = string.IsNullOrWhiteSpace(file) ? "This file" : System.IO.Path.GetFileName(file);

      _heading = new Label { Font = SystemFonts.Bold(), Wrap = WrapMode.Word, UseMnemonic = false };
      _shortfall = new Label { Wrap = WrapMode.Word, UseMnemonic = false, Visible = false };

      var rows = new List<MissingPluginRow>(_missing.Length);
      _stack = new StackLayout { Spacing = 0, HorizontalContentAlignment = HorizontalAlignment.Stretch };
      for (int i = 0; i < _missing.Length; i++)
      {
        // Separators go only between rows, so n rows add n-1 extra stack items; this is why row i
        // is kept in _rows rather than found by its stack position.
        if (i > 0) _stack.Items.Add(new Panel { Height = 1, BackgroundColor = SystemColors.DisabledText });
        var row = new MissingPluginRow(_missing[i]);
        rows.Add(row);
        _stack.Items.Add(row);
      }
      _rows = [.. rows];

      var recessed = SystemColors.ControlBackground.MoveTo(SystemColors.ControlText, RecessFactor, true);
      // The stack and the scroll viewport get the same colour, so any area the stack does not
      // cover still matches it.
      _stack.BackgroundColor = recessed;

      _scroll = new Scrollable
      {
        Content = _stack,
        Border = BorderType.Line,
        ExpandContentWidth = true,
        BackgroundColor = recessed,
      };

      // The stack's width is pinned to the viewport whenever the viewport
      // changes size. The pin is queued rather than applied from within
      // SizeChanged itself.
      _scroll.SizeChanged += (_, _) => QueuePin();

      _actions = new UI.ChoiceRegions(CreateActions()) { CancelChoice = (int)MissingPluginChoice.Cancel };
      _actions.FocusedChanged += (_, _) => ShowDetail();
      _actions.Activated += OnActivated;

      _detail = new Label { Wrap = WrapMode.Word, UseMnemonic = false };

      // Room for four lines of detail, plus 2 pixels, plus 10 more; with a 16-pixel line height
      // that is ceil(64) + 12 = 76. The fixed height keeps the layout from changing size as the
      // detail text changes.
      var panel = new Panel
      {
        Content = _detail,
        Padding = new Padding(8, 6),
        Height = (int)Math.Ceiling(SystemFonts.Default().LineHeight * 4) + 2 + 10,
      };

      var layout = new StackLayout { Spacing = 8, HorizontalContentAlignment = HorizontalAlignment.Stretch };
      layout.Items.Add(_heading);
      layout.Items.Add(new StackLayoutItem(_scroll, expand: true));
      layout.Items.Add(_shortfall);
      layout.Items.Add(_actions);
      layout.Items.Add(panel);

      Content = layout;

      // The heading depends only on _missing, so it is set once and never revised.
      _heading.Text = Heading();

      // Before any lookup has returned, Revise leaves the install actions disabled with Waiting as
      // their detail, unless there are no requirements.
      Revise();
      ShowDetail();

      Shown += OnShown;
      Closed += (_, _) => _abandoned = true;

      KeyDown += (_, e) =>
      {
        // A running restore cannot be cut short from the keyboard.
        if (e.Key != Keys.Escape || _busy) return;
        e.Handled = true;
        Close(false);
      };
    }

    bool _abandoned;

    #region Construction

    /// <summary>
    /// Both install actions start disabled, and only Revise enables them. In sandbox mode Revise
    /// passes null for the permanent action, so it keeps the "Unavailable" text set here and is
    /// never enabled.
    /// </summary>
    UI.ChoiceRegion[] CreateActions()
    {
      var temporary = new UI.ChoiceRegion(
        (int)MissingPluginChoice.Temporary,
        " ",
        "Install Temporarily",
        OpenColor.Family.Lime)
      { Tag = "Recommended", Enabled = false };

      var permanent = new UI.ChoiceRegion(
        (int)MissingPluginChoice.Permanent,
        " ",
        "Install Permanently",
        OpenColor.Family.Yellow)
      { Enabled = false };

      if (Settings.SandBox)
      {
        permanent.Tag = "Unavailable";
        permanent.Detail = "Grasshopper is in sandbox mode, which does not make permanent changes to this installation.";
      }

      var open = new UI.ChoiceRegion(
        (int)MissingPluginChoice.Open,
        " ",
        "Open Without Installing",
        OpenColor.Family.Orange)
      {
        Detail = "Open the file without installing missing plugins. Unreadable objects will be converted into inactive placeholders.",
      };

      var cancel = new UI.ChoiceRegion(
        (int)MissingPluginChoice.Cancel,
        " ",
        "Don't Open",
        OpenColor.Family.Red)
      {
        Detail = "Do not open the file at all.",
      };

      return [temporary, permanent, open, cancel];
    }

    /// <summary>
    /// A linear search by choice value; CreateActions builds all four choices, so the throw is only
    /// reached if that list changes.
    /// </summary>
    UI.ChoiceRegion Action(MissingPluginChoice choice)
    {
      foreach (var a in _actions.Actions)
        if (a.Choice == (int)choice) return a;

      throw new InvalidOperationException($"No {choice} action was built.");
    }

    #endregion
    #region Input

    async void OnActivated(object? sender, UI.ChoiceEventArgs e)
    {
      switch ((MissingPluginChoice)e.Choice)
      {
        case MissingPluginChoice.Cancel:
          Close(false);
          break;

        case MissingPluginChoice.Open:
          Close(true);
          break;

        case MissingPluginChoice.Temporary:
        case MissingPluginChoice.Permanent:
          // fleeting is true only for Temporary; it picks both the install mode and the log
          // wording.
          await InstallAll(fleeting: e.Choice == (int)MissingPluginChoice.Temporary).ConfigureAwait(true);
          break;
      }
    }

    /// <summary>
    /// Restores run one at a time on the thread pool, and blocked offers are skipped. A failure is
    /// counted and logged but does not stop the loop, and the dialog closes with true either way.
    /// For example, with three offers where the second is blocked and the third fails, installed is
    /// 1, failed is 1, and the log reads "installed 1 of 3", since the total also counts blocked
    /// offers.
    /// </summary>
    async System.Threading.Tasks.Task InstallAll(bool fleeting)
    {
      _busy = true;
      _actions.Busy = true;

      int installed = 0, failed = 0;

      for (int i = 0; i < _offers.Length; i++)
      {
        // The dialog may close during an await; after that nothing more is fetched, logged or
        // closed.
        if (_abandoned) return;

        var offer = _offers[i];
        if (!offer.IsAvailable) continue;

        var name = _missing[i].Name;
        Say($"Fetching {name}…");

        // Progress<T> calls back through the context it captured here on the UI thread, and Post
        // also drops lines that arrive after the dialog has closed.
        var progress = new Progress<string>(line => Post(() => Say(line)));
        var report = await System.Threading.Tasks.Task.Run(
          () => PackageRestore.Restore(offer, fleeting, progress)).ConfigureAwait(true);

        if (report.Success) installed++;
        else
        {
          failed++;
          Diagnostics.Logger.Add(Diagnostics.Level.Warning, $"Package restore: {report}");
        }
      }

      if (_abandoned) return;

      if (failed > 0)
      {
        Say(failed == 1
          ? "One plugin could not be installed. Opening anyway; see the log for why."
          : $"{failed} plugins could not be installed. Opening anyway; see the log for why.");
      }

      Diagnostics.Logger.Add(Diagnostics.Level.Info,
        $"Missing plugin dialog installed {installed} of {_offers.Length} plugins " +
        (fleeting ? "temporarily." : "permanently."));

      Close(true);
    }

    #endregion
    #region Lifetime

    async void OnShown(object? sender, EventArgs e)
    {
      // Focus goes to Temporary even though it is still disabled; the fallback below moves focus
      // away from it once all lookups are done, if it stays disabled.
      QueuePin();
      _actions.Focus();
      _actions.FocusOn((int)MissingPluginChoice.Temporary);
      ShowDetail();

      // Sequential rather than concurrent; the rows settle in the order they are read.
      for (int i = 0; i < _missing.Length; i++)
      {
        if (_abandoned) return;

        PackageOffer offer;
        try
        {
          // An exception is turned into a blocked offer, so the slot is still filled, later rows
          // are still queried, and Settled can still become true.
          offer = await System.Threading.Tasks.Task.Run(() => PackageRestore.Offer(_missing[i]))
            .ConfigureAwait(true);
        }
        catch (Exception ex)
        {
          Diagnostics.Logger.Add(ex, $"{nameof(MissingPluginDialog)}.{nameof(OnShown)}");
          offer = PackageOffer.Blocked(_missing[i], "The package server could not be reached.", null);
        }

        // Checked again after the await, so a late answer is not written into a closed dialog.
        if (_abandoned) return;

        _offers[i] = offer;
        _rows[i].Publish(offer);
        Revise();
        ShowDetail();
        // The published row may have changed height, so the width pin is re-queued.
        QueuePin();
      }

      // When the focused action turns out to be unavailable, fall back to
      // opening the file without installing.
      if (_actions.Focused is { Enabled: false })
      {
        _actions.FocusOn((int)MissingPluginChoice.Open);
        ShowDetail();
      }
    }

    /// <summary>
    /// Reads IsAvailable on every slot, so it is called only once Settled is true.
    /// </summary>
    int Obtainable
    {
      get
      {
        int n = 0;
        foreach (var o in _offers)
          if (o.IsAvailable) n++;
        return n;
      }
    }

    /// <summary>
    /// True once every slot has an offer; an empty array counts as settled.
    /// </summary>
    bool Settled
    {
      get
      {
        foreach (var o in _offers)
          if (o is null) return false;
        return true;
      }
    }

    /// <summary>
    /// For example, two plugins with object counts 3 and 0 give "bridge.gh requires 2 plugins which
    /// are not installed." and, on a new line, "3 components cannot be read without them." With a
    /// total of zero, only the first sentence is returned.
    /// </summary>
    string Heading()
    {
      var plugins = _missing.Length == 1
        ? $"{_subject} requires a plugin which is not installed."
        : $"{_subject} requires {_missing.Length} plugins which are not installed.";

      int objects = 0;
      foreach (var r in _missing) objects += r.ObjectCount;
      if (objects == 0) return plugins;

      var pronoun = _missing.Length == 1 ? "it" : "them";
      var consequence = objects == 1
        ? $"One component cannot be read without {pronoun}."
        : $"{objects} components cannot be read without {pronoun}.";

      return plugins + Environment.NewLine + consequence;
    }

    void Revise()
    {
      Shortfall();

      var temporary = Action(MissingPluginChoice.Temporary);
      var permanent = Settings.SandBox ? null : Action(MissingPluginChoice.Permanent);

      if (!Settled)
      {
        temporary.Detail = Waiting;
        if (permanent is not null) permanent.Detail = Waiting;
        _actions.Invalidate();
        return;
      }

      // Both install actions share one rule: they are enabled only if at least one offer is
      // available.
      int obtainable = Obtainable;

      temporary.Enabled = obtainable > 0;
      temporary.Detail = Describe(fleeting: true, obtainable);

      if (permanent is not null)
      {
        permanent.Enabled = obtainable > 0;
        permanent.Detail = Describe(fleeting: false, obtainable);
      }

      _actions.Invalidate();
    }

    void Shortfall()
    {
      // The label is hidden first, so it stays hidden until all offers are known and at least one
      // is blocked. Blocked plugins A and C give "A, C cannot be automatically installed…".
      _shortfall.Visible = false;
      if (!Settled) return;

      var missing = new List<string>();
      for (int i = 0; i < _offers.Length; i++)
      {
        if (_offers[i].IsAvailable) continue;
        missing.Add(_missing[i].Name);
      }

      if (missing.Count == 0) return;

      _shortfall.Text = string.Join(", ", missing) + " cannot be automatically installed and will remain missing.";
      _shortfall.Visible = true;
    }

    string Describe(bool fleeting, int obtainable)
    {
      if (obtainable == 0) return "None of the plugins can be downloaded, there is nothing to install.";

      var sizes = new System.Text.StringBuilder();
      var subject = "This plugin";
      foreach (var o in _offers)
      {
        if (!o.IsAvailable) continue;
        // The subject becomes plural when a second available offer is appended, so one offer reads
        // "This plugin" and two or more read "These plugins".
        if (sizes.Length > 0) { sizes.Append(", "); subject = "These plugins"; }
        // Each package is listed with the version text that VersionFor gives for the chosen
        // install mode.
        sizes.Append(o.PackageName + " (" + o.VersionFor(fleeting) + ")");
      }

      return fleeting
        ? $"Download and install {sizes} for the duration of this Rhino session only. " + subject + " will be automatically uninstalled when Rhino quits."
        : $"Download and install {sizes} permanently. " + subject + " can be manually uninstalled at any time via the _PackageManager command.";
    }

    /// <summary>Shows the focused action's consequence, unless a restore is running.</summary>
    void ShowDetail()
    {
      if (_busy) return;
      Say(_actions.Focused?.Detail ?? string.Empty);
    }

    void Say(string text) => _detail.Text = text ?? string.Empty;

    /// <summary>
    /// Fits the rows to the viewport once the platform has a number to give.
    /// The pin is deferred off the layout pass that produced it.
    /// </summary>
    void QueuePin()
    {
      var app = Application.Instance;
      // Without an Application instance, the pin is applied at once instead of being queued.
      if (app is null) { PinRowsToViewport(); return; }
      app.AsyncInvoke(PinRowsToViewport);
    }

    void PinRowsToViewport()
    {
      // Before loading, or before layout has given the viewport a width, there is nothing to pin
      // to; a later SizeChanged or lookup queues the pin again.
      if (_abandoned || !_scroll.Loaded) return;

      int width = _scroll.VisibleRect.Width;
      if (width <= 0 || _stack.Width == width) return;

      _stack.Width = width;
    }

    /// <summary>
    /// Marshals onto the UI thread, unless the form has closed.
    /// </summary>
    void Post(Action action)
    {
      var app = Application.Instance;
      // On the UI thread, or with no Application instance, the action runs inline. Otherwise
      // Invoke runs it on the UI thread, and _abandoned is checked there at the moment it runs
      // rather than when it was posted.
      if (app is null || app.IsUIThread) { if (!_abandoned) action(); return; }
      app.Invoke(() => { if (!_abandoned) action(); });
    }

    #endregion
  }
}
