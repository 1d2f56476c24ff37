using System;
using Rhino;
using Eto.Forms;
using Grasshopper.Extensions;
using Rhino.Runtime;
using Grasshopper.Doc;
using Grasshopper.UI;
using Grasshopper.Localisation;

// ReSharper disable InconsistentNaming
// ReSharper disable BuiltInTypeReferenceStyle
// ReSharper disable ClassNeverInstantiated.Local
// ReSharper disable StringLiteralTypo

namespace Grasshopper
{
  /// <summary>
  /// Contains Grasshopper settings which persist between instances of Grasshopper and between instances of Rhino.
  /// This class implements a simple static API to get/set individual user settings.
  /// </summary>
  public static class Settings
  {
    #region sandAbox
    private static bool _sandbox = false;

    /// <summary>
    /// Gets or sets whether Grasshopper is in 'SandBox' mode.
    /// Enabling this mode will cause caches to be wiped on expression parsers.
    /// </summary>
    public static bool SandBox
    {
      get { return _sandbox; }
      set
      {
        // Assigning the current value again does not wipe caches and does not raise
        // SandBoxChanged.
        if (value == _sandbox)
          return;
        // Caches are wiped only when the mode is switched on, and before the new state becomes
        // visible or the event fires.
        if (value) Grasshopper.Expressions.Expression.WipeCaches();
        _sandbox = value;
        SandBoxChanged?.Invoke(null, EventArgs.Empty);
      }
    }

    /// <summary>
    /// Event fired when <see cref="SandBox"/> has changed.
    /// </summary>
    public static EventHandler SandBoxChanged;
    #endregion

    #region uTilities
    public static void RevertToDefault()
    {
      // Only public fields are found, so the internal LastDay setting keeps its value when
      // defaults are restored.
      var fields = typeof(Settings).GetFields();
      foreach (var field in fields)
      {
        try
        {
          var setting = field.GetValue(null);
          // Every public static field that has Value and Default properties is reset through
          // reflection. Fields without them throw, and the exception is swallowed. Each reset goes
          // through the validator, raises Changed and saves the file like a normal assignment.
          setting.GetType().GetProperty("Value").SetValue(setting, setting.GetType().GetProperty("Default").GetValue(setting));
        }
        catch
        {
          // ignored
        }
      }
    }

