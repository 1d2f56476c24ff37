using System;
using GrasshopperIO;
using Grasshopper2.Extensions;
using Grasshopper2.Doc;

namespace Grasshopper2.Animation
{
  /// <summary>
  /// An animation: the objects it moves (see <see cref="IAnimatableObject"/>), how many frames it has
  /// and at what rate, and where the captured viewport and canvas images are written.
  /// </summary>
  /// <remarks>
  /// <para>
  /// This is serialized; never rename the stored items. Anything added must have a default and be read
  /// with a default too, otherwise a document saved with this version will not open in an earlier one.
  /// </para>
  /// </remarks>
  public sealed class Animation : IStorable
  {
    /// <summary>The fewest frames an animation may have - one frame has no movement at all.</summary>
    public const int MinimumFrameCount = 2;

    /// <summary>The most frames an animation may have, so a mistake cannot schedule forever.</summary>
    public const int MaximumFrameCount = 500000;

    /// <summary>The smallest a captured image may be measured in pixels, in either direction.</summary>
    public const int MinimumSize = 16;

    /// <summary>The largest a captured image may be measured in pixels, in either direction.</summary>
    public const int MaximumSize = 16384;

    /// <summary>The fewest frames a second may be - one frame every ten seconds.</summary>
    public const double MinimumFrameRate = 0.1;

    /// <summary>The most frames a second may be.</summary>
    public const double MaximumFrameRate = 1000.0;

    /// <summary>The extension every captured image uses.</summary>
    public const string Extension = ".png";

    string _name;
    AnimationBinding[] _bindings;

    string _folder;
    int _frameCount;
    double _frameRate;

    string _viewportName;
    string _viewportTemplate;
    int _viewportWidth;
    int _viewportHeight;

    string _canvasTemplate;
    int _canvasWidth;
    int _canvasHeight;

    global::Eto.Drawing.Rectangle _canvasRegion;
    double _canvasZoom;

    /// <summary>The smallest magnification of the canvas region.</summary>
    public const double MinimumZoom = 0.05;

    /// <summary>The largest magnification of the canvas region.</summary>
    public const double MaximumZoom = 20.0;

    readonly object _bindLock = new object();

    /// <summary>Makes a new, empty animation - it will not change anything until bindings are added.</summary>
    public Animation(string name)
    {
      Id = Guid.NewGuid();
      _name = Clean(name, "Animation");
      _bindings = Array.Empty<AnimationBinding>();

      _frameCount = 100;
      _frameRate = 24;
      Cyclic = false;

      CustomFolder = false;
      _folder = string.Empty;

      CaptureViewport = true;
      _viewportName = string.Empty;
      _viewportTemplate = "viewport####.png";
      _viewportWidth = 1920;
      _viewportHeight = 1080;
      TransparentBackground = false;
      DrawGrid = true;
      DrawAxes = true;
      PostProcess = PostProcess.None;
      FrameDisposal = FrameDisposal.Keep;

      CaptureCanvas = false;
      _canvasTemplate = "canvas####.png";
      _canvasWidth = 1920;
      _canvasHeight = 1080;
      _canvasRegion = global::Eto.Drawing.Rectangle.Empty;
      _canvasZoom = 1.0;
      CanvasFixedResolution = false;
      CanvasBackground = true;
      CanvasWires = true;
      CanvasMessages = false;
    }

    /// <summary>Reads an animation written by <see cref="Store(IWriter)"/>.</summary>
    public Animation(IReader reader)
    {
      Id = reader.Guid128("Id");
      _name = Clean(reader.String("Name"), "Animation");
      _bindings = reader.StorableArray<AnimationBinding>("Bindings") ?? Array.Empty<AnimationBinding>();

      // Every read value is clipped again, so a hand-edited or damaged file cannot set a size,
      // rate or frame count the setters would refuse.
      _frameCount = ((int)reader.Integer32("FrameCount")).Clip(MinimumFrameCount, MaximumFrameCount);
      // Items read through HasItem have a default when they are missing, so files that do not
      // contain them still open with sensible values.
      _frameRate = reader.HasItem("FrameRate") ? ((double)reader.Number64("FrameRate")).Clip(MinimumFrameRate, MaximumFrameRate) : 24.0;
      Cyclic = reader.Boolean("Cyclic");

      CustomFolder = reader.HasItem("CustomFolder") && reader.Boolean("CustomFolder");
      _folder = reader.HasItem("Folder") ? reader.String("Folder") ?? string.Empty : string.Empty;

      CaptureViewport = reader.Boolean("CaptureViewport");
      _viewportName = reader.String("ViewportName") ?? string.Empty;
      // Templates are cleaned and given the image extension on load as well as on set, so a stored
      // template follows the same rules as one typed in.
      _viewportTemplate = WithExtension(Clean(reader.String("ViewportTemplate"), "viewport####.png"));
      _viewportWidth = ((int)reader.Integer32("ViewportWidth")).Clip(MinimumSize, MaximumSize);
      _viewportHeight = ((int)reader.Integer32("ViewportHeight")).Clip(MinimumSize, MaximumSize);
      TransparentBackground = reader.Boolean("TransparentBackground");
      DrawGrid = reader.Boolean("DrawGrid");
      DrawAxes = reader.Boolean("DrawAxes");
      // The stored integer is cast without checking it against the enumeration, so the value comes
      // back exactly as it was written.
      PostProcess = reader.HasItem("PostProcess") ? (PostProcess)reader.Integer32("PostProcess") : PostProcess.None;
      FrameDisposal = reader.HasItem("FrameDisposal") ? (FrameDisposal)reader.Integer32("FrameDisposal") : FrameDisposal.Keep;

      CaptureCanvas = reader.Boolean("CaptureCanvas");
      _canvasTemplate = WithExtension(Clean(reader.String("CanvasTemplate"), "canvas####.png"));
      _canvasWidth = ((int)reader.Integer32("CanvasWidth")).Clip(MinimumSize, MaximumSize);
      _canvasHeight = ((int)reader.Integer32("CanvasHeight")).Clip(MinimumSize, MaximumSize);
      _canvasRegion = ReadRegion(reader);
      _canvasZoom = reader.HasItem("CanvasZoom") ? ((double)reader.Number64("CanvasZoom")).Clip(MinimumZoom, MaximumZoom) : 1.0;
      CanvasFixedResolution = reader.HasItem("CanvasFixedResolution") && reader.Boolean("CanvasFixedResolution");
      CanvasBackground = reader.Boolean("CanvasBackground");
      CanvasWires = reader.Boolean("CanvasWires");
      CanvasMessages = reader.Boolean("CanvasMessages");
    }

