using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Eto.Drawing;
using Grasshopper2.Imaging;
using Rhino.Runtime;


// Once the capturing is done, this turns the frames into one finished animation. It runs FFmpeg for video and GIF, and writes an animated PNG itself.
//
// FFmpeg is looked for on the machine, never shipped.
namespace Grasshopper2.Animation
{
   /// <summary>Turns captured frames into one finished animation, and sets about getting FFmpeg where there is none.</summary>
   static class VideoEncoder
   {
      #region FFmpeg

      public const string HomebrewInstallCommand = "/bin/bash -c \"$(curl -fsSL https://raw.githubusercontent.com/Homebrew/install/HEAD/install.sh)\"";

      readonly static string[] _macFolders = { "/opt/homebrew/bin", "/usr/local/bin", "/opt/local/bin", "/usr/bin" };

      readonly static string[] _winFolders = { @"C:\Program Files\ffmpeg\bin", @"C:\Program Files (x86)\ffmpeg\bin", @"C:\ffmpeg\bin", @"C:\ProgramData\chocolatey\bin" };

      /// <summary>True when there is an FFmpeg to use.</summary>
      public static bool IsAvailable => Locate(false).Length > 0;

      /// <summary>The full path to FFmpeg, or an empty string if there is none to be had.</summary>
      /// <param name="rescan">When true the remembered path is ignored and every folder is searched again, which is what to ask after somebody has installed it.</param>
      public static string Locate(bool rescan)
      {
         try
         {
            if (!rescan)
            {
               // The remembered path is used only while the file is still there, so an FFmpeg
               // removed since is searched for again.
               var remembered = Settings.FfmpegPath.Value;
               if (!string.IsNullOrWhiteSpace(remembered) && File.Exists(remembered)) return remembered;
            }
            var found = Search();
            // The result is remembered even when empty, so a failed search is stored too and the
            // next call without rescan searches again, as an empty path is never taken.
            Settings.FfmpegPath.Value = found;
            return found;
         }
         catch (Exception ex) { Diagnostics.Logger.Add(ex, "VideoEncoder.Locate()"); return string.Empty; }
      }

      static string Search()
      {
         // Mono reports macOS as Unix, which is why both values count as the Mac.
         var mac = Environment.OSVersion.Platform == PlatformID.Unix || Environment.OSVersion.Platform == PlatformID.MacOSX;

         // Look where it usually is first, and only ask the PATH when those find nothing.
         var name = mac ? "ffmpeg" : "ffmpeg.exe";
         // The fixed folders are tried in order, so Apple silicon's homebrew folder wins over the
         // older Intel one and both over the system's own.
         foreach (var folder in mac ? _macFolders : _winFolders)
         {
            var candidate = Path.Combine(folder, name);
            if (File.Exists(candidate)) return candidate;
         }

         // winget leaves its links here, which may not be on the PATH Rhino started with.
         if (!mac)
         {
            var localAppData = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
            if (localAppData.Length > 0)
            {
               var winget = Path.Combine(localAppData, @"Microsoft\WinGet\Links", name);
               if (File.Exists(winget)) return winget;
            }
         }

         // Rhino's PATH is read when Rhino starts, so the User and Machine entries are asked for in turn as well, because an install made since then lands there.
         var found = SearchPath(Environment.GetEnvironmentVariable("PATH"), name);
         if (found.Length > 0) return found;
         if (!mac)
         {
            found = SearchPath(Environment.GetEnvironmentVariable("PATH", EnvironmentVariableTarget.User), name);
            if (found.Length > 0) return found;
            found = SearchPath(Environment.GetEnvironmentVariable("PATH", EnvironmentVariableTarget.Machine), name);
            if (found.Length > 0) return found;
         }

         // Last, because it is the slow one - a login shell to ask where it has been put.
         if (mac) return AskLoginShell();

         return string.Empty;
      }

      static string SearchPath(string path, string name)
      {
         if (string.IsNullOrEmpty(path)) return string.Empty;
         // Empty entries, as left by a doubled or trailing separator, are skipped below rather
         // than combined into a bare file name.
         var folders = path.Split(Path.PathSeparator);
         for (int i = 0; i < folders.Length; i++)
         {
            if (folders[i].Length == 0) continue;
            try
            {
               // Registry PATH entries can hold unexpanded variables such as %USERPROFILE%, so
               // they are expanded before the file is looked for.
               var candidate = Path.Combine(Environment.ExpandEnvironmentVariables(folders[i]), name);
               if (File.Exists(candidate)) return candidate;
            }
            catch (ArgumentException) { } // a path with a character in it which cannot be in one
         }
         return string.Empty;
      }