    public static bool SetUserName()
    {
      var textName = new TextBox
      {
        Text = UserName.Value,
        PlaceholderText = "Your Name",
        TextAlignment = TextAlignment.Center,
        ToolTip = "Enter your name or personal identifier here",
      };

      var explanation = new Label
      {
        TextAlignment = TextAlignment.Left,
        VerticalAlignment = VerticalAlignment.Center,
        Text = "Enter your name or personal identifier so you may" + Environment.NewLine + "claim responsibility for your work." + Environment.NewLine + Environment.NewLine + "Your user name is encoded along with the current date" + Environment.NewLine + "and time as objects are created or modified, and when" + Environment.NewLine + "undo actions are recorded. This allows Grasshopper to" + Environment.NewLine + "provide more meaningful and informative feedback when" + Environment.NewLine + "comparing or otherwise analysing files.",
      };

      // The generic label is used when the platform is neither Mac nor Windows.
      var system = "OS";
      if (HostUtils.RunningOnOSX)
        system = "Mac OS";
      else if (HostUtils.RunningOnWindows)
        system = "Windows";

      var findSystem = new Button
      {
        Text = system + " Account",
        ToolTip = "Harvest the name of the current user as reported by the operating system.",
      };

      var findRhino = new Button
      {
        Text = "Rhino Licence",
        ToolTip = "Harvest the name of the current user as reported by the Rhino licence.",
      };

      var buttonOk = new Button
      {
        Text = "OK",
        ToolTip = "Assign the new name.",
      };

      var buttons = new StackLayout
      {
        Padding = 0,
        Spacing = 10,
        Orientation = Orientation.Horizontal,
        VerticalContentAlignment = VerticalAlignment.Stretch,
        Items =
        {
          new StackLayoutItem(findSystem, false),
          new StackLayoutItem(findRhino, false),
          new StackLayoutItem(buttonOk, true),
        },
      };

      var layout = new StackLayout
      {
        Padding = 10,
        Spacing = 10,
        Orientation = Orientation.Vertical,
        HorizontalContentAlignment = HorizontalAlignment.Stretch,
        Items =
        {
          new StackLayoutItem(explanation, true),
          new StackLayoutItem(textName, false),
          new StackLayoutItem(buttons, false),
        }
      };

      // Closing the dialog without pressing Enter or OK returns false, so nothing is saved.
      var dialog = new Dialog<bool>
      {
        Title = "User Name",
        Content = layout,
        ShowInTaskbar = false,
        Minimizable = false,
        Maximizable = false,
        Owner = Editor.ThisOrRhino,
        DefaultButton = buttonOk
      };

      textName.KeyDown += (_, e) =>
      {
        // Other keys fall through, so typing still works normally. Enter accepts the text and
        // Escape cancels, as the OK button and closing the dialog do.
        switch (e.Key)
        {
          case Keys.Enter:
            dialog.Close(true);
            return;
          case Keys.Escape:
            dialog.Close(false);
            return;
        }
      };

      buttonOk.Click += (_, __) => dialog.Close(true);

      findSystem.Click += (_, __) =>
      {
        var account = Environment.UserName;
        // A missing or blank account name clears the box instead of putting whitespace into it.
        if (string.IsNullOrWhiteSpace(account)) account = string.Empty;
        textName.Text = account;
      };

      findRhino.Click += (_, __) =>
      {
        var rhino = RhinoApp.LicenseUserName;
        // A missing or blank licence name clears the box instead of putting whitespace into it.
        if (string.IsNullOrWhiteSpace(rhino)) rhino = string.Empty;
        textName.Text = rhino;
      };

      // This compares the untrimmed text with the stored name, while the stored name is always
      // trimmed by the validator. Text that differs only by surrounding spaces still counts as a
      // change here, and true is returned.
      if (dialog.ShowModal() && !string.Equals(Settings.UserName.Value, textName.Text))
      {
        // Trim would also be done by the UserName validator. Clearing the box stores the empty
        // string.
        Settings.UserName.Value = textName.Text.Trim();
        return true;
      }

      return false;
    }

    internal static int UpdateUseDays()
    {
      // Whole days since 2020-01-01 UTC, with the fraction dropped by the cast. For example,
      // 2020-01-11 12:00 UTC gives 10.
      var days = (int)(DateTime.UtcNow - new DateTime(2020, 01, 01)).TotalDays;
      // LastDay is compared through the implicit conversion to int. The count grows at most once
      // per UTC day, however many times this is called. If the clock goes backwards, nothing
      // changes until it passes the stored day again.
      if (days > LastDay)
      {
        // The use count and the day are saved as two separate assignments, each of which writes
        // the file.
        var uses = UserDays.Value + 1;
        UserDays.Value = uses;
        LastDay.Value = days;
        return uses;
      }

      return UserDays.Value;
    }
    #endregion

    #region uI

    /// <summary>
    /// Retrieves the application's primary UI language. This is the primary language setting
    /// of the user's account that was used to load Grasshopper.
    /// </summary>
    public static Language PrimaryUiLanguage
    {
      get
      {
        var value = PrimaryUiLang.Value;
        // A stored number with no matching Language member falls back to English instead of being
        // cast to an undefined enum value.
        return Enum.IsDefined(typeof(Language), value) ? (Language) value : Language.English;
      }
    }
    #endregion

    #region Multithreading

    private static int _resolvedThreadCount;
    
    /// <summary>
    /// Get the number of threads to be used based on user settings.
    /// </summary>
    public static int ThreadCount
    {
      get
      {
        // Zero means the count has not been resolved yet. A configured count of zero or less falls
        // back to a core-based value inside ReevaluateThreadCount.
        var count = _resolvedThreadCount;
        if (count <= 0)
        {
          ReevaluateThreadCount();
          count = _resolvedThreadCount;
        }
        // The result is never below one thread, even if a configured count were negative and the
        // fallback produced zero.
        return Math.Max(count, 1);
      }
    }