    /// <summary>Writes the animation. Read it with a matching <see cref="Animation(IReader)"/> constructor.</summary>
    public void Store(IWriter writer)
    {
      writer.Guid128("Id", Id);
      writer.String("Name", Name);
      writer.StorableArray("Bindings", _bindings);

      writer.Integer32("FrameCount", FrameCount);
      writer.Number64("FrameRate", FrameRate);
      writer.Boolean("Cyclic", Cyclic);

      writer.Boolean("CustomFolder", CustomFolder);
      writer.String("Folder", _folder);

      writer.Boolean("CaptureViewport", CaptureViewport);
      writer.String("ViewportName", ViewportName);
      writer.String("ViewportTemplate", ViewportTemplate);
      writer.Integer32("ViewportWidth", ViewportWidth);
      writer.Integer32("ViewportHeight", ViewportHeight);
      writer.Boolean("TransparentBackground", TransparentBackground);
      writer.Boolean("DrawGrid", DrawGrid);
      writer.Boolean("DrawAxes", DrawAxes);
      writer.Integer32("PostProcess", (int)PostProcess);
      writer.Integer32("FrameDisposal", (int)FrameDisposal);

      writer.Boolean("CaptureCanvas", CaptureCanvas);
      writer.String("CanvasTemplate", CanvasTemplate);
      writer.Integer32("CanvasWidth", CanvasWidth);
      writer.Integer32("CanvasHeight", CanvasHeight);
      writer.Integer32Array("CanvasRegion", new int[] { _canvasRegion.X, _canvasRegion.Y, _canvasRegion.Width, _canvasRegion.Height });
      writer.Number64("CanvasZoom", _canvasZoom);
      writer.Boolean("CanvasFixedResolution", CanvasFixedResolution);
      writer.Boolean("CanvasBackground", CanvasBackground);
      writer.Boolean("CanvasWires", CanvasWires);
      writer.Boolean("CanvasMessages", CanvasMessages);
    }

    // Templates are stored relative and always end in the image extension, so the file that comes
    // out is unambiguous.
    static string WithExtension(string template)
    {
      // Leading separators are removed so the template stays relative. Path.Combine would
      // otherwise return a rooted template alone and drop the animation folder.
      template = template.TrimStart('/', '\\');
      if (template.EndsWith(Extension, StringComparison.OrdinalIgnoreCase))
        return template;

      // The existing extension is replaced, not added to: "out/shot.jpg" becomes "out/shot.png".
      var directory = System.IO.Path.GetDirectoryName(template) ?? string.Empty;
      var stem = System.IO.Path.GetFileNameWithoutExtension(template);
      // A template that is only an extension or a folder still gets a numbered file name.
      if (string.IsNullOrWhiteSpace(stem))
        stem = "frame####";

      return directory.Length == 0 ? stem + Extension : System.IO.Path.Combine(directory, stem + Extension);
    }

    static string Clean(string text, string fallback)
    {
      if (string.IsNullOrWhiteSpace(text))
        return fallback;
      return text.Trim();
    }

    #region folders and names

    /// <summary>
    /// The folder animations are written underneath by default - one sub-folder per animation, named
    /// after it. Empty when there is no setting and no pictures folder, in which case the animation
    /// must name its own folder.
    /// </summary>
    public static string BaseFolder
    {
      get
      {
        // The user setting wins. The pictures folder is only the fallback when the setting is
        // blank.
        var setting = Settings.AnimationFolder.Value;
        if (!string.IsNullOrWhiteSpace(setting))
          return setting;

        try
        {
          var pictures = Environment.GetFolderPath(Environment.SpecialFolder.MyPictures);
          // An empty result tells callers there is nowhere to write by default, rather than
          // writing beside the program.
          return string.IsNullOrWhiteSpace(pictures) ? string.Empty : System.IO.Path.Combine(pictures, "Grasshopper Animations");
        }
        catch (Exception error)
        {
          // Looking up the folder may throw on some systems. This is logged and treated as no
          // folder.
          Diagnostics.Logger.Add(error, "Animation.BaseFolder");
          return string.Empty;
        }
      }
      set { Settings.AnimationFolder.Value = value ?? string.Empty; }
    }