      static string AskLoginShell()
      {
         try
         {
            // A login shell, because only that reads the profile where homebrew is put on the PATH.
            var info = new ProcessStartInfo("/bin/zsh") { UseShellExecute = false, CreateNoWindow = true, RedirectStandardOutput = true, RedirectStandardError = true };
            // -l makes it a login shell and -i an interactive one, so both the profile and the rc
            // files are read before command -v asks for ffmpeg.
            info.Arguments = "-lic \"command -v ffmpeg\"";

            using (var process = Process.Start(info))
            {
               if (process == null) return string.Empty;
               // The output is read while the shell is waited for, so a full pipe cannot hold the
               // shell up while it is waited for.
               var reading = process.StandardOutput.ReadToEndAsync();

               // A shell that hangs, or leaves its output open, is not waited for.
               if (!process.WaitForExit(3000) || !reading.Wait(3000)) { TryKill(process); return string.Empty; }

               var output = (reading.Result ?? string.Empty).Trim();
               // Only a path that exists is taken, so anything else the profile prints makes this
               // return an empty string.
               return output.Length > 0 && File.Exists(output) ? output : string.Empty;
            }
         }
         catch (Exception ex) { Diagnostics.Logger.Add(ex, "VideoEncoder.AskLoginShell()"); return string.Empty; }
      }

      #endregion

      #region Installing it

      // winget ships with Windows, and Gyan.FFmpeg is an official build.
      public static string InstallCommand => !(Environment.OSVersion.Platform != PlatformID.Unix && Environment.OSVersion.Platform != PlatformID.MacOSX)
         ? "brew install ffmpeg"
         : "winget install Gyan.FFmpeg";

      /// <summary>
      /// The test is the same as in InstallCommand: Unix or MacOSX means Homebrew, anything else
      /// winget.
      /// </summary>
      public static string PackageManagerName => !(Environment.OSVersion.Platform != PlatformID.Unix && Environment.OSVersion.Platform != PlatformID.MacOSX) ? "Homebrew" : "winget";

      /// <summary>winget or brew, found the way it is actually installed.</summary>
      /// <remarks>winget is an App Execution Alias in WindowsApps, which a Rhino started before it was installed may not have on its PATH, so the file itself is looked for first.</remarks>
      public static string LocatePackageManager()
      {
         try
         {
            if (Environment.OSVersion.Platform != PlatformID.Unix && Environment.OSVersion.Platform != PlatformID.MacOSX)
            {
               var localAppData = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
               if (localAppData.Length > 0)
               {
                  var alias = Path.Combine(localAppData, @"Microsoft\WindowsApps\winget.exe");
                  if (File.Exists(alias)) return alias;
               }
               var onPath = SearchPath(Environment.GetEnvironmentVariable("PATH"), "winget.exe");
               // The User and Machine PATH are asked in turn only when the one Rhino started with
               // finds nothing.
               if (onPath.Length == 0) onPath = SearchPath(Environment.GetEnvironmentVariable("PATH", EnvironmentVariableTarget.User), "winget.exe");
               if (onPath.Length == 0) onPath = SearchPath(Environment.GetEnvironmentVariable("PATH", EnvironmentVariableTarget.Machine), "winget.exe");
               return onPath;
            }
            for (int i = 0; i < _macFolders.Length; i++)
            {
               var candidate = Path.Combine(_macFolders[i], "brew");
               if (File.Exists(candidate)) return candidate;
            }
            return string.Empty;
         }
         catch (Exception ex)
         {
            Diagnostics.Logger.Add(ex, "VideoEncoder.LocatePackageManager()");
            return string.Empty;
         }
      }

