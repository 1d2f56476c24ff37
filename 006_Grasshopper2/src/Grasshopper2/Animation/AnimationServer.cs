using Grasshopper2.Diagnostics;
using Grasshopper2.Doc;
using Grasshopper2.Extensions;
using Grasshopper2.Parameters.Special;
using Grasshopper2.UI;
using Grasshopper2.UI.Canvas;
using GrasshopperIO;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Rhino;
using Rhino.Display;

namespace Grasshopper2.Animation
{
  /// <summary>
  /// Owns a document's animations and runs one at a time.
  /// </summary>
  /// <remarks>
  /// A run is refused while another is under way. A cancelled run leaves the frames it finished on disk.
  /// </remarks>
  public sealed class AnimationServer : IStorable
  {
    /// <summary>How long one frame waits for the display caches to be built.</summary>
    static readonly TimeSpan DisplayUpdateTimeout = TimeSpan.FromMinutes(1.0);

    Animation[] _animations;

    /// <summary>Guards the animation list.</summary>
    readonly object _listLock = new object();

    /// <summary>
    /// Guards the cancel token and the running animation.
    /// </summary>
    readonly object _runLock = new object();

    CancellationTokenSource _cancel;

    internal AnimationServer(Document document)
    {
      Document = document;
      _animations = new Animation[0];
    }

    internal AnimationServer(Document document, IReader reader)
    {
      Document = document;
      _animations = ReadAnimations(reader);
    }
    
    #region Serialization

    /// <summary>Reads a document's animations, dropping any that will not read.</summary>
    /// <remarks>
    /// One animation with a corrupt sub-chunk will not take every animation in the file down with it.
    /// </remarks>
    static Animation[] ReadAnimations(IReader reader)
    {
      IReader chunk = reader.FindReader("Animations");
      if (chunk == null) return new Animation[0];

      int count = chunk.Integer32("n");
      // A negative count gives an empty list, and the loop below does not run.
      List<Animation> animations = new List<Animation>(Math.Max(0, count));

      for (int i = 0; i < count; i++)
      {
        Name name = new Name("i", i);
        // A missing entry is passed over, so the entries after it still read under their own index
        // names.
        if (chunk.FindReader(name) == null) continue;
        try
        {
          Animation animation = chunk.Storable<Animation>(name);
          if (animation != null) animations.Add(animation);
        }
        catch (Exception x)
        {
          Logger.Add(x, $"{nameof(AnimationServer)}.{nameof(ReadAnimations)}() animation {i} of {count} dropped");
        }
      }

      return animations.ToArray();
    }
    
    /// <summary>
    /// Writes the animations worth keeping.
    /// </summary>
    public void Store(IWriter writer)
    {
      // Animations in their default state are not written, so they are gone after a reload.
      writer.StorableArray("Animations", Storable());
    }
    
    #endregion

    #region Members

    /// <summary>The document the animations drive.</summary>
    public Document Document { get; }

    /// <summary>Every animation, in order.</summary>
    public Animation[] Animations
    {
      // Readers of _animations take a snapshot of the reference. Add and Remove assign a new array
      // under the lock rather than editing the old one in place.
      get { lock (_listLock) return _animations.Duplicate(); }
    }

    /// <summary>How many animations the document holds.</summary>
    public int Count => _animations.Length;

    /// <summary>How many of them are kept enough to store.</summary>
    public int StoredCount
    {
      get
      {
        Animation[] animations = _animations;
        int count = 0;
        for (int i = 0; i < animations.Length; i++) if (!animations[i].IsDefault) count++;
        return count;
      }
    }

    /// <summary>The animations that are not in their default state.</summary>
    Animation[] Storable()
    {
      Animation[] animations = _animations;
      var kept = new List<Animation>(animations.Length);
      for (int i = 0; i < animations.Length; i++)
        if (!animations[i].IsDefault) kept.Add(animations[i]);

      return kept.ToArray();
    }

