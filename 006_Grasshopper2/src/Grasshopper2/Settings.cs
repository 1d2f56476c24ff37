/*
 * Holds the application's persisted preferences as static Setting fields, each bound to one of two
 * settings files and read once from its file when the class is initialised. Assigning a setting's
 * Value runs that setting's validator, stores the result in the file, raises Changed and then
 * tries to save the file. A few derived members build on these stored values: the thread count is
 * resolved from the multithreading mode and cached, the interface language falls back when the
 * stored number is unknown, and auto-save reasons are tested against a stored bit mask.
 * SetUserName is the one interactive path; it shows a modal dialog and writes the user name only
 * when the dialog is accepted with changed text.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Eto.Drawing;
using Eto.Forms;
using Grasshopper2.Doc;
using Grasshopper2.Extensions;
using Grasshopper2.Localisation;
using Grasshopper2.UI;
using Rhino;
using Rhino.Runtime;

namespace Grasshopper2
{
  public static class Settings
  {
    /// <summary>
    /// Only this static field holds the sandbox flag; it is not saved to either settings file.
    /// </summary>
    private static bool _sandbox = false;

    public static EventHandler SandBoxChanged;

    /// <summary>
    /// Setting the flag to its current value does nothing, so SandBoxChanged fires only on a real
    /// change and is raised with a null sender.
    /// </summary>
    public static bool SandBox
    {
      get { return _sandbox; }
      set
      {
        if (value != _sandbox)
        {
          if (value)
          {
            // Expression caches are cleared before the flag flips, so anything that reacts to
            // SandBoxChanged already sees empty caches.
            Expressions.Expression.WipeCaches();
          }

          _sandbox = value;
          SandBoxChanged?.Invoke(null, EventArgs.Empty);
        }
      }
    }

    public static void RevertToDefault()
    {
      // GetFields with no binding flags returns only public fields, so internal settings such as
      // LastDay keep their values.
      foreach (var field in typeof(Settings).GetFields())
      {
        try
        {
          // Fields that have no Value or Default member, such as the SandBoxChanged handler, throw
          // here and are passed over by the empty catch, so the loop goes on to the next field.
          dynamic setting = field.GetValue(null);
          setting.Value = setting.Default;
        }
        catch
        {
        }
      }
    }

    /// <summary>
    /// Static initialisers run in source order, so both files must stay above every Setting that
    /// uses them; moved below, those settings would be built with a null file.
    /// </summary>
    private static readonly SettingsFile _ui = SettingsFile.InDefaultFolder("ui");
    private static readonly SettingsFile _app = SettingsFile.InDefaultFolder("app");

    /// <summary>
    /// Wraps one stored value; the key under which it is stored is Name.
    /// </summary>
    public sealed class Setting<T>
    {
      public event EventHandler<EventArgs> Changed;

      /// <summary>
      /// The starting value comes straight from the file and does not pass through validate, which
      /// applies only to later assignments through Value.
      /// </summary>
      internal Setting(string name, SettingsFile file, T fallback, Func<T, T> validate = null)
      {
        Name     = name;
        File     = file;
        Default  = fallback;
        _process = validate;
        // Enum settings are stored as their integer value, so the file is read with an int key and
        // the number is cast back to T when it names a defined member.
        if (fallback is Enum)
        {
          int value = file.Get(name, (int)(object)fallback);
          if (Enum.IsDefined(fallback.GetType(), value))
            _value = (T)(object)value;
          else
            _value = (T)file.Get(name, (dynamic)(int)(object)fallback);
          return;
        }

        // The dynamic cast picks the file's Get overload that matches the runtime type of the
        // fallback.
        _value = file.Get(name, (dynamic)fallback);
      }

      /// <summary>
      /// Lets a setting stand where a T is expected, for example "int value = PrimaryUiLang;",
      /// which reads the current Value.
      /// </summary>
      public static implicit operator T(Setting<T> instance)
      {
        return instance.Value;
      }

      public T Default
      {
        get;
      }

      private T _value;
      public T Value
      {
        get
        {
          return _value;
        }
        set
        {
          // The validator's result is the value that gets compared and stored; for MultiFileUi,
          // for example, the value passed to Clip is stored rather than the one the caller
          // assigned.
          if (_process != null)
            value = _process(value);

          AssignInternal(_value, value);
        }
      }

      public string Name
      {
        get;
      }

      private readonly Func<T, T> _process;

      public SettingsFile File
      {
        get;
      }

      /// <summary>
      /// Both values are dynamic, so != uses the runtime type's operator; for strings this compares
      /// contents, so assigning equal text stores nothing and fires no event.
      /// </summary>
      private bool AssignInternal(dynamic oldValue, dynamic newValue)
      {
        if (oldValue != newValue)
        {
          _value = newValue;
          // Enums go to the file as an int, matching how the constructor reads them back.
          if (newValue is Enum)
            File.Set(Name, (int)newValue);
          else
            File.Set(Name, newValue);

          // Changed handlers run before the save is attempted, so they see the new Value even if
          // writing the file fails.
          Changed?.Invoke(this, EventArgs.Empty);

          File.TrySaveSettingsToFile();
          return true;
        }

        return false;
      }
    }

    #region User interface

    /// <summary>
    /// Bounds handed to Clip are 1 and 10; a value loaded from the file skips Clip because
    /// validators run only on assignment.
    /// </summary>
    public static readonly
      Setting<float> ZoomThresholdDetailed = new Setting<float>("ZoomThresholdDetailed", _ui, 2.5f,
        static v => v.Clip(1, 10));

    /// <summary>
    /// Bounds handed to Clip are 0.1 and 1.0, so this threshold's range lies at or below the
    /// detailed threshold's range.
    /// </summary>
    public static readonly
      Setting<float> ZoomThresholdStandard = new Setting<float>("ZoomThresholdStandard", _ui, 0.5f,
        static v => v.Clip(0.1f, 1.0f));

    public static readonly
      Setting<string> AnimationFolder
        = new Setting<string>("AnimationFolder", _app, string.Empty);

    public static readonly
      Setting<string> FfmpegPath
        = new Setting<string>("FfmpegPath", _app, string.Empty);

    /// <summary>
    /// Whitespace-only input becomes empty; other input is trimmed, so " Ann " is stored as "Ann".
    /// </summary>
    public static readonly
      Setting<string> UserName
        = new Setting<string>("UserName", _app, string.Empty,
                              name => !string.IsNullOrWhiteSpace(name) ? name.Trim() : string.Empty);

    /// <summary>
    /// Returns true when the dialog is accepted and the typed text differs from the stored name;
    /// the name is written only on that path.
    /// </summary>
    public static bool SetUserName()
    {
      TextBox text = new TextBox
      {
        Text            = UserName,
        PlaceholderText = "Your Name",
        TextAlignment   = TextAlignment.Center,
        ToolTip         = "Enter your name or personal identifier here"
      };

      string primer = "Enter your name or personal identifier so you may" + Environment.NewLine +
                      "claim responsibility for your work." + Environment.NewLine + Environment.NewLine +
                      "Your user name is encoded along with the current date" + Environment.NewLine +
                      "and time as objects are created or modified, and when" + Environment.NewLine +
                      "undo actions are recorded. This allows Grasshopper to" + Environment.NewLine +
                      "provide more meaningful and informative feedback when" + Environment.NewLine +
                      "comparing or otherwise analysing files.";

      Label label = new Label
      {
        TextAlignment    = TextAlignment.Left,
        VerticalAlignment       = VerticalAlignment.Top,
        Text = primer

      };

      string os = "OS";
      if (HostUtils.RunningOnOSX) os             = "Mac OS";
      else if (HostUtils.RunningOnWindows) os    = "Windows";

      Button optSystemName = new Button
      {
        Text    = os + " Account",
        ToolTip = "Harvest the name of the current user as reported by the operating system."
      };

      Button optRhinoLicence = new Button
      {
        Text    = "Rhino Licence",
        ToolTip = "Harvest the name of the current user as reported by the Rhino licence."
      };

      Button acceptName = new Button
      {
        Text    = "OK",
        ToolTip = "Assign the new name."
      };

      StackLayout commandButtonsLayout = new StackLayout
      {
        Padding                  = Padding.Empty,
        Spacing                  = 10,
        Orientation              = Orientation.Horizontal,
        VerticalContentAlignment = VerticalAlignment.Bottom
      };
      commandButtonsLayout.Items.Add(new StackLayoutItem(optSystemName, false));
      commandButtonsLayout.Items.Add(new StackLayoutItem(optRhinoLicence, false));
      commandButtonsLayout.Items.Add(new StackLayoutItem(acceptName, true));

      StackLayout dialogLayout = new StackLayout
      {
        Padding                     = 10,
        Spacing                     = 10,
        Orientation                 = Orientation.Vertical,
        HorizontalContentAlignment  = HorizontalAlignment.Right
      };
      dialogLayout.Items.Add(new StackLayoutItem(label, true));
      dialogLayout.Items.Add(new StackLayoutItem(text, false));
      dialogLayout.Items.Add(new StackLayoutItem(commandButtonsLayout, false));

      var accepter               = new Dialog<bool>();
      accepter.Title             = "User Name";
      accepter.Content           = dialogLayout;
      accepter.ShowInTaskbar     = false;
      accepter.Minimizable       = false;
      accepter.Maximizable       = false;
      accepter.Owner             = Editor.ThisOrRhino;
      accepter.DefaultButton     = acceptName;

      // Enter accepts and Escape cancels from inside the text box, giving the same results as OK
      // and as closing the dialog.
      text.KeyDown += (_, e) =>
      {
        switch (e.Key)
        {
          case Keys.Enter:
            accepter.Close(true);
            break;
          case Keys.Escape:
            accepter.Close(false);
            break;
        }
      };

      acceptName.Click += (_, __) => accepter.Close(true);

      // Both harvest buttons only fill the text box; nothing is stored until the dialog is
      // accepted.
      optSystemName.Click += (_, __) =>
      {
        string userName = Environment.UserName;
        if (string.IsNullOrWhiteSpace(userName))
        {
          userName = string.Empty;
        }
        text.Text = userName;
      };

      optRhinoLicence.Click += (_, __) =>
      {
        string licence = RhinoApp.LicenseUserName;
        if (string.IsNullOrWhiteSpace(licence))
        {
          licence = string.Empty;
        }
        text.Text = licence;
      };

      // The comparison uses the untrimmed text, so typing " Ann" when the stored name is "Ann"
      // still returns true even though trimming leaves the stored value unchanged.
      if (accepter.ShowModal() && !string.Equals(UserName, text.Text))
      {
        UserName.Value = text.Text.Trim();
        return true;
      }


      return false;
    }

    public static readonly
      Setting<bool> DarkMode
        = new Setting<bool>("DarkMode", _ui, false);

    /// <summary>
    /// Null becomes empty and other values are trimmed.
    /// </summary>
    public static readonly
      Setting<string> CanvasSkin
      = new Setting<string>("CanvasSkin", _ui, string.Empty,
                            name => (name ?? string.Empty).Trim());

    public static readonly
      Setting<string> SeededSkins
        = new Setting<string>("SeededSkins", _ui, string.Empty);

    public static readonly
      Setting<bool> Animations
        = new Setting<bool>("Animations", _ui, true);

    public static readonly
      Setting<bool> TabPreview
        = new Setting<bool>("TabPreview", _ui, true);

    public static readonly
      Setting<bool> TabIconShadows
        = new Setting<bool>("TabIconShadows", _ui, false);

    /// <summary>
    /// Turns a comma-separated font list into a canonical form; for example " Arial,,Helvetica , "
    /// becomes "Arial, Helvetica", and null or whitespace becomes empty.
    /// </summary>
    private static string NormaliseCascade(string cascade)
    {
      if (string.IsNullOrWhiteSpace(cascade))
        return string.Empty;

      List<string> names = new List<string>();
      // Empty entries from doubled or trailing commas are dropped after trimming.
      foreach (string part in cascade.Split(','))
      {
        string name = part.Trim();
        if (name.Length > 0)
          names.Add(name);
      }

      return string.Join(", ", names);
    }

    public static readonly
      Setting<string> TypefaceSans
        = new Setting<string>("TypefaceSans", _ui, string.Empty,
                              NormaliseCascade);

    public static readonly
      Setting<string> TypefaceSerif
      = new Setting<string>("TypefaceSerif", _ui, string.Empty,
                            NormaliseCascade);

    public static readonly
      Setting<string> TypefaceMono
      = new Setting<string>("TypefaceMono", _ui, string.Empty,
                            NormaliseCascade);

    public static readonly
      Setting<string> TypefaceScript
      = new Setting<string>("TypefaceScript", _ui, string.Empty,
                            NormaliseCascade);

    public static readonly
      Setting<bool> ReinstateSession
        = new Setting<bool>("ReinstateSession", _ui, true);

    public static readonly
      Setting<bool> LooseWindow
        = new Setting<bool>("LooseWindow", _ui, false);

    public static readonly
      Setting<bool> CanvasAutoSearch
        = new Setting<bool>("CanvasAutoSearch", _ui, true);

    public static readonly
      Setting<bool> DisplayNewShader
        = new Setting<bool>("DisplayNewShader", _ui, true);

    public static readonly
      Setting<bool> CanvasHints
        = new Setting<bool>("CanvasHints", _ui, true);

    public static readonly
      Setting<bool> CanvasDrawFullNames
        = new Setting<bool>("CanvasDrawFullNames", _ui, false);

    public static readonly
      Setting<bool> CanvasDrawLabels
        = new Setting<bool>("CanvasDrawLabels", _ui, false);

    public static readonly
      Setting<bool> CanvasLabelAbove
        = new Setting<bool>("CanvasLabelAbove", _ui, true);

    public static readonly
      Setting<bool> CanvasLabelName
        = new Setting<bool>("CanvasLabelName", _ui, true);

    public static readonly
      Setting<bool> CanvasLabelPlugin
        = new Setting<bool>("CanvasLabelPlugin", _ui, true);

    public static readonly
      Setting<bool> CanvasLabelProfiler
        = new Setting<bool>("CanvasLabelProfiler", _ui, false);

    public static readonly
      Setting<bool> CanvasLabelSlowOnly
        = new Setting<bool>("CanvasLabelSlowOnly", _ui, true);

    public static readonly
      Setting<bool> CanvasFrameDiagnostics
        = new Setting<bool>("CanvasFrameDiagnostics", _ui, false);

    public static readonly
      Setting<bool> CanvasSnapToObjects
        = new Setting<bool>("CanvasSnapToObjects", _ui, false);

    public static readonly
      Setting<bool> CanvasShowIcons
        = new Setting<bool>("CanvasShowIcons", _ui, true);

    public static readonly
      Setting<bool> CanvasMessages
        = new Setting<bool>("CanvasMessages", _ui, true);

    public static readonly
      Setting<bool> TooltipEnabled
        = new Setting<bool>("TooltipEnabled", _ui, true);

    public static readonly
      Setting<bool> ShowObscure
        = new Setting<bool>("ShowObscure", _ui, false);

    /// <summary>
    /// Clip receives bounds 0 and 2, limiting this value to three possible states.
    /// </summary>
    public static readonly
      Setting<int> MultiFileUi
        = new Setting<int>("MultiFileUi", _ui, 1,
                           s => s.Clip(0, 2));

    public static readonly
      Setting<bool> GlobalClipboard
        = new Setting<bool>("GlobalClipboard", _app, true);

    /// <summary>
    /// Together with LastDay, this counts distinct days of use; UpdateUseDays is the only code here
    /// that changes either value.
    /// </summary>
    public static readonly
      Setting<int> UserDays
        = new Setting<int>("UserDays", _ui, 0);

    internal static readonly
      Setting<int> LastDay
        = new Setting<int>("LastDay", _ui, 0);

    /// <summary>
    /// Day numbers are whole UTC days since a fixed start date; the cast truncates toward zero.
    /// </summary>
    internal static int UpdateUseDays()
    {
      // ReSharper disable once PossibleLossOfFraction
      int curDay = (int)(DateTime.UtcNow - new DateTime(2020, 1, 1)).TotalDays;
      // Only a later day counts, so repeated calls on the same day, or a clock set back, return
      // the stored count unchanged; for example with LastDay 100, today 102 and UserDays 5, both
      // values become 6 and 102.
      if (curDay > LastDay)
      {
        int newValue = UserDays + 1;
        // Each assignment saves the file separately, so the count and the day are written one
        // after the other.
        UserDays.Value = newValue;
        LastDay.Value = curDay;
        return newValue;
      }

      return UserDays;
    }

    internal static readonly
      Setting<bool> MigrationWarningShown
        = new Setting<bool>("MigrationWarningShown", _ui, false);

    internal static readonly
      Setting<bool> SketchGridSnap
        = new Setting<bool>("SketchGridSnap", _ui, false);

    public static readonly Setting<int> PrimaryUiLang
      = new Setting<int>("PrimaryUiLang", _ui, 0);

    /// <summary>
    /// Stored numbers that match no Language member, for example from a changed enum, fall back to
    /// English.
    /// </summary>
    public static Language PrimaryUiLanguage
    {
      get
      {
        int value = PrimaryUiLang;
        if (Enum.IsDefined(typeof(Language), value))
          return (Language)value;

        return Language.English;
      }
    }

    public static readonly
      Setting<bool> AutomaticDocumentationContent
        = new Setting<bool>("AutomaticDocumentationContent", _ui, true);

    /// <summary>
    /// Mode 1 is reduced, 3 is intense, and every other number, including the default 2, is
    /// balanced; the three per-mode overrides apply only when greater than zero.
    /// </summary>
    public static readonly Setting<int> MultiThreading
      = new Setting<int>("MultiThreading", _ui, 2);

    public static readonly Setting<int> ReducedThreads
      = new Setting<int>("ReducedThreads", _ui, 0);

    public static readonly Setting<int> BalancedThreads
      = new Setting<int>("BalancedThreads", _ui, 0);

    public static readonly Setting<int> IntenseThreads
      = new Setting<int>("IntenseThreads", _ui, 0);

    /// <summary>
    /// The resolved count is cached, so after MultiThreading or an override changes,
    /// ReevaluateThreadCount must be called before the new value takes effect.
    /// </summary>
    public static int ThreadCount
    {
      get
      {
        int value = _resolvedThreadCount;
        // Zero means nothing has been resolved yet, which also happens on the first read.
        if (value <= 0)
        {
          ReevaluateThreadCount();
          value = _resolvedThreadCount;
        }

        // Guarantees at least one thread even if an override or the cache is negative.
        return Math.Max(value, 1);
      }
    }

    private static int _resolvedThreadCount;

    /// <summary>
    /// With 8 logical cores and no overrides, reduced gives 2, balanced 4 and intense 8; with 4
    /// cores, reduced gives 1.
    /// </summary>
    internal static void ReevaluateThreadCount()
    {
      switch (MultiThreading.Value)
      {
        case 1: // Reduced
          _resolvedThreadCount = ReducedThreads;
          if (_resolvedThreadCount <= 0)
            _resolvedThreadCount = LogicalCores <= 4 ? 1 : 2;

          break;
        case 3: // Intense
          _resolvedThreadCount = IntenseThreads;
          if (_resolvedThreadCount <= 0)
            _resolvedThreadCount = LogicalCores;

          break;
        default: // Balanced
          _resolvedThreadCount = BalancedThreads;
          if (_resolvedThreadCount <= 0)
            _resolvedThreadCount = BalancedCores;

          break;
      }
    }

    /// <summary>
    /// Zero marks the core count as not yet read; Environment.ProcessorCount is queried once and
    /// cached.
    /// </summary>
    private static int _logicalCores = 0;

    public static int LogicalCores
    {
      get
      {
        int cores = _logicalCores;
        if (cores == 0)
        {
          cores = Math.Max(1, Environment.ProcessorCount);
          _logicalCores = cores;
        }

        return cores;
      }
    }

    /// <summary>
    /// Cached after first use, just like the logical core count.
    /// </summary>
    private static int _balancedCores = 0;

    public static int BalancedCores
    {
      get
      {
        int cores = _balancedCores;
        if (cores == 0)
        {
          // Half of the logical cores, rounded down, but never below 1; a single-core machine
          // gives 0 here and is raised to 1.
          cores = Math.Max(1, LogicalCores / 2);
          _balancedCores = cores;
        }

        return cores;
      }
    }

    public static readonly Setting<bool> TranslateMenus
      = new Setting<bool>("TranslateMenus", _ui, true);

    public static readonly Setting<bool> TranslateTooltips
      = new Setting<bool>("TranslateTooltips", _ui, true);

    public static readonly Setting<bool> TranslateMessages
      = new Setting<bool>("TranslateMessages", _ui, true);

    public static readonly Setting<bool> TranslateObjects
      = new Setting<bool>("TranslateObjects", _ui, true);

    #endregion

    #region Warnings

    /// <summary>
    /// Clip receives bounds 1 and 5; the default is 3.
    /// </summary>
    public static readonly Setting<int> MeritWarning
      = new Setting<int>("MeritWarning", _app, 3, m => m.Clip(1, 5));

    #endregion

    #region Miscellaneous

    public static readonly Setting<bool> DuplicateInputs
      = new Setting<bool>("DuplicateInputs", _app, false);

    public static readonly Setting<int> DelayPeriod
      = new Setting<int>("DelayPeriod", _app, 500);

    /// <summary>
    /// The default mask sets bits 1, 3, 5, 9 and 11, which is 2 + 8 + 32 + 512 + 2048 = 2602.
    /// </summary>
    public static readonly Setting<int> AutoSaveReasons
      = new Setting<int>("AutoSaveReasons", _app,
        1 << 1 | 1 << 3 | 1 << 5 | 1 << 9 | 1 << 11);

    public static bool IsAutoSaveReason(AutoSaveReason reason)
    {
      // Unspecified always passes the filter, whatever bits the user has cleared.
      if (reason == AutoSaveReason.Unspecified)
        return true;

      // The enum value is used directly as a mask, so a reason of 8 passes the default 2602, while
      // 4 does not since 4 & 2602 is 0.
      int bit = (int)reason;
      return (bit & AutoSaveReasons) != 0;
    }

    public static readonly Setting<bool> CacheAutoSaveData
      = new Setting<bool>("CacheAutoSaveData", _app, true);

    #endregion
  }
}