    internal static void ReevaluateThreadCount()
    {
      switch (MultiThreading.Value)
      {
        // Any MultiThreading value other than 1 or 3 uses the default branch, including the
        // fallback value 2.
        case 1: // reduced multithreading
          // A positive ReducedThreads value overrides the automatic count in reduced and standard modes.
          _resolvedThreadCount = ReducedThreads.Value;
          if (_resolvedThreadCount <= 0)
          {
            // one thread on machines with up to four logical cores, otherwise two
            _resolvedThreadCount = LogicalCores <= 4 ? 1 : 2;
          }
          return;
        case 3: // full multithreading
          _resolvedThreadCount = IntenseThreads.Value;
          if (_resolvedThreadCount <= 0)
          {
            // using all threads
            _resolvedThreadCount = LogicalCores;
          }
          return;
        default: // standard and other cases
          _resolvedThreadCount = ReducedThreads.Value;
          if (_resolvedThreadCount <= 0)
          {
            // using one thread per cpu core (safe multithreading)
            _resolvedThreadCount = PhysicalCores;
          }
          return;
      }
    }
    #endregion
    #region Hardware

    private static int _logicalCores;

    /// <summary>
    /// Retrieves the number of logical cores detected on the current machine. 
    /// Logical cores typically refer to hyperthreading which can double execution throughput.
    /// </summary>
    public static int LogicalCores
    {
      get
      {
        var count = _logicalCores;
        // Zero marks the value as not yet computed. The computed value is at least 1, so it is
        // computed only once.
        if (count == 0)
        {
          // This is cached on first use and never re-read. The result is at least 1.
          count = Math.Max(1, Environment.ProcessorCount);
          _logicalCores = count;
        }
        return count;
      }
    }

  
    private static int _physicalCores;

    /// <summary>
    /// Retrieves the estimated number of physical cores detected on the current machine.
    /// Given hyperthreading this value will typically be half of <see cref="LogicalCores"/>. 
    /// </summary>
    public static int PhysicalCores
    {
      get
      {
        var count = _physicalCores;
        if (count == 0)
        {
          // This is an estimate that assumes two logical cores per physical core. For example, 8
          // logical cores give 4, and 1 logical core gives 1 rather than 0.
          count = Math.Max(1, LogicalCores / 2);
          _physicalCores = count;
        }
        return count;
      }
    }
    #endregion

    #region AutoSaver

    /// <summary>
    /// Check whether the current autosaver settings have a specific flag.
    /// <para>A reason without any flags always counts.</para>
    /// </summary>
    /// <param name="reason">Reason to test.</param>
    public static bool IsAutoSaveReason(AutoSaveReason reason) => (reason == 0) || ((reason & (AutoSaveReason) AutoSaveReasons.Value) != 0);

    #endregion

    #region Getting/Setting

    /// <summary>
    /// Represents a user setting with a string name and a default value.
    /// </summary>
    /// <typeparam name="T">Type of value to store.</typeparam>
    public sealed class Setting<T>
    {
      private T _value;
      private readonly Func<T, T> _process;

      /// <summary>
      /// The value is read from the file right away during construction. The file must be ready
      /// before any setting is created.
      /// </summary>
      internal Setting(string name, SettingsFile file, T fallback, Func<T, T> validate = null)
      {
        Name = name;
        File = file;
        Default = fallback;
        _process = validate;

        // enums already should have been parsed as ints
        if (fallback is Enum)
        {
          // Enum settings are stored as ints, so the stored number is read with the fallback's int
          // value as its default. A number that does not match a defined member of the enum is not
          // kept, and the constructor reads the file again.
          var value = file.Get(name, (int) (object) fallback);
          if (Enum.IsDefined(fallback.GetType(), value))
            this._value = (T) (object) value;
          else
            this._value = (T) (dynamic) File.Get(Name, (int) (object) Default);
        }
        else
          this._value = File.Get(Name, (dynamic) Default);
      }