    // Strips the characters a folder name may not contain, so an animation called "A/B" still lands in
    // a folder rather than being treated as two.
    static string SafeFolderName(string name)
    {
      var safe = Clean(name, "Animation");
      foreach (var invalid in System.IO.Path.GetInvalidFileNameChars())
        safe = safe.Replace(invalid, '_');
      return safe.Trim();
    }

    #endregion


    #region identity

    /// <summary>The id that survives saving and loading, so a saved animation is still the saved one.</summary>
    public Guid Id { get; }

    /// <summary>The name of the animation, also the name of its default sub-folder.</summary>
    public string Name { get { return _name; } set { _name = Clean(value, "Animation"); } }

    /// <inheritdoc />
    public override string ToString()
    {
      return string.Format("{0} ({1} frames)", Name, FrameCount);
    }

    #endregion


    #region objects

    /// <summary>The objects this animation moves, in the order they were added.</summary>
    public AnimationBinding[] Bindings { get { lock (_bindLock) return _bindings.Duplicate(); } }

    /// <summary>How many objects this animation moves.</summary>
    public int BindingCount { get { return _bindings.Length; } }

    /// <summary>Does it already move this object?</summary>
    public bool Contains(Guid objectId)
    {
      for (var i = 0; i < _bindings.Length; i++)
        if (_bindings[i].ObjectId == objectId)
          return true;
      return false;
    }

    /// <summary>Adds an object with a default binding. Does nothing when it is already there.</summary>
    public bool Add(Guid objectId)
    {
      // The empty id is refused so it never appears as a binding.
      if (objectId == Guid.Empty)
        return false;
      lock (_bindLock)
      {
        for (var i = 0; i < _bindings.Length; i++)
          if (_bindings[i].ObjectId == objectId)
            return false;
        // The field is assigned a fresh array inside the lock, so readers holding the old array
        // are not disturbed.
        _bindings = _bindings.Append(new AnimationBinding(objectId));
        return true;
      }
    }

    /// <summary>Stops animating this object.</summary>
    public bool Remove(Guid objectId)
    {
      lock (_bindLock)
      {
        for (var i = 0; i < _bindings.Length; i++)
          if (_bindings[i].ObjectId == objectId)
          {
            // Bindings hold distinct ids because Add refuses duplicates, so removing the first
            // match removes the only one.
            _bindings = _bindings.RemoveAt(i);
            return true;
          }
        return false;
      }
    }

    /// <summary>
    /// The enabled bindings paired with the objects they name in this document, in the order they were
    /// added. A binding whose object is gone is skipped.
    /// </summary>
    public (AnimationBinding, IAnimatableObject)[] ResolveTracks(Document document)
    {
      // Add and Remove reassign the field rather than editing the array, so this local copy stays
      // one consistent array without taking the lock.
      var bindings = _bindings;
      var tracks = new System.Collections.Generic.List<(AnimationBinding, IAnimatableObject)>(bindings.Length);
      for (var i = 0; i < bindings.Length; i++)
        if (bindings[i].Enabled)
        {
          var animatable = bindings[i].Resolve(document);
          if (animatable != null)
            tracks.Add((bindings[i], animatable));
        }
      return tracks.ToArray();
    }

    /// <summary>
    /// The enabled bindings resolved against <paramref name="document"/> -  the ones things will move.
    /// A binding whose object has been deleted since is skipped rather than guessed at.
    /// </summary>
    public IAnimatableObject[] Resolve(Document document)
    {
      var bindings = _bindings;
      var animatables = new System.Collections.Generic.List<IAnimatableObject>(bindings.Length);
      for (var i = 0; i < bindings.Length; i++)
        if (bindings[i].Enabled)
        {
          var animatable = bindings[i].Resolve(document);
          if (animatable != null)
            animatables.Add(animatable);
        }
      return animatables.ToArray();
    }

    /// <summary>
    /// The number of frames the slowest enabled object suggests for moving at its own pace, or the
    /// current frame count when none suggests one. A binding whose object has been deleted does not
    /// lengthen a schedule nobody will run.
    /// </summary>
    public int SuggestFrameCount(Document document)
    {
      // Kept as long so suggestions can be compared and clipped before the cast to int.
      long longest = 0;
      var bindings = _bindings;
      for (var i = 0; i < bindings.Length; i++)
      {
        if (!bindings[i].Enabled)
          continue;

        var animatable = bindings[i].Resolve(document);
        if (animatable == null)
          continue;

        // Each object suggests a length for its own start and end, and the longest one wins, so
        // the slowest object is not cut short.
        bindings[i].ResolveLimits(animatable, out var start, out var end);
        var suggested = animatable.SuggestedFrameCount(start, end);
        if (suggested > longest)
          longest = suggested;
      }

      // Zero means no object had a suggestion, so the current count is kept rather than clipped up
      // to the minimum.
      if (longest <= 0)
        return FrameCount;
      if (longest > MaximumFrameCount)
        longest = MaximumFrameCount;
      return (int)Math.Max(longest, MinimumFrameCount);
    }