      /// <summary>Runs a command in a visible terminal, so the user can watch it and - if asked - type their administrator password to it.</summary>
      /// <remarks>Nothing here runs as an administrator; the package manager asks for rights itself where it needs them.</remarks>
      public static bool RunInTerminal(string command)
      {
         if (string.IsNullOrWhiteSpace(command)) return false;
         try
         {
            if (HostUtils.RunningOnOSX)
            {
               // The command is quoted once as an AppleScript string and the whole script once
               // more as an osascript argument, so its own quotes and backslashes survive both.
               var script = Quote("tell application \"Terminal\" to do script " + Quote(command));
               var bring = Quote("tell application \"Terminal\" to activate");
               using (Process.Start(new ProcessStartInfo("/usr/bin/osascript", "-e " + script + " -e " + bring) { UseShellExecute = false, CreateNoWindow = true })) { }
               return true;
            }

            // /k keeps the console open once the command is done.
            using (Process.Start(new ProcessStartInfo("cmd.exe", "/k " + command) { UseShellExecute = true })) { }
            return true;
         }
         catch (Exception ex) { Diagnostics.Logger.Add(ex, "VideoEncoder.RunInTerminal()"); return false; }
      }

      /// <summary>
      /// Backslashes are escaped before quotes, so the backslash added in front of a quote is not
      /// itself doubled.
      /// </summary>
      static string Quote(string text) => "\"" + text.Replace("\\", "\\\\").Replace("\"", "\\\"") + "\"";

      #endregion

      #region Naming

      /// <summary>The image sequence as FFmpeg reads it - a % pattern rather than the figures in the frame names.</summary>
      /// <remarks>The run of # in the template becomes a zero-padded % pattern of the same width.</remarks>
      public static string Pattern(string template)
      {
         if (string.IsNullOrWhiteSpace(template)) template = "frame####.png";
         // For "shot##_v###.png" the longest run is the three at the end, giving
         // "shot##_v%03d.png".
         HashRun(template, out int start, out int length);
         if (start < 0)
         {
            // A template without # gets four digits before its extension.
            var folder = Path.GetDirectoryName(template) ?? string.Empty;
            var extension = Path.GetExtension(template);
            // "frame.png" becomes "frame%04d.png".
            var numbered = Path.GetFileNameWithoutExtension(template) + "%04d" + extension;
            return folder.Length == 0 ? numbered : Path.Combine(folder, numbered);
         }

         // The width is written with the invariant culture so the pattern never holds other
         // digits; "frame####.png" becomes "frame%04d.png".
         var percent = "%0" + length.ToString(System.Globalization.CultureInfo.InvariantCulture) + "d";
         return template.Substring(0, start) + percent + template.Substring(start + length);
      }

      /// <summary>The longest run of # in a name - the figure the frames are numbered by.</summary>
      /// <remarks>A name may hold more than one run; the longest is the one taken.</remarks>
      static void HashRun(string template, out int start, out int length)
      {
         start = -1;
         length = 0;
         int i = 0;
         while (i < template.Length)
         {
            if (template[i] != '#') { i++; continue; }
            int run = 0;
            while (i + run < template.Length && template[i + run] == '#') run++;
            // Only a run strictly longer replaces the one held, so of two runs of equal length the
            // first is kept.
            if (run > length) { start = i; length = run; }
            i += run;
         }
      }

      /// <summary>What a containing folder's name has to match to be this animation's frames, and which frame number each says.</summary>
      /// <remarks>The figure in the name, and nothing else - so another animation's frames are not taken for this one, while the width of the figure is left free to change. Case is ignored, because Windows does.</remarks>
      public static Regex FrameFilter(string template)
      {
         if (string.IsNullOrWhiteSpace(template)) template = "frame####.png";
         var name = Path.GetFileName(template) ?? string.Empty;
         HashRun(name, out int start, out int length);
         string pattern;
         if (start < 0)
         {
            // The template has no #, so the figure is expected between the name and its extension.
            var stem = Path.GetFileNameWithoutExtension(name) ?? string.Empty;
            var extension = Path.GetExtension(name) ?? string.Empty;
            // Escaping keeps dots and other regex characters in the name literal; "frame.png"
            // matches frame0.png and frame00012.png but not frameA.png.
            pattern = Regex.Escape(stem) + "[0-9]+" + Regex.Escape(extension);
         }
         else
         {
            // The run of # becomes [0-9]+ rather than a fixed count, so "frame####.png" also
            // matches frame12345.png once the count outgrows four digits.
            pattern = Regex.Escape(name.Substring(0, start)) + "[0-9]+" + Regex.Escape(name.Substring(start + length));
         }
         // The anchors make the whole name match, so "frame####.png" does not match
         // "oldframe0001.png" or "frame0001.png.bak".
         return new Regex("^" + pattern + "$", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);
      }

