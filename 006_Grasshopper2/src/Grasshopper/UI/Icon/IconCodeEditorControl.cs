/*
 * Hosts a code editor whose text is compiled into an icon on a background thread after each edit,
 * beside a live preview, an export button, a property list and a named-state slider. Every edit
 * raises `_codeCounter` and captures the new value. The background compile and each UI-thread
 * callback compare their captured value with the current one and drop stale results, so only the
 * newest text reaches the controls. A successful compile hands the icon to the preview, the state
 * slider and the property list, and compiler errors and warnings fill the feedback area.
 */
using Eto.Drawing;
using Eto.Forms;
using Grasshopper.Expressions;
using Grasshopper.UI.Icon.Vector;
using System;
using System.Threading;


namespace Grasshopper.UI.Icon
{
  public sealed class IconCodeEditorControl : StackLayout
  {
    readonly TextArea _code;
    readonly Button _save;
    readonly FeedbackArea _feedback;
    readonly IconVectorPreviewControl _preview;
    readonly IconStateSliderControl _namedStates;
    readonly InstancePropertyListControl _properties;

    /// <summary>
    /// Holds the latest non-null compiled icon; a later compile that yields no icon leaves it
    /// unchanged.
    /// </summary>
    IIcon _icon;

    public IconCodeEditorControl()
    {
      _code = new TextArea { Font = StandardFonts.Mono(FontSize.Large) };
      // Each text change starts a background compile through `CodeChanged`.
      _code.TextChanged += CodeChanged;

      _feedback = new FeedbackArea { Height = 50, Font = StandardFonts.Mono() };
      _save = new Button { Text = "Save As…", ToolTip = "Export this icon to a variety of formats." };
      _save.Click += SaveAsClicked;

      _preview = new IconVectorPreviewControl(false, false)
      {
        Height = 300,
        Border = new Grasshopper.UI.Flex.ControlBorder(1, SystemColors.ControlText),
        BackgroundColor = SystemColors.Control
      };

      _properties = new InstancePropertyListControl("Properties", false) { Height = 50 };
      // Edits to properties or named states only redraw the preview; they don't recompile the
      // code.
      _properties.PropertyChanged += (s, e) => _preview.Invalidate();
      _namedStates = new IconStateSliderControl("Named States", false) { Height = 50 };
      _namedStates.PropertyChanged += (s, e) => _preview.Invalidate();

      var whole = new StackLayout
      {
        HorizontalContentAlignment = HorizontalAlignment.Stretch,
        VerticalContentAlignment = VerticalAlignment.Top,
        BackgroundColor = SystemColors.Control,
        Orientation = Orientation.Vertical,
        Spacing = 1,
        Padding = 0
      };
      // The code area expands to fill the column, while the feedback strip keeps its fixed height
      // of 50.
      whole.Items.Add(new StackLayoutItem(_code, HorizontalAlignment.Stretch, true));
      whole.Items.Add(new StackLayoutItem(_feedback, HorizontalAlignment.Stretch, false));

      var details = new StackLayout
      {
        HorizontalContentAlignment = HorizontalAlignment.Stretch,
        VerticalContentAlignment = VerticalAlignment.Top,
        BackgroundColor = SystemColors.Control,
        Orientation = Orientation.Vertical,
        Spacing = 10,
        Padding = 0,
        Width = 300
      };
      details.Items.Add(_preview);
      details.Items.Add(_save);
      details.Items.Add(_properties);
      details.Items.Add(_namedStates);


      this.HorizontalContentAlignment = HorizontalAlignment.Stretch;
      this.VerticalContentAlignment = VerticalAlignment.Top;
      this.BackgroundColor = SystemColors.Control;
      this.Orientation = Orientation.Horizontal;
      this.Spacing = 5;
      this.Padding = 5;
      // The editor column takes the spare width, while the details column stays at its fixed 300
      // width.
      this.Items.Add(new StackLayoutItem(whole, VerticalAlignment.Stretch, true));
      this.Items.Add(new StackLayoutItem(details, VerticalAlignment.Stretch, false));
    }

