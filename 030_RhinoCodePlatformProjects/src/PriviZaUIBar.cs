/*
 * A serializable bar that holds a Guid id and a primary tray. The tray in turn holds a box that
 * carries an image id. Equality and hash codes for the bar and for every Element subclass compare
 * ids only, so contents do not affect comparison. Read and Write use the keys "id" and "tray", and
 * nested elements serialize themselves through the same reader and writer.
 */
using System;

using Rhino.Runtime.Code.Serialization;

namespace RhinoCodePlatform.Projects
{
  public class PriviZaUIBar : IEquatable<PriviZaUIBar>, ISerializable
  {
    /// <summary>
    /// Represents an empty bar.
    /// </summary>
    public static PriviZaUIBar None { get; } = new PriviZaUIBar();
    

    /// <summary>
    /// Represents bar id.
    /// </summary>
    public Guid Id { get; protected set; }

    /// <summary>
    /// Represents the tray.
    /// </summary>
    
    public PriviZaUITray PrimaryTray { get; protected set; }

    /// <summary>
    /// Base for tray and box. It pairs an id with one value, and subclasses fill both fields in
    /// Read.
    /// </summary>
    public abstract class Element<T> : IEquatable<Element<T>>, ISerializable
    {
      protected Guid m_id;
      protected T m_value;

      public Element(Guid id, T value)
      {
        m_id = id;
        m_value = value;
      }

      public static bool operator !=(Element<T> left, Element<T> right) => !(left == right);

      /// <summary>
      /// Two null operands compare equal; if only one is null, the result is false.
      /// </summary>
      public static bool operator ==(Element<T> left, Element<T> right)
      {
        if (left is null)
          return right is null;

        return left.Equals(right);
      }


      public bool Equals(Element<T> other)
      {
        if (other is null)
          return false;

        // Only the id is compared, so two elements with the same id but different values are
        // equal.
        return m_id == other.m_id;
      }

      public override bool Equals(object obj) => Equals(obj as Element<T>);

      public override int GetHashCode() => m_id.GetHashCode();

      public abstract void Read(IReader reader);

      public abstract void Write(IWriter writer);
    }

    #region containers
    /// <summary>
    /// Constructor used for serialization.
    /// </summary>
    [DataConstructor]
    protected PriviZaUIBar()
    {
      // The serialization constructor starts from an empty id and the shared empty tray, and Read
      // overwrites both.
      Id = Guid.Empty;
      PrimaryTray = PriviZaUITray.None;
    }

    public PriviZaUIBar(Guid id)
    {
      Id = id;
      // A new bar gets a tray with fresh tray and box ids, and the box also receives a fresh image
      // id.
      PrimaryTray = new PriviZaUITray(Guid.NewGuid(), Guid.NewGuid());
    }

    public static bool operator !=(PriviZaUIBar left, PriviZaUIBar right) => !(left == right);

    public static bool operator ==(PriviZaUIBar left, PriviZaUIBar right)
    {
      if (left is null)
        return right is null;

      return left.Equals(right);
    }

    public bool Equals(PriviZaUIBar other)
    {
      if (other is null)
        return false;

      return Id == other.Id;
    }

    public override bool Equals(object obj) => Equals(obj as PriviZaUIBar);

    public override int GetHashCode() => Id.GetHashCode();


    public void Read(IReader reader)
    {
      Id = reader.ReadGuid("id");
      PrimaryTray = reader.Read<PriviZaUITray>("tray");
    }

    public void Write(IWriter writer)
    {
      writer.WriteGuid("id", Id);
      writer.Write("tray", PrimaryTray);
    }

    #endregion
  }
}