      /// <summary>Where the finished film goes - the frames' own folder, named for the template, since there is nowhere else the user has chosen.</summary>
      public static string OutputFile(string firstFrame, string template, PostProcess format)
      {
         var folder = Path.GetDirectoryName(firstFrame) ?? string.Empty;
         var name = Path.GetFileNameWithoutExtension(template) ?? string.Empty;
         // "shot_####.png" becomes "shot"; a template made only of # and separators falls back to
         // "animation".
         name = name.Replace("#", string.Empty).TrimEnd('_', '-', '.', ' ');
         if (name.Length == 0) name = "animation";
         return Path.Combine(folder, name + Extension(format));
      }

      public static string Extension(PostProcess format)
      {
         switch (format)
         {
            case PostProcess.Mp4: return ".mp4";
            case PostProcess.Webm: return ".webm";
            case PostProcess.Gif: return ".gif";
            case PostProcess.Apng: return ".png";
         }
         // PostProcess.None and any other value get no extension.
         return string.Empty;
      }

      /// <summary>The size the finished film will be.</summary>
      /// <remarks>MP4 and WEBM are written as yuv420p, which needs even dimensions, so an odd row or column is cropped off. A GIF and an APNG have no such constraint, and are not touched.</remarks>
      public static void OutputSize(PostProcess format, int width, int height, out int outputWidth, out int outputHeight)
      {
         if (format == PostProcess.Mp4 || format == PostProcess.Webm)
         {
            // Subtracting the remainder drops one pixel from an odd side: 1921 × 1081 becomes 1920
            // × 1080, matching the crop in EncodeVideo.
            outputWidth = width - (width % 2);
            outputHeight = height - (height % 2);
            return;
         }
         outputWidth = width;
         outputHeight = height;
      }

      public static bool NeedsFfmpeg(PostProcess format) => format == PostProcess.Mp4 || format == PostProcess.Webm || format == PostProcess.Gif;

      #endregion

      #region Encoding

      /// <summary>Encode the animation's frames into the animation. Returns false with a reason rather than throwing.</summary>
      public static EncodeResult Encode(Animation animation, bool viewport, PostProcess format, Action<int> progress, Action<string> stage, CancellationToken token)
      {
         if (animation == null) return new EncodeResult(false, "There is no animation to encode.", string.Empty);
         // No post-processing is a success with no file to report.
         if (format == PostProcess.None) return new EncodeResult(true, string.Empty, string.Empty);

         var template = viewport ? animation.ViewportTemplate : animation.CanvasTemplate;
         var first = viewport ? animation.ViewportFile(0) : animation.CanvasFile(0);
         if (string.IsNullOrWhiteSpace(first)) return new EncodeResult(false, "This animation has no output folder.", string.Empty);

         var file = OutputFile(first, template, format);
         var count = animation.ImageCount;

         try
         {
            // APNG is written without FFmpeg, so it is tried before FFmpeg is required.
            if (format == PostProcess.Apng) return EncodeApng(animation, viewport, file, count, progress, token);

            var ffmpeg = Locate(false);
            if (ffmpeg.Length == 0) return new EncodeResult(false, "FFmpeg could not be found.", string.Empty);

            var folder = Path.GetDirectoryName(first) ?? string.Empty;
            // Only the file name part of the pattern is passed, because FFmpeg is run with the
            // frames' folder as its working directory.
            var pattern = Path.GetFileName(Pattern(template));

            // The frame count comes from the animation; -start_number 0 and -frames:v keep FFmpeg
            // to frames 0 to count-1 even when older frames lie in the folder.
            if (format == PostProcess.Gif) return EncodeGif(ffmpeg, folder, pattern, file, count, animation.FrameRate, progress, stage, token);
            if (format == PostProcess.Webm) return EncodeVideo(ffmpeg, folder, pattern, file, count, animation.FrameRate, _vp9, progress, token);
            return EncodeVideo(ffmpeg, folder, pattern, file, count, animation.FrameRate, _h264, progress, token);
         }
         catch (Exception ex) { Diagnostics.Logger.Add(ex, "VideoEncoder.Encode()"); return new EncodeResult(false, ex.Message, string.Empty); }
      }