    /// <summary>Finds an animation by <see cref="Animation.Id"/>, or <see langword="null"/>.</summary>
    public Animation Find(Guid identity)
    {
      Animation[] animations = _animations;
      for (int i = 0; i < animations.Length; i++)
        if (animations[i].Id == identity) return animations[i];

      return null;
    }

    /// <summary>Finds the last animation that drives an object, or <see langword="null"/>.</summary>
    public Animation FindByObject(Guid objectId)
    {
      Animation[] animations = _animations;
      // Searches from the end, so the most recently added animation wins when several hold the
      // object.
      for (int i = animations.Length - 1; i >= 0; i--)
        if (animations[i].Contains(objectId)) return animations[i];

      return null;
    }
    #endregion

    #region Membership

    /// <summary>
    /// Adds an animation, or reports whether one with that id is already here.
    /// </summary>
    public bool Add(Animation animation)
    {
      if (animation == null) return false;

      lock (_listLock)
      {
        for (int i = 0; i < _animations.Length; i++)
          if (_animations[i].Id == animation.Id) return false;

        _animations = _animations.Append(animation);
      }

      // Default animations are not stored, so adding one does not mark the document modified.
      if (!animation.IsDefault) Document?.Modify();
      return true;
    }

    /// <summary>Removes an animation by id.</summary>
    public bool Remove(Animation animation)
    {
      if (animation == null) return false;

      lock (_listLock)
      {
        for (int i = 0; i < _animations.Length; i++)
        {
          if (_animations[i].Id.Equals(animation.Id))
          {
            _animations = _animations.RemoveAt(i);
            if (!animation.IsDefault) Document?.Modify();
            return true;
          }
        }
      }

      return false;
    }
    
    /// <summary>
    /// Puts an object into an animation, making a new one when it is in none already.
    /// </summary>
    public Animation Adopt(Guid objectId)
    {
      Animation existing = FindByObject(objectId);
      if (existing != null) return existing;

      Animation animation = new Animation(SuggestName());
      // The animation is added while empty. Its frame count is suggested only after the object's
      // limits are seeded.
      Add(animation);

      if (animation.Add(objectId))
      {
        Seed(animation, objectId);
        animation.FrameCount = animation.SuggestFrameCount(Document);
        Document?.Modify();
      }

      return animation;
    }

    /// <summary>
    /// Seeds the end points of every binding of an object from its current limits.
    /// </summary>
    internal void Seed(Animation animation, Guid objectId)
    {
      AnimationBinding[] bindings = animation.Bindings;

      for (int i = 0; i < bindings.Length; i++)
      {
        if (bindings[i].ObjectId != objectId) continue;

        IAnimatableObject current = bindings[i].Resolve(Document);
        bindings[i].SeedLimits(current);
      }
    }

    /// <summary>
    /// A name nothing here already has and that makes sense in a folder of files.
    /// </summary>
    public string SuggestName()
    {
      string wanted = Document?.File?.FileName;
      if (string.IsNullOrWhiteSpace(wanted)) wanted = "Unnamed";
      if (!Taken(wanted)) return wanted;

      // Numbering starts at two, so "Tree(2)" follows "Tree".
      for (int i = 2; i < 1000; i++)
      {
        string name = $"{wanted}({i})";
        if (!Taken(name)) return name;
      }

      return wanted;
    }

    bool Taken(string name)
    {
      Animation[] animations = _animations;
      for (int i = 0; i < animations.Length; i++)
        if (string.Equals(name, animations[i].Name, StringComparison.OrdinalIgnoreCase)) return true;

      return false;
    }

    #endregion

    #region Running

    /// <summary>Raised on the worker thread after each frame, whether written, failed or skipped.</summary>
    public event EventHandler<AnimationProgressEventArgs> Progress;

    /// <summary>The animation now running, or null.</summary>
    public Animation Running
    {
      get; private set;
    }