    #endregion


    #region where the images go

    /// <summary>True when <see cref="Folder"/> is used instead of <see cref="BaseFolder"/> plus the name.</summary>
    public bool CustomFolder { get; set; }

    /// <summary>
    /// The folder the images are written to when <see cref="CustomFolder"/> is set.
    /// </summary>
    public string Folder { get { return _folder; } set { _folder = value ?? string.Empty; } }

    string Underneath(string name)
    {
      var folder = ResolvedFolder;
      // Without a folder the file path is empty rather than relative, so callers can tell that
      // nowhere is set.
      return string.IsNullOrWhiteSpace(folder) ? string.Empty : System.IO.Path.Combine(folder, name);
    }

    /// <summary>
    /// The folder the images are written to: <see cref="Folder"/> when <see cref="CustomFolder"/> is
    /// set, otherwise <see cref="BaseFolder"/> joined with the animation name.
    /// </summary>
    public string ResolvedFolder
    {
      get
      {
        // A custom folder is returned as stored, even when it is empty.
        if (CustomFolder)
          return _folder;

        var bases = BaseFolder;
        // The name is made folder-safe only here. Name itself keeps the characters the user typed.
        return string.IsNullOrWhiteSpace(bases) ? string.Empty : System.IO.Path.Combine(bases, SafeFolderName(Name));
      }
    }

    #endregion


    #region schedule

    /// <summary>How many frames the animation is made of.</summary>
    public int FrameCount { get { return _frameCount; } set { _frameCount = value.Clip(MinimumFrameCount, MaximumFrameCount); } }

    /// <summary>
    /// Frames per second, which defines how long the whole animation takes. Kept clear of zero so the
    /// animation always has a length.
    /// </summary>
    public double FrameRate
    {
      get { return _frameRate; }
      set
      {
        // Non-finite rates are ignored rather than clipped, so the previous rate stays.
        if (double.IsNaN(value) || double.IsInfinity(value))
          return;
        _frameRate = value.Clip(MinimumFrameRate, MaximumFrameRate);
      }
    }

    /// <summary>
    /// How long the whole animation is, in seconds, derived from <see cref="ImageCount"/> and
    /// <see cref="FrameRate"/>. Setting it picks the nearest frame count at the current rate.
    /// </summary>
    public double Duration
    {
      // Length counts images, not frames, so a looping animation is one frame shorter: 100 frames
      // at 24 per second with Cyclic on is 99 / 24 = 4.125 seconds.
      get { return ImageCount / FrameRate; }
      set
      {
        // Zero, negative and non-finite durations are ignored, so the frame count stays as it was.
        if (double.IsNaN(value) || double.IsInfinity(value) || value <= 0.0)
          return;
        // The inverse of the getter: 2 seconds at 24 per second is 48 images. Cyclic adds one
        // frame back because ImageCount drops the repeated last frame, so FrameCount becomes 49
        // and ImageCount stays 48.
        var frames = (int)Math.Round(value * FrameRate);
        // FrameCount clips the result, so a very short or very long duration lands on 2 or 500000
        // frames rather than failing.
        FrameCount = Cyclic ? frames + 1 : frames;
      }
    }

    /// <summary>
    /// True when the last frame of the animation is the same as its first, so the animation loops.
    /// </summary>
    public bool Cyclic { get; set; }

    /// <summary>
    /// How many images an animation run makes - <see cref="FrameCount"/>, less one when
    /// <see cref="Cyclic"/> is set because the last frame then repeats the first.
    /// </summary>
    public int ImageCount { get { return (Cyclic) ? FrameCount - 1 : FrameCount; } }

    #endregion


    #region viewport

    /// <summary>True when every frame is also captured through this viewport.</summary>
    public bool CaptureViewport { get; set; }

    /// <summary>The viewport to capture, by name. Empty when none is chosen.</summary>
    public string ViewportName { get { return _viewportName; } set { _viewportName = value ?? string.Empty; } }

    /// <summary>
    /// Where the viewport images go, underneath <see cref="ResolvedFolder"/>. A template rather than a
    /// fixed name, so every frame does not overwrite the one before it - '#' marks are numbered with
    /// the frame number.
    /// </summary>
    public string ViewportTemplate { get { return _viewportTemplate; } set { _viewportTemplate = WithExtension(Clean(value, "viewport####.png")); } }

    /// <summary>The width of the captured image, in pixels.</summary>
    public int ViewportWidth { get { return _viewportWidth; } set { _viewportWidth = value.Clip(MinimumSize, MaximumSize); } }

    /// <summary>The height of the captured image, in pixels.</summary>
    public int ViewportHeight { get { return _viewportHeight; } set { _viewportHeight = value.Clip(MinimumSize, MaximumSize); } }

    /// <summary>
    /// True when the viewport captures are written with a transparent background rather than being
    /// filled with the display's background colour.
    /// </summary>
    public bool TransparentBackground { get; set; }

