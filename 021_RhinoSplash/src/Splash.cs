/*
 * Runs a borderless splash window for Rhino that starts fully transparent and fades in. It shows
 * startup progress, license details, news, tips, a marketing image and tabs for the new, recent
 * and license panes, and fades out once Rhino has started. Splash_Load wires everything: it starts
 * asynchronous fetches whose continuations run on the UI scheduler, and a TaskCompletionSource
 * lets the news, tips and getting-started handlers wait for the splash settings. Two WinForms
 * timers drive the window: the autohide timer polls until SplashController reports Rhino
 * initialized and then starts the fade, and the fade timer steps Opacity and hides the view near
 * zero. PushOnTopOfMainFrame and the WndProc override keep this form directly above the main Rhino
 * window in z-order. Public methods such as SetStatusText, RhinoLoadComplete and SetFileToOpen
 * marshal onto the UI thread with Invoke, and several of them check FormIsClosing before touching
 * controls.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Linq;
using System.Resources;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;

using Rhino;
using Rhino.ApplicationSettings;
using Rhino.Runtime;
using Rhino.UI;

using RhinoWindows.Forms;
using RhinoWindows.WindowsLocalization;

namespace RhinoSplash
{
  /// <summary>
  /// Instances of this class manage the display of the splash form.
  /// </summary>
  sealed class Splash : Form
  {
    /// <summary>
    /// Win32 LoadCursor with a null instance loads one of the system's predefined cursors; the
    /// handle is wrapped in a Cursor when the pointer is over the logo, the avatar or the marketing
    /// image.
    /// </summary>
    [DllImport("user32.dll")]
    extern static IntPtr LoadCursor(IntPtr hInstance, int lpCursorName);
    private readonly IntPtr m_hand_cursor = LoadCursor(IntPtr.Zero, 32649); // 32649 stands for IDC_HAND

    /// <summary>
    /// Autohide polling period in milliseconds while Rhino is still starting; AutohideTimerTick
    /// switches to the shorter interval below once SplashController.RhinoIsInitialized is true.
    /// </summary>
    private const int AUTOHIDE_TIMER_INTERVAL = 2000;
    private const int AUTOHIDE_TIMER_INTERVAL_AFTER_INITINSTANCE = 200;
    /// <summary>
    /// Fade timer period in milliseconds. FadeTimerTick divides the durations below by the timer
    /// interval to get a step count, so at 50 ms a 300 ms fade-in takes 6 steps of about 0.167
    /// opacity and a 500 ms fade-out takes 10 steps of 0.1.
    /// </summary>
    private const int FADE_TIMER_INTERVAL = 50;
    private const double FADEOUT_DURATION = 500;
    private const double FADEIN_DURATION = 300;
    /// <summary>
    /// SetWindowPos flags that keep size and position, skip the redraw and do not activate, so the
    /// calls using them change only the z-order.
    /// </summary>
    private const uint SWP_NOSIZE = 0x0001;
    private const uint SWP_NOMOVE = 0x0002;
    private const uint SWP_NOREDRAW = 0x0008;
    private const uint SWP_NOACTIVATE = 0x0010;
    /// <summary>
    /// Steps Opacity up or down. It is created with the components container so Dispose releases
    /// it, and it is started by Splash_Shown for the fade-in and by BeginFade for the fade-out.
    /// </summary>
    private readonly System.Windows.Forms.Timer m_fade_timer;
    /// <summary>
    /// Created in Splash_Load only when not showing as help, so it can be null; code outside its
    /// own tick handler checks for null before using it.
    /// </summary>
    private System.Windows.Forms.Timer m_autohide_timer;
    /// <summary>
    /// When true, TurnOnWndProc, the panel enable and disable methods, the license refresh and the
    /// Invoke-marshalled callbacks return without touching controls.
    /// </summary>
    internal bool FormIsClosing = false;
    /// <summary>
    /// Copy of the window handle, set by OnHandleCreated and cleared by OnHandleDestroyed. The
    /// native z-order code tests it against zero instead of reading Handle, which would create the
    /// window if it did not exist yet.
    /// </summary>
    private IntPtr m_safe_handle = IntPtr.Zero;
    /// <summary>
    /// Marketing image and its optional hover version; MouseLeave restores the first one, and
    /// MouseMove falls back to it when no hover image was loaded.
    /// </summary>
    private Bitmap m_marcomBitmap;
    private Bitmap m_marcomHoverBitmap;
    /// <summary>
    /// Set by OpenMarcomLink and not cleared anywhere in this class. Once it is true,
    /// PushOnTopOfMainFrame and MakeTopmost return at once, so the form stops reordering windows or
    /// making itself topmost.
    /// </summary>
    private bool m_doNotMessWithWindowOrders = false;

    /// <summary>
    /// Normal and hot close-button images, swapped by the button's MouseEnter and MouseLeave
    /// handlers.
    /// </summary>
    private Bitmap ImgBtnClose { get; }
    private Bitmap ImgBtnCloseHot { get; }

    /// <summary>
    /// Loads the DPI-scaled close-button icons and places the button in the top-right corner. It
    /// then starts building the license text without awaiting it. The fade timer is made here
    /// because Splash_Shown and BeginFade use it even in help mode; the autohide timer is made
    /// later, in Splash_Load.
    /// </summary>
    public Splash()
    {
      FormUtilities.Initialize(this);

      InitializeComponent();

      m_fade_timer = new System.Windows.Forms.Timer(components);

      var assembly = GetType().Assembly;

      var closeButtonSize = Dpi.ScaleInt(20);
      ImgBtnClose = DrawingUtilities.LoadBitmapWithScaleDown("RhinoSplash.Resources.splash_close.ico", closeButtonSize, assembly);
      ImgBtnCloseHot = DrawingUtilities.LoadBitmapWithScaleDown("RhinoSplash.Resources.splash_close_mouseover.ico", closeButtonSize, assembly);
      m_btnClose.BackgroundImage = ImgBtnClose;
      m_btnClose.Size = new Size(ImgBtnClose.Height, ImgBtnClose.Width);
      m_btnClose.Top = 0;
      // The left edge is the form width minus the button width, so the button sits flush with the
      // right border; a 600-pixel form and a 30-pixel button give 570.
      m_btnClose.Left = this.Width - (m_btnClose.Width);

      m_txtLicenseInfo.MouseDown += (M_txtLicenseInfo_MouseDown); // need a stop flag so the serial not masked

      // Not awaited: the method moves itself onto the UI thread when needed and reports its own
      // exceptions through HostUtils.
      RefreshLicenseDetailsPaneAsync();
    }

    /// <summary>
    /// When true the splash acts as a help view: it gets no autohide timer and no progress bar,
    /// skips z-order forcing, does not fade on deactivate and ignores a file named on the command
    /// line.
    /// </summary>
    public bool ShowingAsHelp { get; set; }

    /// <summary>
    /// Turned on by TurnOnWndProc or RhinoLoadComplete; until then WndProc passes every message
    /// straight through.
    /// </summary>
    private bool UseCustomWndProc { get; set; }
    /// <summary>
    /// Guards RefreshLicenseDetailsPaneAsync so the license text is built only once. It is set only
    /// after a non-empty serial number is found, and it is cleared on FormClosed and when
    /// TextChanged asks for a rebuild.
    /// </summary>
    private bool m_b_license_is_initialized = false;

    protected override void OnHandleCreated(EventArgs e)
    {
      base.OnHandleCreated(e);
      m_safe_handle = this.Handle;
    }

    protected override void OnHandleDestroyed(EventArgs e)
    {
      // Cleared before the base call, so the native z-order code sees zero while the window is
      // being torn down.
      m_safe_handle = IntPtr.Zero;
      base.OnHandleDestroyed(e);
    }

    /// <summary>
    /// Stops both timers before the base closing logic runs, so no tick handler reorders or fades
    /// the form while it closes.
    /// </summary>
    protected override void OnClosing(CancelEventArgs e)
    {
      if (null != m_autohide_timer)
      {
        m_autohide_timer.Stop();
      }

      if (null != m_fade_timer)
      {
        m_fade_timer.Stop();
      }

      base.OnClosing(e);
    }


    /// <summary>
    /// While the custom handling is on and the window exists, this intercepts WM_WINDOWPOSCHANGING
    /// for a splash that is neither in help mode nor topmost. It rewrites the pending insert-after
    /// window to the window just above the main Rhino window. Being placed behind that window
    /// leaves this form directly above the main window, so any z-order change that Windows carries
    /// out keeps the splash stacked on the main frame.
    /// </summary>
    protected override void WndProc(ref Message m)
    {
      if (UseCustomWndProc)
      {
        if (IntPtr.Zero != m_safe_handle)
        {
          if (0x0046 == (int)m.Msg)
          {
            // The WM_WINDOWPOSCHANGING message is being sent
            if (!ShowingAsHelp)
            {
              if (!TopMost)
              {
                var mainframe_hwnd = Rhino.RhinoApp.MainWindowHandle();
                if (IntPtr.Zero != mainframe_hwnd)
                {
                  // NOTE: Do not use Rhino.UI.NativeMethods.WINDOWPOS here because
                  // our 64 bit WndProc is pointing at an integer that might
                  // be larger than 4 bytes.
                  var lpwindowpos = (WINDOWPOS)Marshal.PtrToStructure(m.LParam, typeof(WINDOWPOS));
                  // Only positions that include a z-order change are edited; a move or resize that
                  // carries SWP_NOZORDER ignores hwndInsertAfter anyway.
                  if ((int)WindowPosFlags.SWP_NOZORDER != ((int)WindowPosFlags.SWP_NOZORDER & lpwindowpos.flags) )
                  {
                    // GW_HWNDPREV gives the window immediately above the main window; if that is
                    // already this form, the order is correct and nothing is changed.
                    var wnd_after = UnsafeNativeMethods.GetWindow(mainframe_hwnd, NativeConstants.GW_HWNDPREV);
                    if (wnd_after != m_safe_handle)
                    {
                      lpwindowpos.hwndInsertAfter = wnd_after;
                      // Writes the edited structure back into the message buffer, so base.WndProc
                      // and Windows act on the new insert-after handle.
                      Marshal.StructureToPtr(lpwindowpos, m.LParam, true);
                    }
                  }
                }
              }
            }
          } 
        }
      } 
      base.WndProc(ref m);
    }

    /// <summary>
    /// Put this form above the main Rhino window.
    /// </summary>
    private void PushOnTopOfMainFrame()
    {
      // After OpenMarcomLink freezes window ordering, this method no longer pulls the form back
      // above the main window.
      if (m_doNotMessWithWindowOrders)
      {
        return;
      }

      // There is nothing to order while in help mode, before Rhino is initialized, or before the
      // window handle exists.
      if (ShowingAsHelp || !SplashController.RhinoIsInitialized || m_safe_handle == IntPtr.Zero)
        return;
      var mainwnd_hwnd = Rhino.RhinoApp.MainWindowHandle();
      if (mainwnd_hwnd == IntPtr.Zero)
        return;
      if (!UnsafeNativeMethods.IsWindowEnabled(mainwnd_hwnd))
      {
        // The main Rhino window has been disabled
        // so we are showing a modal window. Hide
        // this window so we don't cover modal windows
        SplashController.HideView();
        return;
      }

      // A topmost splash is first lowered to the normal band with HWND_NOTOPMOST. The main window
      // is then placed directly below this form by using this form as its insert-after window.
      if (TopMost)
      {
        if (SplashController.ChildDialogVisible)
          return; // Default dialog level window is visible. The dialog covers
                  // the main Rhino window so there is nothing to do.

        if (!InvokeRequired)
        {
          // NOTE - Only force non-top-most at the very beginning.
          // After that, the only time this window is "top" is when
          // it is covering the side bar/tab bar and there is no
          // reason to pull it out from in front
          TopMost = false;
        }


        // We need to force this dialog window into the default level
        UnsafeNativeMethods.SetWindowPos(m_safe_handle, UnsafeNativeMethods.HWND_NOTOPMOST, 0, 0, 0, 0, SWP_NOACTIVATE | SWP_NOREDRAW | SWP_NOMOVE | SWP_NOSIZE);

        // Move the main Rhino window just below this window
        UnsafeNativeMethods.SetWindowPos(mainwnd_hwnd, m_safe_handle, 0, 0, 0, 0, SWP_NOACTIVATE | SWP_NOREDRAW | SWP_NOMOVE | SWP_NOSIZE);
      }

      // backwd is the window directly above the main window. When it is not this form, the form is
      // placed just behind it, which puts the form right above the main window.
      IntPtr backwd = UnsafeNativeMethods.GetWindow(mainwnd_hwnd, NativeConstants.GW_HWNDPREV);
      if (backwd != m_safe_handle)
      {
        // When a child dialog is visible, the window currently above this form is remembered and
        // put back above it after the move, so the splash does not cover it.
        IntPtr sys_wnd = IntPtr.Zero;
        if (SplashController.ChildDialogVisible)
        {
          sys_wnd = UnsafeNativeMethods.GetWindow(m_safe_handle, NativeConstants.GW_HWNDPREV);
        }

        UnsafeNativeMethods.SetWindowPos(m_safe_handle, backwd, 0, 0, 0, 0, SWP_NOACTIVATE | SWP_NOREDRAW |
          SWP_NOMOVE | SWP_NOSIZE);

        if (sys_wnd != IntPtr.Zero)
          UnsafeNativeMethods.SetWindowPos(sys_wnd, m_safe_handle, 0, 0, 0, 0, SWP_NOACTIVATE | SWP_NOREDRAW |
          SWP_NOMOVE | SWP_NOSIZE);
      }

      // Enables the WINDOWPOSCHANGING handling in WndProc through the UI thread, only after the
      // reordering above has been done.
      RhinoApp.InvokeOnUiThread((Action)TurnOnWndProc);
    }

    private void TurnOnWndProc()
    {
      // Skipped while closing; otherwise RhinoApp.Wait runs first, so WndProc starts editing
      // z-order only after that call returns.
      if (FormIsClosing)
      {
        return;
      }

      RhinoApp.Wait();
      UseCustomWndProc = true;
    }

    private void m_btnClose_MouseEnter(object sender, EventArgs e)
    {
      m_btnClose.BackgroundImage = ImgBtnCloseHot;
    }

    private void m_btnClose_MouseLeave(object sender, EventArgs e)
    {
      m_btnClose.BackgroundImage = ImgBtnClose;
    }

    /// <summary>
    /// Passes the choice to the tab strip; the panes themselves are shown and hidden by the
    /// TabActivated and TabDeactivated handlers wired in Splash_Load.
    /// </summary>
    public void SetActiveTab(Tabs activeTab)
    {
      m_TabPanel.ActiveTab = activeTab;
    }

    /// <summary>
    /// Loads an Image from our Resources file. Designed to load the image closest
    /// to the DPI scale factor. Every image in resources may have a suffix
    /// that denotes the DPI scale factor for which it was designed.
    /// ex... UpdateAvailable@125 or UpdateAvailable@150 or UpdateAvailable@200
    /// 
    /// @125 is 125% scaling (120 DPI)
    /// @150 is 150% scaling (144 DPI)
    /// </summary>
    /// <param name="name">The name of the Resource without the DPI bit</param>
    /// <returns></returns>
    private static Image LoadDpiAwareImage(string name)
    {
      // The current scale value is compared directly with the number after '@' in each resource
      // key, and the key with the smallest number not below that value wins.
      var dpiScaleFactor = Dpi.DpiScale();

      // get all of the resource IDs
      ResourceSet resources = global::RhinoSplash.Properties.Resources.ResourceManager.GetResourceSet(System.Globalization.CultureInfo.CurrentUICulture, true, true);
      string candidateKey = null;
      int lowestDpiSeen = 0;
      string loweredName = name.ToLowerInvariant(); // for faster comparison

      // Example: with keys RhinoBetaLogo, RhinoBetaLogo@150 and RhinoBetaLogo@200 and a scale
      // value of 125, the keys at 150 and 200 qualify and 150 is chosen. A scale value above 200
      // finds no candidate, and the method returns null.
      foreach (System.Collections.DictionaryEntry resource in resources)
      {
        string key = (string)resource.Key;

        // parse out the dpi modifier, items follow the convention
        // of {name}@[0-9]+ where 125 is 125% DPI scaling, 150 is 150% dpi scaling, etc.
        // A missing modifier means 100%.
        string resName = "";
        int resDpi = 100;

        // A key without '@' keeps resDpi at 100; a suffix that fails to parse makes TryParse set
        // resDpi to 0.
        string[] parts = key.Split('@'); // at sign
        if (parts.Length >= 1)
        {
          resName = parts[0];
        }
        if (parts.Length >= 2)
        {
          Int32.TryParse(parts[1], out resDpi);
        }

        // if we found the resource name and the DPI scaling is greater than our desired
        // then check to see if it is closer to the target DPI than the last candidate
        // we saw (or the default if we haven't seen a candidate yet)
        if (resName.ToLowerInvariant().StartsWith(loweredName) && resDpi >= dpiScaleFactor)
        {
          // A lowestDpiSeen of 0 means no candidate has been taken yet, so the first qualifying
          // key is always accepted.
          if (resDpi < lowestDpiSeen || lowestDpiSeen == 0)
          {
            lowestDpiSeen = resDpi;
            candidateKey = key;
          }
        }
      }

      if (candidateKey != null)
      {
        return (Image)global::RhinoSplash.Properties.Resources.ResourceManager.GetObject(candidateKey);
      }

      return null;
    }

    /// <summary>
    /// Runs once before the form is first shown. It positions the form, sets the fonts and the
    /// DPI-specific logo, and starts the web and settings fetches, whose continuations run on the
    /// UI thread through the captured scheduler. settings starts as SplashSettings.Default and is
    /// replaced when loading succeeds; the hover, click and paint handlers below read it through
    /// the closure, so their behaviour follows the loaded values. settingsTask is completed with
    /// the loaded settings, or with the defaults when none come back.
    /// </summary>
    private void Splash_Load(object sender, EventArgs e)
    {
      SetInitialPosition();

      m_labelNews.Font = Fonts.BoldHeadingFont;
      m_labelTips.Font = Fonts.BoldHeadingFont;
      m_labelCopyright.Font = Fonts.SmallFont;
      m_splashProgressMsg.Font =  Fonts.NormalFont;
      m_txtLicenseInfo.Font = Fonts.SmallFont;

      m_rhinoHead.Image = LoadDpiAwareImage("RhinoBetaLogo");
      
      // Captured here on the UI thread, so each continuation below that is given this scheduler
      // can update controls directly.
      TaskScheduler scheduler = TaskScheduler.FromCurrentSynchronizationContext();

      SplashController.Data.GetSpecialLogoBitmapFromWebAsync()
        .ContinueWith((t) =>
        {
          // A failed or cancelled download keeps the logo chosen by LoadDpiAwareImage.
          if (t.Status == TaskStatus.RanToCompletion)
          {
            Bitmap specialLogo = t.Result;
            if (specialLogo != null)
            {
              m_rhinoHead.Image = specialLogo;
            }
          }
        }, scheduler);

      var settings = SplashSettings.Default;
      var settingsTask = new TaskCompletionSource<SplashSettings>();

      SplashSettings.GetSplashSettingsAsync()
        .ContinueWith(async (st) =>
        {
          // A faulted or cancelled settings fetch is treated like a null result and falls through
          // to the defaults branch.
          var splash_settings = st.Status == TaskStatus.RanToCompletion ? st.Result : null;
          if (splash_settings != null)
          {
            settings = splash_settings;
            // SetResult comes only after SetRemainingDays, so code awaiting settingsTask sees
            // settings on which that step has run.
            await settings.SetRemainingDays();
            settingsTask.SetResult(settings);
            var marcom_image_bytes = await SplashController.Data.GetImageOrDefaultAsync(settings.GetMarcomImageUri());
            if (null != marcom_image_bytes)
            {
              // The marketing image is shown only when news and tips are turned off; with them on,
              // the news and tips handlers show the RSS views instead.
              if (!settings.GetShowNewsTips())
              {
                m_marcomBitmap = marcom_image_bytes;
                m_marcomBox.BackgroundImage = marcom_image_bytes;
                m_marcomBox.Visible = true;
                if (settings.GetShowLearnMore())
                {
                  m_marcomButton.Visible = true;
                  m_marcomButton.Text = settings.GetShowLearnMoreLabel();
                  // With learn-more on, this button opens the marketing link; with it off, a click
                  // on the image itself does that (see the MouseClick handler below).
                  m_marcomButton.Click += (_, __) => OpenMarcomLink(settings);
                }
                else
                {
                  m_marcomButton.Visible = false;
                }

                // A missing hover image leaves m_marcomHoverBitmap null, and MouseMove then keeps
                // showing the normal bitmap.
                await SplashController.Data.GetImageOrDefaultAsync(settings.GetMarcomHoverImageUri()).ContinueWith(
                  t =>
                  {
                    if (t.Status == TaskStatus.RanToCompletion)
                    {
                      var img = t.Result;
                      if (null != img)
                      {
                        m_marcomHoverBitmap = img;
                        return;
                      }
                    }
                    m_marcomHoverBitmap = null;
                  }, scheduler);
              }
            }
          }
          else
          {
            settingsTask.SetResult(SplashSettings.Default);
          }
        }, scheduler)
        .Unwrap()
        .ContinueWith(t => HostUtils.ExceptionReport(t.Exception), TaskContinuationOptions.OnlyOnFaulted);

      SplashController.Data.GetNewsItemsAsync().ContinueWith(
        async t =>
      {
        if (t.Status == TaskStatus.RanToCompletion)
        {
          var rssNewsData = t.Result;
          if (null != rssNewsData)
          {
            // Waits for the settings before showing news, so the feed appears only if the loaded
            // or default settings allow it; the tips handler below follows the same pattern.
            await settingsTask.Task;
            if (settings.GetShowNewsTips())
            {
              m_labelNews.Visible = true;
              m_RssNews.Visible = true;

              m_RssNews.DisplayRssData(rssNewsData);
            }
          }
        }
      }, scheduler);

      SplashController.Data.GetTipsItemsAsync().ContinueWith(
        async t =>
      {
        if (t.IsCompleted)
        {
          var rssTipsData = t.Result;
          if (null != rssTipsData)
          {
            await settingsTask.Task;
            if (settings.GetShowNewsTips())
            {
              m_labelTips.Visible = true;
              m_RssTips.Visible = true;

              m_RssTips.DisplayRssData(rssTipsData);
            }
          }
        }
      }, scheduler);


      this.LocalizeForm();

      // Copyright
      m_labelCopyright.Text = m_labelCopyright.Text.Replace("[YEAR]", 2026.ToString());

      // Update available
      SplashController.Data.UpdateIsAvailable += ShowUpdateAvailableUserInterface;
      // Getting-started waits on the same settings task; the event handler below starts it without
      // awaiting.
      Func<Task> showGettingStartedAsync = async () =>
      {
        await settingsTask.Task;
        if (settings.GetShowGettingStarted())
          ShowGettingStartedUserInterface();
      };
      SplashController.Data.GettingStartedIsAvailable += () => { showGettingStartedAsync(); };

      // Close automatically if Rhino command is queued
      SplashController.Commands.RhinoCommandEnqueued += SplashController.DisableSplash;

      // Close automatically if a file is scheduled to open
      if (!ShowingAsHelp && SplashController.IsFileOnCommandLine())
      {
        // A file named on the command line is shown in the wait panel, the body panel is disabled
        // and the splash is scheduled to close.
        SetFileToOpen(SplashController.GetFileOnCommandLine());
        DisableMainBodyPanel();
        SplashController.Commands.ScheduleCloseSplash();
      }
      else
      {
        EnableMainBodyPanel();
      }

      
      // Help mode gets no autohide timer, so that splash does not fade out on its own once Rhino
      // has started.
      if (!ShowingAsHelp)
      {
        m_autohide_timer = new System.Windows.Forms.Timer(components)
        {
          Interval = AUTOHIDE_TIMER_INTERVAL
        };
        m_autohide_timer.Tick += AutohideTimerTick;
      }
      m_fade_timer.Tick += FadeTimerTick;
      m_fade_timer.Interval = FADE_TIMER_INTERVAL;
      
      m_splashProgress.Visible = !ShowingAsHelp;
      m_splashProgressMsg.Visible = !ShowingAsHelp;

      m_TabPanel.TabActivated += TabActivated;
      m_TabPanel.TabDeactivated += TabDeactivated;

      // Stretches the body panel down to the bottom edge of the form.
      MainBodyPanel.Height = this.Height - MainBodyPanel.Top;

      m_TemplatePanel.TemplateList.LinkClicked += TemplateList_LinkClicked;

      // Hover state shared by the marketing image handlers; a click opens the link only while the
      // pointer is over the image, between MouseMove and MouseLeave.
      var marcomHover = false;
      m_marcomBox.MouseClick += (_, __) =>
      {
        if (!settings.GetShowLearnMore() & marcomHover)
        {
          OpenMarcomLink(settings);
        }
      };
      m_marcomBox.MouseMove += (_, __) =>
      {
        var showLearnMore = settings.GetShowLearnMore();
        if (!showLearnMore)
          Cursor.Current = new Cursor(m_hand_cursor);
        marcomHover = true;
        // With learn-more off, hovering shows the hover bitmap when one was loaded and the normal
        // one otherwise; with learn-more on, the image stays the same, since the button handles
        // clicks.
        m_marcomBox.BackgroundImage = !showLearnMore ? m_marcomHoverBitmap ?? m_marcomBitmap : m_marcomBitmap;
        m_marcomBox.Invalidate();
      };
      m_marcomBox.MouseLeave += (_, __) =>
      {
        marcomHover = false;
        m_marcomBox.BackgroundImage = m_marcomBitmap;
        m_marcomBox.Invalidate();
      };

      m_marcomBox.Paint += (_, args) =>
      {
        // While hovering with learn-more off, draws a border GetMarcomHoverBorder pixels wide;
        // Inset alignment keeps the stroke inside the picture box.
        if (!settings.GetShowLearnMore() & marcomHover && settings.GetMarcomHoverBorder() > 0)
        {
          using (var pen = new Pen(SystemBrushes.ActiveBorder, settings.GetMarcomHoverBorder()))
          {
            var g = args.Graphics;
            pen.Alignment = PenAlignment.Inset;
            g.DrawRectangle(pen, 0, 0, m_marcomBox.Size.Width, m_marcomBox.Size.Height);
          }
        }
      };

      // Not awaited. Its tab change is posted to the UI thread and runs after the synchronous
      // SetActiveTab below, so a license warning overrides the Recent or New default.
      CheckLicenseAndMaybeSetActiveTab();

      SetActiveTab(SplashController.RecentFileExists ? Tabs.Recent : Tabs.New);

    }

    /// <summary>
    /// Runs the installation and expiry checks off the UI thread and selects the License tab back
    /// on the UI thread when the result is true. That covers evaluation and timed evaluation
    /// installs, and an expiring license with fewer than 22 days left: 21 days switches the tab, 22
    /// does not.
    /// </summary>
    private async Task CheckLicenseAndMaybeSetActiveTab()
    {
      await Task.Run(() =>
     {
       var license = RhinoApp.InstallationType == Installation.Evaluation ||
                     RhinoApp.InstallationType == Installation.EvaluationTimed ||
                    (RhinoApp.LicenseExpires && RhinoApp.DaysUntilExpiration < 22) == true;
       return license;
     }).ContinueWith(t =>
       {
         if (t.IsCompleted && t.Result)
         {
           SetActiveTab(Tabs.License);
         }
       }, TaskScheduler.FromCurrentSynchronizationContext());
    }


    /// <summary>
    /// When Rhino has a saved main-window rectangle, centers the splash on the working area of the
    /// screen holding it. For a 1920x1040 working area at the origin and an 800x500 form, the
    /// location is (560, 270). Without a saved rectangle, Windows centers the form on the screen.
    /// </summary>
    private void SetInitialPosition()
    {
      bool b_sartingpositionisvalid = Rhino.ApplicationSettings.AppearanceSettings.InitialMainWindowPosition(out var located_rectanle);
      if (b_sartingpositionisvalid)
      {
        var screen_rect = Screen.GetWorkingArea(located_rectanle);
        this.StartPosition = FormStartPosition.Manual;
        Rectangle r = screen_rect;
        Point p = new Point(r.Location.X + (r.Width - this.Width) / 2, r.Location.Y + (r.Height - this.Height) / 2);
        this.Location = p;
      }
      else
      {
        this.StartPosition = FormStartPosition.CenterScreen;
      }
    }


    /// <summary>
    /// Advances one fade step per tick after first pulling the form above the main window. During a
    /// fade-out, a pointer inside the form pins Opacity at 0.99 and skips the step, so the fade
    /// resumes once the pointer leaves; a visible child dialog does the same in either direction.
    /// Each step adds 1/(duration/interval) and clamps the result to 0..1, and a fade-in drops
    /// TopMost once it passes 0.9. Near zero the timer stops and the view is hidden; near one the
    /// timer stops and the usage statistics dialog is shown modally if it has not been shown
    /// before.
    /// </summary>
    private void FadeTimerTick(object sender, EventArgs e)
    {

      PushOnTopOfMainFrame();

      if (!m_fading_in)
      {
        if (this.TopMost && SplashController.RhinoIsInitialized)
          this.TopMost = false;

        var pos = Cursor.Position;
        if (this.DesktopBounds.Contains(pos))
        {
          Opacity = 0.99; // don't hide when mouse is still moving around in view
          return;
        }
      }

      if (SplashController.ChildDialogVisible)
      {
        this.Opacity = 0.99;
        return;
      }

      double current_opacity = Opacity;

      if (m_fading_in && current_opacity > 0.9)
        this.TopMost = false;

      // Fade-out from 0.99: steps = 500/50 = 10 and the increment is -0.1, so nine ticks reach
      // about 0.09 and the tenth goes below zero, where the clamp sets 0.
      var duration = ((m_fading_in) ? FADEIN_DURATION : FADEOUT_DURATION);
      var steps = duration / m_fade_timer.Interval;
      var increment = (m_fading_in) ? 1.0 / steps : -1.0 / steps;

      current_opacity += increment;
      if (current_opacity <= 0)
        current_opacity = 0;
      if (current_opacity >= 1)
        current_opacity = 1;

      Opacity = current_opacity;

      // After the clamp, these tests fire on the final step, and stopping the timer ends the fade
      // so no further ticks change Opacity.
      if (current_opacity < 0.0001)
      {
        m_fade_timer.Stop();
        SplashController.HideView();
      }

      if (current_opacity > 0.9999)
      {
        m_fade_timer.Stop();

        var dlg = new UsageStatsEnabledDialog();
        if (!dlg.HasBeenShown)
        {
          dlg.ShowDialog(this);
        }

      }
    }

    /// <summary>
    /// Polls every 2000 ms while Rhino starts and every 200 ms afterwards, each time pulling the
    /// form above the main window. A disabled main window stops this timer and hides the splash.
    /// Once Rhino is initialized, and neither help mode nor a child dialog is active, each tick
    /// calls BeginFade, which starts the fade-out unless Opacity is already near zero.
    /// </summary>
    private void AutohideTimerTick(object sender, EventArgs e)
    {
      PushOnTopOfMainFrame();

      var hwnd = RhinoApp.MainWindowHandle();
      if (hwnd == IntPtr.Zero)
        return;

      if (!UnsafeNativeMethods.IsWindowEnabled(hwnd))
      {
        m_autohide_timer.Stop();
        SplashController.HideView();
        return;
      }

      if (false == SplashController.RhinoIsInitialized)
        return;
      // Rhino has started

      m_autohide_timer.Interval = AUTOHIDE_TIMER_INTERVAL_AFTER_INITINSTANCE;

      if (!ShowingAsHelp && !SplashController.ChildDialogVisible)
      {
        BeginFade();
      }
    }


    /// <summary>
    /// Starts the fade-in from fully transparent and makes the close button the CancelButton, so
    /// Escape triggers it.
    /// </summary>
    private void Splash_Shown(object sender, EventArgs e)
    {
      if (!ShowingAsHelp)
        m_autohide_timer?.Start();
      this.Opacity = 0.0;
      m_fading_in = true;
      m_fade_timer.Start();
      this.CancelButton = m_btnClose;
      this.Focus();
    }

    private void Splash_Paint(object sender, PaintEventArgs e)
    {
      var rect = this.ClientRectangle;
      // DrawRectangle covers one pixel more than the given size, so shrinking by one keeps the
      // right and bottom edges of the border inside the client area.
      rect.Width -= 1;
      rect.Height -= 1;
      e.Graphics.DrawRectangle(new Pen(UiColors.Border, 1.0f), rect);
    }

    /// <summary>
    /// Losing activation starts the fade-out when SplashController allows hiding; in help mode the
    /// form stays as it is.
    /// </summary>
    private void Splash_Deactivate(object sender, EventArgs e)
    {
      if (ShowingAsHelp)
        return;

      if (SplashController.IsOkToHideView)
        BeginFade();
    }

    private void TemplateList_LinkClicked(object sender, LinkClickedEventArgs e)
    {
      SplashController.Commands.OpenTemplateFile(e.Url);
    }

    /// <summary>
    /// Each known tab hides its own pane; any other value, including NoActiveTab, throws.
    /// </summary>
    private void TabDeactivated(object sender, TabDeactivatedEventArgs e)
    {
      if (e.tab == Tabs.New)
      {
        m_TemplatePanel.Visible = false;
      }
      else if (e.tab == Tabs.Recent)
      {
        m_ThumbnailView.Visible = false;
      }
      else if (e.tab == Tabs.License)
      {
        m_LicensePanel.Visible = false;
      }
      else
      {
        throw new Exception("Unexpected tab: " + e.tab.ToString());
      }
    }

    /// <summary>
    /// The thumbnail view is built and filled from the recent files only the first time the Recent
    /// tab opens; later activations just make it visible.
    /// </summary>
    private void TabActivated(object sender, TabActivatedEventArgs e)
    {
      if (e.tab == Tabs.New)
      {
        m_TemplatePanel.Visible = true;
      }

      if (e.tab == Tabs.License)
      {
        m_LicensePanel.Visible = true;
      }

      if (e.tab == Tabs.Recent)
      {
        if (false == m_ThumbnailView.Constructed)
        {
          m_ThumbnailView.Construct();
          ShowRecentFileList();
        }
        m_ThumbnailView.Visible = true;
      }
    }

    private void Splash_FormClosed(object sender, FormClosedEventArgs e)
    {
      // The license guard is cleared after the controller drops its view.
      SplashController.DestroyView();
      m_b_license_is_initialized = false;
    }

    /// <summary>
    /// Alt+O opens the file dialog through the command object; all other keys are ignored.
    /// </summary>
    private void Splash_KeyDown(object sender, KeyEventArgs e)
    {
      if (!e.Alt)
        return;
      if (e.KeyCode == Keys.O)
      {
        SplashController.Commands.ShowOpenDialog();
      }
    }

    /// <summary>
    /// Raised by SplashController.Data, which may happen off the UI thread, so the slide-in is
    /// marshalled with Invoke when needed; ShowGettingStartedUserInterface below does the same.
    /// </summary>
    private void ShowUpdateAvailableUserInterface()
    {
      if (this.InvokeRequired)
      {
        this.Invoke(new MethodInvoker(m_panel_UpdateAvailable.SlideIn));
        return;
      }
      m_panel_UpdateAvailable.SlideIn();
    }

    
    private void ShowGettingStartedUserInterface()
    {
      if (this.InvokeRequired)
      {
        this.Invoke(new MethodInvoker(m_panel_GettingStarted.SlideIn));
        return;
      }
      m_panel_GettingStarted.SlideIn();
    }

    /// <summary>
    /// Disables the body panel. Before Rhino is initialized, and when m_opening_thumbnail has a
    /// file name, it also shows the wait panel that holds that thumbnail.
    /// </summary>
    public void DisableMainBodyPanel()
    {
      if (FormIsClosing)
      {
        return;
      }

      if (InvokeRequired)
      {
        this.Invoke(new Action(DisableMainBodyPanel));
        return;
      }
      MainBodyPanel.Enabled = false;
      if (false == SplashController.RhinoIsInitialized)
      {
        if (!string.IsNullOrEmpty(m_opening_thumbnail?.Filename))
        {
          this.WaitPanel.Visible = true;
          this.WaitPanel.TabIndex = 1000;
        }
      }
    }
    
    public void EnableMainBodyPanel()
    {
      if (FormIsClosing)
      {
        return;
      }

      if (InvokeRequired)
      {
        this.Invoke(new Action(EnableMainBodyPanel));
        return;
      }
      MainBodyPanel.Enabled = true;
      this.WaitPanel.Visible = false;
    }

    /// <summary>
    /// Turns on the z-order hook directly, then hides the splash if the main window is disabled and
    /// no child dialog is open. Otherwise it hides the progress bar and its message on the UI
    /// thread.
    /// </summary>
    public void RhinoLoadComplete()
    {
      if (!ShowingAsHelp)
      {
        if (IntPtr.Zero != m_safe_handle)
        {
          UseCustomWndProc = true;
          var hwnd = RhinoApp.MainWindowHandle();
          if (!SplashController.ChildDialogVisible && IntPtr.Zero != hwnd && !UnsafeNativeMethods.IsWindowEnabled(hwnd))
          {
            SplashController.HideView();
            return;
          }
        }
      }

      if (InvokeRequired)
      {
        this.Invoke(new Action(RhinoLoadCompleteHelper));
        return;
      }

      if (FormIsClosing)
      {
        return;
      }

      RhinoLoadCompleteHelper();
    }

    private void RhinoLoadCompleteHelper()
    {
      if (FormIsClosing)
      {
        return;
      }

      m_splashProgress.Visible = false;
      m_splashProgressMsg.Visible = false;
    }

    private void OpenMarcomLink(SplashSettings settings)
    {
      // Freezes window ordering and drops TopMost before opening the link, so the splash no longer
      // forces itself in front of other windows.
      m_doNotMessWithWindowOrders = true;
      TopMost = false;
      SplashController.Data.OpenLink(settings.GetMarcomClickUrl());
    }

    /// <summary>
    /// m_mask_serial decides whether the next license text build masks the serial. m_sn_masked
    /// holds the masked serial that was last built, used to swap it back and forth on hover.
    /// m_stop_masking is set by a mouse press so that MouseLeave stops re-masking.
    /// </summary>
    private bool m_mask_serial = true;
    private string m_sn_masked = string.Empty;
    private bool m_stop_masking = false;

    /// <summary>
    /// show the whole SN when mouse hovers on the license info area
    /// </summary>
    private void m_txtLicenseInfo_MouseEnter(object sender, EventArgs e)
    {
      m_txtLicenseInfo.ForeColor = Color.Black;
      // Clearing m_mask_serial makes a license rebuild during hover keep the serial unmasked.
      m_mask_serial = false;
      if (string.IsNullOrEmpty(m_sn_masked))
        return;
      m_txtLicenseInfo.Text = m_txtLicenseInfo.Text.Replace(m_sn_masked, RhinoApp.SerialNumber);
    }
    /// <summary>
    /// mask serial number when mouse leave the license info area
    /// </summary>
    private void m_txtLicenseInfo_MouseLeave(object sender, EventArgs e)
    {
      m_txtLicenseInfo.ForeColor = DimTextColor;
      // After a mouse press in the box, the serial stays unmasked even when the pointer leaves.
      if (m_stop_masking)
        return;

      m_mask_serial = true;

      if (string.IsNullOrEmpty(m_sn_masked))
        return;
      var sn = RhinoApp.SerialNumber;
      var sn_display = "SN: " + sn;
      var sn_display2 = "SN: " + m_sn_masked;
      // Replaces the full "SN: " prefix plus serial, so only the serial line is put back into its
      // masked form.
      m_txtLicenseInfo.Text = m_txtLicenseInfo.Text.Replace(sn_display, sn_display2);
    }

    /// <summary>
    /// Color given back to the license text on MouseLeave; MouseEnter switches it to black.
    /// </summary>
    private static Color DimTextColor = Color.DarkGray;
    private void M_txtLicenseInfo_MouseDown(object sender, MouseEventArgs e)
    {
      m_stop_masking = true;
    }

    private void m_txtLicenseInfo_TextChanged(object sender, EventArgs e)
    {
      var content = m_txtLicenseInfo.Text;
      // Text containing "5.0" clears the guard and starts another license text build.
      if (content.StartsWith("Version 5.0") || content.Contains("5.0"))
      {
        m_b_license_is_initialized = false;
        RefreshLicenseDetailsPaneAsync();
      }
    }

    private void m_btnClose_Click(object sender, EventArgs e)
    {
      // Closes the form, then tells SplashController to destroy its view.
      this.Close();
      SplashController.DestroyView();
    }

    private void m_panel_UpdateAvailable_UpdateAvailable()
    {
      SplashController.Commands.InstallUpdatesAndRestart();
    }

    private void MainBodyPanel_Paint(object sender, PaintEventArgs e)
    {
      // Draws a one-pixel border inset by one pixel on each side, two pixels narrower and shorter
      // than the panel's client area.
      var panelRect = MainBodyPanel.ClientRectangle;
      panelRect.Offset(1, 1);
      panelRect.Width -= 2;
      panelRect.Height -= 2;

      var color = Color.DarkGray;
      e.Graphics.DrawRectangle(new Pen(color, 1.0f), panelRect);
    }

    public void InitializeView()
    {
      // Must run after SplashController.Data and Commands are set, and throws otherwise. It then
      // hooks the update panel so that its event installs updates and restarts.
      if(null == SplashController.Data)
      {
        throw (new Exception("SplashController.Data must be initialized prior to initializing the View"));
      }

      if(null == SplashController.Commands)
      {
        throw (new Exception("SplashController.Commands must be initialized prior to initializing the View"));
      }

      m_panel_UpdateAvailable.UpdateAvailable += m_panel_UpdateAvailable_UpdateAvailable;  
    }

    void BeginFade()
    {
      // A form already near zero opacity is left alone, so repeated autohide ticks do not restart
      // a finished fade.
      if (Opacity < 0.0001)
        return;

      m_fading_in = false;
      m_fade_timer.Start();
    }

    private bool m_fading_in;

    /// <summary>
    /// The form is shown without taking focus from the active window.
    /// </summary>
    protected override bool ShowWithoutActivation { get { return true; } }

    #region API Methods

    /// <summary>
    /// Callable from any thread; on the marshalled path, the update is skipped if the form is
    /// closing.
    /// </summary>
    public void SetStatusText(string text)
    {
      if(InvokeRequired)
      {
        this.Invoke(new Action(() => 
        {
          if (FormIsClosing)
          {
            return;
          }

          m_splashProgressMsg.Text = text;
        }));
        return;
      }
      m_splashProgressMsg.Text = text;
    }

    /// <summary>
    /// Use this method to change both the top most rendering state of the splash
    /// form and also to control the status text simultaneously.
    /// </summary>
    /// <param name="statusText"></param>
    public void MakeTopmost(string statusText)
    {
      // Ignored once OpenMarcomLink has frozen window ordering.
      if (m_doNotMessWithWindowOrders)
      {
        return;
      }

      if (this.InvokeRequired)
      {
        this.Invoke(new Action(() =>
       {
         if (FormIsClosing)
         {
           return;
         }

         this.TopMost = true;
         m_splashProgressMsg.Text = statusText;
       }));
        return;
      }
      this.TopMost = true;
      m_splashProgressMsg.Text = statusText;
    }

    void ShowRecentFileList()
    {
      // Loads SplashController.Data.RecentFiles into the thumbnail view and repaints it.
      m_ThumbnailView.SetFiles(SplashController.Data.RecentFiles);
      m_ThumbnailView.Invalidate();
    }

    public void SetFileToOpen(string filename)
    {
      // Called off the UI thread, this re-enters itself on the UI thread and skips the work if the
      // form is closing by then.
      if (this.InvokeRequired)
      {
        this.Invoke(new MethodInvoker(() =>
        {
          if (FormIsClosing)
          {
            return;
          }

          SetFileToOpen(filename);
        }));
        return;
      }

      m_opening_thumbnail.SetFile(filename);
    }

    /// <summary>
    /// Initializes the license panel on the UI thread and repaints the form; the license text build
    /// calls it once a serial is known.
    /// </summary>
    public void InitializeLicensePane()
    {
      if(InvokeRequired)
      {
        Invoke(new Action(InitializeLicensePane));
        return;
      }

      if (FormIsClosing)
      {
        return;
      }
      m_LicensePanel.Init();
      Invalidate();
    }

    /// <summary>
    /// Builds the multi-line license text in order: a login line when RhinoApp.IsCloudZooNode is
    /// true, the BETA label with the version and build date or "Developer Build", then the
    /// installation type with the serial or a waiting message, and, when IsCloudZooNode is false,
    /// the user and organization. The login state, avatar, user name and organization are read on
    /// pool threads with Task.Run and awaited, and the text box is set at the end. The guard
    /// returns early once a build has succeeded. Exceptions are reported through HostUtils and not
    /// rethrown.
    /// </summary>
    public async Task RefreshLicenseDetailsPaneAsync()
    {
      try
      {
        if(m_b_license_is_initialized)
        {
          return;
        }

        if (FormIsClosing)
        {
          m_b_license_is_initialized = false;
          return;
        }

        if(InvokeRequired)
        {
          // Restarts the method on the UI thread; the off-thread caller returns once that call
          // reaches its first await.
          Invoke(new Action(()=> { RefreshLicenseDetailsPaneAsync(); }));
          return;
        }

        if(m_b_license_is_initialized)
        {
          return;
        }
        
        StringBuilder sb = new StringBuilder();

        // Add account login information
        var b_logged_in = await Task.Run(() => { 
          return RhinoApp.UserIsLoggedIn;
        });
        
        var isCloudZoo = RhinoApp.IsCloudZooNode;

        if (isCloudZoo)
        {
          if (b_logged_in)
            sb.Append(Rhino.UI.Localization.LocalizeString("Logged in as ", 24) + RhinoApp.LoggedInUserName);
          else
            sb.Append(Rhino.UI.Localization.LocalizeString("You are not logged in.", 25));

          sb.Append("\r\n");
        }

        // Write out the BETA version
        var version = RhinoApp.Version;
        sb.Append(Rhino.UI.Localization.LocalizeString("BETA", 23));
        sb.Append("\r\n(");

        // A build date of DateTime.MinValue is shown as a developer build with no version;
        // otherwise the four-part version and a yyyy-MM-dd date appear.
        if (RhinoApp.BuildDate == DateTime.MinValue)
        {
          sb.Append("Developer Build");
        }
        else
        {
          sb.Append($"{version.Major}.{version.Minor}.{version.Build}.{version.Revision}").Append(", ");
          sb.Append(RhinoApp.BuildDate.ToString("yyyy-MM-dd"));
        }

        sb.Append(")");

        // Write out the license status
        sb.Append("\r\n");

        if (isCloudZoo)
        {
          // The previous avatar is disposed after it is replaced, unless the same object comes back.
          var new_avatar = await Task.Run(() =>
          {
            return RhinoApp.LoggedInUserAvatar;
          });
          // The previous avatar is disposed only after the new one is in the picture box, so the
          // control never shows a disposed image.
          var old_avatar = m_userAvatar.Image;
          m_userAvatar.Image = new_avatar;
          if (old_avatar != null && !ReferenceEquals(old_avatar, new_avatar))
            old_avatar.Dispose();
          // Removing the handler before adding it keeps exactly one click handler, however many
          // times the text is rebuilt.
          m_userAvatar.Click -= UserAvatarBox_Click;
          m_userAvatar.Click += UserAvatarBox_Click;
          // The license text sits 5 pixels to the right of the avatar when the avatar is shown,
          // and takes the avatar's place when it is hidden.
          m_txtLicenseInfo.Location = new Point(m_userAvatar.Location.X + m_userAvatar.Width+5, m_userAvatar.Location.Y);
          m_userAvatar.Show();
        }
        else
        {
          m_txtLicenseInfo.Location = m_userAvatar.Location;
          m_userAvatar.Hide();
        }

        {
          var sn = RhinoApp.SerialNumber;
          // Serials of 14 or more characters keep their first 14 and replace the rest with
          // ****-****, so a 20-character serial becomes 14 characters plus the 9-character mask. A
          // serial of exactly 14 leaves no tail and is shown as it is; so are shorter serials, and
          // any serial while masking is off during hover.
          if (!string.IsNullOrEmpty(sn) && m_mask_serial && sn.Length >= 14)
          {
            var sn_start_with = sn.Substring(0, 14);
            if (!string.IsNullOrEmpty(sn_start_with))
            {
              var sn_tail_left24 = sn.Replace(sn_start_with, "");
              if (!string.IsNullOrEmpty(sn_tail_left24))
              {
                var sn_tail_mask = sn_tail_left24.Replace(sn_tail_left24, "****-****");
                sn = sn_start_with + sn_tail_mask;
                m_sn_masked = sn;
              }
            }
          }

          // An empty serial means the license is not known yet; the guard stays false, so a later
          // call builds the text again.
          if (string.IsNullOrEmpty(sn))
          {
            sb.Append(isCloudZoo ? Rhino.UI.Localization.LocalizeString("Invalid License Lease",29) :
              Rhino.UI.Localization.LocalizeString("Retrieving license from License Manager...",37));
          }
          else
          {
            // This is the localized text for license types. It is **NOT** the same
            // text that is displayed by RhinoSystemInfo.
            sb.Append(RhinoApp.InstallationTypeString + " ");
            sb.Append("\r\n");

            if (!isCloudZoo) // Zoo doesn't really have a serial number
              sb.Append(Rhino.UI.Localization.LocalizeString("SN: ", 48)).Append(sn);

            InitializeLicensePane();

            // This is the only place the guard is set, after a serial was found and the license
            // pane was initialized.
            m_b_license_is_initialized = true;
          }
        }

        var username = await Task.Run(() => { return RhinoApp.LicenseUserName; });
        var organization = await Task.Run(() => { return RhinoApp.LicenseUserOrganization; });

        var has_user_name = !string.IsNullOrEmpty(username);
        var has_organization = !string.IsNullOrEmpty(organization);

        if (!isCloudZoo)
        {
          sb.Append("\r\n");
          if (has_user_name)
            sb.Append(username);
          if (has_organization)
          {
            if (has_user_name)
              sb.Append(", ");
            sb.Append(organization);
          }
        }

        // Runs the expiry check again, so the License tab can be selected once the license details
        // are loaded.
        await CheckLicenseAndMaybeSetActiveTab();

        m_txtLicenseInfo.Text = sb.ToString();
        m_txtLicenseInfo.Refresh();
      }
      catch(Exception e)
      {
        HostUtils.ExceptionReport(e);
      }
    }

    private void UserAvatarBox_Click(object sender, EventArgs e)
    {
      // Opens the account page through the shell, so it goes to the default browser.
      var psi = new ProcessStartInfo("https://accounts.vendor.example")
      {
        UseShellExecute = true
      };
      Process.Start(psi);
    }

    #endregion

    #region Events

    private const int WM_NCLBUTTONDOWN = 0xA1;
    private const int HT_CAPTION = 0x2;

    /// <summary>
    /// Lets the borderless form be dragged from its background and from the child controls wired to
    /// this handler in InitializeComponent. Only the left button starts a drag. Releasing mouse
    /// capture and sending WM_NCLBUTTONDOWN with HT_CAPTION makes Windows start a title-bar move.
    /// </summary>
    private void DragForm(object sender, MouseEventArgs e)
    {
      if (e.Button != MouseButtons.Left)
        return;

      UnsafeNativeMethods.ReleaseCapture();
      UnsafeNativeMethods.SendMessage(Handle, WM_NCLBUTTONDOWN, HT_CAPTION, 0);
    }

    private void logo_image_MouseMove(object sender, MouseEventArgs e)
    {
      // Shows the hand cursor over the logo and the avatar pictures.
      Cursor.Current = new Cursor(m_hand_cursor);
    }

    private void logo_image_MouseUp(object sender, MouseEventArgs e)
    {
      // Releasing a mouse button on the logo opens the product site through the shell.
      var psi = new ProcessStartInfo("http://www.vendor.example")
      {
        UseShellExecute = true
      };
      Process.Start(psi);
    }

    protected override void Dispose(bool disposing)
    {
      // Disposing the components container also disposes both timers and the tooltip, since they
      // were created inside it.
      if (disposing && (components != null))
      {
        components.Dispose();
      }
      base.Dispose(disposing);
    }
    #endregion

    #region Designer Code

    /// <summary>
    /// Container that owns the tooltip and both timers, so Dispose releases them together.
    /// </summary>
    private System.ComponentModel.IContainer components;

    /// <summary>
    /// Builds the control tree. The body panel holds the progress bar, logo, template, recent-file,
    /// wait and license panes, while the tab strip, RSS views, license text, avatar and marketing
    /// controls sit directly on the form. The form starts borderless, out of the taskbar and at
    /// Opacity 0, so nothing is visible until Splash_Shown fades it in.
    /// </summary>
    private void InitializeComponent()
    {
      this.components = new System.ComponentModel.Container();
      System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Splash));
      this.MainBodyPanel = new System.Windows.Forms.Panel();
      this.m_panel_UpdateAvailable = new RhinoSplash.UpdateAvailableControl();
      this.m_panel_GettingStarted = new RhinoSplash.GettingStartedControl();
      this.m_splashProgressMsg = new System.Windows.Forms.Label();
      this.m_splashProgress = new System.Windows.Forms.ProgressBar();
      this.m_rhinoHead = new System.Windows.Forms.PictureBox();
      this.m_TemplatePanel = new RhinoSplash.TemplatePanel();
      this.m_ThumbnailView = new RhinoSplash.ThumbnailView();
      this.WaitPanel = new System.Windows.Forms.Panel();
      this.m_opening_thumbnail = new RhinoSplash.Thumbnail();
      this.m_LicensePanel = new RhinoSplash.LicensePanel();
      this.m_labelCopyright = new System.Windows.Forms.Label();
      this.m_toolTip = new System.Windows.Forms.ToolTip(this.components);
      this.m_labelTips = new System.Windows.Forms.Label();
      this.m_labelNews = new System.Windows.Forms.Label();
      this.m_txtLicenseInfo = new System.Windows.Forms.TextBox();
      this.m_TabPanel = new RhinoSplash.TabPanel();
      this.m_RssTips = new RhinoSplash.RssView();
      this.m_marcomButton = new System.Windows.Forms.Button();
      this.m_RssNews = new RhinoSplash.RssView();
      this.m_userAvatar = new System.Windows.Forms.PictureBox();
      this.m_btnClose = new System.Windows.Forms.Button();
      this.m_marcomBox = new System.Windows.Forms.PictureBox();
      this.m_rhinoLogo = new System.Windows.Forms.PictureBox();
      this.MainBodyPanel.SuspendLayout();
      ((System.ComponentModel.ISupportInitialize)(this.m_rhinoHead)).BeginInit();
      this.WaitPanel.SuspendLayout();
      ((System.ComponentModel.ISupportInitialize)(this.m_userAvatar)).BeginInit();
      ((System.ComponentModel.ISupportInitialize)(this.m_marcomBox)).BeginInit();
      ((System.ComponentModel.ISupportInitialize)(this.m_rhinoLogo)).BeginInit();
      this.SuspendLayout();
      // 
      // MainBodyPanel
      // 
      resources.ApplyResources(this.MainBodyPanel, "MainBodyPanel");
      this.MainBodyPanel.BackColor = System.Drawing.Color.White;
      this.MainBodyPanel.Controls.Add(this.m_panel_UpdateAvailable);
      this.MainBodyPanel.Controls.Add(this.m_panel_GettingStarted);
      this.MainBodyPanel.Controls.Add(this.m_splashProgressMsg);
      this.MainBodyPanel.Controls.Add(this.m_splashProgress);
      this.MainBodyPanel.Controls.Add(this.m_rhinoHead);
      this.MainBodyPanel.Controls.Add(this.m_TemplatePanel);
      this.MainBodyPanel.Controls.Add(this.m_ThumbnailView);
      this.MainBodyPanel.Controls.Add(this.WaitPanel);
      this.MainBodyPanel.Controls.Add(this.m_LicensePanel);
      this.MainBodyPanel.Name = "MainBodyPanel";
      this.MainBodyPanel.MouseDown += new System.Windows.Forms.MouseEventHandler(this.DragForm);
      this.MainBodyPanel.Paint += new System.Windows.Forms.PaintEventHandler(this.MainBodyPanel_Paint);
      // 
      // m_panel_UpdateAvailable
      // 
      resources.ApplyResources(this.m_panel_UpdateAvailable, "m_panel_UpdateAvailable");
      this.m_panel_UpdateAvailable.BackColor = System.Drawing.Color.Transparent;
      this.m_panel_UpdateAvailable.Name = "m_panel_UpdateAvailable";
      this.m_panel_UpdateAvailable.MouseDown += new System.Windows.Forms.MouseEventHandler(this.DragForm);
      // 
      // m_panel_GettingStarted
      // 
      this.m_panel_GettingStarted.BackColor = System.Drawing.Color.Transparent;
      resources.ApplyResources(this.m_panel_GettingStarted, "m_panel_GettingStarted");
      this.m_panel_GettingStarted.Name = "m_panel_GettingStarted";
      this.m_panel_GettingStarted.MouseDown += new System.Windows.Forms.MouseEventHandler(this.DragForm);
      // 
      // m_splashProgressMsg
      // 
      resources.ApplyResources(this.m_splashProgressMsg, "m_splashProgressMsg");
      this.m_splashProgressMsg.BackColor = System.Drawing.Color.Transparent;
      this.m_splashProgressMsg.ForeColor = System.Drawing.Color.Gray;
      this.m_splashProgressMsg.Name = "m_splashProgressMsg";
      this.m_splashProgressMsg.MouseDown += new System.Windows.Forms.MouseEventHandler(this.DragForm);
      // 
      // m_splashProgress
      // 
      resources.ApplyResources(this.m_splashProgress, "m_splashProgress");
      this.m_splashProgress.MarqueeAnimationSpeed = 30;
      this.m_splashProgress.Name = "m_splashProgress";
      this.m_splashProgress.Style = System.Windows.Forms.ProgressBarStyle.Marquee;
      this.m_toolTip.SetToolTip(this.m_splashProgress, resources.GetString("m_splashProgress.ToolTip"));
      this.m_splashProgress.MouseDown += new System.Windows.Forms.MouseEventHandler(this.DragForm);
      // 
      // m_rhinoHead
      // 
      resources.ApplyResources(this.m_rhinoHead, "m_rhinoHead");
      this.m_rhinoHead.Image = global::RhinoSplash.Properties.Resources.RhinoLogo;
      this.m_rhinoHead.Name = "m_rhinoHead";
      this.m_rhinoHead.TabStop = false;
      this.m_rhinoHead.MouseMove += new System.Windows.Forms.MouseEventHandler(this.logo_image_MouseMove);
      this.m_rhinoHead.MouseUp += new System.Windows.Forms.MouseEventHandler(this.logo_image_MouseUp);
      // 
      // m_TemplatePanel
      // 
      this.m_TemplatePanel.BackColor = System.Drawing.Color.Transparent;
      resources.ApplyResources(this.m_TemplatePanel, "m_TemplatePanel");
      this.m_TemplatePanel.Name = "m_TemplatePanel";
      // 
      // m_ThumbnailView
      // 
      resources.ApplyResources(this.m_ThumbnailView, "m_ThumbnailView");
      this.m_ThumbnailView.BackColor = System.Drawing.Color.Transparent;
      this.m_ThumbnailView.Name = "m_ThumbnailView";
      // 
      // WaitPanel
      // 
      this.WaitPanel.BackColor = System.Drawing.Color.White;
      this.WaitPanel.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
      this.WaitPanel.Controls.Add(this.m_opening_thumbnail);
      resources.ApplyResources(this.WaitPanel, "WaitPanel");
      this.WaitPanel.Name = "WaitPanel";
      // 
      // m_opening_thumbnail
      // 
      resources.ApplyResources(this.m_opening_thumbnail, "m_opening_thumbnail");
      this.m_opening_thumbnail.BackColor = System.Drawing.Color.White;
      this.m_opening_thumbnail.Filename = "";
      this.m_opening_thumbnail.Index = -1;
      this.m_opening_thumbnail.Name = "m_opening_thumbnail";
      // 
      // m_LicensePanel
      // 
      resources.ApplyResources(this.m_LicensePanel, "m_LicensePanel");
      this.m_LicensePanel.BackColor = System.Drawing.Color.Transparent;
      this.m_LicensePanel.Name = "m_LicensePanel";
      this.m_LicensePanel.Subtitle = "from the license manager.\r\nPlease wait...";
      this.m_LicensePanel.Title = "Retrieving license";
      this.m_LicensePanel.TitleColor = System.Drawing.Color.Green;
      // 
      // m_labelCopyright
      // 
      resources.ApplyResources(this.m_labelCopyright, "m_labelCopyright");
      this.m_labelCopyright.ForeColor = System.Drawing.Color.DarkGray;
      this.m_labelCopyright.Name = "m_labelCopyright";
      this.m_labelCopyright.MouseDown += new System.Windows.Forms.MouseEventHandler(this.DragForm);
      // 
      // m_toolTip
      // 
      this.m_toolTip.AutoPopDelay = 5000;
      this.m_toolTip.InitialDelay = 350;
      this.m_toolTip.ReshowDelay = 100;
      this.m_toolTip.ShowAlways = true;
      // 
      // m_labelTips
      // 
      resources.ApplyResources(this.m_labelTips, "m_labelTips");
      this.m_labelTips.ForeColor = System.Drawing.Color.Black;
      this.m_labelTips.Name = "m_labelTips";
      this.m_labelTips.MouseDown += new System.Windows.Forms.MouseEventHandler(this.DragForm);
      // 
      // m_labelNews
      // 
      resources.ApplyResources(this.m_labelNews, "m_labelNews");
      this.m_labelNews.ForeColor = System.Drawing.Color.Black;
      this.m_labelNews.Name = "m_labelNews";
      this.m_labelNews.MouseDown += new System.Windows.Forms.MouseEventHandler(this.DragForm);
      // 
      // m_txtLicenseInfo
      // 
      resources.ApplyResources(this.m_txtLicenseInfo, "m_txtLicenseInfo");
      this.m_txtLicenseInfo.BackColor = System.Drawing.Color.WhiteSmoke;
      this.m_txtLicenseInfo.BorderStyle = System.Windows.Forms.BorderStyle.None;
      this.m_txtLicenseInfo.ForeColor = System.Drawing.Color.DarkGray;
      this.m_txtLicenseInfo.Name = "m_txtLicenseInfo";
      this.m_txtLicenseInfo.ReadOnly = true;
      this.m_txtLicenseInfo.TabStop = false;
      this.m_txtLicenseInfo.TextChanged += new System.EventHandler(this.m_txtLicenseInfo_TextChanged);
      this.m_txtLicenseInfo.MouseEnter += new System.EventHandler(this.m_txtLicenseInfo_MouseEnter);
      this.m_txtLicenseInfo.MouseLeave += new System.EventHandler(this.m_txtLicenseInfo_MouseLeave);
      // 
      // m_TabPanel
      // 
      this.m_TabPanel.ActiveTab = RhinoSplash.Tabs.NoActiveTab;
      resources.ApplyResources(this.m_TabPanel, "m_TabPanel");
      this.m_TabPanel.BackColor = System.Drawing.Color.WhiteSmoke;
      this.m_TabPanel.Name = "m_TabPanel";
      this.m_TabPanel.MouseDown += new System.Windows.Forms.MouseEventHandler(this.DragForm);
      // 
      // m_RssTips
      // 
      resources.ApplyResources(this.m_RssTips, "m_RssTips");
      this.m_RssTips.Name = "m_RssTips";
      // 
      // m_marcomButton
      // 
      this.m_marcomButton.BackColor = System.Drawing.Color.Transparent;
      resources.ApplyResources(this.m_marcomButton, "m_marcomButton");
      this.m_marcomButton.Name = "m_marcomButton";
      this.m_marcomButton.TabStop = false;
      this.m_marcomButton.UseVisualStyleBackColor = false;
      //
      // m_RssNews
      // 
      resources.ApplyResources(this.m_RssNews, "m_RssNews");
      this.m_RssNews.Name = "m_RssNews";
      // 
      // m_userAvatar
      // 
      resources.ApplyResources(this.m_userAvatar, "m_userAvatar");
      this.m_userAvatar.Name = "m_userAvatar";
      this.m_userAvatar.TabStop = false;
      this.m_userAvatar.MouseMove += new System.Windows.Forms.MouseEventHandler(this.logo_image_MouseMove);
      // 
      // m_btnClose
      // 
      resources.ApplyResources(this.m_btnClose, "m_btnClose");
      this.m_btnClose.BackColor = System.Drawing.Color.Transparent;
      this.m_btnClose.FlatAppearance.BorderColor = System.Drawing.Color.WhiteSmoke;
      this.m_btnClose.FlatAppearance.BorderSize = 0;
      this.m_btnClose.FlatAppearance.MouseDownBackColor = System.Drawing.Color.WhiteSmoke;
      this.m_btnClose.FlatAppearance.MouseOverBackColor = System.Drawing.Color.WhiteSmoke;
      this.m_btnClose.Name = "m_btnClose";
      this.m_btnClose.TabStop = false;
      this.m_btnClose.UseVisualStyleBackColor = false;
      this.m_btnClose.Click += new System.EventHandler(this.m_btnClose_Click);
      this.m_btnClose.MouseEnter += new System.EventHandler(this.m_btnClose_MouseEnter);
      this.m_btnClose.MouseLeave += new System.EventHandler(this.m_btnClose_MouseLeave);
      // 
      // m_marcomBox
      // 
      resources.ApplyResources(this.m_marcomBox, "m_marcomBox");
      this.m_marcomBox.BackColor = System.Drawing.Color.Transparent;
      this.m_marcomBox.Name = "m_marcomBox";
      this.m_marcomBox.TabStop = false;
      // 
      // m_rhinoLogo
      // 
      this.m_rhinoLogo.Image = global::RhinoSplash.Properties.Resources.Rhino_Title_Block;
      resources.ApplyResources(this.m_rhinoLogo, "m_rhinoLogo");
      this.m_rhinoLogo.Name = "m_rhinoLogo";
      this.m_rhinoLogo.TabStop = false;
      // 
      // Splash
      // 
      resources.ApplyResources(this, "$this");
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.BackColor = System.Drawing.Color.WhiteSmoke;
      this.ControlBox = false;
      this.Controls.Add(this.m_marcomButton);
      this.Controls.Add(this.m_userAvatar);
      this.Controls.Add(this.m_txtLicenseInfo);
      this.Controls.Add(this.m_btnClose);
      this.Controls.Add(this.m_TabPanel);
      this.Controls.Add(this.MainBodyPanel);
      this.Controls.Add(this.m_labelTips);
      this.Controls.Add(this.m_RssTips);
      this.Controls.Add(this.m_labelNews);
      this.Controls.Add(this.m_RssNews);
      this.Controls.Add(this.m_labelCopyright);
      this.Controls.Add(this.m_marcomBox);
      this.Controls.Add(this.m_rhinoLogo);
      this.DoubleBuffered = true;
      this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
      this.Name = "Splash";
      this.Opacity = 0D;
      this.ShowInTaskbar = false;
      this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
      this.Deactivate += new System.EventHandler(this.Splash_Deactivate);
      this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.Splash_FormClosed);
      this.Load += new System.EventHandler(this.Splash_Load);
      this.Shown += new System.EventHandler(this.Splash_Shown);
      this.Paint += new System.Windows.Forms.PaintEventHandler(this.Splash_Paint);
      this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.Splash_KeyDown);
      this.MouseDown += new System.Windows.Forms.MouseEventHandler(this.DragForm);
      this.MainBodyPanel.ResumeLayout(false);
      ((System.ComponentModel.ISupportInitialize)(this.m_rhinoHead)).EndInit();
      this.WaitPanel.ResumeLayout(false);
      ((System.ComponentModel.ISupportInitialize)(this.m_userAvatar)).EndInit();
      ((System.ComponentModel.ISupportInitialize)(this.m_marcomBox)).EndInit();
      ((System.ComponentModel.ISupportInitialize)(this.m_rhinoLogo)).EndInit();
      this.ResumeLayout(false);
      this.PerformLayout();

    }

    private System.Windows.Forms.Button m_btnClose;
    private UpdateAvailableControl m_panel_UpdateAvailable;
    private GettingStartedControl m_panel_GettingStarted;
    /// <summary>
    /// Public, unlike the other designer fields, so the recent-file view can be reached from
    /// outside this class.
    /// </summary>
    public ThumbnailView m_ThumbnailView;
    private System.Windows.Forms.Panel MainBodyPanel;
    private System.Windows.Forms.Label m_labelCopyright;
    private System.Windows.Forms.Panel WaitPanel;
    private TabPanel m_TabPanel;
    private TemplatePanel m_TemplatePanel;
    private System.Windows.Forms.ToolTip m_toolTip;
    /// <summary>
    /// Thumbnail inside WaitPanel that shows the file named on the command line; SetFileToOpen
    /// fills it, and DisableMainBodyPanel checks its Filename.
    /// </summary>
    private Thumbnail m_opening_thumbnail;
    private System.Windows.Forms.ProgressBar m_splashProgress;
    private System.Windows.Forms.Label m_splashProgressMsg;
    private System.Windows.Forms.Label m_labelTips;
    private RssView m_RssTips;
    private System.Windows.Forms.Label m_labelNews;
    private RssView m_RssNews;
    private System.Windows.Forms.PictureBox m_rhinoHead;
    private System.Windows.Forms.PictureBox m_rhinoLogo;
    private System.Windows.Forms.TextBox m_txtLicenseInfo;
    private LicensePanel m_LicensePanel;
    private System.Windows.Forms.PictureBox m_userAvatar;
    private System.Windows.Forms.PictureBox m_marcomBox;
    private System.Windows.Forms.Button m_marcomButton;
    #endregion
  }
}
