using System.IO;

using GrasshopperIO;
using GrasshopperIO.DataBase;

using Grasshopper2.Doc;
using Grasshopper2.UI;

namespace Grasshopper2.Undo.Actions
{
  /// <summary>
  /// Represents an update of the <see cref="KeyedValues"/> of an <see cref="IDocumentObject"/>.
  /// </summary>
  [GrasshopperIO.IoId("00000000-c333-45fe-8c85-0fcb03a5dab4"), UiName("Custom Value")]
  public sealed class CustomValueAction : ObjectAction<IDocumentObject>
  {
    /// <summary>
    /// Initializes a new instance of the <see cref="CustomValueAction"/> class.
    /// </summary>
    /// <param name="obj">The document object affected by the change.</param>
    /// <param name="filter">Filter(s) used to indicate what custom value keys are affected by the change.</param>
    /// <param name="effects">The <see cref="ActionManager"/> response to the change.</param>
    /// <exception cref="ArgumentNullException"><paramref name="obj"/> is <c>null</c>.</exception>
    /// <exception cref="ArgumentNullException"><paramref name="filter"/> is <c>null</c>.</exception>
    public CustomValueAction(IDocumentObject obj, string filter = "*", Effects effects = Effects.ExpireSolution)
      : base(obj.InstanceId, effects)
    {
      // Every custom value is saved, whatever the pattern; the pattern only limits what Restore
      // writes back.
      Pattern = filter;
      using (var ms = new System.IO.MemoryStream())
      {
        IO.WriteStorableToStream(obj.CustomValues, ms, new WriteContext(null));
        Bytes = ms.ToArray();
      }
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="CustomValueAction"/> class.
    /// </summary>
    /// <param name="reader"><inheritdoc cref="Read(IReader)" path="/param[@name='reader']"/></param>
    /// <exception cref="ArgumentNullException">
    /// <paramref name="reader"/> is <c>null</c>.
    /// </exception>
    /// <exception cref="FormatException">
    /// <paramref name="reader"/> does not represent a valid <see cref="CustomValueAction"/>.
    /// </exception>
    public CustomValueAction(GrasshopperIO.IReader reader)
      : base(reader)
    {
      Pattern = reader.String("Pattern");
      Bytes = reader.Integer8Array("Bytes");
    }

    /// <inheritdoc />
    public override void Store(GrasshopperIO.IWriter writer)
    {
      base.Store(writer);
      writer.String("Pattern", Pattern);
      writer.Integer8Array("Bytes", Bytes);
    }

    /// <summary>
    /// Gets the filter(s) used to indicate what custom value keys are affected by the change.
    /// </summary>
    public string Pattern { get; }

    /// <summary>
    /// Gets the original <see cref="KeyedValues"/> as a SchemaIO byte array.
    /// </summary>
    public byte[] Bytes { get; private set; }

    /// <inheritdoc />
    protected override void PerformUndoInternalT(Document doc, IDocumentObject obj)
    {
      // The current values are saved before restoring, so the same method serves as both undo and
      // redo.
      byte[] deflated;
      using (var ms = new MemoryStream())
      {
        IO.WriteStorableToStream(obj.CustomValues, ms, new WriteContext(null));
        deflated = ms.ToArray();
      }

      KeyedValues inflated;
      using (var ms = new MemoryStream(Bytes))
        inflated = IO.ReadStorableFromStream<KeyedValues>(ms, new ReadContext(null));

      // Only keys that match Pattern are restored; other keys keep their current values.
      obj.CustomValues.Restore(inflated, Pattern);
      // After a swap Bytes holds the values from before this step, so the next call reverses it.
      Bytes = deflated;
    }

    /// <inheritdoc />
    protected override void PerformRedoInternalT(Document doc, IDocumentObject obj) =>
      PerformUndoInternalT(doc, obj);

    /// <inheritdoc />
    public override bool Extends(Action action) =>
      action is CustomValueAction other && Id == other.Id && Pattern == other.Pattern;
  }
}
