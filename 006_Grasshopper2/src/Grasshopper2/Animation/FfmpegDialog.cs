/*
 * A modal dialog that explains how to get FFmpeg, shows the install command suited to this
 * machine, can run that command in a terminal, and closes with true once FFmpeg is found. Refresh
 * picks one of three states: installing Homebrew first on a Mac with no package manager, offering
 * a runnable install command, or giving manual download steps when no manager exists off macOS. It
 * records the Homebrew case in a flag that the install and look-again handlers read to choose
 * their command and messages. Look Again repeats the search, and after a Homebrew install it calls
 * Refresh so the dialog moves on to FFmpeg itself.
 */
using Eto.Drawing;
using Eto.Forms;
using Grasshopper2.Diagnostics;
using Grasshopper2.Eto.Drawing;
using Rhino.Runtime;
using System;

namespace Grasshopper2.Animation
{
  /// <summary>
  /// Explains what FFmpeg is and how to install it, offers to do that for the user, and re-checks once they
  /// have. Returns whether FFmpeg is now available.
  /// </summary>
  sealed class FfmpegDialog : Dialog<bool>
  {
    readonly Label _blurb;
    readonly TextBox _command;
    readonly Label _state;
    readonly Button _install;
    readonly Button _again;
    /// <summary>
    /// True while the dialog offers Homebrew rather than FFmpeg. Only Refresh sets it.
    /// </summary>
    bool _homebrewStage;

    const int DialogWidth = 460;

    /// <summary>
    /// Any exception while building or showing the dialog is logged and reported as false, the same
    /// as FFmpeg not being available.
    /// </summary>
    public static bool Show(Window owner)
    {
      try
      {
        var dialog = new FfmpegDialog();
        return dialog.ShowModal(owner);
      }
      catch (Exception ex)
      {
        Logger.Add(ex, "FfmpegDialog.Show()");
        return false;
      }
    }

    FfmpegDialog()
    {
      Title = "FFmpeg";
      Padding = 14;
      Resizable = false;
      // Default result if the dialog is dismissed other than through its Close button.
      Result = false;
      // Width is fixed so the wrapping labels have something to wrap against; height -1 leaves it
      // to AutoSize.
      Size = new global::Eto.Drawing.Size(DialogWidth, -1);
      AutoSize = true;

      _blurb = new Label { Wrap = global::Eto.Forms.WrapMode.Word };

      _command = new TextBox { ReadOnly = true };
      _command.Font = StandardFonts.Mono();
      var copy = new Button { Text = "Copy" };
      copy.Click += (sender, e) => CopyHandler(_command.Text);

      _state = new Label { TextColor = global::Eto.Drawing.Colors.Gray, Wrap = global::Eto.Forms.WrapMode.Word };

      _install = new Button();
      _install.Click += (sender, e) => InstallHandler();
      _again = new Button { Text = "Look Again" };
      _again.Click += (sender, e) => LookAgainHandler();
      var close = new Button { Text = "Close" };
      // Reports current availability rather than false, so an install that finished without Look
      // Again being pressed still counts.
      close.Click += (sender, e) => Close(VideoEncoder.IsAvailable);

      var layout = new DynamicLayout { DefaultSpacing = new global::Eto.Drawing.Size(6, 8) };
      layout.AddRow(_blurb);
      layout.AddRow(TableLayout.Horizontal(6, new TableCell(_command, true), copy));
      layout.AddRow(_state);
      // The null cell takes up the spare width, pushing the buttons to the right.
      layout.AddRow(TableLayout.Horizontal(6, null, _install, _again, close));
      Content = layout;

      DefaultButton = close;
      AbortButton = close;

      // Refresh must run before the next line, which reads the flag Refresh sets to choose the
      // initial status text.
      Refresh();
      _state.Text = _homebrewStage ? "Neither FFmpeg nor Homebrew was found on this Mac." : "FFmpeg was not found on this machine.";
    }

    static string Terminal => HostUtils.RunningOnOSX ? "Terminal" : "Command Prompt";

    const string Intro =
      "Videos are encoded by FFmpeg, which Grasshopper does not install for you. It is a large, separately " +
      "licensed program, installation of which is particular to your machine hardware and Operating System.";

    static string InstallText => Intro + Environment.NewLine + Environment.NewLine +
      "Press Install to run the command below in the " + Terminal + ", or run it there yourself. Once it " +
      "has finished, press Look Again.";