    /// <summary>True when the viewport's grid is to be drawn in every captured frame.</summary>
    public bool DrawGrid { get; set; }

    /// <summary>True when the world axes are to be drawn in every captured frame.</summary>
    public bool DrawAxes { get; set; }

    /// <summary>Where the captured image for frame <paramref name="frame"/> goes, numbering from zero.</summary>
    public string ViewportFile(int frame)
    {
      return Underneath(FormatFileName(ViewportTemplate, frame));
    }

    #endregion


    #region canvas

    /// <summary>True when every frame is also a screenshot of the canvas.</summary>
    public bool CaptureCanvas { get; set; }

    /// <summary>
    /// Where the canvas images go, underneath <see cref="ResolvedFolder"/>. A template rather than a
    /// fixed name, so every frame does not overwrite the one before it - '#' marks are numbered with
    /// the frame number.
    /// </summary>
    public string CanvasTemplate { get { return _canvasTemplate; } set { _canvasTemplate = WithExtension(Clean(value, "canvas####.png")); } }

    /// <summary>The width of the canvas image, in pixels.</summary>
    public int CanvasWidth { get { return _canvasWidth; } set { _canvasWidth = value.Clip(MinimumSize, MaximumSize); if (CanvasFixedResolution) FitRegionToSize(); } }

    /// <summary>The height of the canvas image, in pixels.</summary>
    public int CanvasHeight { get { return _canvasHeight; } set { _canvasHeight = value.Clip(MinimumSize, MaximumSize); if (CanvasFixedResolution) FitRegionToSize(); } }

    /// <summary>
    /// The part of the canvas that is captured. Empty until one has been chosen. Setting it fits the
    /// region to the image size at a fixed resolution, otherwise the image size to the region.
    /// </summary>
    public global::Eto.Drawing.Rectangle CanvasRegion
    {
      get { return _canvasRegion; }
      set
      {
        // Flipped before testing, so a region drawn from its bottom-right corner still counts.
        _canvasRegion = Sanitise(value);
        // An empty region is kept as "none chosen" and leaves the image size alone.
        if (!HasCanvasRegion)
          return;

        // Which side gives way depends on the mode: at a fixed resolution the region is refitted
        // to the image, otherwise the image follows the region.
        if (CanvasFixedResolution) FitRegionToSize(); else FitSizeToRegion();
      }
    }

    // Rounds a floating point rectangle to whole pixels; anything that is not finite gives an empty
    // region.
    internal static global::Eto.Drawing.Rectangle ToRegion(global::Eto.Drawing.RectangleF rectangle)
    {
      // One non-finite side is enough to give up on the whole rectangle, because a partly rounded
      // region would be meaningless.
      if (float.IsNaN(rectangle.X) || float.IsInfinity(rectangle.X))
        return global::Eto.Drawing.Rectangle.Empty;
      if (float.IsNaN(rectangle.Y) || float.IsInfinity(rectangle.Y))
        return global::Eto.Drawing.Rectangle.Empty;
      if (float.IsNaN(rectangle.Width) || float.IsInfinity(rectangle.Width))
        return global::Eto.Drawing.Rectangle.Empty;
      if (float.IsNaN(rectangle.Height) || float.IsInfinity(rectangle.Height))
        return global::Eto.Drawing.Rectangle.Empty;

      // Math.Round rounds halves to even here, so 2.5 becomes 2 and 3.5 becomes 4.
      return new global::Eto.Drawing.Rectangle(
        (int)Math.Round(rectangle.X),
        (int)Math.Round(rectangle.Y),
        (int)Math.Round(rectangle.Width),
        (int)Math.Round(rectangle.Height));
    }

    /// <summary>True when <see cref="CanvasRegion"/> holds a region to capture.</summary>
    public bool HasCanvasRegion { get { return _canvasRegion.Width > 0 && _canvasRegion.Height > 0; } }

    /// <summary>
    /// How magnified the region is: at 1, one region pixel is one canvas pixel; at 2, the region is
    /// drawn twice the size.
    /// </summary>
    public double CanvasZoom
    {
      get { return _canvasZoom; }
      set
      {
        if (double.IsNaN(value) || double.IsInfinity(value))
          return;
        _canvasZoom = value.Clip(MinimumZoom, MaximumZoom);
        if (!HasCanvasRegion)
          return;

        // A new zoom refits the same way a new region does. Without a region only the zoom is
        // stored.
        if (CanvasFixedResolution) FitRegionToSize(); else FitSizeToRegion();
      }
    }

    /// <summary>
    /// True when the captures keep a fixed <see cref="CanvasWidth"/> by <see cref="CanvasHeight"/> and
    /// the region is fitted to them; false when the size follows the region and the zoom.
    /// </summary>
    public bool CanvasFixedResolution { get; set; }

    void FitRegionToSize()
    {
      if (!HasCanvasRegion)
        return;

      // The region is the image size divided by the zoom. A 1920 by 1080 image at zoom 2 covers a
      // 960 by 540 region. Each side is at least one pixel, so the region never becomes empty.
      var width = (int)Math.Max(1.0, Math.Round(_canvasWidth / _canvasZoom));
      var height = (int)Math.Max(1.0, Math.Round(_canvasHeight / _canvasZoom));
      // The region is resized about its own centre rather than its corner, so the captured area
      // stays where the user put it.
      _canvasRegion = AboutCentre(_canvasRegion, width, height);
    }