    /// <summary>Whether an animation is running.</summary>
    public bool IsRunning => Running != null;

    /// <summary>Asks the running animation to stop after the frame it is on.</summary>
    public void Cancel()
    {
      CancellationTokenSource source;
      // The source is copied under the lock and cancelled outside it. Null means nothing is
      // running.
      lock (_runLock) source = _cancel;
      if (source == null) return;

      try
      {
        source.Cancel();
      }
      catch (ObjectDisposedException)
      {
        // The run finished between the read and the cancel.
      }
    }

    /// <summary>
    /// Runs one animation on a worker thread, writing frames to disk as it goes.
    /// </summary>
    /// <remarks>
    /// A run is refused while another is under way. The task completes with the outcome.
    /// </remarks>
    public Task<AnimationReport> Run(Animation animation, bool resume)
    {
      if (animation == null)
        return Task.FromResult(new AnimationReport(AnimationOutcome.Failed, "No animation was supplied."));

      lock (_runLock)
      {
        if (Running != null)
          return Task.FromResult(new AnimationReport(AnimationOutcome.Failed,
            $"The animation '{Running.Name}' is already running."));

        // Both are set under one lock, so Cancel can see a source whenever Running is set, and a
        // second Run is refused until the finally clears both.
        _cancel = new CancellationTokenSource();
        Running = animation;
      }

      return Task.Run(() => RunInternal(animation, resume));
    }

