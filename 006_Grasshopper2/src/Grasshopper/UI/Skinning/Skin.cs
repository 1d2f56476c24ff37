/*
 * Bundles the shape, shades, grips, wires, messaging and canvas skins plus fade factors into one
 * immutable skin. Each With method returns a new skin, and Interpolate blends two skins part by
 * part. Store writes the six parts under fixed keys, and the reader constructor reads them back
 * through the main constructor. LoadFromFile and SaveToFile wrap that round trip in a file node
 * named "Skin". Fades is neither stored nor passed on by most builders, so those skins receive
 * Fades.Normal.
 */
using System;
using Eto.Drawing;
using GrasshopperIO;

namespace Grasshopper.UI.Skinning
{
  /// <summary>
  /// Canvas skin is used to render the Grasshopper canvas experience.
  /// Canvas skins are immutable and therefore inherently thread safe.
  /// </summary>
  public sealed class Skin : IStorable
  {
    public Skin(Shape shape, Shades shades, GripsSkin gripsSkin, WiresSkin wiresSkin,
                MessagingSkin messagingSkin, CanvassesSkin canvassesSkin, Fades fades = null)
    {
      // Every part is required. The shape and shades checks report their storage keys as the
      // parameter name.
      Shape = shape ?? throw new ArgumentNullException(IoShapeKey);
      Shades = shades ?? throw new ArgumentNullException(IoShadesKey);
      Grips = gripsSkin ?? throw new ArgumentNullException(nameof(gripsSkin));
      Wires = wiresSkin ?? throw new ArgumentNullException(nameof(wiresSkin));
      Messaging = messagingSkin ?? throw new ArgumentNullException(nameof(messagingSkin));
      Canvasses = canvassesSkin ?? throw new ArgumentNullException(nameof(canvassesSkin));
      // A missing fades value falls back to Normal here, while WithFades falls back to Full.
      Fades = fades ?? Fades.Normal;
    }
    public Shape Shape { get; }
    public Shades Shades { get; }
    public WiresSkin Wires { get; }
    public GripsSkin Grips { get; }
    public MessagingSkin Messaging { get; }
    public CanvassesSkin Canvasses { get; }
    public Fades Fades { get; }
    public static readonly Skin DefaultLit = new Skin(Shape.Default, Shades.DefaultLit, GripsSkin.DefaultLit, WiresSkin.DefaultLit, MessagingSkin.Default, CanvassesSkin.DefaultLit);
    public static readonly Skin DefaultDim = new Skin(Shape.Default, Shades.DefaultDim, GripsSkin.DefaultDim, WiresSkin.DefaultDim, MessagingSkin.Default, CanvassesSkin.DefaultDim);

    /// <summary>
    /// Like every builder except WithFades, the new skin is built without the current fades, so it
    /// receives Fades.Normal.
    /// </summary>
    public Skin WithShape(Shape shape)
    {
      return new Skin(shape, Shades, Grips, Wires, Messaging, Canvasses);
    }
    public Skin WithShades(Shades shades)
    {
      return new Skin(Shape, shades, Grips, Wires, Messaging, Canvasses);
    }
    public Skin WithWires(WiresSkin wiresSkin)
    {
      return new Skin(Shape, Shades, Grips, wiresSkin, Messaging, Canvasses);
    }
    public Skin WithGrips(GripsSkin gripsSkin)
    {
      return new Skin(Shape, Shades, gripsSkin, Wires, Messaging, Canvasses);
    }
    public Skin WithMessages(MessagingSkin messagingSkin)
    {
      return new Skin(Shape, Shades, Grips, Wires, messagingSkin, Canvasses);
    }
    public Skin WithCanvasses(CanvassesSkin canvassesSkin)
    {
      return new Skin(Shape, Shades, Grips, Wires, Messaging, canvassesSkin);
    }
    public Skin WithFades(Fades fades)
    {
      // A null argument means Full. If the fades equal the current ones, the same instance is
      // returned and nothing is allocated.
      fades = fades ?? Fades.Full;
      if (Fades.Equals(fades))
        return this;
      return new Skin(Shape, Shades, Grips, Wires, Messaging, Canvasses, fades);
    }
    public Skin Interpolate(Skin other, float factor)
    {
      // A factor of exactly 0 or 1 returns an existing skin unchanged. Any other factor blends
      // each of the six parts, and the result gets Fades.Normal.
      if (factor.Equals(0f)) return this;
      if (factor.Equals(1f)) return other;
      var shape = Shape.Interpolate(other.Shape, factor);
      var colours = Shades.Interpolate(other.Shades, factor);
      var grips = Grips.Interpolate(other.Grips, factor);
      var wires = Wires.Interpolate(other.Wires, factor);
      var messages = Messaging.Interpolate(other.Messaging, factor);
      var canvases = Canvasses.Interpolate(other.Canvasses, factor);
      return new Skin(shape, colours, grips, wires, messages, canvases);
    }

    #region store and restore methods

    private const string IoWiresKey = "wires";
    private const string IoGripsKey = "grips";
    private const string IoShapeKey = "shape";
    private const string IoShadesKey = "shades";
    private const string IoCanvasKey = "canvas";
    private const string IoMessagesKey = "messages";

    /// <summary>
    /// Only the six parts are written; fades are left out.
    /// </summary>
    public void Store(IWriter writer)
    {
      writer.Storable(IoShapeKey, Shape);
      writer.Storable(IoWiresKey, Wires);
      writer.Storable(IoGripsKey, Grips);
      writer.Storable(IoShadesKey, Shades);
      writer.Storable(IoCanvasKey, Canvasses);
      writer.Storable(IoMessagesKey, Messaging);
    }
    /// <summary>
    /// Each part is read by its key and passed to the main constructor, which rejects any part the
    /// reader returns as null.
    /// </summary>
    public Skin(IReader reader) : this(
      reader.Storable<Shape>(IoShapeKey),
      reader.Storable<Shades>(IoShadesKey),
      reader.Storable<GripsSkin>(IoGripsKey),
      reader.Storable<WiresSkin>(IoWiresKey),
      reader.Storable<MessagingSkin>(IoMessagesKey),
      reader.Storable<CanvassesSkin>(IoCanvasKey))
    { }

    public static Skin LoadFromFile(string file)
    {
      // The file is read as a node and restored through the reader constructor.
      return new Skin(GrasshopperIO.IO.ReadNodeFromFile(file));
    }
    public static void SaveToFile(string file, Skin skin)
    {
      // The skin writes itself into a fresh node named "Skin", which is then written to the file.
      GrasshopperIO.DataBase.Node node = GrasshopperIO.DataBase.Node.Create("Skin");
      skin.Store(node);
      GrasshopperIO.IO.WriteNodeToFile(node, file);
    }

    #endregion
  }
}