      /// <summary>
      /// Allows <see cref="Setting{T}"/> to behave just like its <see cref="Value"/> property.
      /// </summary>
      /// <param name="instance"></param>
      /// <returns></returns>
      public static implicit operator T (Setting<T> instance) => instance.Value;
      
      /// <summary>
      /// Fired when the value of this setting has changed.
      /// </summary>
      public event EventHandler<EventArgs> Changed;

      /// <summary>
      /// Gets or sets the value of this setting.
      /// </summary>
      public T Value
      {
        get => _value;
        set
        {
          // The validator runs only on assignment. Values read from the file in the constructor
          // are taken without clipping or trimming.
          if (_process != null)
            value = _process(value);
          // The processed value, not the raw one, is compared and stored. A validator that maps
          // several inputs to one result therefore turns those inputs into no-ops.
          AssignInternal(_value, value);
        }
      }

      private bool AssignInternal(dynamic oldValue, dynamic newValue)
      {
        // Both operands are dynamic, so != is resolved at run time against the real types. Strings
        // and numbers are compared by value, and an equal assignment changes nothing, raises no
        // event and does not save.
        if (oldValue != newValue)
        {
          _value = newValue;

          // An enum value is written as its int, matching the int read in the constructor, so both
          // sides use the same stored form.
          if (newValue is Enum)
            File.Set(Name, (int) newValue);
          else
            File.Set(Name, newValue);

          // Handlers run after the in-memory value and the file entry are updated but before the
          // file is saved. A handler that reads Value sees the new value.
          Changed?.Invoke(this, EventArgs.Empty);

          // Every effective change saves the whole file at once. Setting many values in a loop
          // causes one save per change.
          File.TrySaveSettingsToFile();
          return true;
        }

        return false;
      }

      /// <summary>
      /// Retrieves the name of this setting.
      /// </summary>
      public string Name { get; }

      /// <summary>
      /// Retrieves the default value for this setting.
      /// </summary>
      public T Default { get; }

      /// <summary>
      /// Retrieves the parent file, where this setting is currently stored.
      /// </summary>
      public SettingsFile File { get; }
    }
    #endregion

    #region uI
    /// <summary>
    /// The static fields are initialised in text order, so _ui must be declared before the first
    /// setting that uses it.
    /// </summary>
    private static readonly SettingsFile _ui = SettingsFile.InDefaultFolder("ui");

    /// <summary>
    /// Controls the visibility of individual components when zoomed out.
    /// </summary>
    public static readonly Setting<float> ZoomThresholdDetailed = new Setting<float>
    (
      name: nameof(ZoomThresholdDetailed),
      file: _ui,
      fallback: 2.5f,
      validate: v => v.Clip(1.0f, 10.0f)
    );

    /// <summary>
    /// Controls the visibility of grips when zoomed out.
    /// </summary>
    public static readonly Setting<float> ZoomThresholdStandard = new Setting<float>
    (
      name: nameof(ZoomThresholdStandard),
      file: _ui,
      fallback: 0.5f,
      validate: v => v.Clip(0.1f, 1.0f)
    );
    #endregion

    #region aPP
    /// <summary>
    /// UserName and AutoSaveReasons are stored in this file instead of the ui file.
    /// </summary>
    private static readonly SettingsFile _app = SettingsFile.InDefaultFolder("app");

    /// <summary>
    /// Gets or sets the user name that Grasshopper will use to attribute work.
    /// </summary>
    public static readonly Setting<string> UserName = new Setting<string>
    (
      name: nameof(UserName),
      file: _app,
      fallback: string.Empty,
      validate: name => !string.IsNullOrWhiteSpace(name) ? name.Trim() : string.Empty
    );
    #endregion

    #region dARK
    /// <summary>
    /// Determines whether the interface uses dark mode.
    /// </summary>
    public static readonly Setting<bool> DarkMode = new Setting<bool>
    (
      name: nameof(DarkMode),
      file: _ui,
      fallback: false
    );
    #endregion