    static global::Eto.Drawing.Rectangle AboutCentre(global::Eto.Drawing.Rectangle rectangle, int width, int height)
    {
      var centreX = rectangle.X + 0.5 * rectangle.Width;
      var centreY = rectangle.Y + 0.5 * rectangle.Height;
      return new global::Eto.Drawing.Rectangle((int)Math.Round(centreX - 0.5 * width), (int)Math.Round(centreY - 0.5 * height), width, height);
    }

    void FitSizeToRegion()
    {
      if (!HasCanvasRegion)
        return;
      // The reverse of FitRegionToSize: a 500 pixel wide region at zoom 2 makes a 1000 pixel
      // image. The result is clipped to 16..16384, so at extreme zooms the image may not match the
      // region exactly.
      _canvasWidth = ((int)Math.Round(_canvasRegion.Width * _canvasZoom)).Clip(MinimumSize, MaximumSize);
      _canvasHeight = ((int)Math.Round(_canvasRegion.Height * _canvasZoom)).Clip(MinimumSize, MaximumSize);
    }

    /// <summary>
    /// Lays the capture region over canvas-space <paramref name="target"/>: in fixed-resolution mode
    /// the zoom is chosen so the whole of the target fits the image, otherwise only the region is
    /// replaced.
    /// </summary>
    public void FrameCanvasRegion(global::Eto.Drawing.RectangleF target)
    {
      // Sanitise runs before the size test, so a rectangle given with negative sides is flipped
      // rather than rejected.
      var rectangle = Sanitise(ToRegion(target));
      if (rectangle.Width <= 0 || rectangle.Height <= 0)
        return;

      if (CanvasFixedResolution)
      {
        // Takes the zoom at which the whole target fits both sides. An 800 by 600 target in a 1920
        // by 1080 image gives min(2.4, 1.8) = 1.8.
        var fits = Math.Min((double)_canvasWidth / rectangle.Width, (double)_canvasHeight / rectangle.Height);
        _canvasZoom = fits.Clip(MinimumZoom, MaximumZoom);
        // The region is assigned directly rather than through CanvasRegion, because the setter
        // would refit it using the old zoom. FitRegionToSize then grows it about its centre to
        // fill the image, here about 1067 by 600.
        _canvasRegion = rectangle;
        FitRegionToSize();
        return;
      }

      // The setter is used here so the image size follows the new region at the current zoom.
      CanvasRegion = rectangle;
    }

    // The seed region is the document's own geometry plus a margin, so the region does not hug it.
    const float SeedMargin = 30f;

    /// <summary>
    /// Seeds a capture region when there is none, from the bounds of the document's object attributes
    /// or pivots, or a region of the current size at the origin when there are none. True when a
    /// region was set.
    /// </summary>
    public bool EnsureCanvasRegion(Document document)
    {
      // An existing region is never replaced, so this can be called repeatedly.
      if (HasCanvasRegion)
        return false;

      var bounds = global::Eto.Drawing.RectangleF.Empty;
      if (document != null)
      {
        // The object attribute bounds come first. The pivot bounds are tried only when those have
        // no area.
        bounds = document.Objects.AttributeBounds;
        if (bounds.Width <= 0 || bounds.Height <= 0)
          bounds = document.Objects.PivotBounds;
      }

      if (bounds.Width <= 0 || bounds.Height <= 0)
      {
        // With nothing to frame, the region is the current image size at the current zoom, placed
        // at the origin, so the image size is unchanged.
        var width = (int)Math.Max(1.0, Math.Round(_canvasWidth / _canvasZoom));
        var height = (int)Math.Max(1.0, Math.Round(_canvasHeight / _canvasZoom));
        CanvasRegion = new global::Eto.Drawing.Rectangle(0, 0, width, height);
        return true;
      }

      // The margin is added on every side before framing, so objects do not touch the image edge.
      FrameCanvasRegion(bounds.AdjustSides(SeedMargin));
      return true;
    }

    static global::Eto.Drawing.Rectangle ReadRegion(IReader reader)
    {
      // Stored as four integers; when that fails, four floats are read instead.
      if (!reader.HasItem("CanvasRegion"))
        return global::Eto.Drawing.Rectangle.Empty;

      try
      {
        // The region is written as four integers. If that read throws, the stored item is tried as
        // four floats below.
        return ToRegion(reader.Integer32Array("CanvasRegion"));
      }
      catch (Exception) { }

      try
      {
        var values = reader.Number32Array("CanvasRegion");
        if (values == null || values.Length != 4)
          return global::Eto.Drawing.Rectangle.Empty;
        // Float values go through the same rounding and flipping, so either stored form gives the
        // same kind of region.
        return Sanitise(ToRegion(new global::Eto.Drawing.RectangleF(values[0], values[1], values[2], values[3])));
      }
      catch (Exception error)
      {
        Diagnostics.Logger.Add(error, "Animation.ReadRegion()");
        return global::Eto.Drawing.Rectangle.Empty;
      }
    }