    static string HomebrewText => Intro + Environment.NewLine + Environment.NewLine +
      "FFmpeg is installed with Homebrew, which this Mac does not have yet. Press Install Homebrew to set " +
      "it up first, or run the command below in the Terminal. It asks for your password and takes a few " +
      "minutes.";

    static string ManualText => Intro + Environment.NewLine + Environment.NewLine +
      "It is normally installed with winget, which this machine does not have. Download FFmpeg from " +
      "ffmpeg.org instead and put its bin folder on the PATH, or unzip it to C:\\ffmpeg so that " +
      "ffmpeg.exe ends up in C:\\ffmpeg\\bin.";

    /// <summary>
    /// Points the dialog at the right thing for this machine. If there is no package manager to install
    /// FFmpeg through on macOS, installing Homebrew is the first step, not the install.
    /// </summary>
    void Refresh()
    {
      string manager = VideoEncoder.LocatePackageManager();
      bool mac = HostUtils.RunningOnOSX;
      // Homebrew is offered only when no package manager was found and the host is macOS.
      if (manager.Length == 0 & mac)
      {
        _homebrewStage = true;
        _blurb.Text = HomebrewText;
        // Must match the Homebrew command InstallHandler runs, which is written out again there
        // rather than read from this box.
        _command.Text = "/bin/bash -c \"$(curl -fsSL https://raw.githubusercontent.com/Homebrew/install/HEAD/install.sh)\"";
        _install.Text = "Install Homebrew";
        _install.Visible = true;
        return;
      }

      _homebrewStage = false;
      _command.Text = VideoEncoder.InstallCommand;
      _install.Text = "Install";
      if (manager.Length == 0)
      {
        // Windows, without winget: there is no command that will do this, so do not offer a button that
        // cannot work.
        _blurb.Text = ManualText;
        _install.Visible = false;
      }
      else
      {
        _blurb.Text = InstallText;
        _install.Visible = true;
      }
    }

    void CopyHandler(string text)
    {
      try
      {
        Clipboard.Instance.Text = text;
        _state.Text = "Command copied. Run it in the " + Terminal + ", then press Look Again.";
      }
      catch (Exception ex)
      {
        Logger.Add(ex, "FfmpegDialog.CopyHandler()");
      }
    }

    void InstallHandler()
    {
      try
      {
        // If internet access is refused, nothing runs and the status text is left as it was.
        if (!Folders.RequestInternetAccess())
        {
          return;
        }

        string command = _homebrewStage ?
          "/bin/bash -c \"$(curl -fsSL https://raw.githubusercontent.com/Homebrew/install/HEAD/install.sh)\"" :
          VideoEncoder.InstallCommand;
        // A false return means no terminal could be started, so the user is pointed to the Copy
        // route instead.
        if (VideoEncoder.RunInTerminal(command))
          _state.Text = _homebrewStage ?
            "The Terminal is installing Homebrew. Once it has finished, press Look Again." :
            "The " + Terminal + " is installing FFmpeg. Once it has finished, press Look Again.";
        else
          _state.Text = "The " + Terminal + " could not be opened. Copy the command and run it there yourself.";
      }
      catch (Exception ex)
      {
        Logger.Add(ex, "FfmpegDialog.InstallHandler()");
        _state.Text = "The " + Terminal + " could not be opened. The log has the details.";
      }
    }

    void LookAgainHandler()
    {
      _again.Enabled = false;
      _state.Text = "Looking…";
      try
      {
        // Any non-empty location counts as found and closes the dialog with true.
        if (VideoEncoder.Locate(true).Length > 0)
        {
          Close(true);
        }
        else if (_homebrewStage)
        {
          // Refresh checks the package manager again. If Homebrew has appeared, the flag drops to
          // false and the dialog switches to the FFmpeg install, so the message below reads the
          // flag after this call.
          Refresh();
          _state.Text = _homebrewStage ?
            "Homebrew is still not there. If the Terminal is still busy, give it a moment." :
            "Homebrew is ready. Press Install to add FFmpeg.";
        }
        else
        {
          _state.Text = "Still not found. It has to be on the PATH or in one of the usual install folders.";
        }
      }
      catch (Exception ex)
      {
        Logger.Add(ex, "FfmpegDialog.LookAgainHandler()");
        _state.Text = "The search itself went wrong. The log has the details.";
      }
      finally
      {
        // Re-enabled in finally so the button still works after a failed search.
        _again.Enabled = true;
      }
    }
  }
}
