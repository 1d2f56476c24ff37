using System;

using Rhino.Runtime.Code.Serialization;

namespace RhinoCodePlatform.Projects
{
  /// <summary>
  /// A box record whose value is an image id. Equality compares only the box id, never the image
  /// id.
  /// </summary>
  public class PriviZaUIBox : PriviZaUIBar.Element<Guid>
  {
    /// <summary>
    /// Represents an empty box.
    /// </summary>
    public static PriviZaUIBox None { get; } = new PriviZaUIBox();
   
      /// <summary>
      /// Represents id.
      /// </summary>
      public Guid Id => m_id;

      /// <summary>
      /// Represents image.
      /// </summary>
      public Guid ImageId => m_value;

    /// <summary>
    /// Constructor used for serialization.
    /// </summary>
    [DataConstructor]
    protected PriviZaUIBox()
      : base(Guid.Empty, Guid.Empty)
    {
    }

    /// <summary>
    /// Each new box gets a fresh random image id, so two boxes built with the same id still differ
    /// in ImageId.
    /// </summary>
    public PriviZaUIBox(Guid id)
      : base(id, Guid.NewGuid())
    {
    }

    /// <summary>
    /// Keys "id" and "imageId" must match Write.
    /// </summary>
    public override void Read(IReader reader)
    {
      m_id = reader.ReadGuid("id");
      m_value = reader.ReadGuid("imageId");
    }

    public override void Write(IWriter writer)
    {
      writer.WriteGuid("id", m_id);
      writer.WriteGuid("imageId", m_value);
    }
  }
}