    static global::Eto.Drawing.Rectangle ToRegion(int[] values)
    {
      if (values == null || values.Length != 4)
        return global::Eto.Drawing.Rectangle.Empty;
      return Sanitise(new global::Eto.Drawing.Rectangle(values[0], values[1], values[2], values[3]));
    }

    // A negative width or height is flipped, so the region covers the same area with a positive size.
    static global::Eto.Drawing.Rectangle Sanitise(global::Eto.Drawing.Rectangle region)
    {
      // Moves the corner by the negative size so the same area stays covered: (10, 0, -4, 5)
      // becomes (6, 0, 4, 5).
      if (region.Width < 0)
        region = new global::Eto.Drawing.Rectangle(region.X + region.Width, region.Y, -region.Width, region.Height);
      if (region.Height < 0)
        region = new global::Eto.Drawing.Rectangle(region.X, region.Y + region.Height, region.Width, -region.Height);
      return region;
    }

    /// <summary>True when the canvas background is included in the canvas screenshot.</summary>
    public bool CanvasBackground { get; set; }

    /// <summary>True when wires are included in the canvas screenshot.</summary>
    public bool CanvasWires { get; set; }

    /// <summary>True when messages are included in the canvas screenshot.</summary>
    public bool CanvasMessages { get; set; }

    /// <summary>Where the canvas image for frame <paramref name="frame"/> goes, underneath <see cref="ResolvedFolder"/>.</summary>
    public string CanvasFile(int frame)
    {
      return Underneath(FormatFileName(CanvasTemplate, frame));
    }

    /// <summary>True when the animation has no bindings and its settings equal those of a new animation.</summary>
    public bool IsDefault
    {
      get
      {
        if (BindingCount > 0)
          return false;

        // The comparison is against a new animation with the same name, so the name never makes an
        // animation count as changed. The id and the viewport name are not compared.
        var other = new Animation(Name);
        if (FrameCount != other.FrameCount) return false;
        if (FrameRate != other.FrameRate) return false;
        if (Cyclic != other.Cyclic) return false;
        if (CustomFolder != other.CustomFolder) return false;
        if (!string.Equals(_folder, other._folder, StringComparison.Ordinal)) return false;

        if (CaptureViewport != other.CaptureViewport) return false;
        if (!string.Equals(ViewportTemplate, other.ViewportTemplate, StringComparison.Ordinal)) return false;
        if (ViewportWidth != other.ViewportWidth) return false;
        if (ViewportHeight != other.ViewportHeight) return false;
        if (TransparentBackground != other.TransparentBackground) return false;
        if (DrawGrid != other.DrawGrid) return false;
        if (DrawAxes != other.DrawAxes) return false;
        if (PostProcess != other.PostProcess) return false;
        if (FrameDisposal != other.FrameDisposal) return false;

        if (CaptureCanvas != other.CaptureCanvas) return false;
        if (!string.Equals(CanvasTemplate, other.CanvasTemplate, StringComparison.Ordinal)) return false;
        if (CanvasFixedResolution != other.CanvasFixedResolution) return false;
        // Canvas size is only compared at a fixed resolution, because otherwise it follows the
        // region and the zoom and is not a setting of its own.
        if (CanvasFixedResolution && CanvasWidth != other.CanvasWidth) return false;
        if (CanvasFixedResolution && CanvasHeight != other.CanvasHeight) return false;
        if (CanvasBackground != other.CanvasBackground) return false;
        if (CanvasWires != other.CanvasWires) return false;
        if (CanvasMessages != other.CanvasMessages) return false;

        return true;
      }
    }

    #endregion


    #region output

    /// <summary>How the captured frames are processed once the animation has run.</summary>
    public PostProcess PostProcess { get; set; }

    /// <summary>What happens to every captured frame once <see cref="PostProcess"/> has built its output.</summary>
    public FrameDisposal FrameDisposal { get; set; }

    #endregion


    #region file names

    /// <summary>
    /// Turns an image template into the file name one frame is saved under.
    /// </summary>
    /// <remarks>
    /// <para>
    /// A run of '#' is where the frame number goes, padded with a leading zero out to the length of the
    /// run, so a template of <c>frame####.png</c> names <c>frame0000.png</c>, <c>frame0001.png</c>.
    /// Without a run of '#', the number is inserted before the extension instead, so a frame can never
    /// overwrite the one before it.
    /// </para>
    /// <para>When there are several runs, the longest one (the first of equally long ones) is used.</para>
    /// </remarks>
    public static string FormatFileName(string template, int frame)
    {
      // A blank template falls back to a numbered default, so every frame still gets its own name.
      if (string.IsNullOrWhiteSpace(template))
        template = "frame####.png";

      // Where the frame number goes, and how wide it is.
      var start = -1;
      var length = 0;
      for (var i = 0; i < template.Length;)
      {
        if (template[i] != '#')
        {
          i++;
          continue;
        }

        var run = 0;
        while (i + run < template.Length && template[i + run] == '#')
          run++;

        // Only a strictly longer run replaces the one already found, so the first of equally long
        // runs wins. In "a##b####.png" the four-mark run holds the number.
        if (run > length)
        {
          start = i;
          length = run;
        }
        i += run;
      }

      // Invariant culture keeps the digits plain whatever the machine's regional settings are, so
      // names do not change from one machine to the next.
      var number = frame.ToString(System.Globalization.CultureInfo.InvariantCulture);

      if (start < 0)
      {
        // No place holder - put the number at the end of the name, before the extension, so frame one
        // does not overwrite frame zero.
        var directory = System.IO.Path.GetDirectoryName(template) ?? string.Empty;
        var extension = System.IO.Path.GetExtension(template);
        // With no '#' the number is padded to four digits before the extension, so frame 3 of
        // "shot.png" becomes "shot0003.png".
        var stem = System.IO.Path.GetFileNameWithoutExtension(template) + number.PadLeft(4, '0') + extension;
        return directory.Length == 0 ? stem : System.IO.Path.Combine(directory, stem);
      }

      // The number is padded but never cut, so frame 12 in "frame####.png" gives "frame0012.png"
      // while frame 12345 gives "frame12345.png", which is longer than the run.
      if (number.Length < length)
        number = number.PadLeft(length, '0');

      return template.Substring(0, start) + number + template.Substring(start + length);
    }

