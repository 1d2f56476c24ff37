using Eto.Drawing;
using Grasshopper2.Diagnostics;
using Grasshopper2.Eto.Drawing;
using Grasshopper2.Extensions;
using Grasshopper2.UI.Icon.Vector;
using GrasshopperIO;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Reflection;

namespace Grasshopper2.UI.Icon
{
  /// <summary>
  /// Provides an abstract base class for icon data. Icons can be loaded from .ghicon files or created
  /// programmatically. Any sub class should implement DrawInternal(), specifying drawing instructions.
  /// </summary>
  /// <seealso cref="Grasshopper2.UI.Icon.Vector.VectorIcon" />
  public abstract class AbstractIcon : IIcon
  {
    public IconType Type { get; }

    protected AbstractIcon(IconType type)
    {
      Type = type;
    }

    protected abstract void DrawInternal(IconContext context);

    /// <summary>
    /// Attempts to create an icon from a file containing bytes in .ghicon format.
    /// </summary>
    /// <param name="fileName">The name of the file to read the icon from.</param>
    /// <returns>A valid icon in case of success, null on failure.</returns>
    public static IIcon? FromFile(string fileName)
    {
      try
      {
        using var stream = new FileStream(fileName, FileMode.Open, FileAccess.Read);
        return FromStream(stream);
      }
      catch (Exception e)
      {
        Logger.Add(e, "AbstractIcon.FromFile(\"" + fileName + "\")");
        return null;
      }
    }

    /// <summary>
    /// Attempts to create an icon from a given stream containing bytes in .ghicon format.
    /// </summary>
    /// <param name="stream">The stream to read icon bytes from.</param>
    /// <returns>A valid icon in case of success, null on failure.</returns>
    public static IIcon? FromStream(Stream stream)
    {
      try
      {
        return IO.ReadStorableFromStream(stream, null) as IIcon;
      }
      catch (Exception e)
      {
        Logger.Add(e, "AbstractIcon.FromStream(Stream)");
        return null;
      }
    }

    /// <summary>
    /// Compiles C# code into an icon. Classes that implement IIcon are tried before static factory
    /// methods. Compilation failure returns null, while a compiled assembly with neither throws
    /// IconException.
    /// </summary>
    public static IIcon? FromCode(string code, out Expressions.CodeCompiler compiler)
    {
      if (string.IsNullOrEmpty(code))
        throw new ArgumentNullException(nameof(code));

      compiler = new Expressions.CodeCompiler("Icon");

      var assembly = compiler.CompileCSharpCode(code, out _, out _);
      if (assembly is null)
        return null;

      var icon = TryFromIconClass(assembly);
      if (icon != null)
        return icon;

      icon = TryFromStaticMethod(assembly);
      if (icon != null)
        return icon;

      throw new IconException("Assembly contained neither a static method which returned IIcon, not an implementation of IIcon.");
    }

    /// <summary>
    /// Only public, parameterless static methods are invoked; the first one that returns a
    /// non-null IIcon wins.
    /// </summary>
    private static IIcon? TryFromStaticMethod(Assembly assembly)
    {
      foreach (var type in assembly.ExportedTypes)
      {
        if (!type.IsClass)
          continue;

        foreach (var method in type.GetMethods(BindingFlags.Static | BindingFlags.Public))
        {
          if (!typeof(IIcon).IsAssignableFrom(method.ReturnType) || method.GetParameters().Length != 0)
            continue;

          if (method.Invoke(null, null) is IIcon icon)
            return icon;
        }
      }

      return null;
    }

    private static IIcon? TryFromIconClass(Assembly assembly)
    {
      foreach (var type in assembly.AllPublicClassImplementations(typeof(IIcon), true))
      {
        if (Activator.CreateInstance(type) is IIcon icon)
          return icon;
      }

      return null;
    }


    /// <summary>
    /// Provides a simple implementation of IIcon that uses a sequence of bitmaps to form an icon.
    /// Drawing takes place at full resolution, resizing may result in blocky, pixelated images.
    /// </summary>
    /// <param name="bitmaps">The bitmaps used to create the icon.</param>
    /// <returns>A pixel-based icon.</returns>
    public static IIcon FromBitmap(params Bitmap[] bitmaps)
    {
      // An empty array throws the same ArgumentNullException as a null one.
      if (bitmaps.IsNullOrEmpty())
        throw new ArgumentNullException(nameof(bitmaps));

      return new PixelIcon(bitmaps);
    }

    public static IIcon? FromResource(Type type)
    {
      return FromResource(type.Name, type.Assembly);
    }

    internal static IIcon? FromName(string name)
    {
      return FromResource(name, typeof(Instances));
    }

    /// <summary>
    /// Attempts to load a named icon from a resource manifest.
    /// </summary>
    /// <param name="name">The name without .ghicon or file extension.</param>
    /// <param name="type">The type whose assembly resource manifest we would like to examine.</param>
    /// <returns>A valid icon in case of success, null on failure.</returns>
    public static IIcon? FromResource(string name, Type type)
    {
      return FromResource(name, type.Assembly);
    }