    AnimationReport RunInternal(Animation animation, bool resume)
    {
      Stopwatch clock = Stopwatch.StartNew();
      // Run creates _cancel under the lock before starting this task and only the finally below
      // clears it, so it is set here. The token is read once, so later reads never touch the
      // disposed source.
      CancellationToken token = _cancel.Token;
      int written = 0;
      int skipped = 0;
      var failed = new List<int>();
      int computed = 0;
      TimeSpan computedTime = TimeSpan.Zero;
      Document document = Document;
      Track[] tracks = null;
      TimerObject[] halted = null;
      AnimationManifest manifest = null;

      // Records the outcome in the manifest and writes it out again.
      AnimationReport Finish(AnimationReport report)
      {
        if (manifest != null)
        {
          manifest.Record(report);
          WriteManifests(animation, manifest);
        }

        return report;
      }

      try
      {
        if (document == null)
          return new AnimationReport(AnimationOutcome.Failed, "The animation server has no document.");

        if (!animation.CaptureViewport && !animation.CaptureCanvas)
          return new AnimationReport(AnimationOutcome.Failed,
            "This animation captures neither the viewport nor the canvas, so it would write nothing.");

        (AnimationBinding Binding, IAnimatableObject Object)[] animatables = animation.ResolveTracks(document);
        if (animatables.Length == 0)
          return new AnimationReport(AnimationOutcome.Failed,
            "This animation drives no objects. Add at least one animatable object to it.");

        if (!PrepareFolders(animation, out string folderMessage))
          return new AnimationReport(AnimationOutcome.Failed, folderMessage);

        if (animation.CaptureViewport && FindView(animation.ViewportName) == null)
          return new AnimationReport(AnimationOutcome.Failed,
            string.IsNullOrWhiteSpace(animation.ViewportName)
              ? "This animation does not say which viewport to capture."
              : $"There is no Rhino viewport named '{animation.ViewportName}'.");

        // Checked before any solution runs, so a missing canvas fails the run up front.
        bool canvasMissing = false;
        if (animation.CaptureCanvas)
          Invoke(() =>
          {
            canvasMissing = ResolveCanvas(document) == null;
            // The canvas region is settled before the manifest and first frame, so every frame
            // uses the same region.
            animation.EnsureCanvasRegion(document);
          });
        if (canvasMissing)
          return new AnimationReport(AnimationOutcome.Failed,
            "Canvas captures need this document to be open in the Grasshopper editor window.");

        manifest = AnimationManifest.Create(animation);
        // The manifest is written before any frame, so the folder describes the run even if it
        // stops partway.
        WriteManifests(animation, manifest);

        TimerObject[] stopped = null;
        Track[] opened = null;
        // Stopping the solution, halting timers and reading each object's original state all
        // happen in one UI-thread call, so nothing recomputes in between.
        Invoke(() =>
        {
          document.Solution.Stop();
          stopped = HaltTimers(document);

          opened = new Track[animatables.Length];
          for (int i = 0; i < animatables.Length; i++)
            opened[i] = new Track(animatables[i].Binding, animatables[i].Object);
        });
        // Copied out only after the call returns. If it throws partway, tracks stays null and the
        // finally restores nothing it never opened.
        halted = stopped;
        tracks = opened;

        int frameCount = animation.ImageCount;
        // The image count sets how many frames are written. FrameCount is the span each track
        // interpolates across, and the two can differ.
        long frameSpan = animation.FrameCount;

        for (int frame = 0; frame < frameCount; frame++)
        {
          if (token.IsCancellationRequested)
            return Finish(new AnimationReport(AnimationOutcome.Cancelled,
              $"Cancelled at frame {frame} of {frameCount}.", written, skipped, failed, clock.Elapsed));

          string viewportFile = animation.CaptureViewport ? animation.ViewportFile(frame) : string.Empty;
          string canvasFile = animation.CaptureCanvas ? animation.CanvasFile(frame) : string.Empty;

          // A frame is skipped only when every file it wants exists. Files appear only through an
          // atomic rename, so an existing file is a finished frame.
          if (resume && IsFrameOnDisk(viewportFile, canvasFile))
          {
            // Skipped frames are not added to the computed count, so they do not shorten the
            // estimate.
            skipped++;
            OnProgress(animation, frame, frameCount, true, clock.Elapsed,
              Estimate(frameCount, frame, computed, computedTime), string.Empty, Array.Empty<string>(),
              Captured(viewportFile, canvasFile));
            continue;
          }

          Stopwatch frameClock = Stopwatch.StartNew();
          var values = new string[tracks.Length];

          // Every document touch goes through the UI thread.
          Invoke(() =>
          {
            for (int i = 0; i < tracks.Length; i++)
            {
              IObjectState state = tracks[i].Apply(frame, frameSpan);
              // These strings only feed the progress event. A null state is shown as a dash.
              values[i] = $"{tracks[i].Name} = {(state == null ? "—" : state.ToString())}";
            }
          });

          string failure = string.Empty;
          // The solution gets a linked source, so cancelling the run also stops the solution in
          // progress.
          using (var linked = CancellationTokenSource.CreateLinkedTokenSource(token))
          {
            Solution solution = document.Solution.StartWait(linked, SolutionMode.Regular);
            if (solution.Phase != SolutionPhase.Completed)
            {
              // The run's own token is checked, so a cancel is told apart from a solution that
              // failed for another reason.
              if (token.IsCancellationRequested)
                return Finish(new AnimationReport(AnimationOutcome.Cancelled,
                  $"Cancelled at frame {frame} of {frameCount}.", written, skipped, failed, clock.Elapsed));

              failure = $"The solution for frame {frame} ended as '{solution.Phase}'.";
            }
            // The display caches are built after the solution, so the capture waits for them.
            else if (!document.Display.WaitForDisplayUpdates(DisplayUpdateTimeout, linked.Token))
            {
              if (token.IsCancellationRequested)
                return Finish(new AnimationReport(AnimationOutcome.Cancelled,
                  $"Cancelled at frame {frame} of {frameCount}.", written, skipped, failed, clock.Elapsed));

              // The frame is still captured, with whatever the caches hold.
              Logger.Add(Level.Warning,
                $"Display caches for frame {frame} were still being built after {DisplayUpdateTimeout.TotalSeconds:F0} seconds.");
            }
          }

          // CaptureFrame can return false without a message, so a generic one is supplied and the
          // frame still counts as failed.
          if (failure.Length == 0 && !CaptureFrame(animation, document, viewportFile, canvasFile, out failure) &&
            failure.Length == 0)
            failure = $"Frame {frame} could not be captured.";

          // Only written frames feed the pace. Failed frames cost time that would skew the
          // estimate.
          if (failure.Length == 0)
          {
            written++;
            computed++;
            computedTime += frameClock.Elapsed;
          }
          else
          {
            failed.Add(frame);
            Logger.Add(Level.Warning, failure);
          }

          string[] files = failure.Length == 0 ? Captured(viewportFile, canvasFile) : Array.Empty<string>();
          OnProgress(animation, frame, frameCount, false, clock.Elapsed,
            Estimate(frameCount, frame, computed, computedTime), failure, values, files);
        }

        // The outcome is Completed even when some frames failed. The failed list holds their
        // numbers so a resumed run can fill them in.
        return Finish(failed.Count == 0
          ? new AnimationReport(AnimationOutcome.Completed, $"Wrote {written} frames.", written, skipped,
            failed, clock.Elapsed)
          : new AnimationReport(AnimationOutcome.Completed, $"Wrote {written} frames, {failed.Count} failed.",
            written, skipped, failed, clock.Elapsed));
      }
      catch (Exception x)
      {
        Logger.Add(x, $"{nameof(AnimationServer)}.{nameof(RunInternal)}()");
        return Finish(new AnimationReport(AnimationOutcome.Failed, x.Message, written, skipped, failed,
          clock.Elapsed));
      }
      finally
      {
        try
        {
          // The objects are put back and recomputed once, so the document shows its state from
          // before the run. The timers restart only after that, so they cannot change it during
          // the restore.
          if (tracks != null && tracks.Length > 0)
          {
            // The tracks are restored while the timers are still halted.
            Invoke(() =>
            {
              for (int i = 0; i < tracks.Length; i++) tracks[i].Restore();
            });

            document?.Solution.StartWait();
          }

          // Timers are restored even when no track opened, since halting happens in the same call
          // that opens the tracks.
          TimerObject[] restore = halted;
          if (restore != null && restore.Length > 0) Invoke(() => RestoreTimers(restore));
        }
        catch (Exception x)
        {
          Logger.Add(x, $"{nameof(AnimationServer)}.{nameof(RunInternal)}() cleanup");
        }

        // This is cleared last, so a new run cannot start until cleanup is done.
        lock (_runLock)
        {
          Running = null;
          _cancel?.Dispose();
          _cancel = null;
        }
      }
    }

