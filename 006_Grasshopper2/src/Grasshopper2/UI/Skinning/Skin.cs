using System;

using Eto.Drawing;

using GrasshopperIO;

using GH = GrasshopperIO.DataBase;

namespace Grasshopper2.UI.Skinning
{
  /// <summary>
  /// Defines a set of appearance tokens to use with <see cref="Element"/> instances to control their visual appearance.
  /// </summary>
  public sealed class Skin : IStorable
  {
    /// <summary>
    /// DefaultLit and DefaultDim share Shape.Default and differ in every other part. Fades and
    /// icons are left to the constructor defaults, Fades.Normal and IconsSkin.Default.
    /// </summary>
    public static readonly Skin DefaultLit = new Skin(Shape.Default, Shades.DefaultLit, GripsSkin.DefaultLit, WiresSkin.DefaultLit, MessagingSkin.Default, CanvasSkin.DefaultLit);
    public static readonly Skin DefaultDim = new Skin(Shape.Default, Shades.DefaultDim, GripsSkin.DefaultDim, WiresSkin.DefaultDim, MessagingSkin.DefaultDim, CanvasSkin.DefaultDim);

    /// <summary>
    /// Gets whichever <see cref="Skin"/> is currently active.
    /// </summary>
    public static Skin Current => SkinServer.CurrentSkin;

    /// <summary>
    /// Creates a new skin.
    /// </summary>
    /// <param name="shape">The shapes to define for this skin.</param>
    /// <param name="shades">The shades to define for this skin.</param>
    /// <param name="gripsSkin">The grips skin to define for this skin.</param>
    /// <param name="wiresSkin">The wires skin to define for this skin.</param>
    /// <param name="messagingSkin">The messaging skin to define for this skin.</param>
    /// <param name="canvasSkin">The canvas skin to define for this skin.</param>
    /// <param name="fades">The fades to define for this skin.</param>
    /// <param name="iconsSkin">The icons skin to define for this skin.</param>
    public Skin(Shape shape, Shades shades, GripsSkin gripsSkin, WiresSkin wiresSkin, MessagingSkin messagingSkin, CanvasSkin canvasSkin, Fades fades = null, IconsSkin iconsSkin = null)
    {
      // Six parts are required and throw on null. Fades and icons are optional and fall back to
      // defaults, so no property of a constructed skin is ever null.
      Shape = shape ?? throw new ArgumentNullException(nameof(shape));
      Shades = shades ?? throw new ArgumentNullException(nameof(shades));
      Grips = gripsSkin ?? throw new ArgumentNullException(nameof(gripsSkin));
      Wires = wiresSkin ?? throw new ArgumentNullException(nameof(wiresSkin));
      Messaging = messagingSkin ?? throw new ArgumentNullException(nameof(messagingSkin));
      Canvas = canvasSkin ?? throw new ArgumentNullException(nameof(canvasSkin));
      Icons = iconsSkin ?? IconsSkin.Default;
      Fades = fades ?? Fades.Normal;
    }

    /// <summary>
    /// The active <see cref="Shape"/> that is applied.
    /// </summary>
    public Shape Shape { get; }

    /// <summary>
    /// The active <see cref="Shades"/> that can be applied.
    /// </summary>
    public Shades Shades { get; }

    /// <summary>
    /// Gets the active wire skin.
    /// </summary>
    public WiresSkin Wires { get; }

    /// <summary>
    /// Gets the active grips skin.
    /// </summary>
    public GripsSkin Grips { get; }

    /// <summary>
    /// Gets the active messaging skin.
    /// </summary>
    public MessagingSkin Messaging { get; }

    /// <summary>
    /// Gets the active canvas skin.
    /// </summary>
    public CanvasSkin Canvas { get; }

    /// <summary>
    /// Gets the active icons skin.
    /// </summary>
    public IconsSkin Icons { get; }

    /// <summary>
    /// Gets the active <see cref="Fades"/> that can be used with this <see cref="Skin"/>.
    /// </summary>
    public Fades Fades { get; }

    /// <summary>
    /// Every With method except WithFades passes null for fades, so the copy gets Fades.Normal
    /// again rather than this skin's fades.
    /// </summary>
    public Skin WithShape(Shape shape) => new Skin(shape, Shades, Grips, Wires, Messaging, Canvas, null, Icons);

    public Skin WithShades(Shades shades) => new Skin(Shape, shades, Grips, Wires, Messaging, Canvas, null, Icons);

    public Skin WithWires(WiresSkin wiresSkin) => new Skin(Shape, Shades, Grips, wiresSkin, Messaging, Canvas, null, Icons);

    public Skin WithGrips(GripsSkin gripsSkin) => new Skin(Shape, Shades, gripsSkin, Wires, Messaging, Canvas, null, Icons);

    public Skin WithMessages(MessagingSkin messagingSkin) => new Skin(Shape, Shades, Grips, Wires, messagingSkin, Canvas, null, Icons);