    /// <summary>
    /// Attempts to load a named icon from a resource manifest.
    /// </summary>
    /// <param name="name">The name without .ghicon or file extension.</param>
    /// <param name="assembly">The assembly info whose resource manifest we would like to examine.</param>
    /// <returns>A valid icon in case of success, null on failure.</returns>
    public static IIcon? FromResource(string name, Assembly? assembly)
    {
      if (string.IsNullOrWhiteSpace(name) || assembly is null)
        return null;

      // The cache key is the assembly full name joined to the name as passed, before ".ghicon" is
      // appended, so "X" and "X.ghicon" are cached under separate keys.
      string secureName = assembly.FullName + name;
      if (RecallIcon(secureName) is IIcon foundIcon)
        return foundIcon;

      IIcon? loadedIcon;
      try
      {
        if (!name.EndsWith(".ghicon", StringComparison.OrdinalIgnoreCase))
          name += ".ghicon";

        string? resourcePath = Folders.TryFindResourceUri(assembly, name);
        if (resourcePath is null)
          return null;

        if (resourcePath.EndsWith(".ghicon", StringComparison.OrdinalIgnoreCase))
        {
          // A null result here is logged but still returned; RememberIcon ignores null, so a
          // failed load is retried on the next call.
          loadedIcon = FromStream(assembly.GetManifestResourceStream(resourcePath));
          if (loadedIcon is null)
            Logger.Add(Level.Error, "Could not load '" + name + "' icon from resource stream in '" + assembly.FullName + "'.");
        }
        else if (
          resourcePath.EndsWith(".bmp", StringComparison.OrdinalIgnoreCase) || // BitmapType.Bmp
          resourcePath.EndsWith(".png", StringComparison.OrdinalIgnoreCase) || // BitmapType.Png
          resourcePath.EndsWith(".jpg", StringComparison.OrdinalIgnoreCase) || // BitmapType.Jpeg
          resourcePath.EndsWith(".jpeg", StringComparison.OrdinalIgnoreCase))  // BitmapType.Jpeg
        {
          Bitmap bmp = new(assembly.GetManifestResourceStream(resourcePath));
          loadedIcon = FromBitmap(bmp);
        }
        else
        {
          // Any other extension is still read as a .ghicon stream; if that fails, null is returned
          // with only FromStream's log entry.
          loadedIcon = FromStream(assembly.GetManifestResourceStream(resourcePath));
        }
      }
      catch (Exception e)
      {
        Logger.Add(e, "StandardIcons.FromResource(\"" + name + "\")");
        return null;
      }

      // Only successful loads of cacheable icon kinds are stored; see RememberIcon.
      RememberIcon(secureName, loadedIcon);
      return loadedIcon;
    }

    internal static IIcon? FromResourceLazy(string name, Type type)
    {
      return new LazyResourceIcon(type, name);
    }

    static readonly Dictionary<string, IIcon> _memory = new Dictionary<string, IIcon>();
    private static IIcon? RecallIcon(string secureName)
    {
      lock (_memory)
      {
        _memory.TryGetValue(secureName, out IIcon? ans);
        return ans;
      }
    }

    private static void RememberIcon(string secureName, IIcon? icon)
    {
      if (icon is null) return;
      // Vector icons with states are never cached, so every load returns a new instance and state
      // changes stay local to it.
      if (icon is VectorIcon vi && !vi._states.IsNullOrEmpty()) return;
      // Only VectorIcon and PixelIcon instances are shared; other icon kinds are reloaded on every
      // call.
      if (icon is not VectorIcon && icon is not PixelIcon) return;

      lock (_memory)
      {
        // A later load for the same key replaces the earlier entry.
        if (_memory.ContainsKey(secureName))
          _memory.Remove(secureName);

        _memory.Add(secureName, icon);
      }
    }

    IconState[] _states = new IconState[0];
    bool _statesDirty = true;

    /// <summary>
    /// State names must be unique under IsNameEqual; a duplicate throws and leaves the list
    /// unchanged. New states are appended and mark the states dirty.
    /// </summary>
    protected void AddState(IconState state)
    {
      for (int i = 0; i < _states.Length; i++)
      {
        if (_states[i].IsNameEqual(state.Name))
          throw new ArgumentException("A state called '" + state.Name + "' is already defined in this icon.");
      }

      _statesDirty = true;
      _states = _states.Insert(_states.Length, state);
      state.Changed += StateChangedHandler;
    }

    private void StateChangedHandler(object? sender, IconStateEventArgs e)
    {
      _statesDirty = true;
      HandleStateChange(e.State);
    }

    protected virtual void HandleStateChange(IconState state)
    {

    }

    public IEnumerable<IconState> States
    {
      get
      {
        for (int i = 0; i < _states.Length; i++)
          yield return _states[i];
      }
    }