    #region Canvas
    /// <summary>
    /// Determines whether to display tool tips and info bubbles on components.
    /// </summary>
    public static readonly Setting<bool> CanvasHints = new Setting<bool>
    (
      name: nameof(CanvasHints),
      file: _ui,
      fallback: true
    );

    /// <summary>
    /// Determines whether to draw full names or nicknames.
    /// </summary>
    public static readonly Setting<bool> CanvasDrawFullNames = new Setting<bool>
    (
      name: nameof(CanvasDrawFullNames),
      file: _ui,
      fallback: false
    );

    /// <summary>
    /// Determines whether to draw labels for elements on the canvas.
    /// </summary>
    public static readonly Setting<bool> CanvasDrawLabels = new Setting<bool>
    (
      name: nameof(CanvasDrawLabels),
      file: _ui,
      fallback: false
    );

    /// <summary>
    /// Determines whether the labels for elements on the canvas should be drawn above its contents.
    /// </summary>
    public static readonly Setting<bool> CanvasLabelAbove = new Setting<bool>
    (
      name: nameof(CanvasLabelAbove),
      file: _ui,
      fallback: true
    );
    /// <summary>
    /// Determines whether the labels for elements on the canvas should contain the element's name.
    /// </summary>
    public static readonly Setting<bool> CanvasLabelName = new Setting<bool>
    (
      name: nameof(CanvasLabelName),
      file: _ui,
      fallback: true
    );
    /// <summary>
    /// Determines whether the labels for elements on the canvas should contain the element's plugin name.
    /// </summary>
    public static readonly Setting<bool> CanvasLabelPlugin = new Setting<bool>
    (
      name: nameof(CanvasLabelPlugin),
      file: _ui,
      fallback: true
    );
    /// <summary>
    /// Determines whether the labels for elements on the canvas should contain performance timing information.
    /// </summary>
    public static readonly Setting<bool> CanvasLabelProfiler = new Setting<bool>
    (
      name: nameof(CanvasLabelProfiler),
      file: _ui,
      fallback: false
    );
    /// <summary>
    /// Determines whether the labels for elements on the canvas should only be displayed for elements that take a while to solve.
    /// </summary>
    public static readonly Setting<bool> CanvasLabelSlowOnly = new Setting<bool>
    (
      name: nameof(CanvasLabelSlowOnly),
      file: _ui,
      fallback: true
    );
    /// <summary>
    /// Determines whether icons should be displayed for elements on the canvas.
    /// </summary>
    public static readonly Setting<bool> CanvasShowIcons = new Setting<bool>
    (
      name: nameof(CanvasShowIcons),
      file: _ui,
      fallback: true
    );
    /// <summary>
    /// Determines whether failure messages and error bubbles will show on elements on the canvas.
    /// </summary>
    public static readonly Setting<bool> CanvasMessages = new Setting<bool>
    (
      name: nameof(CanvasMessages),
      file: _ui,
      fallback: true
    );

    /// <summary>
    /// Determines whether the tooltip should be shown.
    /// </summary>
    public static readonly Setting<bool> TooltipEnabled = new Setting<bool>
    (
      name: nameof(TooltipEnabled),
      file: _ui,
      fallback: true
    );

    /// <summary>
    /// Show obscure elements in the panel.
    /// </summary>
    public static readonly Setting<bool> ShowObscure = new Setting<bool>
    (
      name: nameof(ShowObscure),
      file: _ui,
      fallback: false
    );
    #endregion

    #region User

    /// <summary>
    /// Retrieves the number of days that the current Grasshopper version was actively used.
    /// </summary>
    public static readonly Setting<int> UserDays = new Setting<int>
    (
      name: nameof(UserDays),
      file: _ui,
      fallback: 0
    );

    internal static readonly Setting<int> LastDay = new Setting<int>
    (
      name: nameof(LastDay),
      file: _ui,
      fallback: 0
    );