    /// <summary>The files a frame wrote, viewport before canvas.</summary>
    static string[] Captured(string viewportFile, string canvasFile)
    {
      bool viewport = !string.IsNullOrEmpty(viewportFile);
      bool canvas = !string.IsNullOrEmpty(canvasFile);
      if (viewport && canvas) return new[] { viewportFile, canvasFile };
      if (viewport) return new[] { viewportFile };
      if (canvas) return new[] { canvasFile };
      return Array.Empty<string>();
    }

    void OnProgress(Animation animation, int frame, int frameCount, bool skipped, TimeSpan elapsed,
      TimeSpan remaining, string message, string[] values, string[] files)
    {
      try
      {
        Progress?.Invoke(this, new AnimationProgressEventArgs(animation, frame, frameCount, skipped, elapsed,
          remaining, message, values, files));
      }
      catch (Exception x)
      {
        Logger.Add(x, $"{nameof(AnimationServer)}.{nameof(OnProgress)}()");
      }
    }

    /// <summary>
    /// How much longer the rest will take, at the pace of the frames just computed.
    /// </summary>
    /// <remarks>
    /// Only frames computed in this run count, so frames a resumed run skipped do not shorten the
    /// estimate. Before any frame is computed there is no pace and no remainder.
    /// </remarks>
    static TimeSpan Estimate(int frameCount, int frame, int computedFrames, TimeSpan computedTime)
    {
      // Example: 3 frames computed in 6 s, now at frame 4 of 10. That leaves 10 - 4 - 1 = 5
      // frames, so 2 s × 5 = 10 s.
      if (computedFrames <= 0) return TimeSpan.Zero;

      // The frames after the current one. It is zero on the last frame.
      int left = frameCount - frame - 1;
      if (left <= 0) return TimeSpan.Zero;

      return TimeSpan.FromSeconds(computedTime.TotalSeconds / computedFrames * left);
    }

