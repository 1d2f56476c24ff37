/*
 * Hosts a WPF element inside a Windows Forms ElementHost by wrapping it in an inner Border,
 * WpfHost, which raises MeasureChanged whenever its measured size changes. When HostObject is an
 * object properties page, those changes are scaled to pixels and passed to the native page so it
 * can update its scroll bars. The constructor wraps the element, sets the view model and derives
 * the minimum and starting sizes from DPI-scaled WPF sizes, all between SuspendLayout and
 * ResumeLayout. The file also has a visual-parent search helper and a converter that picks the
 * localized name closest to the current UI culture.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using System.Windows.Forms.Integration;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Markup;
using System.Windows.Media;
using System.ComponentModel;
using System.Windows.Automation;
using RhinoWindows.Interop;
using Rhino.Runtime;
using Rhino.UI;
using WControls = System.Windows.Controls;

namespace RhinoWindows.Controls
{
  /// <summary>
  /// Hosts a WPF framework element inside a .NET Windows Forms control.  Base class for MVVM bound WPF elements.
  /// </summary>
  public abstract class WpfElementHostBase : ElementHost
  {
    /// <summary>
    /// Inner Border that becomes Child; its MeasureChanged event drives NativeLayoutUpdated.
    /// </summary>
    WpfHost m_host;
    const int WM_SETREDRAW = 0x000B;
    /// <summary>
    /// Last measured size sent to the page. It starts at zero, so the first positive height always
    /// goes through.
    /// </summary>
    Size m_previous_size = new Size(0.0, 0.0);

    #region Constructor

    /// <summary>
    /// Initialize a new instance of the WpfElementHostBase class with the specified framework element.
    /// </summary>
    /// <param name="frameworkElement">The framework element to host.</param>
    /// <param name="viewModel">The view model to assign, may be null.</param>
    /// <param name="localize">true to localize the framework element.</param>
    protected WpfElementHostBase(FrameworkElement frameworkElement, INotifyPropertyChanged viewModel, bool localize)
    {
      // From ElementHost
      SetStyle(ControlStyles.ResizeRedraw | ControlStyles.OptimizedDoubleBuffer, true);

      if (frameworkElement == null)
        throw new ArgumentNullException(nameof(frameworkElement));

      // Make dragging work - moved here instead of WpfHost, because this is just easier to attach to a single instance of framwork element at a time.
      var dropProxyHost = new Eto.Wpf.Forms.WpfShellDropBehavior(frameworkElement);
      frameworkElement.AllowDrop = true;

      // Fills the get-only property and turns on layout rounding. The pattern test always succeeds
      // here because null was rejected above.
      if ((FrameworkElement = frameworkElement) is FrameworkElement fe)
        fe.UseLayoutRounding = true;

      frameworkElement.Loaded += (sender, e) =>
      {
        // The hook is added on Loaded because the element only has an HwndSource once it is
        // connected to a window.
        var presentation_source = PresentationSource.FromVisual(frameworkElement);
        if(presentation_source is HwndSource hwnd_source)
        {
          hwnd_source.AddHook(HookProc);
          AutomationProperties.SetName(hwnd_source.RootVisual, "host");
        }    
      };
      frameworkElement.LostKeyboardFocus += (sender, e) =>
      {
        // When keyboard focus leaves WPF entirely (NewFocus is null), any enclosing DataGrid
        // commits its pending edit.
        if (e.NewFocus == null && e.OldFocus != null)
          (e.OldFocus as DependencyObject).GetVisualParent<WControls.DataGrid>()?.CommitEdit();
      };
      TextOptions.SetTextFormattingMode(frameworkElement, TextFormattingMode.Display);
      VisibleChanged += (sender, e) =>
      {
        if (Visible)
          Redraw();
      };

      m_host = new WpfHost { Child = frameworkElement, ElementHost = this };

      // Minimum sizes are converted from WPF units to pixels. An unset (NaN) minimum becomes 0,
      // which TryToMakeSize then rejects.
      double min_width = ScaleWpfValue(this, frameworkElement.MinWidth, true, true),
             min_height = ScaleWpfValue(this, frameworkElement.MinHeight, true, true);

      // Suspends layout so that setting Child, MinimumSize and Size leads to a single layout pass
      // at ResumeLayout.
      SuspendLayout();
      Child = m_host;

      if(viewModel != null)
        ViewModel = viewModel;

      if(TryToMakeSize(min_width, min_height, out System.Drawing.Size minimum))
        MinimumSize = minimum;
      // If measuring fails, this is Size.Empty (negative infinity), so Math.Max falls back to
      // MinimumSize. Each dimension takes the larger value: minimum 200x100 and element 150x300
      // give 200x300.
      Size element_size = GetElementPixelSize(frameworkElement);

      if(TryToMakeSize(Math.Max(MinimumSize.Width, element_size.Width), Math.Max(MinimumSize.Height, element_size.Height), out System.Drawing.Size size))
        Size = size;

      // Subscribed only after the initial sizing, so construction does not call into the page.
      m_host.MeasureChanged += NativeLayoutUpdated;

      if(localize)
        WindowsLocalization.WpfExtensions.Localize(frameworkElement, string.Empty);

      ResumeLayout();
    }

    /// <summary>
    /// Truncates to int and accepts only positive, non-NaN sizes. For example, 120.9 x 0.5 becomes
    /// 120 x 0, so the result is false and size is Empty.
    /// </summary>
    bool TryToMakeSize(double width, double height, out System.Drawing.Size size)
    {
      bool valid = false;
      try {
        int w = (int)width, h = (int)height;
        if(w > 0 && h > 0 && !double.IsNaN(width) && !double.IsNaN(height)) {
          size = new System.Drawing.Size(w, h);
          valid = true;
        }
        else {
          size = System.Drawing.Size.Empty;
        }
      }
      catch(ArgumentException) {
        size = System.Drawing.Size.Empty;
      }

      return valid;
    }

    protected override void OnSizeChanged(EventArgs e)
    {
      base.OnSizeChanged(e);
    }

    protected override void OnGotFocus(EventArgs e)
    {
      // Skips base focus handling while the element is not connected to any presentation source.
      if(PresentationSource.FromVisual(FrameworkElement) == null)
        return;

      base.OnGotFocus(e);
    }

    protected override CreateParams CreateParams {
      get {
        var par = base.CreateParams;
        par.ExStyle |= 0x10000;
        return par;
      }
    }
    #endregion

    #region Properties


    /// <summary>
    /// Gets or sets the data context in the host.
    /// </summary>
    public object HostObject { get; set; }

    /// <summary>
    /// Gets the main visual in the host.
    /// </summary>
    public FrameworkElement FrameworkElement { get; }

    /// <summary>
    /// Set in the constructor only when it is non-null, after Child has been assigned.
    /// </summary>
    public abstract INotifyPropertyChanged ViewModel { get; set; }
    #endregion

    #region Methods
    protected virtual IntPtr HookProc(IntPtr hwnd, int message, IntPtr wParam, IntPtr lParam, ref bool handled)
    {
      switch(message) {
        // Workaround for text box regeneration issue
        // http://social.msdn.microsoft.com/Forums/en-US/winformsinteropwpfprevious/thread/4996746c-5a11-42d7-aa09-2161ed94134e
        case 0x0008/*WM_KILLFOCUS*/:
          // For WM_KILLFOCUS, wParam is the window gaining focus. WPF focus is cleared only when
          // that window is neither this one nor one of its children. handled stays false, so
          // default processing still runs.
          IntPtr window = wParam;
          if(window != hwnd && !RhinoWindows.Interop.UnsafeNativeMethods.IsChild(hwnd, window))
            Keyboard.ClearFocus();
          break;

        case 0x0087/*WM_GETDLGCODE*/:
          {
            // Marks the message handled so this fixed dialog code reaches the dialog manager
            // instead of the default reply.
            handled = true;
            return new IntPtr(13);
          }
      }

      return IntPtr.Zero;
    }

    private void Redraw()
    {
      Refresh();
    }
    #endregion

    void NativeLayoutUpdated(object sender, EventArgs e)
    {
      // Only object properties pages react to measure changes; any other HostObject ignores them.
      if ((HostObject as Rhino.UI.ObjectPropertiesPage) is Rhino.UI.ObjectPropertiesPage page)
      {
        if (FrameworkElement == null)
          return;

        try
        {
          Size measure_size = m_host.MeasureSize;

          // Returns early when the height is positive and unchanged. A zero height always
          // proceeds: previous 240 and new 240 returns, while new 0 continues.
          if (measure_size.Height > 0 && Math.Abs(measure_size.Height - m_previous_size.Height) < float.Epsilon)
            return;

          m_previous_size = measure_size;

          // Rounds up after scaling: 100.2 units at 144 DPI give 150.3, then 151 pixels.
          int new_height = (int)Math.Ceiling(ScaleWpfValue(this, measure_size.Height, true, true));

          // Passes the content height to the native page; the control repaints only when that call
          // returns true.
          if (UnsafeNativeMethods.CRhCmnObjectPropertiesDialogPage_UpdateScrollBars(RhinoPageHooks.UnmanagedIRhinoPagePointerFromPage(page), 0, new_height))
            Redraw();
        }
        catch (Exception ex)
        {
          HostUtils.ExceptionReport(ex);
        }
        finally
        {
          // Runs after every path, including the early return inside try and any exception.
          UnsafeNativeMethods.RHC_ON_FPU_Init();
        }

      }
    }

    #region Suspend/Resume
    void Suspend()
    {
      // WM_SETREDRAW with wParam 0 turns painting off. The message goes straight to the default
      // window procedure.
      var m = Message.Create(Handle, WM_SETREDRAW, IntPtr.Zero, IntPtr.Zero);
      NativeWindow nw = NativeWindow.FromHandle(Handle);
      nw.DefWndProc(ref m);
    }

    void Resume()
    {
      // Hides the control, turns painting back on, invalidates it and shows it again, forcing a
      // full repaint.
      Visible = false;
      var wParam = new IntPtr(1);
      var m = Message.Create(Handle, WM_SETREDRAW, wParam, IntPtr.Zero);
      NativeWindow nw = NativeWindow.FromHandle(Handle);
      nw.DefWndProc(ref m);

      Invalidate();
      Visible = true;
    }

    #endregion

    #region Static Methods

    public static Size GetElementPixelSize(UIElement element)
    {
      try
      {
        // Identity stays if no composition target is found, leaving the size in WPF units.
        Matrix transformMatrix = Matrix.Identity;
        PresentationSource source = PresentationSource.FromVisual(element);
        if (source?.CompositionTarget != null)
        {
          transformMatrix = source.CompositionTarget.TransformToDevice;
        }
        else
        {
          // A temporary HwndSource is created only to read the device transform and is disposed
          // right away.
          using (HwndSource hwndSource = new HwndSource(new HwndSourceParameters()))
          {
            if (hwndSource.CompositionTarget != null)
            {
              transformMatrix = hwndSource.CompositionTarget.TransformToDevice;
            }
          }
        }

        // Measures with unlimited space only if the element has no desired size yet.
        if(element.DesiredSize == default)
          element.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));

        // Applies the device transform; a 100x50 desired size at scale 1.5 gives 150x75.
        var size = (Size)transformMatrix.Transform((Vector)element.DesiredSize);

        return size;
      }
      catch (Exception ex)
      {
        HostUtils.ExceptionReport(ex);
        return System.Windows.Size.Empty;
      }
      finally
      {
        UnsafeNativeMethods.RHC_ON_FPU_Init();
      }

    }

    /// <summary>
    /// Scales control from WPF pixels to logical (96 dpi) pixels.
    /// </summary>
    /// <param name="value"> value in WPF pixels,
    /// where WPF pixel = 1/96 inch (horizontal or vertical)</param>
    /// <param name="toPixel">true if scaling from logical to physical pixel</param>
    /// <param name="useXScale">true to use the horizontal scale, false to use the vertical scale</param>
    /// <returns></returns>
    public static double ScaleWpfValue(System.Windows.Forms.Control control, double value, bool toPixel, bool useXScale)
    {
      // Unset lengths (NaN), such as Width, count as 0.
      if (double.IsNaN(value))
        return 0;

      // The factor is DPI/96. At 144 DPI, 100 becomes 150 to pixels, and 150 becomes 100 back to
      // logical units.
      double horizontalScale, verticalScale;
      // DPI is read from a new Graphics for the control on each call.
      using (System.Drawing.Graphics graphRef = control.CreateGraphics())
      {
        horizontalScale = graphRef.DpiX;
        verticalScale = graphRef.DpiY;
      }
      // Convert from WPF pixel units to device units
      double factor = useXScale ? horizontalScale : verticalScale;
      // Scale to physical device
      if (toPixel)
        return value * (WpfDevicePixelToInch * factor);  // convert to physical
      else
        return value / (WpfDevicePixelToInch * factor); // convert to logical
    }

    // loosely based off http://stackoverflow.com/questions/3286875/windows-dpi-scaling-applied-to-wpf-applications
    const double WpfDevicePixelToInch = /*WPF Pixel*/ (1.0) / 96.0;

    #endregion

    /// <summary>
    /// Border placed between the ElementHost and the hosted element so that measure results can be
    /// observed.
    /// </summary>
    internal class WpfHost : Border
    {
      public WpfElementHostBase ElementHost { get; set; }

      public event EventHandler MeasureChanged;
      public Size MeasureSize { get; private set; }

      protected override Size MeasureOverride(Size constraint)
      {
        // For properties pages the height is left unconstrained, so the measured height is the
        // full content height that the page scrolls.
        if(ElementHost.HostObject is Rhino.UI.ObjectPropertiesPage)
          constraint = new Size(constraint.Width, double.PositiveInfinity);

        Size size = base.MeasureOverride(constraint);
        // The event fires only when the measured size actually differs from the last one.
        if(MeasureSize != size)
        {
          MeasureSize = size;
          MeasureChanged?.Invoke(this, EventArgs.Empty);
        }

        return size;
      }
    }
  }

  /// <summary>
  /// Extension methods used by the focus handling above.
  /// </summary>
  static class WpfExtensions
  {
    /// <summary>
    /// Finds the first visual parent.  Adapted from: https://stackoverflow.com/a/971494
    /// </summary>
    /// <typeparam name="T"></typeparam>
    /// <param name="control"></param>
    /// <returns></returns>
    public static T GetVisualParent<T>(this DependencyObject control) where T : class
    {
      // Content elements are not visuals, so their logical content parents are walked first. The
      // start element itself is never returned.
      while (control is ContentElement content)
      {
        control = ContentOperations.GetParent(content);

        if (control is T)
          return control as T;
      }

      // Then walks the visual tree until a parent of type T is found or the parent is null, which
      // yields null.
      while (control is Visual || control is System.Windows.Media.Media3D.Visual3D)
      {
        control = VisualTreeHelper.GetParent(control);

        if (control is T)
          return control as T;
      }

      return null;
    }
  }

  /// <summary>
  /// Converts LocalizedName dictinaries to their target culture's string.
  /// </summary>
  public class XmlLanguageConverter : System.Windows.Data.IValueConverter
  {
    /// <summary>
    /// Created on first access to Instance.
    /// </summary>
    static XmlLanguageConverter instance;
    public static XmlLanguageConverter Instance { get { return instance ?? (instance = new XmlLanguageConverter()); } }

    #region IValueConverter Members

    public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
      // Only string targets are converted; other targets, and values that are not language
      // dictionaries, give null.
      if(targetType != typeof(string))
        return null;

      var nameDictionary = value as IDictionary<XmlLanguage, string>;
      if(nameDictionary == null)
        return null;

      return GetDisplayName(nameDictionary);
    }

    public static string GetDisplayName(IDictionary<XmlLanguage, string> nameDictionary)
    {
      // attempt to find
      var userLang = XmlLanguage.GetLanguage(System.Globalization.CultureInfo.CurrentUICulture.IetfLanguageTag);
      string result;
      // An exact match on the current UI language wins straight away.
      if(nameDictionary.TryGetValue(userLang, out result))
        return result;

      // find exact culture match or next closest match)
      var bestScore = -1;
      var bestName = string.Empty;
      foreach(var kvp in nameDictionary)
      {
        // The highest score wins and ties keep the earlier entry. Since 0 beats -1, the first
        // entry is used when nothing is related, and an empty dictionary returns the empty string.
        var score = GetRelatedness(kvp.Key, userLang);
        if(score > bestScore)
        {
          bestScore = score;
          bestName = kvp.Value;
        }
      }
      return bestName;
    }

    static int GetRelatedness(XmlLanguage keyLang, XmlLanguage userLang)
    {
      try
      {
        var keyCulture = System.Globalization.CultureInfo.GetCultureInfoByIetfLanguageTag(keyLang.IetfLanguageTag);
        var userCulture = System.Globalization.CultureInfo.GetCultureInfoByIetfLanguageTag(userLang.IetfLanguageTag);
        // Reduces a specific user culture to its neutral parent, e.g. de-CH becomes de.
        if(!userCulture.IsNeutralCulture)
          userCulture = userCulture.Parent;

        // Scores 2 when the key is a prefix of the user tag (key de, user de-CH) or equals the
        // user's neutral culture.
        if(IsPrefixOf(keyLang.IetfLanguageTag, userLang.IetfLanguageTag) || userCulture.Equals(keyCulture))
          return 2;
        // Scores 1 for a sibling: the user tag minus its last subtag prefixes the key (de-CH gives
        // de, which prefixes de-DE), or the key's parent is the user's neutral culture.
        if(IsPrefixOf(TrimSuffix(userLang.IetfLanguageTag), keyLang.IetfLanguageTag) || userCulture.Equals(keyCulture.Parent))
          return 1;
      }
      catch(ArgumentException)
      {
        // just ignore culture getter exceptions
      }

      // Unknown tags throw ArgumentException, which is caught above and scores 0.
      return 0;
    }

    static string TrimSuffix(string tag)
    {
      var dashIndex = tag.LastIndexOf('-');
      // Drops the last subtag: zh-Hant-TW becomes zh-Hant; a tag with no dash comes back
      // unchanged.
      return dashIndex > 0 ? tag.Substring(0, dashIndex) : tag;
    }

    static bool IsPrefixOf(string prefix, string tag)
    {
      // Ordinal and case-sensitive; the tag must be longer, with a dash right after the prefix. So
      // de matches de-CH but not des or de itself.
      return prefix.Length < tag.Length
          && tag[prefix.Length] == '-'
          && string.CompareOrdinal(prefix, 0, tag, 0, prefix.Length) == 0;
    }

    // not needed
    public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
      // One-way binding only.
      throw new NotSupportedException();
    }

    #endregion
  }
}