      static EncodeResult EncodeVideo(string ffmpeg, string folder, string pattern, string output, int count, double rate, string[] codec, Action<int> progress, CancellationToken token)
      {
         // The crop makes width and height even, which yuv420p needs, and the film is written and tagged as BT.709 limited range.
         var arguments = new List<string> { "-y", "-framerate", Rate(rate), "-start_number", "0", "-i", pattern, "-frames:v", count.ToString(System.Globalization.CultureInfo.InvariantCulture) };
         arguments.AddRange(codec);
         arguments.AddRange(new[] { "-vf", "crop=floor(iw/2)*2:floor(ih/2)*2,scale=out_color_matrix=bt709:out_range=tv,format=yuv420p,setparams=colorspace=bt709:color_primaries=bt709:color_trc=iec61966-2-1:range=tv", "-progress", "pipe:1", "-nostats", "-loglevel", "error", output });

         var outcome = Run(ffmpeg, arguments.ToArray(), folder, progress, token, out var trouble);
         // A cancelled or failed run leaves a partial file, which is deleted so it is not mistaken
         // for a finished film.
         if (outcome == RunOutcome.Cancelled) { Discard(output); return new EncodeResult(false, "Encoding was cancelled.", string.Empty); }
         if (outcome == RunOutcome.Failed) { Discard(output); return new EncodeResult(false, Explain(trouble), string.Empty); }

         return new EncodeResult(true, string.Empty, output);
      }

      /// <remarks>The palette is made first, from the whole animation, and is then what every frame is held to; the cost is that the frames are read twice.</remarks>
      static EncodeResult EncodeGif(string ffmpeg, string folder, string pattern, string output, int count, double rate, Action<int> progress, Action<string> stage, CancellationToken token)
      {
         // The palette is written beside the frames and deleted in the finally below, whichever
         // way encoding ends.
         var palette = Path.Combine(folder, "_palette.png");
         try
         {
            // stats_mode=diff weighs the colours that change between frames, and this pass reports
            // no progress because the frames are read once more below.
            var arguments = new List<string> { "-y", "-framerate", Rate(rate), "-start_number", "0", "-i", pattern, "-frames:v", count.ToString(System.Globalization.CultureInfo.InvariantCulture), "-vf", "palettegen=stats_mode=diff", "-nostats", "-loglevel", "error", palette };

            stage?.Invoke("Building colour table…");
            var outcome = Run(ffmpeg, arguments.ToArray(), folder, null, token, out var trouble);
            if (outcome == RunOutcome.Cancelled) return new EncodeResult(false, "Encoding was cancelled.", string.Empty);
            if (outcome == RunOutcome.Failed) return new EncodeResult(false, Explain(trouble), string.Empty);

            // -loop 0 makes the GIF repeat without end.
            arguments = new List<string> { "-y", "-framerate", Rate(rate), "-start_number", "0", "-i", pattern, "-i", palette, "-lavfi", "[0:v][1:v]paletteuse=dither=bayer:bayer_scale=3", "-frames:v", count.ToString(System.Globalization.CultureInfo.InvariantCulture), "-loop", "0", "-progress", "pipe:1", "-nostats", "-loglevel", "error", output };

            stage?.Invoke("Encoding…");
            outcome = Run(ffmpeg, arguments.ToArray(), folder, progress, token, out trouble);
            if (outcome == RunOutcome.Cancelled) { Discard(output); return new EncodeResult(false, "Encoding was cancelled.", string.Empty); }
            if (outcome == RunOutcome.Failed) { Discard(output); return new EncodeResult(false, Explain(trouble), string.Empty); }

            return new EncodeResult(true, string.Empty, output);
         }
         finally { Discard(palette); }
      }