    /// <summary>
    /// Controls the primary UI language on which Grasshopper will default to (if available).
    /// </summary>
    public static readonly Setting<int> PrimaryUiLang = new Setting<int>
    (
      name: nameof(PrimaryUiLang),
      file: _ui,
      fallback: 0
    );
    #endregion

    #region Documentation

    /// <summary>
    /// Determines whether the documentation panel will automatically display additional content in the lower panel.
    /// </summary>
    public static readonly Setting<bool> AutomaticDocumentationContent = new Setting<bool>
    (
      name: nameof(AutomaticDocumentationContent),
      file: _ui,
      fallback: true
    );
    #endregion

    #region Misc

    /// <summary>
    /// Control whether Grasshopper will make proper usage of multithreading, especially
    /// if this is important for a high end machine or server setup.
    /// </summary>
    /// <remarks>
    /// For version 2.0 initiate the setting to be at modest to prioritize
    /// sensible multithreading which provides fast execution times but
    /// which does not obstruct the system.
    /// </remarks>
    public static readonly Setting<int> MultiThreading = new Setting<int>
    (
      name: nameof(MultiThreading),
      file: _ui,
      fallback: 2
    );
    #endregion

    #region Threads

    /// <summary>
    /// Determines the number of threads that Grasshopper can use when multithreading runs in
    /// <see cref="MultiThreadingMode.Reduced"/> mode. The default value is zero which means that
    /// sensible values will be assigned automatically. This value can be overwritten if it is
    /// positive and larger than zero.
    /// </summary>
    public static readonly Setting<int> ReducedThreads = new Setting<int>
    (
      "ReducedThreads",
      _ui,
      0
    );

    /// <summary>
    /// Reserved for future use and will likely hold a value for the thread count
    /// when Grasshopper runs multithreading at <see cref="MultiThreadingMode.Standard"/>.
    /// will be split. The default value is zero which means that
    /// sensible values will be assigned automatically. This value can be overwritten if it is
    /// positive and larger than zero.
    /// </summary>
    public static readonly Setting<int> BalancedThreads = new Setting<int>
    (
      "ReducedThreads",
      _ui,
      0
    );

    /// <summary>
    /// Determines the number of threads that Grasshopper can use when multithreading runs in
    /// <see cref="MultiThreadingMode.Full"/> mode. The default value is zero which means that
    /// sensible values will be assigned automatically. This value can be overwritten if it is
    /// positive and larger than zero.
    /// </summary>
    public static readonly Setting<int> IntenseThreads = new Setting<int>
    (
      "IntenseThreads",
      _ui,
      0
    );
    #endregion

    #region Translation

    /// <summary>
    /// Determines whether dynamic hydration should perform translation on primary UI contents.
    /// </summary>
    public static readonly Setting<bool> TranslateMenus = new Setting<bool>
    (
      name: nameof(TranslateMenus),
      file: _ui,
      fallback: true
    );

    /// <summary>
    /// Determines whether dynamic hydration should perform translation on tooltips and UI contents.
    /// </summary>
    public static readonly Setting<bool> TranslateTooltips = new Setting<bool>
    (
      name: nameof(TranslateTooltips),
      file: _ui,
      fallback: true
    );

    /// <summary>
    /// Determines whether dynamic hydration should perform translation on messages issues by components.
    /// </summary>
    public static readonly Setting<bool> TranslateMessages = new Setting<bool>
    (
      name: nameof(TranslateMessages),
      file: _ui,
      fallback: true
    );

    /// <summary>
    /// Determines whether dynamo hydration should perform translation on object names.
    /// </summary>
    public static readonly Setting<bool> TranslateObjects = new Setting<bool>
    (
      name: nameof(TranslateObjects),
      file: _ui,
      fallback: true
    );

    #endregion
    
    #region AutoSave
    /// <summary>
    /// Gets or sets the value indicating the conditions under which Grasshopper should automatically save.
    /// </summary>
    /// <seealso cref="AutoSaveReason"/>
    public static readonly Setting<int> AutoSaveReasons = new Setting<int>
    (
      name: nameof(AutoSaveReasons),
      file: _app,
      fallback: 2602
    );
    #endregion
  }
}
