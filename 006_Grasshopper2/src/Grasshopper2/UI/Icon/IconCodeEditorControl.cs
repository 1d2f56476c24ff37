/*
 * An icon code editor in which every edit to the source text starts a background compile.
 * Successful results are shown in a preview, a property list and a named-state slider list, and
 * compiler errors and warnings appear in a feedback log. A shared counter marks each edit. Results
 * from an older edit are discarded both on the worker thread and again after being marshalled to
 * the UI thread, so only the latest text's results appear. Changes in the property or state panels
 * only invalidate the preview, since they modify the icon object that the preview already holds.
 */
using Eto.Forms;
using Grasshopper2.Eto.Drawing;
using Grasshopper2.Expressions;
using Grasshopper2.UI.Icon.Vector;
using Rhino.UI;
using System;
using System.Threading;
using SystemColors = Eto.Drawing.SystemColors;
using FontStyle = Eto.Drawing.FontStyle;

namespace Grasshopper2.UI.Icon
{
  public sealed class IconCodeEditorControl : StackLayout 
  {
    private readonly Button _save;
    private readonly TextArea _code;
    private readonly FeedbackArea _feedback;
    private readonly IconVectorPreviewControl _preview;
    private readonly IconStateSliderControl _namedStates;
    private readonly InstancePropertyListControl _properties;
    private IIcon _icon;
    /// <summary>
    /// Incremented on every text change. Each compile captures its value, and every result handler
    /// compares against the current value to discard stale work.
    /// </summary>
    private int _codeCounter = 0;

    public IconCodeEditorControl()
    {
      _code = new TextArea { Font = StandardFonts.Mono(FontSize.Large) };
      _code.TextChanged += CodeChanged;
      _feedback = new FeedbackArea { Font = StandardFonts.Mono(), Height = 50 };
      _save = new Button
      {
        Text = "Save As…",
        ToolTip = "Export this icon to a variety of formats."
      };
      _save.Click += SaveAsClicked;

      _preview = new IconVectorPreviewControl(false)
      {
        Height = 300,
        Border = new Flex.ControlBorder(1, SystemColors.ControlText),
        BackgroundColor = SystemColors.Control
      };
      _properties = new InstancePropertyListControl("Properties") { Height = 50 };
      _properties.PropertyChanged += (sender, e) =>
      {
        _preview.Invalidate();
      };
      _namedStates = new IconStateSliderControl("Named States") { Height = 50 };
      _namedStates.PropertyChanged += (sender, e) =>
      {
        _preview.Invalidate();
      };

      // Left column: the code area takes all spare height, and the feedback log below keeps its
      // fixed height.
      var code = new StackLayout { HorizontalContentAlignment = HorizontalAlignment.Stretch, VerticalContentAlignment = VerticalAlignment.Center, BackgroundColor = SystemColors.Control };
      code.Orientation = Orientation.Vertical;
      code.Spacing = 1;
      code.Padding = 0;
      code.Items.Add(new StackLayoutItem(_code, HorizontalAlignment.Stretch, true));
      code.Items.Add(new StackLayoutItem(_feedback, HorizontalAlignment.Stretch, false));

      // Right column, fixed at 300 wide: preview, save button, property list and state sliders,
      // stacked top to bottom.
      var instances = new StackLayout { HorizontalContentAlignment = HorizontalAlignment.Stretch, VerticalContentAlignment = VerticalAlignment.Center, BackgroundColor = SystemColors.Control };
      instances.Orientation = Orientation.Vertical;
      instances.Spacing = 10;
      instances.Padding = 0;
      instances.Width = 300;
      instances.Items.Add(_preview);
      instances.Items.Add(_save);
      instances.Items.Add(_properties);
      instances.Items.Add(_namedStates);

      HorizontalContentAlignment = HorizontalAlignment.Stretch;
      VerticalContentAlignment = VerticalAlignment.Center;
      BackgroundColor = SystemColors.Control;
      Orientation = Orientation.Horizontal;
      Spacing = 5;
      Padding = 5;
      Items.Add(new StackLayoutItem(code, VerticalAlignment.Stretch, true));
      Items.Add(new StackLayoutItem(instances, VerticalAlignment.Stretch, false));
    }