      /// <remarks>An APNG is encoded here rather than handed to FFmpeg, so the frames' own colours are kept.</remarks>
      static EncodeResult EncodeApng(Animation animation, bool viewport, string output, int count, Action<int> progress, CancellationToken token)
      {
         // The frame rate is held to at least 0.1 so there is no division by zero; 24 fps gives a
         // delay of 42 ms and 30 fps one of 33 ms.
         var delay = (int)Math.Round(1000.0 / Math.Max(animation.FrameRate, 0.1));
         try
         {
            using (var apng = new ApngEncoder(output, 0))
            {
               for (int i = 0; i < count; i++)
               {
                  // The encoder is disposed before the file is deleted, so the file is no longer
                  // held open when Discard runs.
                  if (token.IsCancellationRequested) { apng.Dispose(); Discard(output); return new EncodeResult(false, "Encoding was cancelled.", string.Empty); }

                  var file = viewport ? animation.ViewportFile(i) : animation.CanvasFile(i);
                  if (!File.Exists(file)) { apng.Dispose(); Discard(output); return new EncodeResult(false, $"Frame {i} is missing, so there is nothing to encode.", string.Empty); }

                  using (var frame = new Bitmap(file))
                  {
                     apng.AddFrame(frame, delay);
                  }

                  // Progress is the number of frames done, 1 to count, the same figure FFmpeg's
                  // frame= lines report.
                  progress?.Invoke(i + 1);
               }

               apng.Finish();
            }

            return new EncodeResult(true, string.Empty, output);
         }
         catch (Exception ex)
         {
            Diagnostics.Logger.Add(ex, "VideoEncoder.EncodeApng()");
            Discard(output);
            return new EncodeResult(false, ex.Message, string.Empty);
         }
      }

      enum RunOutcome { Completed, Cancelled, Failed }

      static RunOutcome Run(string ffmpeg, string[] arguments, string folder, Action<int> progress, CancellationToken token, out string trouble)
      {
         // ffmpeg's error stream is gathered as the reason a run failed.
         var errors = new StringBuilder();
         var info = new ProcessStartInfo(ffmpeg) { WorkingDirectory = folder, UseShellExecute = false, CreateNoWindow = true, RedirectStandardOutput = true, RedirectStandardError = true };
         info.Arguments = Join(arguments);

         using (var process = new Process())
         {
            process.StartInfo = info;
            // Only the "frame=" lines of the -progress output report anything; every other key
            // parses to -1 and is skipped.
            process.OutputDataReceived += (sender, e) => { var frame = ParseFrame(e.Data); if (frame >= 0) progress?.Invoke(frame); };
            process.ErrorDataReceived += (sender, e) => { if (!string.IsNullOrWhiteSpace(e.Data)) errors.AppendLine(e.Data); };

            if (!process.Start()) { trouble = "FFmpeg would not start."; return RunOutcome.Failed; }

            // Both streams are read asynchronously, so neither pipe can fill and stall FFmpeg
            // while the other is waited on.
            process.BeginOutputReadLine();
            process.BeginErrorReadLine();

            // Waiting in 100 ms slices is what lets a cancellation be seen while FFmpeg runs; a
            // single wait would block until it ended.
            while (!process.WaitForExit(100))
            {
               if (token.IsCancellationRequested) { TryKill(process); trouble = string.Empty; return RunOutcome.Cancelled; }
            }
            // The parameterless wait also waits for the redirected output and error streams to be
            // drained, so the last progress line and every error line are in before ExitCode and
            // the error text are read.
            process.WaitForExit();

            trouble = errors.ToString().Trim();
            return process.ExitCode == 0 ? RunOutcome.Completed : RunOutcome.Failed;
         }
      }

      /// <summary>The number of frames FFmpeg has done, from a line of its -progress output.</summary>
      static int ParseFrame(string line)
      {
         if (string.IsNullOrEmpty(line)) return -1;
         if (!line.StartsWith("frame=", StringComparison.Ordinal)) return -1;
         // Six is the length of "frame=", so "frame=  120" gives 120 and anything unparsable gives
         // -1.
         return int.TryParse(line.Substring(6).Trim(), System.Globalization.NumberStyles.Integer, System.Globalization.CultureInfo.InvariantCulture, out var frame) ? frame : -1;
      }

      static readonly string[] _h264 = { "-c:v", "libx264", "-preset", "medium", "-crf", "18" };
      /// <summary>
      /// -b:v 0 with -crf puts VP9 in constant-quality mode, and -row-mt 1 lets it encode rows on
      /// several threads.
      /// </summary>
      static readonly string[] _vp9 = { "-c:v", "libvpx-vp9", "-b:v", "0", "-crf", "24", "-row-mt", "1" };

