using System;

using Rhino.Runtime.Code.Serialization;

namespace RhinoCodePlatform.Projects
{
  /// <summary>
  /// A tray that wraps a single box. Equality comes from the base class and compares only the tray
  /// id.
  /// </summary>
  public class PriviZaUITray : PriviZaUIBar.Element<PriviZaUIBox>
  {
    /// <summary>
    /// Represents an empty/invalid tray.
    /// </summary>
    public static PriviZaUITray None { get; } = new PriviZaUITray();

      /// <summary>
      /// Represents tray id.
      /// </summary>
      public Guid Id => m_id;

      /// <summary>
      /// Represents the box.
      /// </summary>
      public PriviZaUIBox Box => m_value;

    /// <summary>
    /// Constructor used for serialization.
    /// </summary>
    [DataConstructor]
    protected PriviZaUITray()
    : base(Guid.Empty, PriviZaUIBox.None)
    {

    }

    public PriviZaUITray(Guid id, Guid boxId)
    : base(id, new PriviZaUIBox(boxId))
    {

    }

    /// <summary>
    /// Read and Write must use the same keys, "id" and "box", so stored data round-trips.
    /// </summary>
    public override void Read(IReader reader)
    {
      m_id = reader.ReadGuid("id");
      m_value = reader.Read<PriviZaUIBox>("box");
    }

    public override void Write(IWriter writer)
    {
      writer.WriteGuid("id", m_id);
      writer.Write("box", m_value);
    }
  }
}