    static bool PrepareFolders(Animation animation, out string message)
    {
      message = string.Empty;
      try
      {
        if (string.IsNullOrWhiteSpace(animation.ResolvedFolder))
        {
          message = "This animation has no folder to write into.";
          return false;
        }

        Directory.CreateDirectory(animation.ResolvedFolder);

        if (animation.CaptureViewport) EnsureFolder(animation.ViewportFile(0));
        if (animation.CaptureCanvas) EnsureFolder(animation.CanvasFile(0));
        return true;
      }
      catch (Exception x)
      {
        Logger.Add(x, $"{nameof(AnimationServer)}.{nameof(PrepareFolders)}()");
        message = x.Message;
        return false;
      }
    }

    static void EnsureFolder(string file)
    {
      if (string.IsNullOrWhiteSpace(file)) return;

      string folder = Path.GetDirectoryName(file);
      if (!string.IsNullOrWhiteSpace(folder)) Directory.CreateDirectory(folder);
    }

    /// <summary>Writes the manifest(s) for whichever artefacts the animation captures.</summary>
    static void WriteManifests(Animation animation, AnimationManifest manifest)
    {
      var templates = new List<string>(2);
      if (animation.CaptureViewport) templates.Add(animation.ViewportTemplate);
      if (animation.CaptureCanvas) templates.Add(animation.CanvasTemplate);

      manifest.Write(animation.ResolvedFolder, string.Join(", ", templates));
    }

    static bool IsFrameOnDisk(string viewportFile, string canvasFile)
    {
      // An empty path means that image is not captured, so it is not checked. Run refuses
      // animations that capture neither.
      if (viewportFile.Length > 0 && !File.Exists(viewportFile)) return false;
      if (canvasFile.Length > 0 && !File.Exists(canvasFile)) return false;
      return true;
    }

    /// <summary>Captures whichever artefacts the animation wants for the frame now on screen.</summary>
    /// <remarks>
    /// Each one is written to a sibling temporary file and only then renamed over its target, so "the
    /// file for this frame exists" means "this frame is complete", which is what resume relies on.
    /// </remarks>
    static bool CaptureFrame(Animation animation, Document document, string viewportFile,
      string canvasFile, out string message)
    {
      message = string.Empty;
      Bitmap viewport = null;
      global::Eto.Drawing.Bitmap canvas = null;

      try
      {
        string failure = string.Empty;
        // Both images are taken on the UI thread. The disk writes below run on the worker thread.
        Invoke(() =>
        {
          try
          {
            if (viewportFile.Length > 0)
            {
              viewport = CaptureViewportImage(animation, animation.ViewportWidth, animation.ViewportHeight);
              if (viewport == null)
                failure = string.IsNullOrWhiteSpace(animation.ViewportName)
                  ? "There is no active Rhino viewport to capture."
                  : $"There is no Rhino viewport named '{animation.ViewportName}'.";
            }

            // The canvas is not captured once the viewport has failed, since the frame fails
            // either way.
            if (failure.Length == 0 && canvasFile.Length > 0)
            {
              canvas = CaptureCanvas(animation, document);
              if (canvas == null) failure = "The canvas could not be captured.";
            }
          }
          catch (Exception x)
          {
            Logger.Add(x, $"{nameof(AnimationServer)}.{nameof(CaptureFrame)}() capture");
            failure = x.Message;
          }
        });

        if (failure.Length > 0)
        {
          message = failure;
          return false;
        }

        if (viewport != null && !WriteAtomically(viewportFile,
          path => viewport.Save(path, ImageFormat.Png), out message))
          return false;

        if (canvas != null && !WriteAtomically(canvasFile, path => canvas.Save(path), out message))
          return false;

        return true;
      }
      finally
      {
        // The bitmaps are disposed on every path, including failed writes.
        viewport?.Dispose();
        canvas?.Dispose();
      }
    }