    public IconState? FindState(string? name)
    {
      // A null name matches a state whose name equals the empty string.
      if (name is null) name = string.Empty;
      for (int i = 0; i < _states.Length; i++)
        if (_states[i].IsNameEqual(name))
          return _states[i];

      return null;
    }

    public void SetState(double value, string? name = null)
    {
      var state = FindState(name);
      state?.Set(value);
    }

    public void MoveState(double value, string? name = null, UI.Animation.Duration? duration = null, UI.Animation.Motion? motion = null)
    {
      var state = FindState(name);
      if (state is null) return;

      // The state's own motion is used only when an explicit duration is given; otherwise
      // Move(value) applies its own defaults.
      motion ??= state.ValueUx.Motion;

      if (duration is not null)
        state.Move(value, duration.Value, motion.Value);
      else
        state.Move(value);
    }

    public Bitmap DrawToBitmap(Size size, int padding, Color background)
    {
      if (padding < 0)
        throw new ArgumentException("Padding may not be negative.");

      if (size.Width <= 0 || size.Height <= 0)
        throw new ArgumentException("Icon image width and height must be positive values.");

      // Padding is added on every side, e.g. size 24x24 with padding 2 gives a 28x28 bitmap with
      // the icon frame at (2,2).
      int width = size.Width + 2 * padding;
      int height = size.Height + 2 * padding;
      Bitmap output = new Bitmap(new Size(width, height), PixelFormat.Format32bppRgba);
      using var gfx = new Graphics(output);
      gfx.Clear(Colors.Transparent);
      gfx.AntiAlias = true;
      gfx.ImageInterpolation = ImageInterpolation.High;
      var ctx = Grasshopper2.Eto.Drawing.Context.CreateFromBitmap(output, gfx);
      var frame = new Rectangle(padding, padding, size.Width, size.Height);
      var ictx = new IconContext(ctx, frame, background);
      Draw(ictx);
      return output;
    }

    public void Draw(IconContext context)
    {
      if (_statesDirty)
      {
        // The flag is cleared before solving, so a state change raised during Solve marks the
        // states dirty again for the next draw.
        _statesDirty = false;
        foreach (var state in _states)
          state.Solve(context.Context);
      }

      var oldOffsetMode = context.Context.Graphics.PixelOffsetMode;
      context.Context.Graphics.PixelOffsetMode = PixelOffsetMode.Half;

      // The exception is captured rather than rethrown so the pixel offset mode is always restored
      // and a broken icon draws an error overlay instead.
      Exception? problem = null;

      try
      {
        DrawInternal(context);
      }
      catch (Exception e) { problem = e; }

      if (problem is not null)
        DrawErrorOverlay(context, problem);

      context.Context.Graphics.PixelOffsetMode = oldOffsetMode;
    }

    private void DrawErrorOverlay(IconContext context, Exception? exception)
    {
      if (exception is null)
        return;

      try
      {
        context.Context.Graphics.FillRectangle(OpenColor.Pink8, context.Frame);
        context.Context.Graphics.DrawRectangle(Colors.Black, context.Frame);
        // The stroke is 20% of the frame width, e.g. a 24-wide frame gives a 4 px pen.
        using var pen = new Pen(OpenColor.Pink1, (int)(0.2f * context.Frame.Width));
        // A long stroke from 10% to 60% of the height and a short one to 70% form an exclamation
        // mark.
        var top = context.Frame.PointAt(0.5f, 0.1f).Round();
        var mid = context.Frame.PointAt(0.5f, 0.6f).Round();
        var bot = context.Frame.PointAt(0.5f, 0.7f).Round();
        pen.LineCap = PenLineCap.Round;
        context.Context.Graphics.DrawLine(pen, top, mid);
        context.Context.Graphics.DrawLine(pen, mid, bot);
      }
      catch (Exception e)
      {
        // The drawing exception is logged only when the overlay itself fails to draw.
        Logger.Add(exception, "AbstractIcon.DrawInternal()");
        Logger.Add(e, "AbstractIcon.Draw{__catch.block}");
      }

    }

    public Bitmap DrawDropShadow(Size size, int blur, float strength)
    {
      strength = strength.Clip(0.0f, 1.0f);

      // The blur radius doubles as padding, so the blurred edge has room inside the bitmap.
      var output = DrawToBitmap(size, blur, Colors.White);
      using (var lck = output.Lock())
      {
        for (int i = 0; i < output.Width; i++)
        for (int j = 0; j < output.Height; j++)
        {
          var px = lck.GetPixel(i, j);
          // Every pixel becomes black, with alpha equal to its original alpha times the clamped
          // strength; e.g. alpha 1 at strength 0.4 gives 0.4.
          lck.SetPixel(i, j, new Color(0.0f, 0.0f, 0.0f, strength * px.A));
        }

        lck.Blur(Imaging.Shaders.BlurProfileType.Gaussian, blur, blur, 1);
      }
      return output;
    }
  }
}