      /// <summary>A frame rate as FFmpeg's -framerate takes it - 23.976, 29.97 and 59.94 as the exact fractions rather than three and five decimal places of one.</summary>
      internal static string Rate(double rate)
      {
         // The tolerance of 0.001 catches rates stored with rounding, so 29.97 and 29.9700001 both
         // become 30000/1001.
         if (Math.Abs(rate - 23.976) < 0.001) return "24000/1001";
         if (Math.Abs(rate - 29.97) < 0.001) return "30000/1001";
         if (Math.Abs(rate - 59.94) < 0.001) return "60000/1001";
         // Any other rate is written with the invariant culture and at most six decimals, so 25
         // becomes "25" and 12.5 "12.5", never "12,5".
         return rate.ToString("0.######", System.Globalization.CultureInfo.InvariantCulture);
      }

      /// <summary>The arguments as Windows' command line reads them.</summary>
      /// <remarks>ProcessStartInfo.Arguments is a single string, so every argument holding a space, tab or quote, or an empty one, is quoted here.</remarks>
      internal static string Join(string[] arguments)
      {
         var line = new StringBuilder();
         for (int i = 0; i < arguments.Length; i++)
         {
            if (i > 0) line.Append(' ');
            var argument = arguments[i] ?? string.Empty;

            // An argument with no space, tab or quote goes in bare; an empty one falls through and
            // is written as "" so it still counts as an argument.
            if (argument.Length > 0 && argument.IndexOfAny(new[] { ' ', '"', '\t' }) < 0) { line.Append(argument); continue; }

            // Windows' own rule for a quoted argument: a run of backslashes is literal except where it meets a quote or the closing quote, where each is doubled.
            line.Append('"');
            for (int j = 0; j < argument.Length; j++)
            {
               var c = argument[j];
               if (c == '\\')
               {
                  int backslashes = 0;
                  while (j < argument.Length && argument[j] == '\\') { backslashes++; j++; }

                  // A run that reaches the closing quote or a literal quote is doubled, so the
                  // quote keeps its meaning: a\ becomes "a\\" and a\"b becomes "a\\\"b"; a run
                  // before any other character is copied as it stands.
                  bool endsAtQuote = j >= argument.Length || argument[j] == '"';
                  line.Append('\\', endsAtQuote ? backslashes * 2 : backslashes);
                  // The inner loop has already stepped past the last backslash, so step back one
                  // and let the outer loop's j++ land on the character after the run; at the very
                  // end there is nothing to revisit.
                  if (j < argument.Length) j--;
                  continue;
               }

               // A quote inside the argument is escaped so it does not close the quoted argument.
               if (c == '"') line.Append('\\');
               line.Append(c);
            }
            line.Append('"');
         }
         return line.ToString();
      }

      static void TryKill(Process process)
      {
         try { if (!process.HasExited) process.Kill(); }
         catch (Exception ex) { Diagnostics.Logger.Add(ex, "VideoEncoder.TryKill()"); }
      }

      static void Discard(string file)
      {
         try { if (!string.IsNullOrWhiteSpace(file) && File.Exists(file)) File.Delete(file); }
         catch (Exception ex) { Diagnostics.Logger.Add(ex, "VideoEncoder.Discard()"); }
      }

      /// <summary>A one-line reason from FFmpeg's error output.</summary>
      static string Explain(string trouble)
      {
         if (string.IsNullOrWhiteSpace(trouble)) return "FFmpeg failed without saying why.";

         // Only the first line of the error text is shown, split on \n so a \r\n ending is removed
         // by the Trim.
         var first = trouble.Split('\n')[0].Trim();
         if (first.IndexOf("Unknown encoder", StringComparison.OrdinalIgnoreCase) >= 0)
         {
            if (first.IndexOf("libvpx", StringComparison.OrdinalIgnoreCase) >= 0) return "This FFmpeg was built without VP9 support (libvpx). Install a build which includes it, or encode MP4 instead.";
            if (first.IndexOf("libx264", StringComparison.OrdinalIgnoreCase) >= 0) return "This FFmpeg was built without H.264 support (libx264). Install a build which includes it, or encode WEBM instead.";
         }
         return first;
      }

      #endregion
   }
}