    /// <summary>
    /// Writes a file beside its target, then renames it into place.
    /// </summary>
    /// <remarks>A failed write or a locked file leaves the old frame, or nothing where there was none.</remarks>
    static bool WriteAtomically(string path, Action<string> write, out string message)
    {
      message = string.Empty;
      // The temporary file sits in the same folder, so the move is a rename on the same volume.
      // Example: frames/a.png is written as frames/~a.png.
      string temporary = Path.Combine(
        Path.GetDirectoryName(path) ?? string.Empty, "~" + Path.GetFileName(path));

      try
      {
        EnsureFolder(path);
        if (File.Exists(temporary)) File.Delete(temporary);

        write(temporary);

        // On .NET Framework File.Move throws if the target exists, so the old frame is deleted
        // just before the move.
        if (File.Exists(path)) File.Delete(path);
        File.Move(temporary, path);
        return true;
      }
      catch (Exception x)
      {
        Logger.Add(x, $"{nameof(AnimationServer)}.{nameof(WriteAtomically)}()");
        message = x.Message;

        try
        {
          // A half-written temporary file is removed so it does not linger beside the frames. A
          // failure here is only logged.
          if (File.Exists(temporary)) File.Delete(temporary);
        }
        catch (Exception y)
        {
          Logger.Add(y, $"{nameof(AnimationServer)}.{nameof(WriteAtomically)}() cleanup");
        }

        return false;
      }
    }

    /// <summary>
    /// Captures one Rhino viewport.
    /// </summary>
    internal static Bitmap CaptureViewportImage(Animation animation, int width, int height)
    {
      RhinoView view = FindView(animation.ViewportName);
      if (view == null) return null;

      // Redrawn first so the capture shows the current state.
      view.Redraw();

      var capture = new ViewCapture
      {
        Width = width,
        Height = height,
        ScaleScreenItems = false,
        TransparentBackground = animation.TransparentBackground,
        DrawGrid = animation.DrawGrid,
        DrawGridAxes = animation.DrawGrid,
        DrawAxes = animation.DrawAxes
      };

      return capture.CaptureToBitmap(view);
    }

    /// <summary>
    /// Draws the canvas into a bitmap.
    /// </summary>
    internal static global::Eto.Drawing.Bitmap CaptureCanvasImage(Animation animation, Document document)
    {
      return CaptureCanvas(animation, document);
    }

    /// <summary>Finds a Rhino view of the active document by title, or null when no title is given.</summary>
    internal static RhinoView FindView(string name)
    {
      // An empty title returns null rather than any view.
      if (string.IsNullOrWhiteSpace(name)) return null;
      return RhinoDoc.ActiveDoc?.Views?.Find(name, false);
    }

    static global::Eto.Drawing.Bitmap CaptureCanvas(Animation animation, Document document)
    {
      Canvas canvas = ResolveCanvas(document);
      if (canvas == null) return null;

      return canvas.DrawToBitmap((global::Eto.Drawing.RectangleF)animation.CanvasRegion, animation.CanvasWidth, animation.CanvasHeight, animation.CanvasBackground,
        animation.CanvasWires, animation.CanvasMessages);
    }