    /// <summary>
    /// Opens the editor in a modeless 800×800 form owned by the Rhino main window unless another
    /// owner is given, and returns the control so callers can set Code.
    /// </summary>
    public static IconCodeEditorControl ShowForm(Window owner = null)
    {
      owner ??= RhinoEtoApp.MainWindow;
      var control = new IconCodeEditorControl();

      Form form = new Form();
      form.Width = 800;
      form.Height = 800;
      form.Owner = owner;
      form.Content = control;
      form.ShowInTaskbar = false;
      form.Show();

      return control;
    }

    public string Code
    {
      get => _code.Text;
      set
      {
        // A null value is stored as empty text. Setting Code raises TextChanged, which starts a
        // compile just like typing does.
        if (value == null)
        {
          value = string.Empty;
        }

        _code.Text = value;
      }
    }

    /// <summary>
    /// The text and the counter are captured on the UI thread, so the worker compiles a fixed
    /// snapshot. If two edits arrive quickly, both threads run, but the first one's results fail
    /// the counter check once the counter has moved on.
    /// </summary>
    private void CodeChanged(object sender, EventArgs eventArgs)
    {
      _codeCounter++;
      int counter = _codeCounter;
      string code = _code.Text;
      Thread thread = new Thread(() =>
      {
        BeginIconCompilation(code, counter);
      });
      thread.IsBackground = true;
      thread.Priority = ThreadPriority.BelowNormal;
      thread.Start();
    }

    private void SaveAsClicked(object sender, EventArgs eventArgs)
    {
      IIcon icon = _icon;
      if (icon == null)
      {
        return;
      }
    }

    /// <summary>
    /// Runs on a background thread. A compile exception is written to the Rhino command line and
    /// nothing in the UI changes. If the text has changed since this compile began, the results are
    /// dropped before any UI work is queued. The icon and the compiler results are posted to the UI
    /// thread separately, so the preview can update even when only diagnostics exist, and the
    /// reverse.
    /// </summary>
    private void BeginIconCompilation(string code, int counter)
    {
      CodeCompiler compiler;
      IIcon icon;
      try
      {
        icon = AbstractIcon.FromCode(code, out compiler);
      }
      catch (Exception e)
      {
        Rhino.RhinoApp.WriteLine(e.Message);
        return;
      }

      if (counter != _codeCounter)
      {
        return;
      }

      if (icon != null)
      {
        Rhino.RhinoApp.InvokeOnUiThread(new Action<IIcon, int>(AssignNewIcon), icon, counter);
      }

      if (compiler != null)
      {
        Rhino.RhinoApp.InvokeOnUiThread(new Action<CodeCompiler, int>(AssignTypeNames), compiler, counter);
        Rhino.RhinoApp.InvokeOnUiThread(new Action<CodeCompiler, int>(AssignDiagnostics), compiler, counter);
      }
    }

    /// <summary>
    /// Rechecked on the UI thread, because further edits may have happened while the call was
    /// queued.
    /// </summary>
    private void AssignNewIcon(IIcon icon, int counter)
    {
      if (_codeCounter != counter)
      {
        return;
      }

      _save.Enabled = icon != null;
      if (icon == null)
      {
        return;
      }

      // The same icon object feeds the preview and both panels, so edits made in the panels show
      // up in the preview.
      _icon = icon;
      _preview.Icon = icon;
      _namedStates.Icon = icon;
      _properties.Instance = icon;
    }

    private void AssignDiagnostics(CodeCompiler compiler, int counter)
    {
      if (_codeCounter != counter)
      {
        return;
      }

      _feedback.Clear();
      foreach (var error in compiler.GetCachedErrors)
      {
        string errorStart = $"Error on line {error.Line + 1}:";
        _feedback.AddMessage((errorStart, global::Eto.Drawing.Colors.Crimson, FontStyle.Italic), (error.Description, global::Eto.Drawing.Colors.Black, FontStyle.None));
      }

      foreach (var warning in compiler.GetCachedWarnings)
      {
        string warningStart = $"Warning on line {warning.Line + 1}:";
        _feedback.AddMessage((warningStart, global::Eto.Drawing.Colors.OrangeRed, FontStyle.Italic), (warning.Description, global::Eto.Drawing.Colors.DimGray, FontStyle.None));
      }
    }

    private void AssignTypeNames(CodeCompiler compiler, int counter)
    {
      if (_codeCounter != counter)
      {
        return;
      }
    }
  }
}