    #endregion


    #region comparing

    /// <summary>
    /// A hash of the animation's id, frame count, enabled bindings and capture settings. Bindings are
    /// sorted before hashing so the order they were added in does not matter.
    /// </summary>
    public string Fingerprint()
    {
      var text = new System.Text.StringBuilder();
      // The id is part of the hash, so two animations with identical settings still have different
      // fingerprints.
      text.Append(Id.ToString("N"));
      text.Append('|').Append(FrameCount);
      text.Append('|').Append(Cyclic ? 'c' : 'o');

      var bindings = _bindings;
      var described = new System.Collections.Generic.List<string>(bindings.Length);
      for (var i = 0; i < bindings.Length; i++)
        if (bindings[i].Enabled)
          described.Add(bindings[i].ObjectId.ToString("N") + Describe(bindings[i]));
      // Sorting with ordinal comparison gives the same order on every machine, so adding the same
      // objects in another order gives the same hash.
      described.Sort(StringComparer.Ordinal);
      for (var i = 0; i < described.Count; i++)
        text.Append('|').Append(described[i]);

      // Viewport settings count only while the viewport is captured, so editing them with capture
      // off does not change the hash.
      if (CaptureViewport)
      {
        text.Append("|vp");
        text.Append('|').Append(ViewportName);
        text.Append('|').Append(ViewportTemplate);
        text.Append('|').Append(ViewportWidth).Append('x').Append(ViewportHeight);
        text.Append('|').Append(TransparentBackground ? 't' : '-');
        text.Append(DrawGrid ? 'g' : '-');
        text.Append(DrawAxes ? 'a' : '-');
      }

      // Likewise, canvas settings only count while the canvas is captured.
      if (CaptureCanvas)
      {
        text.Append("|cv");
        text.Append('|').Append(CanvasTemplate);
        text.Append('|').Append(CanvasWidth).Append('x').Append(CanvasHeight);
        text.Append('|').Append(Describe(CanvasRegion));
        text.Append('|').Append(CanvasBackground ? 'b' : '-');
        text.Append(CanvasWires ? 'w' : '-');
        text.Append(CanvasMessages ? 'm' : '-');
      }

      return Types.Hashing.Hash.CreateFromString(text.ToString()).ToString(Types.Conversion.HashFormat.Base64String);
    }

    // Describes a binding by hashes of its stored start and end states.
    static string Describe(AnimationBinding binding)
    {
      var start = Describe(binding.Start);
      var end = Describe(binding.End);
      // A binding with no stored states adds nothing beyond its id.
      if (start.Length == 0 && end.Length == 0)
        return string.Empty;
      return "~" + start + "~" + end;
    }

    static string Describe(global::Eto.Drawing.Rectangle region)
    {
      // Any region without area reads as "fit", so every empty region hashes alike.
      if (region.Width <= 0 || region.Height <= 0)
        return "fit";

      return region.X.ToString(System.Globalization.CultureInfo.InvariantCulture) + "," +
             region.Y.ToString(System.Globalization.CultureInfo.InvariantCulture) + "," +
             region.Width.ToString(System.Globalization.CultureInfo.InvariantCulture) + "," +
             region.Height.ToString(System.Globalization.CultureInfo.InvariantCulture);
    }

    static string Describe(IObjectState state)
    {
      if (state == null)
        return string.Empty;

      try
      {
        // A state is compared by hashing its written form, so two states hash alike exactly when
        // they store the same data.
        var node = GrasshopperIO.DataBase.Node.Create("State", (IStorable)state);
        using (var memory = new System.IO.MemoryStream())
        {
          GrasshopperIO.IO.WriteNodeToStream(node, memory, new GrasshopperIO.DataBase.WriteContext(string.Empty));
          memory.Position = 0;
          return Types.Hashing.Hash.CreateFromStream(memory).ToString(Types.Conversion.HashFormat.Base64String);
        }
      }
      catch (Exception error)
      {
        Diagnostics.Logger.Add(error, "Animation.Describe()");
        // A state that cannot be written still gives a fixed marker, so the fingerprint can always
        // be made.
        return "unwritable";
      }
    }

    #endregion
  }
}