    /// <summary>The canvas of the window the editor shows, when it is this document's.</summary>
    internal static Canvas ResolveCanvas(Document document)
    {
      Editor editor = Editor.Instance;
      if (editor == null) return null;

      Canvas canvas = editor.Canvas;
      if (canvas == null) return null;
      // The editor may be showing another document's canvas, and that one must not be captured.
      if (!ReferenceEquals(canvas.Document, document)) return null;
      return canvas;
    }

    /// <summary>
    /// Halts every running clock and returns the ones it stopped.
    /// </summary>
    /// <remarks>
    /// A running timer would keep changing the document between the frames of a run.
    /// </remarks>
    static TimerObject[] HaltTimers(Document document)
    {
      var halted = new List<TimerObject>();
      foreach (IDocumentObject item in document.Objects.ActiveObjects)
      {
        if (item is TimerObject timer && timer.Running)
        {
          timer.Running = false;
          halted.Add(timer);
        }
      }

      return halted.ToArray();
    }

    /// <summary>Starts the timers <see cref="HaltTimers"/> stopped.</summary>
    static void RestoreTimers(TimerObject[] timers)
    {
      if (timers == null) return;
      // Restarts only the timers collected by HaltTimers.
      for (int i = 0; i < timers.Length; i++) timers[i].Running = true;
    }

    static void Invoke(Action action)
    {
      var application = global::Eto.Forms.Application.Instance;
      // With no Eto application there is no UI thread to marshal to, so the action runs inline.
      if (application == null) action();
      else application.Invoke(action);
    }
    #endregion

    #region Tracks

    /// <summary>
    /// One animatable, with its endpoints frozen and the state it should be left in.
    /// </summary>
    sealed class Track
    {
      public Track(AnimationBinding binding, IAnimatableObject animatable)
      {
        Animatable = animatable;
        // Read when the track is built, on the UI thread and before any frame is applied, so this
        // is the pre-run state.
        Original = animatable.GetCurrentState(out _, out _);
        // The end states are fixed once here, so every frame interpolates between the same two
        // states.
        binding.ResolveLimits(animatable, out IObjectState start, out IObjectState end);
        Start = start;
        End = end;
      }

      public IAnimatableObject Animatable { get; }

      /// <summary>The object's name, followed by its display name when that differs.</summary>
      public string Name
      {
        get
        {
          IDocumentObject item = Animatable as IDocumentObject;
          if (item == null) return "Object";

          string name = item.Nomen.Name ?? string.Empty;
          string display = item.DisplayName;

          // The display name is shown only when it differs from the name. Any unnamed object is
          // shown as "Object".
          if (string.IsNullOrWhiteSpace(display)
              || string.Equals(name, display.Trim(), StringComparison.Ordinal))
            return name.Length > 0 ? name : "Object";

          return name + " '" + display.Trim() + "'";
        }
      }

      /// <summary>Start endpoint.</summary>
      public IObjectState Start { get; }

      /// <summary>End endpoint.</summary>
      public IObjectState End { get; }

      /// <summary>
      /// The state before the run, restored once it is over.
      /// </summary>
      public IObjectState Original { get; }

      /// <summary>
      /// Brings the object to a frame, for this document.
      /// </summary>
      public IObjectState Apply(long frame, long span)
      {
        IObjectState state = Animatable.Animate(Start, End, frame, span);
        Expire();
        return state;
      }

      /// <summary>Puts the object back exactly as the run found it.</summary>
      public void Restore()
      {
        // Passing the original as both ends with a zero span sets the object to that state,
        // whatever the frame.
        Animatable.Animate(Original, Original, 0, 0);
        Expire();
      }

      /// <summary>
      /// Expires the object, so the next solution picks up its new state.
      /// </summary>
      void Expire()
      {
        // Objects that are not document objects cannot be expired and are left as they are.
        if (Animatable is IDocumentObject item) item.Expire();
      }
    }
    #endregion
  }
}