    public Skin WithCanvas(CanvasSkin canvasSkin) => new Skin(Shape, Shades, Grips, Wires, Messaging, canvasSkin, null, Icons);

    public Skin WithIcons(IconsSkin iconsSkin) => new Skin(Shape, Shades, Grips, Wires, Messaging, Canvas, null, iconsSkin);

    /// <summary>
    /// A null argument means Fades.Full here, not the constructor's Fades.Normal. When the fades
    /// are equal, the same instance comes back and no copy is made.
    /// </summary>
    public Skin WithFades(Fades fades)
    {
      fades ??= Fades.Full;
      if (Fades.Equals(fades)) return this;
      return new Skin(Shape, Shades, Grips, Wires, Messaging, Canvas, fades, Icons);
    }

    /// <summary>
    /// Constructs an interpolated skin that lies between this <see cref="Skin"/> and another skin.
    /// </summary>
    /// <param name="other">Other skin.</param>
    /// <param name="factor">Interpolator. If 0.0, this instance is returned, if 1.0, the other skin's instance is returned.</param>
    /// <returns>A new, interpolated skin.</returns>
    public Skin Interpolate(Skin other, float factor)
    {
      // These are exact float comparisons. Only 0 and 1 exactly short-circuit; 0.999f still builds
      // a blended skin. At 1 the other instance itself is returned, including its fades.
      if (factor.Equals(0.0f)) return this;
      if (factor.Equals(1.0f)) return other;

      var shape = Shape.Interpolate(other.Shape, factor);
      var shades = Shades.Interpolate(other.Shades, factor);
      var grips = Grips.Interpolate(other.Grips, factor);
      var wires = Wires.Interpolate(other.Wires, factor);
      var message = Messaging.Interpolate(other.Messaging, factor);
      var canvasSkin = Canvas.Interpolate(other.Canvas, factor);
      var icons = Icons.Interpolate(other.Icons, factor);
      // Fades are not interpolated. The blended skin always gets Fades.Normal, whatever the fades
      // of either input.
      return new Skin(shape, shades, grips, wires, message, canvasSkin, null, icons);
    }

    private const string IoWiresKey = "wires";
    private const string IoGripsKey = "grips";
    private const string IoShapeKey = "shape";
    private const string IoShadesKey = "shades";
    private const string IoCanvasKey = "canvas";
    private const string IoMessagesKey = "messages";
    private const string IoIconsKey = "icons";

    /// <summary>
    /// Fades are never written. A skin loaded back always gets Fades.Normal.
    /// </summary>
    public void Store(IWriter writer)
    {
      writer.Storable(IoShapeKey, Shape);
      writer.Storable(IoWiresKey, Wires);
      writer.Storable(IoGripsKey, Grips);
      writer.Storable(IoShadesKey, Shades);
      writer.Storable(IoCanvasKey, Canvas);
      writer.Storable(IoMessagesKey, Messaging);
      writer.Storable(IoIconsKey, Icons);
    }

    /// <summary>
    /// The reader constructor repeats the key strings instead of using the Io constants, so a
    /// renamed constant would no longer match what is read here.
    /// </summary>
    public Skin(IReader reader)
      : this(reader.Storable<Shape>("shape"),
        reader.Storable<Shades>("shades"),
        reader.Storable<GripsSkin>("grips"),
        reader.Storable<WiresSkin>("wires"),
        reader.Storable<MessagingSkin>("messages"),
        ReadCanvas(reader),
        null,
        ReadIcons(reader))
    { }

    /// <summary>
    /// Files without an icons entry load with IconsSkin.Default instead of failing.
    /// </summary>
    private static IconsSkin ReadIcons(IReader reader)
    {
      // NOTE: There are now multiple icons sets bundled so we need to gracefully handle this.
      if (reader.FindReader(IoIconsKey) == null)
      {
        return IconsSkin.Default;
      }
      return reader.Storable<IconsSkin>(IoIconsKey);
    }

    /// <summary>
    /// A canvas entry that holds a non-empty palette array loads from its first element only.
    /// Otherwise the canvas entry is read directly as one CanvasSkin.
    /// </summary>
    private static CanvasSkin ReadCanvas(IReader reader)
    {
      var palette = reader.FindReader(IoCanvasKey)?.StorableArray<CanvasSkin>("palette");
      if (palette != null && palette.Length > 0)
      {
        return palette[0];
      }

      return reader.Storable<CanvasSkin>(IoCanvasKey);
    }

    public static Skin LoadFromFile(string file)
    {
      var reader = IO.ReadNodeFromFile(file);
      return new Skin(reader);
    }

    public static void SaveToFile(string file, Skin skin)
    {
      // The root node is named "Skin". LoadFromFile reads whatever node the file holds and does
      // not check this name.
      var node = GH.Node.Create("Skin");
      skin.Store(node);
      IO.WriteNodeToFile(node, file);
    }
  }
}