    public static IconCodeEditorControl ShowForm(Window owner = null)
    {
      // Without an owner, the form is parented to the Rhino main window.
      if (owner is null)
        owner = Rhino.UI.RhinoEtoApp.MainWindow;

      var control = new IconCodeEditorControl();

      var form = new Form { Width = 800, Height = 800, Owner = owner, Content = control, ShowInTaskbar = false };
      // The form is shown modeless, so the caller gets the control back at once and can assign
      // `Code`.
      form.Show();

      return control;
    }

    public string Code
    {
      get => _code.Text;
      set
      {
        // A null value becomes an empty string, so the text area never holds null.
        if (value is null)
          value = string.Empty;

        _code.Text = value;
      }
    }

    /// <summary>
    /// Generation number for edits; a compile result is used only if this still equals the value
    /// captured when that compile started.
    /// </summary>
    int _codeCounter = 0;
    void CodeChanged(object sender, EventArgs eventArgs)
    {
      _codeCounter++;
      // The counter and text are captured before the thread starts, so the compile works on a
      // fixed snapshot. With three quick edits (counters 1, 2, 3), compiles 1 and 2 see
      // `_codeCounter == 3` when they finish and stop.
      int counter = _codeCounter;
      var code = _code.Text;


      var thread = new Thread(() =>
      {
        this.BeginIconCompilation(code, counter);
      });
      // A background thread doesn't keep the process alive, and below-normal priority keeps typing
      // responsive.
      thread.IsBackground = true;
      thread.Priority = ThreadPriority.BelowNormal;
      thread.Start();
    }

    void SaveAsClicked(object sender, EventArgs eventArgs)
    {
      var icon = _icon;
    }

    void BeginIconCompilation(string code, int counter)
    {
      CodeCompiler compiler;
      IIcon icon;

      try
      { icon = AbstractIcon.FromCode(code, out compiler); }
      catch (Exception e)
      {
        // A compile that throws only writes its message to the Rhino command line; the feedback
        // area and preview keep their old content.
        Rhino.RhinoApp.WriteLine(e.Message);
        return;
      }

      // Abort if the code editor received a new chunk.
      if (counter != _codeCounter)
        return;

      if (icon != null)
        Rhino.RhinoApp.InvokeOnUiThread(new Action<IIcon, int>(AssignNewIcon), icon, counter);

      if (compiler != null)
      {
        // Diagnostics are posted whenever a compiler exists, even without an icon, so failing code
        // still shows its errors.
        Rhino.RhinoApp.InvokeOnUiThread(new Action<CodeCompiler, int>(AssignTypeNames), compiler, counter);
        Rhino.RhinoApp.InvokeOnUiThread(new Action<CodeCompiler, int>(AssignDiagnostics), compiler, counter);
      }
    }

    void AssignNewIcon(IIcon icon, int counter)
    {
      // Abort if the code editor received a new chunk.
      if (_codeCounter != counter)
        return;

      _save.Enabled = icon != null;

      if (icon is null)
        return;

      _icon = icon;
      _preview.Icon = icon;
      _namedStates.Icon = icon;
      _properties.Instance = icon;
    }

    void AssignDiagnostics(CodeCompiler compiler, int counter)
    {
      if (_codeCounter != counter)
        return;

      // The feedback area is cleared first, then all errors are listed, followed by all warnings.
      _feedback.Clear();

      foreach (var error in compiler.GetCachedErrors)
      {
        var desc = $"Error on line {error.Line}:";
        _feedback.AddMessage((desc, Colors.Crimson, FontStyle.Bold), (error.Description, Colors.Black, FontStyle.None));
      }

      foreach (var warning in compiler.GetCachedWarnings)
      {
        var desc = $"Warning on line {warning.Line}:";
        _feedback.AddMessage((desc, Colors.OrangeRed, FontStyle.Bold), (warning.Description, Colors.DimGray, FontStyle.None));
      }
    }

    void AssignTypeNames(CodeCompiler compiler, int counter)
    {
      if (_codeCounter != counter)
        return;
    }

  }
}
